/*
 * Exposes a session-based WCF service to COM clients. Each remote call forwards its arguments to
 * the channel held in com, turning DBNull and plain objects into the object arrays the contract
 * expects where needed, and rethrows failures as COMException. Set_Appserver must run first to
 * create the channel. ProgramLogin must run next; its input is kept so InicializaServer can
 * rebuild the channel and log in again after a transport failure. Some calls retry once after that
 * reconnect, others report the fixed inactivity text, and the update and SQL calls are not resent
 * after a timeout.
 */
using KactusDiscovery;
using AppServerClient.ServiceReference;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
namespace AppServerClient
{
    /// <summary>
    /// COM sees this class under the given CLSID and ProgID, and AutoDual generates a dual class
    /// interface, so COM clients can call its public members both early-bound and late-bound.
    /// </summary>
    [ComVisibleAttribute(true), ClassInterfaceAttribute(ClassInterfaceType.AutoDual)]
    [GuidAttribute("DC1822F0-B0AB-49B9-B2D1-56A0332939A8"), ProgIdAttribute("KNmGopsiBD.KNmGopsi")]
    public class AppServerProxy : IAppServerProxy, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs; a call made before that throws a NullReferenceException
        /// inside the try, which the general catch wraps as a COMException. It is replaced on every
        /// reconnect.
        /// </summary>
        IAppServerService com;
        /// <summary>
        /// Appended to the exception type name when a call is reported as expired instead of being
        /// retried.
        /// </summary>
        string InactivityMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Last login input, replayed by InicializaServer; ProgramLogin stores it before casting,
        /// so even an input that fails the cast is kept.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// These receive the output and error text of the replayed login; only g_Txterror is read,
        /// to build the exception when that login fails.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint from the last Set_Appserver call, reused whenever the channel is rebuilt.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// Sends a change set to the server and returns its result; a transport failure reconnects
        /// and resends it once.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, which COM interop marshals as a Null variant
                // rather than an Empty one.
                if (result == null)
                {
                    return DBNull.Value;
                }
                return result;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so its catch must stay
                // first; server-side faults pass on their message only and never trigger a
                // reconnect.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                Object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // The retried result gets the same null-to-DBNull mapping as the first attempt.
                if (result == null)
                {
                    return DBNull.Value;
                }
                return result;
            }
            catch (TimeoutException ex)
            {
                // The server may have applied the delta before the timeout, so it is not sent
                // again: the session is rebuilt and the timeout reported.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                // Any other exception's full type name is joined to its message with no separator.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Fetches records; unlike the other calls, it retries once after a timeout as well as
        /// after a transport failure.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            // Params is normalised to an object array for the contract: DBNull becomes an empty
            // string, and any non-array value is wrapped. For example, DBNull gives {""}, 5 gives
            // {5}, and {1, 2} is passed unchanged.
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] arrParams;
            if (Params is object[] && !(Params is DBNull))
            {
                arrParams = (object[])Params;
            }
            else
            {
                arrParams = new object[] { Params };
            }
            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                // The caller's Params is handed back as an empty string, whatever the server
                // returned in arrParams.
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                Object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                Object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arrParams;
            // Data other than DBNull must already be an object array; this cast sits outside the
            // try, so any other value throws an InvalidCastException that the catch blocks do not
            // wrap.
            if (!(Data is DBNull))
            {
                arrParams = (object[])Data;
            }
            else
            {
                // DBNull is sent as a one-element array holding an empty string.
                arrParams = new object[] { "" };
            }
            try
            {
                return com.AS_DataRequest(ProviderName, arrParams);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                // Retried once after reconnecting, whereas a timeout is reported without
                // reconnecting.
                return com.AS_DataRequest(ProviderName, arrParams);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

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
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData is passed by reference, so any value the server sends back reaches the
                // COM caller.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row is sent as the plain object it arrived as, with no array conversion.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Runs a command without ever reconnecting: transport failures are reported with their
        /// message only, and the command is not resent.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // Params and OwnerData pass straight through by reference, not converted to an
                // array as in AS_GetRecords.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }


        #region "LOGIN"

        /// <summary>
        /// Logs in on the current channel and returns the server's status; InicializaServer treats
        /// a status of 1 as failure.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                // An input that is not an object array throws InvalidCastException, which the last
                // catch turns into a COMException carrying only the message.
                object[] arrParams = (object[])p_data_in;
                object[] d_out;
                int result = com.ProgramLogin(arrParams, out d_out, out p_txtError);
                p_data_out = d_out;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Transport failures are returned as values here, not thrown, so a login attempted
                // during InicializaServer does not trigger another reconnect. They return 1, a
                // failed login, with the error text.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }
        #endregion

        #region "CUSTOM CALLS" 


        /// <summary>
        /// Transport failures and timeouts are both reported here with the inactivity text, and no
        /// reconnect is attempted.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {

            object[] arrParams;
            // DBNull is sent as {""}; any other value must be an object array, and since this cast
            // sits outside the try, a wrong type escapes unwrapped.
            if (pDataIN is DBNull)
            {
                arrParams = new object[] { "" };
            }
            else
            {
                arrParams = (object[])pDataIN;
            }

            try
            {
                object[] d_out;
                int result = com.Generic(arrParams, out d_out);
                // The server's array is returned as a plain object, so COM receives it as a
                // variant array.
                pDataOUT = d_out;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// From here on, messages put two spaces between the type name and the text, and only
        /// EjecutarSQL reconnects.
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
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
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
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // This cast is inside the try, so a non-array input ends up as a COMException
                // through the last catch.
                object[] arrPrograma = (object[])pArrPrograma;
                object[] d_out;
                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out d_out);
                pDataOUT = d_out;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Same cast rule: non-array input becomes a wrapped InvalidCastException.
                object[] arrHistorial = (object[])pDataIN;
                return com.GenerarRMT(arrHistorial);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] arrHistorial = (object[])pDataIN;
                com.AsignaEmpresa(arrHistorial);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Runs a statement on the server and returns its status, output array and error text.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] arrParams = (object[])pDataIN;
                object[] d_out;
                int result = com.EjecutarSQL(arrParams, out d_out, out pStError);
                pDataOUT = d_out;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // A lost connection reconnects and re-runs the statement once.
                InicializaServer();
                // The input is cast again because the variable from the try block is out of scope
                // in this catch.
                object[] arrParams = (object[])pDataIN;
                object[] d_out;
                int result = com.EjecutarSQL(arrParams, out d_out, out pStError);
                pDataOUT = d_out;
                return result;

            }
            catch (TimeoutException ex)
            {
                // The statement may have run before the timeout, so it is not run again.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Rebuilds the channel and logs in again with the last login input. Used by the catch
        /// blocks that retry once, and by those whose call may already have run. If the retried
        /// call fails again, its exception is not caught here and reaches the COM caller unwrapped.
        /// </summary>
        private void InicializaServer()
        {
            // The channel is rebuilt first, so the login below goes over the new session.
            Set_Appserver(g_host, g_port);
            // Only a status of 1 counts as failure. Transport errors inside ProgramLogin also
            // return 1, so they end here as a COMException with their message.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Stores the endpoint and opens a new channel to it.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // Aborts the previous channel and replaces it. Every operation goes through this
            // field, so this must run before any other call.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // The contract requires a session, so the new channel starts with no login;
            // ProgramLogin must follow, whether called by the client or by InicializaServer.
            com = new ServiceWrapper<IAppServerService>(host, port).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Ends the channel if one was ever created.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // Closing a faulted WCF channel throws, so a faulted channel is aborted instead.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }
    }
}
