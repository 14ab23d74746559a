/*
 * A COM-visible client passes calls from COM callers to a sessionful WCF service over the channel
 * held in com. The calls are the Midas IAppServer provider calls plus the application operations
 * in IKAcPaesc. Set_Appserver must run first to store host and port and open the channel.
 * ProgramLogin keeps its input, so InicializaServer can later rebuild the channel and log in again
 * with the same data. Each method turns COM values (DBNull, single values) into the object[]
 * shapes the contract needs and maps WCF exceptions to COMException, with some methods
 * reconnecting and retrying once.
 */
using Midas;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;



namespace KAcPaescBD
{
    /// <summary>
    /// COM-facing contract for the application operations. Its signatures take plain Object where
    /// the WCF contract takes object[], so each implementation casts or wraps the variant it
    /// receives.
    /// </summary>
    [ComVisible(true)]
    [Guid("CEAEC386-4760-4B29-A58E-F450B6692BB0")]
    public interface IKAcPaesc
    {
        void Set_Appserver(string host, string port);
        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);
        int Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);
    }

    /// <summary>
    /// AutoDual exposes this class's members to COM clients through dual dispatch. Besides
    /// IKAcPaesc, it also serves the Midas IAppServer calls on the same WCF channel.
    /// </summary>
    [ComVisible(true),
    ClassInterface(ClassInterfaceType.AutoDual),
    Guid("F1C93BB5-9AE3-40C6-8912-46DF9441D044"),
    ProgId("KAcPaescBD.KAcPaesc")]
    public class KAcPaesc : IKAcPaesc, IAppServer, IDisposable
    {
        /// <summary>
        /// Channel to the WCF service. It is replaced by Set_Appserver on every reconnect and is
        /// null until Set_Appserver first runs.
        /// </summary>
        private ServiceReference.IKAcPaescWCF com;
        /// <summary>
        /// Last login input from ProgramLogin, replayed by InicializaServer when a session has to
        /// be rebuilt.
        /// </summary>
        private Object g_data_in;
        private Object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Host and port from the last Set_Appserver call, reused by InicializaServer to open a
        /// fresh channel.
        /// </summary>
        private string g_host;
        private string g_port;
        /// <summary>
        /// Inactivity notice (session timed out, log in again). It replaces the exception text when
        /// a method does not retry after a timeout or communication failure.
        /// </summary>
        private const string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                // A null result becomes DBNull.Value. COM interop marshals DBNull as a Null
                // variant, whereas a null object arrives as Empty.
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result ?? DBNull.Value;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and logs in again with the stored data, then retries exactly once.
                // The retry runs inside the catch block, so an exception from it leaves the method
                // unwrapped.
                InicializaServer();
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result ?? DBNull.Value;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result ?? DBNull.Value;
            }
            catch (Exception e)
            {
                // The type name and message are joined with no separator, for example
                // "System.InvalidCastException" followed directly by the cast message.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
                CommandText = "";
            // Params arrives as a COM variant, so it is normalised to object[]. DBNull becomes
            // [""], an existing object[] passes through unchanged, and any single value such as 5
            // is wrapped as [5].
            if (Params is DBNull)
                Params = "";

            object[] @params;

            if (Params is object[])
            {
                @params = (object[])Params;
            }
            else
            {
                @params = new object[1];
                @params[0] = Params;
            }
            try
            {
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref @params, ref OwnerData);
                // Whatever the service writes back into @params is not handed to the caller;
                // Params always returns as an empty string. OwnerData, by contrast, does come back
                // from the service.
                Params = "";
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref @params, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref @params, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] data;
            // Data must be DBNull or an object[]. This cast runs before the try block, so any
            // other value fails outside the COMException mapping.
            if (!(Data is DBNull))
            {
                data = (object[])Data;
            }
            else
            {
                // DBNull is sent as a one-element array holding an empty string, the same shape
                // Generic uses.
                data = new object[1];
                data[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, data);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Only communication failures reconnect and retry here. A timeout falls through to
                // the inactivity message below.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, data);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // No reconnect in this method: communication failures and timeouts are both
                // reported straight back to the caller.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast, so InicializaServer replays the caller's original
                // variant. When InicializaServer calls this method itself, it stores the same
                // value again.
                g_data_in = p_data_in;

                Object[] datain = (Object[])p_data_in;
                Object[] dataOut;

                // The status code and error text come from the server. InicializaServer treats a
                // status of 1 as a failed login.
                int result = com.ProgramLogin(datain, out dataOut, out p_txtError);
                p_data_out = dataOut;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Communication failures and timeouts do not throw here. They return 0 with out
                // data 0 and the exception text. Because InicializaServer only checks for 1, a
                // relogin that fails this way still lets the retry proceed.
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
            catch (Exception e)
            {
                // Includes the InvalidCastException raised when p_data_in is not an object[].
                // Unlike most methods, only the message is kept, without the type name.
                throw new COMException(e.Message);
            }
        }

        public int Generic(Object pDataIN, out Object pDataOUT)
        {
            Object[] datain;
            // DBNull becomes [""]. Any other value must be an object[], and this cast also runs
            // outside the try block.
            if (pDataIN is DBNull)
            {
                datain = new Object[1];
                datain[0] = "";
            }
            else
            {
                datain = (Object[])pDataIN;
            }

            try
            {
                Object[] dataOut;
                int result = com.Generic(datain, out dataOut);
                pDataOUT = dataOut;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Generic never reconnects. Both communication failures and timeouts surface as
                // the inactivity message.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // From this method onward, the type name and text are separated by two spaces,
                // unlike the earlier methods.
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {

                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT)
        {
            try
            {
                // A non-array pArrPrograma throws InvalidCastException here, which the last clause
                // reports with its type name.
                Object[] arrPrograma = (Object[])pArrPrograma;
                Object[] dataOut;

                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out dataOut);

                pDataOUT = dataOut;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Passes the caller's array to the service and returns the service's integer result
        /// unchanged.
        /// </summary>
        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                Object[] datain = (Object[])pDataIN;

                return com.GenerarRMT(datain);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Sends the array to the service with no result; failures map to COMException just as in
        /// the other operations.
        /// </summary>
        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                Object[] datain = (Object[])pDataIN;

                com.AsignaEmpresa(datain);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Reconnects and retries once on communication failure or timeout, like AS_ApplyUpdates
        /// and AS_GetRecords.
        /// </summary>
        public int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError)
        {
            try
            {
                var datain = (Object[])pDataIN;
                Object[] dataOut;
                var result = com.EjecutarSQL(datain, out dataOut, out pStError);
                pDataOUT = dataOut;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The input is cast again because the variables declared in the try block are not
                // in scope inside catch.
                var datain = (Object[])pDataIN;
                Object[] dataOut;
                var result = com.EjecutarSQL(datain, out dataOut, out pStError);
                pDataOUT = dataOut;
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                var datain = (Object[])pDataIN;
                Object[] dataOut;
                var result = com.EjecutarSQL(datain, out dataOut, out pStError);
                pDataOUT = dataOut;
                return result;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Rebuilds the session from stored state, so Set_Appserver and ProgramLogin must both have
        /// run earlier. The stored login output and error text are overwritten by the replayed
        /// login.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // A status of 1 means the server rejected the login. Its error text is thrown so the
            // caller's retry never runs against an unauthenticated channel.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string host, string port)
        {
            // Stored before the channel is built, so a later InicializaServer reconnects to the
            // same endpoint.
            g_host = host;
            g_port = port;
            // The channel being replaced is released as Dispose releases it.
            Dispose();
            // Assigned right after Dispose, so com briefly holds the closed or aborted channel
            // until this line replaces it.
            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IKAcPaescWCF>(host, port).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted channel throws if closed, so it is aborted instead, as is one whose Close fails
        /// on a dropped connection. Closing a healthy channel ends the server session, which the
        /// contract requires.
        /// </summary>
        public void Dispose()
        {
            // On the first Set_Appserver call there is no channel yet, so this does nothing.
            if (com != null)
            {
                // WCF channel proxies implement IClientChannel, which exposes State, Close and
                // Abort.
                var channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                    return;
                }
                try
                {
                    channel.Close();
                }
                catch (CommunicationException)
                {
                    channel.Abort();
                }
            }
        }
    }
}
