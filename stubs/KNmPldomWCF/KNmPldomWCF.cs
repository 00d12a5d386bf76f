// Stand-in for the Kactus application server's KNmPldomWCF service, which is the maker's and
// can't be had here. A plain WCF service on net.tcp://localhost:PORT/KNmPldomWCF: each answer
// is computed from what the call brings; providers' data and params live as long as the process.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using KactusDiscovery;
using KNmPldomBD.ServiceReference;

namespace KNmPldomWCF
{
    // Mono sends a FaultException's own message only when IncludeExceptionDetailInFaults is set.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmPldomWCF : IKNmPldomWCF
    {
        private static ConcurrentDictionary<string, object> Datos = new ConcurrentDictionary<string, object>();
        private static ConcurrentDictionary<string, object> Parametros = new ConcurrentDictionary<string, object>();
        private string usuario;

        public static ServiceHost Abrir(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(KNmPldomWCF));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKNmPldomWCF), new NetTcpBinding(SecurityMode.Transport), "net.tcp://localhost:" + puerto + "/KNmPldomWCF");
            TiposConocidos.Aplicar(endpoint);
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            Abrir(int.Parse(args[0]));
            Console.WriteLine("KNmPldomWCF escuchando en el puerto " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        private void Recibir(string linea)
        {
            Console.WriteLine(linea);
            if (usuario == null)
            {
                throw new FaultException("La sesión no ha ingresado: llame primero a ProgramLogin");
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string pUsuario = Convert.ToString(pDataIN[0]);
            Console.WriteLine("ProgramLogin: " + pUsuario);
            pDataOUT = new object[0];
            if (pUsuario == "")
            {
                pStError = "Usuario vacío: ingreso rechazado";
                return 1;
            }
            usuario = pUsuario;
            pDataOUT = new object[] { usuario, DateTime.Now };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Recibir("AS_ApplyUpdates: " + ProviderName);
            Datos[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Recibir("AS_GetRecords: " + ProviderName);
            object datos;
            RecsOut = Datos.TryGetValue(ProviderName, out datos) ? 1 : 0;
            return datos;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Recibir("AS_DataRequest: " + ProviderName);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Recibir("AS_GetProviderNames");
            return string.Join(",", Datos.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Recibir("AS_GetParams: " + ProviderName);
            object parametros;
            Parametros.TryGetValue(ProviderName, out parametros);
            return parametros;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Recibir("AS_RowRequest: " + ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Recibir("AS_Execute: " + ProviderName);
            Parametros[ProviderName] = Params;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Recibir("Generic");
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Recibir("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Recibir("ActualizarSalidas: el usuario " + usuario + " salió del programa " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Recibir("BuscarPathProgramaArreglo");
            pDataOUT = pArrPrograma.Select(p => (object)Path.Combine(Directory.GetCurrentDirectory(), Convert.ToString(p))).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Recibir("GenerarRMT");
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Recibir("AsignaEmpresa: el usuario " + usuario + " trabaja en la empresa " + pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Recibir("EjecutarSQL");
            pDataOUT = pDataIN;
            pStError = "";
            if (Convert.ToString(pDataIN[0]) == "")
            {
                pDataOUT = null;
                pStError = "Sentencia SQL vacía";
                return 1;
            }
            return 0;
        }
    }
}
