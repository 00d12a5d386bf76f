/*
 * Tests KNmPldom end to end against KNmPldomWCF hosted in this process. xUnit builds a new
 * instance per test, so each test gets its own free port, host and client. Each server call prints
 * a line to the console: Consola captures those lines to show that a call arrived, and
 * ServidorLento uses them to stall the server. Reiniciar drops the host's sessions while
 * KNmPldomWCF's static provider data survives, which lets the reconnection tests read back what
 * was stored before.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using Xunit;

namespace KNmPldomBD.Tests
{
    // Drives KNmPldom as the Delphi client does, against the stand-in server hosted in-process.
    public class KNmPldomTests : IDisposable
    {
        private int puerto;
        private ServiceHost host;
        private KNmPldom kactus = new KNmPldom();
        private object OwnerData = null;

        public KNmPldomTests()
        {
            // Binding port 0 lets the OS pick a free loopback port, and the listener is stopped so
            // the service host can take that port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            host = KNmPldomWCF.KNmPldomWCF.Abrir(puerto);
            kactus.Set_Appserver("localhost", puerto.ToString());
        }

        public void Dispose()
        {
            host.Abort();
        }

        private int Ingresar(string usuario, out object pDataOUT, out string pTxtError)
        {
            return kactus.ProgramLogin(new object[] { usuario }, out pDataOUT, out pTxtError);
        }

        /// <summary>
        /// Logs in as ana and fails the test unless ProgramLogin returns 0, the service's success
        /// code.
        /// </summary>
        private void Ingresar()
        {
            object pDataOUT;
            string pTxtError;
            Assert.Equal(0, Ingresar("ana", out pDataOUT, out pTxtError));
        }

        private void Reiniciar()
        {
            // A new host on the same port has no sessions, so the client's earlier login is
            // unknown to it.
            host.Abort();
            host = KNmPldomWCF.KNmPldomWCF.Abrir(puerto);
        }

        private object Leer(string ProviderName)
        {
            int RecsOut;
            object Params = DBNull.Value;
            return kactus.AS_GetRecords(ProviderName, -1, out RecsOut, 0, null, ref Params, ref OwnerData);
        }

        private int Sql(string sentencia, out object pDataOUT, out string pStError)
        {
            return kactus.EjecutarSQL(new object[] { sentencia }, out pDataOUT, out pStError);
        }

        private string Consola(Action llamada)
        {
            return Consola(llamada, new StringWriter());
        }

        private string Consola(Action llamada, StringWriter salida)
        {
            // The finally restores Console.Out even when llamada throws, so later console output
            // doesn't land in this writer.
            TextWriter anterior = Console.Out;
            Console.SetOut(salida);
            try
            {
                llamada();
            }
            finally
            {
                Console.SetOut(anterior);
            }
            return salida.ToString();
        }

        // Holds the server on the given line past the client's timeout, as a slow server would, then lets it go on.
        private class ServidorLento : StringWriter
        {
            private string linea;

            public ServidorLento(string linea)
            {
                this.linea = linea;
            }

            /// <summary>
            /// Runs on the server's thread, since the in-process service logs through Console.Out.
            /// Sleeping here holds the call for 2 seconds after the server has logged it, past the
            /// 1 second timeout that Lento sets. Clearing linea means only the first matching line
            /// stalls.
            /// </summary>
            public override void WriteLine(string valor)
            {
                base.WriteLine(valor);
                if (valor == linea)
                {
                    linea = null;
                    Thread.Sleep(2000);
                }
            }
        }

        // Makes the call time out on the client while the server still takes it; returns how many times the server got it.
        private int Lento(string linea, Action llamada)
        {
            ((IContextChannel)typeof(KNmPldom).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(kactus)).OperationTimeout = TimeSpan.FromSeconds(1);
            // With the timeout cut to 1 second above, the call must throw a COMException carrying
            // the timeout text while ServidorLento holds the server for 2 seconds on linea.
            string salida = Consola(() => Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(llamada).Message), new ServidorLento(linea));
            // Lines are split on '\n' and TrimEnd drops any '\r', so a call logged once counts 1
            // and a resent one counts 2.
            return salida.Split('\n').Count(l => l.TrimEnd() == linea);
        }

        [Fact]
        public void ProgramLogin_AceptaUsuarioYRechazaVacio()
        {
            object pDataOUT;
            string pTxtError;
            Assert.Equal(0, Ingresar("ana", out pDataOUT, out pTxtError));
            Assert.Equal("ana", ((object[])pDataOUT)[0]);
            Assert.Equal(1, Ingresar("", out pDataOUT, out pTxtError));
            Assert.Equal("Usuario vacío: ingreso rechazado", pTxtError);
        }

        [Fact]
        public void AS_ApplyUpdates_GuardaElPaqueteQueLeeAS_GetRecords()
        {
            Ingresar();
            int ErrorCount, RecsOut;
            object Params = DBNull.Value;
            // KNmPldomWCF answers null, so this expects KNmPldom to hand it back as DBNull.Value.
            Assert.Equal(DBNull.Value, kactus.AS_ApplyUpdates("dspRegistros", new object[] { "1001", "Ana" }, -1, out ErrorCount, ref OwnerData));
            // RecsOut is 1 because the service counts one stored packet per provider, not rows.
            Assert.Equal(new object[] { "1001", "Ana" }, kactus.AS_GetRecords("dspRegistros", -1, out RecsOut, 0, null, ref Params, ref OwnerData));
            Assert.Equal(1, RecsOut);
        }

        [Fact]
        public void AS_GetProviderNamesYAS_GetParams_DevuelvenLoGuardado()
        {
            Ingresar();
            int ErrorCount;
            object Params = new object[] { "P1", 7 };
            kactus.AS_ApplyUpdates("dspNombres", "paquete", -1, out ErrorCount, ref OwnerData);
            kactus.AS_Execute("dspNombres", "", ref Params, ref OwnerData);
            // AS_GetProviderNames joins every provider stored so far in this process, other tests'
            // included, so only membership is checked.
            Assert.Contains("dspNombres", ((string)kactus.AS_GetProviderNames()).Split(','));
            Assert.Equal(new object[] { "P1", 7 }, kactus.AS_GetParams("dspNombres", ref OwnerData));
        }

        [Fact]
        public void AS_DataRequestYAS_RowRequest_DevuelvenLoEnviado()
        {
            Ingresar();
            Assert.Equal(new object[] { "x", 2 }, kactus.AS_DataRequest("dspFilas", new object[] { "x", 2 }));
            // The service echoes Data, so DBNull.Value sent from the client is expected back as a
            // one-element array holding an empty string.
            Assert.Equal(new object[] { "" }, kactus.AS_DataRequest("dspFilas", DBNull.Value));
            Assert.Equal("fila", kactus.AS_RowRequest("dspFilas", "fila", 0, ref OwnerData));
        }

        [Fact]
        public void Generic_DevuelveLoEnviadoYSuLongitud()
        {
            Ingresar();
            object pDataOUT;
            Assert.Equal(2, kactus.Generic(new object[] { "g", 3 }, out pDataOUT));
            Assert.Equal(new object[] { "g", 3 }, pDataOUT);
            Assert.Equal(1, kactus.Generic(DBNull.Value, out pDataOUT));
            Assert.Equal(new object[] { "" }, pDataOUT);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            Ingresar();
            Assert.InRange(kactus.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasYAsignaEmpresa_LleganAlServidor()
        {
            Ingresar();
            // The service only logs these calls, so the captured console text is the only sign
            // that they arrived with the logged-in user.
            Assert.Contains("el usuario ana salió del programa NMPLDOM", Consola(() => kactus.ActualizarSalidas("NMPLDOM")));
            Assert.Contains("el usuario ana trabaja en la empresa 420", Consola(() => kactus.AsignaEmpresa(new object[] { "420" })));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveLaRutaDeCadaPrograma()
        {
            Ingresar();
            object pDataOUT;
            kactus.BuscarPathProgramaArreglo(new object[] { "NMPLDOM", "NMNOMIN" }, "", "U", "ana", out pDataOUT);
            // The service resolves each name against its working directory, which is the test's
            // own because both run in one process.
            Assert.Equal(new object[] { Path.Combine(Directory.GetCurrentDirectory(), "NMPLDOM"), Path.Combine(Directory.GetCurrentDirectory(), "NMNOMIN") }, pDataOUT);
        }

        [Fact]
        public void GenerarRMT_DevuelveCuantosRecibio()
        {
            Ingresar();
            Assert.Equal(3, kactus.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQL_DevuelveElResultadoOElError()
        {
            Ingresar();
            object pDataOUT;
            string pStError;
            Assert.Equal(0, Sql("select 1", out pDataOUT, out pStError));
            Assert.Equal(new object[] { "select 1" }, pDataOUT);
            Assert.Equal(1, Sql("", out pDataOUT, out pStError));
            Assert.Equal("Sentencia SQL vacía", pStError);
        }

        [Fact]
        public void FallaDelServidor_LlegaComoCOMExceptionConSuMensaje()
        {
            // Without a login the service throws a FaultException, which KNmPldom is expected to
            // raise as a COMException with the same message.
            COMException error = Assert.Throws<COMException>(() => kactus.BuscarFechaServidor());
            Assert.Equal("La sesión no ha ingresado: llame primero a ProgramLogin", error.Message);
        }

        [Fact]
        public void Reconexion_IngresaDeNuevoYReintenta()
        {
            Ingresar();
            int ErrorCount;
            kactus.AS_ApplyUpdates("dspReconexion", "paquete", -1, out ErrorCount, ref OwnerData);
            // The restarted host has forgotten the login but kept Datos, so a returned packet
            // shows that KNmPldom logged in again with the saved user and retried the read.
            Reiniciar();
            Assert.Equal("paquete", Leer("dspReconexion"));
        }

        [Fact]
        public void Timeout_AS_ApplyUpdatesYEjecutarSQL_NoReenvianLoQueElServidorYaTomo()
        {
            Ingresar();
            int ErrorCount;
            object pDataOUT;
            string pStError;
            // A count of 1 shows that KNmPldom did not resend the update after its timeout,
            // because the server had already taken it.
            Assert.Equal(1, Lento("AS_ApplyUpdates: dspLento", () => kactus.AS_ApplyUpdates("dspLento", "paquete", -1, out ErrorCount, ref OwnerData)));
            // The timed-out client is pointed at the server again and logs in before the second
            // slow call.
            kactus.Set_Appserver("localhost", puerto.ToString());
            Ingresar();
            Assert.Equal(1, Lento("EjecutarSQL", () => Sql("select 1", out pDataOUT, out pStError)));
        }

        [Fact]
        public void Reconexion_GenericYBuscarFechaServidorPidenIngresarDeNuevo()
        {
            Ingresar();
            Reiniciar();
            object pDataOUT;
            // Unlike the AS_GetRecords read, these calls after a restart are expected to fail with
            // the timeout message rather than log in again and retry.
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => kactus.Generic(new object[] { "g" }, out pDataOUT)).Message);
            kactus.Set_Appserver("localhost", puerto.ToString());
            Ingresar();
            Reiniciar();
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => kactus.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void Reconexion_IngresoRechazadoLlegaComoCOMException()
        {
            Ingresar();
            object pDataOUT;
            string pTxtError;
            // The test expects this rejected empty login to become the user KNmPldom reconnects
            // with, so the reconnect's login fails and its message surfaces as a COMException.
            Ingresar("", out pDataOUT, out pTxtError);
            Reiniciar();
            Assert.Equal("Usuario vacío: ingreso rechazado", Assert.Throws<COMException>(() => Leer("dspReconexion")).Message);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            Ingresar();
            kactus.Dispose();
            // After Dispose, any call must fail as a COMException rather than reach the server.
            Assert.Throws<COMException>(() => kactus.BuscarFechaServidor());
        }
    }
}
