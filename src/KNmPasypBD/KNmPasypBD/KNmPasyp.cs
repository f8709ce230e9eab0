/*
 * Exposes a COM-visible object that forwards every call of the IKNmPasyp and Midas.IAppServer
 * interfaces to a WCF service channel, converting COM variants into the object arrays the service
 * contract expects. Set_Appserver must run first, because it builds the channel and records host
 * and port. ProgramLogin records the login input. InicializaServer replays both to rebuild a
 * session after a connection failure. Some methods reconnect once and repeat the call on
 * communication or timeout errors; otherwise errors and all service faults are rethrown as
 * COMException so COM callers receive an error HRESULT. Dispose closes or aborts the channel.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KNmPasypBD.ServiceReference;
using KactusDiscovery;

namespace KNmPasypBD
{
    /// <summary>
    /// COM contract with a fixed GUID. Array parameters are typed as object so COM clients can pass
    /// variant arrays, which the class casts to object[] before calling the service.
    /// </summary>
    [Guid("8AB9531A-3A62-48B3-B9C7-8C61AB6FF0BE")]
    [ComVisible(true)]
    public interface IKNmPasyp
    {
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);
    }

    /// <summary>
    /// The fixed GUID and ProgId let COM clients create the object by name. AutoDual builds a dual
    /// class interface whose layout follows member order, so reordering or inserting public members
    /// changes it for early-bound clients.
    /// </summary>
    [Guid("A243BF42-2CF5-489C-8971-3F6A1FACC1CB")]
    [ProgId("KNmPasypBD.KNmPasyp")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class KNmPasyp:IKNmPasyp, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Appended after the exception type name in place of the exception's own text when a
        /// timeout, and in some methods a communication failure, is reported to the caller.
        /// </summary>
        private const string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Channel proxy created by Set_Appserver and used by every method, so all service calls
        /// fail until Set_Appserver has run.
        /// </summary>
        private ServiceReference.IKNmPasypWCF com;
        /// <summary>
        /// Last login input, stored by ProgramLogin so InicializaServer can log in again with the
        /// same data on a new channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the output of the replayed login in InicializaServer; it is not passed back to
        /// any caller.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text from the replayed login, used as the COMException message when that login
        /// returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Host and port remembered from Set_Appserver so a reconnect targets the same endpoint.
        /// </summary>
        private string g_host;
        private string g_port;

        public KNmPasyp()
        {
        }

        /// <summary>
        /// Rebuilds the channel from the stored host and port and repeats the last login, raising a
        /// COMException when the login returns 1. ProgramLogin returns 0 instead of throwing on
        /// communication or timeout errors, so a second connection failure shows up on the call
        /// that follows.
        /// </summary>
        private void InicializaServer() 
        {
            Set_Appserver(g_host,g_port);
            
            if (ProgramLogin(g_data_in,out g_data_out,out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }

        }
        /// <summary>
        /// Each call creates a new channel, and under the contract's SessionMode.Required each
        /// channel is a separate session, which is why the reconnect paths log in again after
        /// calling this.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;

            com = new ServiceWrapper<ServiceReference.IKNmPasypWCF>(host, port).Channel;
        }

        /// <summary>
        /// A null service result is turned into DBNull.Value so COM receives a Null variant rather
        /// than an Empty one.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {

                object o = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (o == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return o;
                }

            }
            catch (FaultException vE)
            {
                // FaultException derives from CommunicationException, so this clause must stay
                // first, or server faults would trigger a reconnect and retry instead of being
                // reported.
                throw new COMException(vE.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and repeats the call once. An exception from this second attempt
                // leaves the method unwrapped, because sibling catch clauses do not cover code
                // inside a catch block.
                InicializaServer();

                object o = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (o == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return o;
                }
            }
            catch (TimeoutException)
            {
                // Timeouts follow the same reconnect-and-retry path as communication failures
                // here.
                InicializaServer();

                object o = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (o == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return o;
                }
            }
            catch (Exception vE)
            {
                // The type name and message are joined with no separator, so the text reads as one
                // run-on string.
                throw new COMException(vE.GetType().FullName + vE.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // Replaces a null command text with an empty string, so the contract never receives a
            // null CommandText.
            if (CommandText == null)
            {
                CommandText = "";
            }

            if (Params is System.DBNull)
            {
                Params = "";
            }

            // Params is normalized to object[] for the contract. DBNull first becomes "" and is
            // then wrapped as [""]; a scalar such as 5 becomes [5]; an existing array is passed
            // through unchanged.
            object[] appParams;

            if (Params is object[] && !(Params is System.DBNull))
            {
                appParams = (object[])Params;
            }
            else
            {
                appParams = new object[1];
                appParams[0] = Params;
            }
            try
            {
                object o = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref appParams, ref OwnerData);
                // Params is reset to "" after every successful call, so the caller never receives
                // the array the service returns by ref in appParams.
                Params = "";
                return o;
            }
            catch (FaultException vE)
            {
                throw new COMException(vE.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The retry reuses appParams as built before the first attempt.
                InicializaServer();

                object o = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref appParams, ref OwnerData);
                Params = "";
                return o;
            }
            catch (TimeoutException)
            {
                InicializaServer();

                object o = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref appParams, ref OwnerData);
                Params = "";
                return o;
            }
            catch (Exception vE)
            {
                throw new COMException(vE.GetType().FullName + vE.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            // Data that is not DBNull must already be an object array. The cast sits outside the
            // try, so a scalar raises InvalidCastException directly rather than a COMException.
            object[] appData;
            if (!(Data is System.DBNull))
            {
                appData = (object[])Data;
            }
            else
            {
                appData = new object[1];
                // DBNull becomes the one-element array [""], matching how Generic treats empty
                // input.
                appData[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, appData);
            }
            catch (FaultException vE)
            {
                throw new COMException(vE.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Communication failures are retried once after reconnecting. Timeouts in this
                // method are reported with Message instead of being retried.
                InicializaServer();

                return com.AS_DataRequest(ProviderName, appData);
            }
            catch (TimeoutException vE)
            {
                throw new COMException(vE.GetType().FullName + Message);
            }
            catch (Exception vE)
            {
                throw new COMException(vE.GetType().FullName + vE.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException vE)
            {
                throw new COMException(vE.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Same single reconnect-and-retry as AS_DataRequest; the repeated call is not
                // protected by the other catch clauses.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException vE)
            {
                throw new COMException(vE.GetType().FullName + Message);
            }
            catch (Exception vE)
            {
                throw new COMException(vE.GetType().FullName + vE.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException vE)
            {
                throw new COMException(vE.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();

                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException vE)
            {
                // The type name is followed directly by Message, with no separator, as in the
                // other AS_ timeouts.
                throw new COMException(vE.GetType().FullName + Message);
            }
            catch (Exception vE)
            {
                throw new COMException(vE.GetType().FullName + vE.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException vE)
            {
                throw new COMException(vE.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException vE)
            {
                throw new COMException(vE.GetType().FullName + Message);
            }
            catch (Exception vE)
            {
                throw new COMException(vE.GetType().FullName + vE.Message);
            }
        }

        /// <summary>
        /// Unlike the other AS_ methods with recovery, communication failures here are not retried;
        /// they are reported with the exception's own message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException vE)
            {
                throw new COMException(vE.Message);
            }
            catch (System.ServiceModel.CommunicationException vE)
            {
                throw new COMException(vE.Message);
            }
            catch (TimeoutException vE)
            {
                throw new COMException(vE.GetType().FullName + Message);
            }
            catch (Exception vE)
            {
                throw new COMException(vE.GetType().FullName + vE.Message);
            }
        }

        /// <summary>
        /// The input is stored before the call so a later reconnect can replay it. On communication
        /// or timeout failure this method does not throw: it returns 0, sets p_data_out to the
        /// boxed integer 0 and p_txtError to the exception text.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] pData_out;
                // A non-array p_data_in fails this cast, and the final clause reports it as a
                // COMException carrying only the message.
                int ret_int = com.ProgramLogin((object[])p_data_in, out pData_out, out p_txtError);
                p_data_out = pData_out;
                return ret_int;
            }
            catch (FaultException vE)
            {
                throw new COMException(vE.Message);
            }
            catch (System.ServiceModel.CommunicationException vE)
            {
                p_data_out = 0;
                p_txtError = vE.Message;
                return 0;
            }
            catch (TimeoutException vE)
            {
                p_data_out = 0;
                p_txtError = vE.Message;
                return 0;
            }
            catch (Exception vE)
            {
                throw new COMException(vE.Message);
            }
        }

        /// <summary>
        /// DBNull input becomes [""]. Any other value must be an object array, and it is cast
        /// before the try. Communication errors and timeouts are both reported with Message and are
        /// never retried.
        /// </summary>
        public int Generic(Object pDataIN, out Object pDataOUT)
        {

            object[] appData;

            if (pDataIN is System.DBNull)
            {
                appData = new object[1];
                appData[0] = "";
            }
            else
            {
                appData = (object[])pDataIN;
            }

            try
            {
                object[] pData_out;
                int ret_int = com.Generic(appData, out pData_out);
                pDataOUT = pData_out;
                return ret_int;
            }
            catch (FaultException vE)
            {
                throw new COMException(vE.Message);
            }
            catch (System.ServiceModel.CommunicationException vE)
            {
                throw new COMException(vE.GetType().FullName + Message);
            }
            catch (TimeoutException vE)
            {
                throw new COMException(vE.GetType().FullName + Message);
            }
            catch (Exception vE)
            {
                throw new COMException(vE.GetType().FullName + vE.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException vE)
            {
                throw new COMException(vE.Message);
            }
            catch (System.ServiceModel.CommunicationException vE)
            {
                // Methods from here on join the type name and text with two spaces, unlike the AS_
                // methods.
                throw new COMException(vE.GetType().FullName  + "  " + Message);
            }
            catch (TimeoutException vE)
            {
                throw new COMException(vE.GetType().FullName + "  " + Message);
            }
            catch (Exception vE)
            {
                throw new COMException(vE.GetType().FullName + "  " + vE.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException vE)
            {
                throw new COMException(vE.Message);
            }
            catch (System.ServiceModel.CommunicationException vE)
            {
                throw new COMException(vE.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException vE)
            {
                throw new COMException(vE.GetType().FullName + "  " + Message);
            }
            catch (Exception vE)
            {
                throw new COMException(vE.GetType().FullName + "  " + vE.Message);
            }
        }

        /// <summary>
        /// pArrPrograma must be an object array, and the service's result array is returned through
        /// pDataOUT as a variant.
        /// </summary>
        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT)
        {
            try
            {
                object[] pData_out;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pData_out);
                pDataOUT = pData_out;

            }
            catch (FaultException vE)
            {
                throw new COMException(vE.Message);
            }
            catch (System.ServiceModel.CommunicationException vE)
            {
                throw new COMException(vE.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException vE)
            {
                throw new COMException(vE.GetType().FullName + "  " + Message);
            }
            catch (Exception vE)
            {
                throw new COMException(vE.GetType().FullName + "  " + vE.Message);
            }
        }

        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                // Returns the service's integer result unchanged. A non-array pDataIN is reported
                // through the last clause.
                return com.GenerarRMT((object[])pDataIN);

            }
            catch (FaultException vE)
            {
                throw new COMException(vE.Message);
            }
            catch (System.ServiceModel.CommunicationException vE)
            {
                throw new COMException(vE.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException vE)
            {
                throw new COMException(vE.GetType().FullName + "  " + Message);
            }
            catch (Exception vE)
            {
                throw new COMException(vE.GetType().FullName + "  " + vE.Message);
            }
        }

        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                // No result is returned, so a COMException is the only sign of failure.
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException vE)
            {
                throw new COMException(vE.Message);
            }
            catch (System.ServiceModel.CommunicationException vE)
            {
                throw new COMException(vE.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException vE)
            {
                throw new COMException(vE.GetType().FullName + "  " + Message);
            }
            catch (Exception vE)
            {
                throw new COMException(vE.GetType().FullName + "  " + vE.Message);
            }
        }

        /// <summary>
        /// Unlike the other non-AS_ methods, this one reconnects and retries once on communication
        /// or timeout failure. pDataIN is cast again on each attempt.
        /// </summary>
        public int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError)
        {
            
            try
            {
                object[] pData_out; 
                int ret_int = com.EjecutarSQL((object[])pDataIN, out pData_out, out pStError);
                pDataOUT = pData_out;
                return ret_int;
            }
            catch (FaultException vE)
            {
                throw new COMException(vE.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The retry runs after InicializaServer has replayed the stored login. If no login
                // was stored, g_data_in is null and the replayed login receives null input.
                InicializaServer();

                object[] pData_out; 
                int ret_int = com.EjecutarSQL((object[])pDataIN, out pData_out, out pStError);
                pDataOUT = pData_out;
                return ret_int;
            }
            catch (TimeoutException)
            {
                InicializaServer();

                object[] pData_out; 
                int ret_int = com.EjecutarSQL((object[])pDataIN, out pData_out, out pStError);
                pDataOUT = pData_out;
                return ret_int;
            }
            catch (Exception vE)
            {
                throw new COMException(vE.GetType().FullName + "  " + vE.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Close on a faulted channel would throw, so a faulted channel is aborted instead. The
        /// cast to IClientChannel relies on the proxy from ServiceWrapper implementing that
        /// interface.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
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
