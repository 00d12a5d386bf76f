/*
 * Acts as a COM-callable client that forwards each provider and custom call to a WCF service
 * channel held in com. It turns COM-style arguments such as DBNull or single values into the
 * object arrays the contract expects, and rethrows most failures as COMException. Set_Appserver
 * has to run before any other call, since it builds the channel and records the endpoint.
 * ProgramLogin records its input in g_data_in, which InicializaServer replays after rebuilding the
 * channel from the stored server and port. Several methods call InicializaServer on a
 * CommunicationException and then repeat their call once; Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Description;
using KactusDiscovery;
using Midas;

namespace KNmPldomBD
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmPldomBD.KNmPldom")]
    [Guid("67D77C19-77A2-4D0F-B968-83885CD73C70")]
    public class KNmPldom : IKNmPldom, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Stays null until Set_Appserver runs. A call made earlier fails with a
        /// NullReferenceException inside its try and reaches the caller as a COMException.
        /// </summary>
        private ServiceReference.IKNmPldomWCF com;
        /// <summary>
        /// Input of the last ProgramLogin call, kept so InicializaServer can log in again with the
        /// same data after reconnecting. It is stored before the service is reached, so even a
        /// failed login is replayed.
        /// </summary>
        private Object g_data_in;
        /// <summary>
        /// Receives the login output produced when InicializaServer replays the login.
        /// </summary>
        private Object g_data_out;
        /// <summary>
        /// Error text from the replayed login; it becomes the COMException message when that login
        /// returns 1.
        /// </summary>
        private String g_Txterror;
        /// <summary>
        /// Endpoint last passed to Set_Appserver, reused by InicializaServer to rebuild the
        /// channel.
        /// </summary>
        private String g_servidor;
        private String g_puerto;
        /// <summary>
        /// Appended right after an exception's type name for timeouts and, in some methods,
        /// communication failures. The handlers before BuscarFechaServidor add no separator, so the
        /// type name runs straight into this text.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public KNmPldom()
        {
        }

        /// <summary>
        /// Rebuilds the channel from g_servidor and g_puerto, then replays the stored login. Only a
        /// login result of 1 throws, with the server's error text. ProgramLogin turns communication
        /// and timeout failures into a 0 result, so those let execution continue to the caller's
        /// retry.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Records the endpoint and replaces com with a new channel taken from a ServiceWrapper for
        /// this server and port; InicializaServer calls it again with the stored values.
        /// </summary>
        public void Set_Appserver(String pStServidor, String pStPuerto)
        {
            g_servidor = pStServidor;
            g_puerto = pStPuerto;

            com = new ServiceWrapper<ServiceReference.IKNmPldomWCF>(pStServidor, pStPuerto).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A null reply becomes DBNull.Value, so COM callers receive a null variant. A
        /// FaultException keeps only the server's message. A CommunicationException triggers
        /// InicializaServer and one retry; the retry runs inside the catch block, so a failure
        /// there leaves the method without passing through the other handlers.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object pDataOUT = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (pDataOUT == null)
                    return DBNull.Value;
                else
                    return pDataOUT;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException sCom)
            {
                InicializaServer();
                object pDataOUT = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (pDataOUT == null)
                    return DBNull.Value;
                else
                    return pDataOUT;
            }
            catch (TimeoutException timeProblem)
            {
                throw new COMException(timeProblem.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                // Any other exception is reported as its full type name followed directly by its
                // message, for example System.InvalidCastException followed by the cast error
                // text.
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Normalizes arguments before forwarding: a null CommandText becomes an empty string, and
        /// Params becomes the object array the contract requires. Unlike the other provider calls,
        /// a timeout here also triggers reconnection and one retry.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            // DBNull becomes an empty string so it is wrapped below. For example, Params = DBNull
            // gives P = { "" }, Params = 5 gives P = { 5 }, and an object[] is passed through
            // unchanged.
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] P;
            if ((Params is object[]) && (!(Params is System.DBNull)))
            {
                P = (object[])Params;
            }
            else
            {
                P = new object[1];
                P[0] = Params;
            }
            try
            {
                object pDataOUT = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref P, ref OwnerData);
                // The ref Params the caller gets back is set to an empty string, so changes the
                // service makes to P through its ref parameter are not handed back.
                Params = "";
                return pDataOUT;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException sCom)
            {
                InicializaServer();
                object pDataOUT = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref P, ref OwnerData);
                Params = "";
                return pDataOUT;
            }
            catch (TimeoutException timeProblem)
            {
                InicializaServer();
                object pDataOUT = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref P, ref OwnerData);
                Params = "";
                return pDataOUT;
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull or an object[]. The cast happens before the try, so any other value
        /// escapes as an InvalidCastException rather than a COMException. DBNull is sent as a
        /// one-element array holding an empty string, and a CommunicationException reconnects and
        /// retries once.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] P;
            if (!(Data is System.DBNull))
            {

                P = (object[])Data;
            }
            else
            {
                P = new object[1];
                P[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, P);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException sCom)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, P);
            }
            catch (TimeoutException timeProblem)
            {
                throw new COMException(timeProblem.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Server faults keep their message, and a CommunicationException reconnects through
        /// InicializaServer and retries once. Timeouts are reported with Message.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException sCom)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException timeProblem)
            {
                throw new COMException(timeProblem.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by ref so the service can return a changed value to the caller,
        /// including on the retry.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException sCom)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException timeProblem)
            {
                throw new COMException(timeProblem.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException sCom)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException timeProblem)
            {
                throw new COMException(timeProblem.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// This method has no reconnection path: a CommunicationException is reported with its own
        /// message instead of triggering InicializaServer.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException sCom)
            {
                throw new COMException(sCom.Message);
            }
            catch (TimeoutException timeProblem)
            {
                throw new COMException(timeProblem.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// p_data_in is stored before the cast so InicializaServer can replay it. A value that is
        /// not an object[] makes the cast throw, and the general catch turns that into a
        /// COMException carrying only the message. Communication and timeout failures do not throw:
        /// they return 0, set p_data_out to the boxed integer 0 and put the exception message in
        /// p_txtError, so a 0 result alone does not show the call reached the server.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out String p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                Object[] pDataOUT;
                int i = com.ProgramLogin((Object[])p_data_in, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return i;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException sCom)
            {
                p_data_out = 0;
                p_txtError = sCom.Message;
                return 0;
            }
            catch (TimeoutException timeProblem)
            {
                p_data_out = 0;
                p_txtError = timeProblem.Message;
                return 0;
            }
            catch (Exception exc)
            {
                throw new COMException(exc.Message);
            }
        }

        /// <summary>
        /// DBNull input is sent as a one-element array holding an empty string. Any other value
        /// must be an object[], and because the cast precedes the try, a wrong type escapes as an
        /// InvalidCastException. Communication failures are not retried here; they surface as the
        /// type name plus Message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] P;
            if (pDataIN is DBNull)
            {
                P = new object[1];
                P[0] = "";
            }
            else
            {
                P = (object[])pDataIN;
            }
            try
            {
                object[] pDataOUTaux;
                int i = com.Generic(P, out pDataOUTaux);
                pDataOUT = pDataOUTaux;
                return i;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException sCom)
            {
                throw new COMException(sCom.GetType().FullName + Message);
            }
            catch (TimeoutException timeProblem)
            {
                throw new COMException(timeProblem.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// From here on the handlers put two spaces between the type name and the text. There is no
        /// reconnection: each kind of failure becomes a COMException.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException sCom)
            {
                throw new COMException(sCom.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeProblem)
            {
                throw new COMException(timeProblem.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException sCom)
            {
                throw new COMException(sCom.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeProblem)
            {
                throw new COMException(timeProblem.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// The cast of pArrPrograma sits inside the try, so a non-array argument becomes a
        /// COMException whose text starts with System.InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                Object[] pDataOUTaux;
                com.BuscarPathProgramaArreglo((Object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUTaux);
                pDataOUT = pDataOUTaux;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException sCom)
            {
                throw new COMException(sCom.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeProblem)
            {
                throw new COMException(timeProblem.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }
        
        /// <summary>
        /// The array is forwarded as is, and the service's integer result is returned unchanged.
        /// Failures are reported without reconnecting.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((Object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException sCom)
            {
                throw new COMException(sCom.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeProblem)
            {
                throw new COMException(timeProblem.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((Object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException sCom)
            {
                throw new COMException(sCom.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeProblem)
            {
                throw new COMException(timeProblem.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// The cast is inside the try. A CommunicationException reconnects through InicializaServer
        /// and repeats the call once, and any exception from that repeat propagates as raised.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out String pStError)
        {
            try
            {
                object[] PDataOUT;
                int intError = com.EjecutarSQL((object[])pDataIN, out PDataOUT, out pStError);
                pDataOUT = PDataOUT;
                return intError;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException sCom)
            {
                InicializaServer();
                object[] PDataOUT;
                int intError = com.EjecutarSQL((object[])pDataIN, out PDataOUT, out pStError);
                pDataOUT = PDataOUT;
                return intError;
            }
            catch (TimeoutException timeProblem)
            {
                throw new COMException(timeProblem.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }       

        /// <summary>
        /// A usable channel is closed; a channel in the Faulted state is aborted instead, because
        /// WCF's Close throws on a faulted channel. The cast relies on the channel object also
        /// implementing IClientChannel, as WCF client channels do.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }
    }
}
