/*
 * Exposes a remote service to COM clients: MelteNor implements a COM interface, IAppServer and
 * IDisposable, and sends each data call to a WCF channel held in com, casting variant arguments to
 * object arrays. Set_Appserver must run first, since it builds the channel, and ProgramLogin then
 * logs in and saves its input for replay. Service faults and other errors reach the caller as
 * COMException. On a connection error, and in two methods on a timeout too, some methods rebuild
 * the channel, log in again through InicializaServer and repeat the call once, while the rest
 * raise an error at once.
 */
using System;
using Midas;
using KactusDiscovery;
using System.ServiceModel;
using System.Runtime.InteropServices;

namespace EvtaRio
{
    /// <summary>
    /// The fixed GUID identifies this interface to COM clients. Object parameters arrive as
    /// variants, and the class casts them to object arrays before forwarding.
    /// </summary>
    [Guid("EECC8035-8B8F-483F-81BE-BBDB277EAAF5")]
    [ComVisible(true)]
    public interface IMelteNor
    {
        /// <summary>
        /// Must be called before any other member, because it creates the channel that all the
        /// other calls use.
        /// </summary>
        void Set_Appserver(string pStServidor, string pStPuerto);
        /// <summary>
        /// Logs in and stores its input for later reconnects. A connection error or timeout returns
        /// 0 with the boxed integer 0 as output and does not raise an exception.
        /// </summary>
        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);
        int Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);
        int ProcesarArchivos(Object pDataIn, out Object pDataOut, out string pStError);
        int Progreso(Object pDataIn, out Object pDataOut, out string pStError);
    }

    /// <summary>
    /// AutoDual exposes the class members for both early-bound and late-bound COM callers, and the
    /// ProgId is the name those callers use to create it.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual), ProgId("EvtaRio.MelteNor"), ComVisible(true)]
    [Guid("38E20C2E-37BC-475C-812E-C2C6C0846094")]
    public class MelteNor : IMelteNor, IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs. A call made before that raises NullReferenceException,
        /// which each method's final catch turns into a COMException.
        /// </summary>
        private ServiceReference.IMelteNorWCF com;
        /// <summary>
        /// Appended to the exception type name when a connection error or timeout is reported as an
        /// expired session.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente"; 
        /// <summary>
        /// Input of the most recent ProgramLogin. InicializaServer replays it to log in on a
        /// rebuilt channel.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Output of the replayed login. InicializaServer reads it to tell a successful login from
        /// a failed one.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// The endpoint values are kept so that InicializaServer can rebuild the channel to the
        /// same server and port.
        /// </summary>
        string g_servidor;
        string g_puerto;

        /// <summary>
        /// Does nothing, because the channel is only built when Set_Appserver is called.
        /// </summary>
        public MelteNor()
        {
        }

        #region Funciones del IAppServer

        public Object AS_ApplyUpdates(string ProviderName, Object Delta, int MaxErrors, out int ErrorCount, ref Object OwnerData)
        {
            try
            {
                // The OwnerData ref value is passed to the service, and the value the service
                // sends back is returned to the caller.
                object temp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData); 
                // A null result becomes DBNull.Value, so the COM caller gets a null variant.
                if (temp == null)
                    return DBNull.Value;
                return temp;
            }
            catch (FaultException exception)
            {
                // FaultException derives from CommunicationException, so this clause must stay
                // ahead of the next one. Only the fault's message is passed on.
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and logs in again, then repeats the call once. An exception from this
                // second attempt leaves the method unwrapped, because the later catch clauses do
                // not cover code inside this block.
                InicializaServer();
                object temp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (temp == null)
                    return DBNull.Value;
                return temp;
            }
            catch (TimeoutException exception)
            {
                // A timeout is not retried: the server may already have applied the delta.
                throw new COMException(exception.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                // The type name and the message are joined with no separator, for example
                // "System.InvalidCastException" followed directly by the cast error text.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public Object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref Object Params, ref Object OwnerData)
        {
            // A null command text is sent as an empty string.
            if (CommandText == null)
                CommandText = "";
            // DBNull becomes "" here and is then wrapped below, so the service receives the array
            // {""}.
            if (Params is DBNull)
                Params = "";
            object[] objParametros;
            // An array such as {1, "a"} is passed through as it is, and any other single value v
            // is sent as {v}.
            if (Params is object[] && !(Params is DBNull))
                objParametros = (object[])Params;
            else
            {
                objParametros = new object[1];
                objParametros[0] = Params;
            }
            try
            {
                Object temp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParametros, ref OwnerData);
                // The caller's Params is set to "" after the call. Any values the service returns
                // in the parameter array do not reach the caller.
                Params = "";
                return temp;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                Object temp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParametros, ref OwnerData);
                Params = "";
                return temp;
            }
            catch (TimeoutException)
            {
                // Unlike most methods, this read also retries after a timeout, using the same
                // reconnect as a connection error.
                InicializaServer();
                Object temp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParametros, ref OwnerData);
                Params = "";
                return temp;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public Object AS_DataRequest(string ProviderName, Object Data)
        {
            object[] objParametros;
            // The cast sits outside the try block. A value that is neither DBNull nor an array
            // therefore reaches the caller as InvalidCastException and not as COMException.
            if (!(Data is DBNull))
                objParametros = (object[])Data;
            else
            {
                objParametros = new object[1];
                // DBNull data is sent as the one-element array {""}.
                objParametros[0] = "";
            }
            try
            {                
                return com.AS_DataRequest(ProviderName, objParametros);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Single retry after reconnecting. A failure here propagates unwrapped.
                return com.AS_DataRequest(ProviderName, objParametros);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public Object AS_GetProviderNames()
        {
            try
            {
                // No arguments are converted. The service's result goes straight back to COM.
                return com.AS_GetProviderNames();
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Reconnects and asks a second time. If that attempt fails, the exception reaches
                // the caller as it is.
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public Object AS_GetParams(string ProviderName, ref Object OwnerData)
        {
            try
            {
                // OwnerData passes through by reference, so the caller sees whatever value the
                // service returns.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Single retry on the rebuilt, logged-in channel.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public Object AS_RowRequest(string ProviderName, Object Row, int RequestType, ref Object OwnerData)
        {
            try
            {
                // The row argument is forwarded without any conversion.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Single retry on the rebuilt, logged-in channel.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Unlike the other IAppServer methods, this one does not reconnect on a connection error.
        /// It raises a COMException with that error's message instead.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref Object Params, ref Object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        #endregion

        #region Funciones del programa

        public int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError)
        {
            try
            {
                //Guardamos el data_in por cualquier error de CommunicationException y TimeoutException
                g_data_in = p_data_in;     
                // The cast happens inside the try block, so input that is not an array is reported
                // through the final catch as a COMException.
                object[] objParametros = (object[])p_data_in;
                object[] objDataOut;
                // The service's error text goes directly into p_txtError, and its return code is
                // returned without change.
                int Retorna = com.ProgramLogin(objParametros, out objDataOut, out p_txtError);
                p_data_out = objDataOut;
                return Retorna;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                // Connection and timeout errors are not thrown here. The method returns 0, with
                // the boxed integer 0 as output and the exception text as error. InicializaServer
                // tells such a login from a successful one by that output.
                p_data_out = 0;
                // The connection error's message becomes the error text that InicializaServer
                // raises if this login was a replay.
                p_txtError = exception.Message;
                return 0;
            }
            catch (TimeoutException exception)
            {
                p_data_out = 0;
                p_txtError = exception.Message;
                return 0;
            }
            catch (Exception exception)
            {
                throw new COMException(exception.Message);
            }
        }

        public int Generic(Object pDataIN, out Object pDataOUT)
        {
            object[] objParametros;
            // DBNull input is sent as {""}, the same way AS_DataRequest handles it.
            if (pDataIN is DBNull)
            {
                objParametros = new object[1];
                objParametros[0] = "";
            }
            else
                objParametros = (object[])pDataIN;
            try
            {
                object[] dtOut;
                int retorna = com.Generic(objParametros, out dtOut);
                pDataOUT = dtOut;
                return retorna;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                // No retry: a lost connection is reported as an expired session, with the type
                // name followed by the inactivity message.
                throw new COMException(exception.GetType().FullName + Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // Returns the date and time the service sends back, or a COMException if the call
                // fails.
                return com.BuscarFechaServidor();
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                // From here on, the type name and message are separated by two spaces.
                throw new COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + Message);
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
                // Takes a plain string, so no conversion happens before the call.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + Message);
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
                // The program array must be an object array. Any other value fails the cast and is
                // reported through the final catch.
                object[] dtArrProgram = (object[])pArrPrograma;
                object[] dtOut;
                com.BuscarPathProgramaArreglo(dtArrProgram, pStParams, pStTipUsua, pStCodUsua, out dtOut);
                // The output array is handed back to COM as a variant.
                pDataOUT = dtOut;
            }
            catch (FaultException exception)             
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                // The input is cast to an object array inside the try block, so a wrong type
                // becomes a COMException.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException exception)             
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " +exception.Message);
            }
        }

        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                // No value is returned. Success is known only because no COMException is raised.
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError)
        {
            try
            {
                object[] dtIn = (object[])pDataIN;
                object[] dtOut;
                // The service sets pStError, and the return code is passed back unchanged.
                int retorna = com.EjecutarSQL(dtIn, out dtOut, out pStError);
                pDataOUT = dtOut;
                return retorna;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                // Rebuilds the channel and logs in again before running the statement a second
                // time. The input is cast again because the try block's locals are not visible
                // here.
                InicializaServer();
                object[] dtIn = (object[])pDataIN;
                object[] dtOut;
                int retorna = com.EjecutarSQL(dtIn, out dtOut, out pStError);
                pDataOUT = dtOut;
                return retorna;
            }
            catch (TimeoutException exception)
            {
                // A timeout is not retried: the server may already have run the statement.
                throw new COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        public int ProcesarArchivos(Object pDataIn, out Object pDataOut, out string pStError)
        {
            try
            {
                // The call is made once. Connection errors and timeouts are not retried.
                object[] dtIn = (object[])pDataIn;
                object[] dtOut;
                int retorna = com.ProcesarArchivos(dtIn, out dtOut, out pStError);
                pDataOut = dtOut;
                return retorna;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        /// <summary>
        /// Reports progress from the service. Because this is a read, both connection errors and
        /// timeouts lead to a reconnect and one repeat of the call.
        /// </summary>
        public int Progreso(Object pDataIn, out Object pDataOut, out string pStError)
        {
            try
            {
                object[] dtIn = (object[])pDataIn;
                object[] dtOut;
                int retorna = com.Progreso(dtIn, out dtOut, out pStError);
                pDataOut = dtOut;
                return retorna;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] dtIn = (object[])pDataIn;
                object[] dtOut;
                int retorna = com.Progreso(dtIn, out dtOut, out pStError);
                pDataOut = dtOut;
                return retorna;
            }
            catch (TimeoutException)
            {
                // Same recovery as a connection error: rebuild, log in, then call once more.
                InicializaServer();
                object[] dtIn = (object[])pDataIn;
                object[] dtOut;
                int retorna = com.Progreso(dtIn, out dtOut, out pStError);
                pDataOut = dtOut;
                return retorna;
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        #endregion

        #region Conexion

        /// <summary>
        /// Order matters. The channel is rebuilt with the saved endpoint values before login, since
        /// the new session has no login yet. A return value of 1, or a connection error or timeout
        /// during the login, raises a COMException carrying the error text.
        /// </summary>
        private void InicializaServer()
        {
            // Replaces the channel with a new one to the saved server and port.
            Set_Appserver(g_servidor, g_puerto);
            // Either a login that returned 1, or a connection error that left the boxed 0 as
            // output, raises the saved error text. A successful login leaves an array output, so
            // the int test is false.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// The values are kept so that InicializaServer can rebuild the same channel later. Each
        /// call replaces the current channel with a new one and aborts the old one.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            // These are saved before the channel is built, so the values are kept even if building
            // it fails.
            g_servidor = pStServidor;
            g_puerto = pStPuerto;
            // The old channel is kept aside so it can be closed after the new one exists.
            IClientChannel anterior = com as IClientChannel;
            // If building the wrapper throws, com is left unchanged and the old channel is not
            // aborted.
            com = new ServiceWrapper<ServiceReference.IMelteNorWCF>(pStServidor, pStPuerto).Channel;
            // Abort is used and not Close, because the old channel may already be faulted, and
            // Close would throw on it.
            if (anterior != null)
                anterior.Abort();
        }

        /// <summary>
        /// Closes the channel if one was created. A class that never called Set_Appserver has
        /// nothing to release.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel canal = (IClientChannel)com;
                // A faulted channel can only be aborted, because Close on it throws
                // CommunicationObjectFaultedException.
                if (canal.State == CommunicationState.Faulted)
                {
                    canal.Abort();
                    return;
                }
                // Close ends the session in an orderly way. It can still throw if the service
                // cannot be reached at that moment.
                canal.Close();
            }
        }

        #endregion
    }
} 
