/*
 * Exposes a WCF app-server service to COM clients by forwarding the Midas-style AS_ calls and a
 * set of extra operations to a single service channel held in a field. Set_Appserver must run
 * first to build that channel, and ProgramLogin keeps its input so the session can be rebuilt
 * later. If a call fails with a CommunicationException, AS_ApplyUpdates, AS_GetRecords,
 * AS_DataRequest, AS_GetProviderNames, AS_GetParams, AS_RowRequest and EjecutarSQL reconnect
 * through InicializaServer and retry once, while the other methods only report it. Every method
 * turns a service fault into a COMException carrying the fault's message. Dispose closes or aborts
 * the channel.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using System.ServiceModel;

namespace AppServerBridge
{
    /// <summary>
    /// COM contract for the operations outside the Midas interface. Arguments are typed object so
    /// that COM callers can pass variants, and the implementation casts them to object[] before
    /// sending them to the service.
    /// </summary>
    [Guid("83C1BE84-6BD2-4DD9-A12E-C83683E662BD")]
    [ComVisible(true)]
    public interface IAppServerClient
    {
     
       /// <summary>
       /// Must be called before any other method, because it creates the channel they all use.
       /// Calling it again replaces the channel.
       /// </summary>
       void Set_Appserver(string host, string port);
       /// <summary>
       /// A return of 1 means the login failed. InicializaServer relies on that value when it logs
       /// in again after a reconnect.
       /// </summary>
       int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
       int Generic(object pDataIN, out object pDataOUT);
       DateTime BuscarFechaServidor();
       void ActualizarSalidas(string pStCodProg);
       void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT); 
       int GenerarRMT(object pDataIN);
       void AsignaEmpresa(object pDataIN);
       int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);         
    }

    /// <summary>
    /// Also implements Midas.IAppServer, so COM clients that expect that interface can use it as
    /// well as IAppServerClient.
    /// </summary>
    [Guid("F036CB52-4620-4072-8A4A-A467947966A2")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [ProgId("AppServerBridge.AppServerClient")]
    public class AppServerClient : Midas.IAppServer, IDisposable, IAppServerClient
    {
        /// <summary>
        /// The current service channel. It is cast to IClientChannel for Abort and Close, so it
        /// must be a real WCF channel and not a plain implementation of the interface.
        /// </summary>
        private ServiceReference.IAppServerService com;
        /// <summary>
        /// Holds the login input from the last ProgramLogin, so that InicializaServer can replay it
        /// after a reconnect. Until ProgramLogin has run, it is null.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Host and port from the last Set_Appserver, reused by InicializaServer to build a fresh
        /// channel.
        /// </summary>
        private string g_host;
        private string g_port;
        /// <summary>
        /// Inactivity notice that is appended to the exception type name. Some methods put two
        /// spaces between them and others put nothing, so the COM caller may see the two run
        /// together.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public AppServerClient()
        {
        }

        /// <summary>
        /// Rebuilds the channel from the saved host and port, then logs in again with the saved
        /// input. Only a login result of 1 throws here. A communication failure or timeout inside
        /// ProgramLogin returns 0, so the caller's retry goes ahead and fails on its own.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);

            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// A null result is replaced with DBNull.Value, which COM interop passes to the caller as a
        /// Null variant.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object pDataOut = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                
                if (pDataOut == null)
                {
                    return DBNull.Value;
                }

                return pDataOut;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                //Falla controlada
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects, then retries once. This retry sits inside a catch clause, so an
                // exception it throws is not caught by the clauses below and reaches the caller as
                // its original type, not as a COMException.
                InicializaServer();

                object pDataOut = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                
                if (pDataOut == null)
                {
                    return DBNull.Value;
                }

                return pDataOut;
            }
            catch (TimeoutException ex)
            {
                // A timeout is not retried: the server may have applied the delta already.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalizes the COM arguments before calling the service. A null CommandText becomes an
        /// empty string. A DBNull Params becomes an empty string and is wrapped, so it arrives as a
        /// one-element array holding an empty string. An object[] is passed through unchanged, and
        /// any other value is wrapped, so 5 becomes a one-element array holding 5.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }

            if (Params is DBNull)
            {
                Params = "";
            }

            object[] pParams;

            if (Params is object[] && !(Params is DBNull))
            {
                pParams = (object[])Params;
            }
            else
            {
                pParams = new object[1];
                pParams[0] = Params;
            }

            try
            {
                // The array the service hands back through pParams is not copied back. Params is
                // set to an empty string instead, so that is what the caller receives.
                object pDataOut = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pParams, ref OwnerData);

                Params = "";

                return pDataOut;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                //Falla controlada
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                object pDataOut = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pParams, ref OwnerData);
               
                Params = "";

                return pDataOut;
            }
            catch (TimeoutException)
            {
                // Unlike the other AS_ methods, a timeout here also triggers a reconnect and one
                // retry, with the same uncaught-retry behavior as the CommunicationException
                // clause above.
                InicializaServer();

                object pDataOut = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pParams, ref OwnerData);
               
                Params = "";

                return pDataOut;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Data is cast before the try block. A value that is neither DBNull nor object[] therefore
        /// throws InvalidCastException straight to the caller, not a COMException, and a null Data
        /// is sent to the service as null.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] pData;

            if (!(Data is DBNull))
            {
                pData = (object[])Data;
            }
            else
            {
                pData = new object[1];
                // A DBNull request is sent as a one-element array holding an empty string, never
                // as an empty array.
                pData[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, pData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                //Falla controlada
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, pData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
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
            catch (System.ServiceModel.FaultException ex)
            {
                //Falla controlada
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and retries once. An exception from the retry propagates unconverted.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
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
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                //Falla controlada
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The OwnerData reference is passed to both the first attempt and the retry, so
                // the caller sees whatever value the last successful call wrote back.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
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
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                //Falla controlada
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Same single reconnect-and-retry as the other read calls.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the read calls, AS_Execute never reconnects. A CommunicationException is reported
        /// with only its own message and the command is not sent again.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                //Falla controlada
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Host and port are saved before the channel is built, so a later reconnect uses them even
        /// if building the channel throws.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            if (com != null)
            {
                // The channel being replaced is released, so reconnects do not pile up channels.
                ((IClientChannel)com).Abort();
            }
            // The channel is obtained from ServiceWrapper for the given host and port and replaces
            // any previous one.
            com = new ServiceWrapper<ServiceReference.IAppServerService>(host, port).Channel;
        }

        /// <summary>
        /// The input is saved before the cast, so it is kept for reconnects even when the cast or
        /// the login fails. A non-array input throws InvalidCastException inside the try block,
        /// which the last catch clause turns into a COMException carrying only that exception's
        /// message.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] pDataIn = (object[])p_data_in;
                object[] pDataOut;
                int ret = com.ProgramLogin(pDataIn, out pDataOut, out p_txtError);
                p_data_out = pDataOut;
                return ret;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                //Falla controlada
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                // Communication failures and timeouts are reported through the out values instead
                // of being thrown: p_data_out holds a boxed 0, p_txtError holds the exception
                // message, and the method returns 0.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// DBNull input is sent as a one-element array holding an empty string. The cast on the
        /// else branch runs outside the try block, so a non-array argument throws
        /// InvalidCastException straight to the caller.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pIN;

            if (pDataIN is DBNull)
            {
                pIN = new object[1];
                pIN[0] = "";
            }
            else
            {
                pIN = (object[])pDataIN;
            }

            try
            {
                object[] pOut;
                int ret = com.Generic(pIN, out pOut);
                pDataOUT = pOut;
                return ret;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                //Falla controlada
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Generic does not reconnect. Communication failures and timeouts both produce the
                // inactivity message.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the server's date. No reconnect is tried. Every error is reported as the
        /// exception type name, two spaces, and a message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                //Falla controlada
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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
                // ActualizarSalidas is a one-way update with no result, and a lost connection is
                // reported rather than retried.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                //Falla controlada
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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
                // Because the cast is inside the try block, a non-array argument surfaces as a
                // COMException through the last catch clause.
                object[] pArrProg = (object[])pArrPrograma;
                object[] pOut;
                com.BuscarPathProgramaArreglo(pArrProg, pStParams, pStTipUsua, pStCodUsua, out pOut);
                pDataOUT = pOut;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                //Falla controlada
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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
                // Casts and forwards the input unchanged and returns the service's integer result.
                // There is no retry on communication failure.
                object[] pIn = (object[])pDataIN;
                return com.GenerarRMT(pIn);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                //Falla controlada
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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
                // Forwarded without a retry, like the other non-Midas operations except
                // EjecutarSQL.
                object[] pIn = (object[])pDataIN;
                com.AsignaEmpresa(pIn);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                //Falla controlada
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The only extra operation that reconnects and retries once after a
        /// CommunicationException. Timeouts are not retried.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pIn = (object[])pDataIN;
                object[] pOut;
                int iOut = com.EjecutarSQL(pIn, out pOut, out pStError);
                pDataOUT = pOut;
                return iOut;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                //Falla controlada
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                // The input is cast again here because pIn and pOut from the try block are out of
                // scope in the catch clause.
                object[] pIn = (object[])pDataIN;
                object[] pOut;
                int iOut = com.EjecutarSQL(pIn, out pOut, out pStError);
                pDataOUT = pOut;
                return iOut;
            }
            catch (TimeoutException ex)
            {
                // A timeout is not retried: the server may have run the SQL already.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted channel is aborted because calling Close on a faulted WCF channel throws,
        /// while a channel in any other state is closed normally. The field is not cleared
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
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
