/*
 * Lets COM clients call a remote WCF service through one channel, `com`, and turns each failure
 * into a COMException. `Set_Appserver` must run first, because it creates the channel and saves
 * the host and port. `ProgramLogin` saves the login payload, so `InicializaServer` can later
 * rebuild the channel and log in again. `AS_ApplyUpdates`, `AS_GetRecords` and `EjecutarSQL`
 * reconnect and retry once on communication or timeout errors. `AS_DataRequest`,
 * `AS_GetProviderNames` and `AS_GetParams` retry only on communication errors, and `AS_RowRequest`
 * does the same. Exceptions thrown by a retry leave the method as they are, without wrapping.
 * `Dispose` closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using Midas;


namespace RemoteClient
{
    /// <summary>
    /// AutoDual exposes every public member to COM late and early binding, including the IAppServer
    /// methods. COM clients create and find the class through the ProgId and Guid.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), ProgId("KNmDisrfBD.KNmDisrf"), Guid("7D54D31F-10CC-4076-9330-A5A864DE8538")]

    public class ServerProxy : IServerProxy, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// This is null until `Set_Appserver` runs. `InicializaServer` replaces it each time it
        /// reconnects, so callers must not hold on to a reference to it.
        /// </summary>
        private ServiceReference.IRemoteService com;
        /// <summary>
        /// Text put after the exception type name when a communication or timeout error is reported
        /// without a retry. It is not used by the methods that reconnect.
        /// </summary>
        string message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #region Puente de Datos Compartida

        #region IAppserver

        /// <summary>
        /// A null result from the service becomes DBNull.Value, which COM callers get as a Null
        /// variant. A FaultException passes on only its message. A CommunicationException or
        /// TimeoutException rebuilds the channel and repeats the same call with the same arguments.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object objData = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (objData == null)
                    return DBNull.Value;
                return objData;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // This must come before the retry, because it replaces `com` and logs in again on
                // the new channel.
                InicializaServer();
                object objData = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (objData == null)
                    return DBNull.Value;
                return objData;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object objData = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (objData == null)
                    return DBNull.Value;
                return objData;
            }
            catch (System.Exception ex)
            {
                // The type name and message are joined with no separator. For example, an
                // InvalidCastException gives "System.InvalidCastException" followed at once by its
                // message text.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Turns COM-style input into the object[] the service expects before calling it. An array
        /// passes through unchanged. A scalar such as 5 becomes {5}, and DBNull becomes {""}. A
        /// null CommandText becomes "".
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText,
         ref object Params, ref object OwnerData)
        {
            //Adicionar DBNULL Y ""
            if (CommandText == null)
                CommandText = "";
            // A Null variant is replaced by an empty string first, so it ends up wrapped as a
            // one-element array holding "".
            if (Params is DBNull)
                Params = "";
            object[] arrParmetro;
            if (Params is object[] && !(Params is DBNull))
                arrParmetro = (object[])Params;
            else
            {
                arrParmetro = new object[1];
                arrParmetro[0] = Params;
            }
            try
            {
                // After the call, Params is always set to "". Whatever the service wrote back into
                // arrParmetro therefore never reaches the COM caller.
                object retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParmetro, ref OwnerData);
                Params = "";
                return retorno;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParmetro, ref OwnerData);
                Params = "";
                return retorno;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParmetro, ref OwnerData);
                Params = "";
                return retorno;
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }


        }

        /// <summary>
        /// The cast runs outside the try block. A Data value that is neither DBNull nor an object[]
        /// throws InvalidCastException directly, not a COMException. DBNull is sent as {""}.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] datos;
            if (!(Data is DBNull))
                datos = (object[])Data;
            else
            {
                datos = new object[1];
                datos[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, datos);

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Only communication errors are retried here. A timeout below is reported through
                // the `message` text.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, datos);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same pattern as `AS_DataRequest`: it reconnects and retries on a CommunicationException,
        /// and a timeout becomes a COMException built from the type name and `message`.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData goes to the service by ref, and any value it writes back reaches the COM
        /// caller, including on the retried call.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row is passed through as is, with no array normalization. Retries happen only on
        /// communication errors.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Never retries. A communication error becomes a COMException carrying only its own
        /// message, and a timeout uses the `message` text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        //relogin
        object g_data_in;

        /// <summary>
        /// Receives the output of a replayed login. Nothing reads it afterwards.
        /// </summary>
        object g_data_out;
        /// <summary>
        /// Error text from a replayed login. It is used as the COMException message when
        /// `InicializaServer` gets a return value of 1.
        /// </summary>
        string g_Txterror;

        /// <summary>
        /// Saved by `Set_Appserver` so that `InicializaServer` can rebuild the channel for the same
        /// endpoint.
        /// </summary>
        string g_host, g_port;

        /// <summary>
        /// The payload is saved in `g_data_in` before the call, so a failed login still replaces
        /// the data used by later relogins. Communication and timeout errors do not throw. They
        /// return 0, set p_data_out to a boxed 0, and put the exception message in p_txtError.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                Object[] p_data = (Object[])p_data_in;
                object[] psalida;
                int retorno = com.ProgramLogin(p_data, out psalida, out p_txtError);
                p_data_out = psalida;
                return retorno;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the channel from the saved host and port, then replays the last login payload.
        /// It throws only when the login returns 1. Any other value lets the caller go on to its
        /// retry, including the 0 returned after a swallowed communication error.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        #endregion

        /// <summary>
        /// DBNull input becomes {""}, and any other value is cast to object[] outside the try
        /// block. Communication and timeout errors are not retried. Each gives the exception type
        /// name followed by `message`.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] arr;
            if (pDataIN is DBNull)
            {
                arr = new object[1];
                arr[0] = "";
            }
            else
                arr = (object[])pDataIN;
            try
            {
                object[] psalida;
                int iRetorno = com.Generic(arr, out psalida);
                pDataOUT = psalida;
                return iRetorno;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// From here on, type names and messages in COMExceptions are separated by two spaces. None
        /// of these methods reconnect.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }


        /// <summary>
        /// Plain forwarding call with no reconnect. Errors are wrapped as in `BuscarFechaServidor`.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// pArrPrograma must be an object[]. The cast is inside the try block, so a wrong type
        /// becomes a COMException that contains "System.InvalidCastException".
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {

            try
            {

                Object[] arrPrograma = (Object[])pArrPrograma;
                object[] psalida;
                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out psalida);
                pDataOUT = psalida;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The input must be an object[]. The service's int result is returned unchanged.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                Object[] arrDatosIN = (Object[])pDataIN;
                return com.GenerarRMT(arrDatosIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The input must be an object[]. There is no retry, so a broken channel stays broken until
        /// `Set_Appserver` or a reconnecting method runs.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                Object[] arrDatosIN = (Object[])pDataIN;
                com.AsignaEmpresa(arrDatosIN);

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The cast and call are repeated inside each retry block, because `arr` is scoped to the
        /// try block. pStError and pDataOUT come from whichever call completes.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] arr = (object[])pDataIN;
                object[] psalida;
                int iRetorno = com.EjecutarSQL(arr, out psalida, out pStError);
                pDataOUT = psalida;
                return iRetorno;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Same reconnect order as the AS_ methods: first `InicializaServer`, then one more
                // call on the new channel.
                InicializaServer();
                object[] arr = (object[])pDataIN;
                object[] psalida;
                int iRetorno = com.EjecutarSQL(arr, out psalida, out pStError);
                pDataOUT = psalida;
                return iRetorno;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object[] arr = (object[])pDataIN;
                object[] psalida;
                int iRetorno = com.EjecutarSQL(arr, out psalida, out pStError);
                pDataOUT = psalida;
                return iRetorno;
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }
        #endregion

        #region Metodos y Propiedades propias a la Clase Adicional
        /// <summary>
        /// Leaves `com` null. Any forwarding call made before `Set_Appserver` fails, and is then
        /// wrapped or retried according to that method's catch blocks.
        /// </summary>
        public ServerProxy()
        {

        }

        /// <summary>
        /// `ServiceWrapper` builds the typed channel for host and port, and `com` takes its
        /// Channel. `InicializaServer` calls this method again with the saved values when it
        /// reconnects.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {

            g_host = host;
            g_port = port;
            var factory = new KactusDiscovery.ServiceWrapper<ServiceReference.IRemoteService>(host, port);
            com = factory.Channel;

        }

        /// <summary>
        /// A faulted WCF channel must be aborted, because Close would throw on it. A healthy
        /// channel is closed normally. Nothing happens if no channel was ever created.
        /// </summary>
        public void Dispose()
        {
            if (null != com)
            {
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                    ((System.ServiceModel.IClientChannel)com).Abort();
                else
                    ((System.ServiceModel.IClientChannel)com).Close();
            }

        }
        #endregion
    }

    /// <summary>
    /// COM contract for the methods that are not part of IAppServer. It has its own Guid, separate
    /// from the class Guid, so COM clients can query for it independently.
    /// </summary>
    [ComVisible(true)]
    [Guid("C31828FB-0317-4F5E-BF2C-78622BACB4D1")]
    public interface IServerProxy
    {
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    }
}
