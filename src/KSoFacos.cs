/*
 * Exposes a WCF session service to COM clients. Public methods cast the COM variant arguments to
 * the arrays the service contract expects, call the one shared channel, and turn service failures
 * into COMException. Set_Appserver must run first, because it creates the channel. ProgramLogin
 * records its input so that InicializaServer can rebuild the channel and repeat the login. On a
 * CommunicationException, some methods reconnect that way and retry the call once, while others
 * report the failure at once. Dispose closes or aborts the channel depending on its state.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using KactusDiscovery;
using System.ServiceModel;
using KSoFacosBD.ServiceReference;
using Midas;

namespace KSoFacosBD
{
    /// <summary>
    /// Registered for COM with a fixed class GUID and ProgId. AutoDual also generates a class
    /// interface, so COM clients can bind either early or late.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual), Guid("F53254B2-C97E-4811-A2ED-025D58D71F7B"), ProgId("KSoFacosBD.KSoFacos")]
    public class KSoFacos: IKSoFacos,IAppServer,IDisposable  
    {
        /// <summary>
        /// Channel proxy shared by every call and replaced on each Set_Appserver. It is null until
        /// Set_Appserver runs, so a call made earlier fails inside its try and is reported as a
        /// wrapped NullReferenceException.
        /// </summary>
        private IKSoFacosWCF com;
        /// <summary>
        /// Input of the most recent ProgramLogin, replayed by InicializaServer. g_data_out and
        /// g_Txterror only receive the outputs of that replay.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint values from the last Set_Appserver, kept so that a reconnect can open an equal
        /// channel.
        /// </summary>
        private string g_valueA;
        private string g_valueB;
        /// <summary>
        /// Appended after the exception type name in timeout messages and in some
        /// communication-failure messages, asking the user to log in again.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Creates no channel: Set_Appserver must be called before any other member, since every
        /// call goes through com.
        /// </summary>
        public KSoFacos()
        {
            
        }
        /// <summary>
        /// Rebuilds the channel from the stored endpoint values and repeats the last login on it.
        /// It relies on values stored by earlier Set_Appserver and ProgramLogin calls.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            // Only a login result of 1 counts as failure here. ProgramLogin returns 0 when it
            // cannot reach the server, so that case passes without an exception, and the retried
            // call that follows raises the error instead.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw (new System.Runtime.InteropServices.COMException(g_Txterror));
            }
        }
        /// <summary>
        /// Stores both values for later reconnects, aborts the current channel and opens a new one.
        /// Any login made on the previous channel does not carry over.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            // Aborting rather than closing releases the old channel at once, whatever its state,
            // since Close on a faulted channel throws.
            if (com != null) ((IClientChannel)com).Abort();
            g_valueA = valueA;
            g_valueB = valueB;
            var serviceWrapper = new ServiceWrapper<IKSoFacosWCF>(valueA, valueB);
            // The wrapper's Channel becomes the shared proxy; the wrapper object itself is not
            // kept.
            com = serviceWrapper.Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
            
        }
        #region Miembros de IAppServer

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so its catch must stay first.
            // The server's fault message then goes to COM as is, and only transport failures reach
            // the reconnect branch.
            try 
	        {
                object _DataOut = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // COM callers get DBNull.Value instead of a null reference when the service
                // returns nothing.
                if (_DataOut == null) { return DBNull.Value; }
                return _DataOut;

	        }
	        catch (FaultException ex)
            {
                throw (new COMException(ex.Message));
	        }
            catch (CommunicationException)
	        {
                // Reconnects and repeats the update once. An exception from this retry is not
                // caught by the sibling handlers and reaches the COM caller unwrapped.
                InicializaServer();
                object _DataOut = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (_DataOut == null) { return DBNull.Value; }
                return _DataOut;
	        }
            catch (System.TimeoutException ex)
            {
                // The server may have applied the delta already: sending it again would apply it twice.
                throw (new COMException(ex.GetType().FullName + Message));
            }
            catch (Exception ex)
            {
                // Any other exception is reported as its full type name followed directly by its
                // message, with no separator, e.g. System.InvalidCastExceptionSpecified cast is
                // not valid.
                StringBuilder b = new StringBuilder();
                b.Append(ex.GetType().FullName);
                b.Append(ex.Message);
                throw (new COMException(b.ToString()));    
            }

           
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The service gets an empty string rather than null for CommandText. A DBNull Params
            // becomes an empty string before it is wrapped below.
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";

            object[] _Params;

            // The contract takes an object[]: an array passes through, and any other value becomes
            // a one-element array. DBNull therefore ends up as { "" }, and a single scalar 5 as {
            // 5 }.
            if (Params is object[] && !(Params is DBNull))
            {
                _Params = (object[])Params;

            }
            else
            {
                _Params = new object[1];
                _Params[0] = Params;
            }
            
            try
            {
                 
                object _DataOut = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _Params,ref OwnerData);
                // On success, the Params handed back to the COM caller is reset to an empty
                // string; whatever the service writes back into _Params is dropped.
                Params = "";
                return _DataOut;

            }
            catch (FaultException ex)
            {
                throw (new COMException(ex.Message));
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object _DataOut = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _Params, ref OwnerData);
                Params = "";
                return _DataOut;
            }
            catch (System.TimeoutException)
            {
                // Unlike the other AS_ methods, a timeout here also reconnects and sends the same
                // read once more.
                InicializaServer();
                object _DataOut = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _Params, ref OwnerData);
                Params = "";
                return _DataOut;
            }
            catch (Exception ex)
            {
                StringBuilder b = new StringBuilder();
                b.Append(ex.GetType().FullName);
                b.Append(ex.Message);
                throw (new COMException(b.ToString()));
            }

        }

        public object AS_DataRequest(string ProviderName, object Data)
        {

            object[] _data;

            // This check and the cast run before the try, so Data must be DBNull or an object[].
            // Any other value throws InvalidCastException straight to the caller rather than a
            // COMException.
            if (!(Data is DBNull))
            {
                _data = (object[])Data;
            }
            else
            {
            
                    _data = new object[1];
                    _data[0] = "";
            }
            


            try
            {
               return com.AS_DataRequest(ProviderName, _data);
            }
            catch (FaultException ex)
            {
                throw (new COMException(ex.Message));
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Retries with the same _data array built before the first attempt.
                return com.AS_DataRequest(ProviderName, _data);
            }
            catch (TimeoutException ex)
            {
                throw (new COMException(ex.GetType().FullName + Message));
            }
            catch (Exception ex)
            {
                StringBuilder b = new StringBuilder();
                b.Append(ex.GetType().FullName);
                b.Append(ex.Message);
                throw (new COMException(b.ToString()));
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
                throw (new COMException(ex.Message));
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw (new COMException(ex.GetType().FullName + Message));
            }
            catch (Exception ex)
            {
                StringBuilder b = new StringBuilder();
                b.Append(ex.GetType().FullName);
                b.Append(ex.Message);
                throw (new COMException(b.ToString()));
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData is passed by reference through the service, so on success the caller
                // sees the value the server wrote back.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw (new COMException(ex.Message));
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw (new COMException(ex.GetType().FullName + Message));
            }
            catch (Exception ex)
            {
                StringBuilder b = new StringBuilder();
                b.Append(ex.GetType().FullName);
                b.Append(ex.Message);
                throw (new COMException(b.ToString()));
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row is passed unchanged, not wrapped into an array as in AS_GetRecords and
                // AS_DataRequest.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw (new COMException(ex.Message));
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw (new COMException(ex.GetType().FullName + Message));
            }
            catch (Exception ex)
            {
                StringBuilder b = new StringBuilder();
                b.Append(ex.GetType().FullName);
                b.Append(ex.Message);
                throw (new COMException(b.ToString()));
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // No reconnect here: a CommunicationException is reported with its own message, so
                // this method sends the command at most once.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw (new COMException(ex.Message));
            }
            catch (CommunicationException e)
            {
                throw (new COMException(e.Message));
            }
            catch (TimeoutException ex)
            {
                throw (new COMException(ex.GetType().FullName + Message));
            }
            catch (Exception ex)
            {
                StringBuilder b = new StringBuilder();
                b.Append(ex.GetType().FullName);
                b.Append(ex.Message);
                throw (new COMException(b.ToString()));
            }
        }
        #endregion

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, even when the login then fails, so InicializaServer
                // later replays this same input.
                g_data_in = p_data_in;
          
                object[] _DataOut;
                // The cast is inside the try, so a non-array input ends in the general handler as
                // a COMException carrying only the message.
                int retorno = com.ProgramLogin((object[])p_data_in, out _DataOut, out p_txtError);
                p_data_out = _DataOut;
                return retorno;
            	}
            catch (FaultException ex)
            {
                throw (new COMException(ex.Message));
                }
            catch (CommunicationException e)
            {
                // Transport failures and timeouts do not throw. The caller gets a return of 0, a
                // p_data_out of integer 0 and the exception text in p_txtError.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (System.TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.Message));
            }

            
            
        }
        public int Generic(object pDataIN, out object pDataOUT)
        {

            object[] pDataInServicio;

            // DBNull becomes { "" }. Any other input must be an object[], since this cast runs
            // outside the try.
            if (pDataIN is DBNull) 
            {
                pDataInServicio = new Object[1];
                pDataInServicio[0] = "";
            }
            else
            {
                pDataInServicio = (object[])pDataIN;
            }

            
                try
                {
                    object[] _DataOut;
                    int retorno = com.Generic(pDataInServicio, out _DataOut);
                    pDataOUT = _DataOut;
                    return retorno;
                }
                catch (FaultException ex)
                {
                    throw (new COMException(ex.Message));
                }
                catch (CommunicationException ex)
                {
                    // Generic never reconnects: a lost channel is reported with its type name and
                    // the inactivity text, so the client has to log in again.
                    throw (new COMException(ex.GetType().FullName + Message));
                }
                catch (System.TimeoutException ex)
                {
                    throw (new COMException(ex.GetType().FullName + Message));
                }
                catch (Exception ex)
                {
                    throw (new COMException(ex.GetType().FullName + ex.Message) );
                }

                
            
        }

        public DateTime BuscarFechaServidor()
        {

           

            try
            {
                return com.BuscarFechaServidor();
                
            }
            catch (FaultException ex)
            {
                throw (new COMException(ex.Message));
            }
            catch (CommunicationException e)
            {
                // From here on, messages separate the type name from the text with two spaces,
                // e.g. System.TimeoutException followed by two spaces and the inactivity text.
                throw (new COMException(  e.GetType().FullName + "  " + Message));
            }
            catch (System.TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + Message));
            }
            catch (Exception ex)
            {
                throw ( new COMException(ex.GetType().FullName+ "  " + ex.Message));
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
                throw (new COMException(ex.Message));
            }
            catch (CommunicationException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + Message));
            }
            catch (System.TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + Message));
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + "  " + ex.Message));
            }
        }
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {

            try
            {
                // The cast runs inside the try, so a non-array pArrPrograma is reported as a
                // COMException naming InvalidCastException.
                object[] _DataIN = (object[])pArrPrograma;

                object[] _DataOut;

                com.BuscarPathProgramaArreglo(_DataIN,pStParams,pStTipUsua, pStCodUsua, out _DataOut);
                    
                
                pDataOUT = _DataOut;

            }
            catch (FaultException ex)
            {
                throw (new COMException(ex.Message));
            }
            catch (CommunicationException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + Message));
            }
            catch (System.TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + Message));
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + "  " + ex.Message));
            }
        }

        public int GenerarRMT(object pDataIN)
        {

           

            try
            {
                // The service's integer result is returned unchanged. Neither this method nor
                // AsignaEmpresa reconnects on a transport failure.
                return com.GenerarRMT((object[])pDataIN);

            }
            catch (FaultException ex)
            {
                throw (new COMException(ex.Message));
            }
            catch (CommunicationException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + Message));
            }
            catch (System.TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + Message));
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + "  " + ex.Message));
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {

           

            try
            {
                com.AsignaEmpresa((object[])pDataIN);

            }
            catch (FaultException ex)
            {
                throw (new COMException(ex.Message));
            }
            catch (CommunicationException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + Message));
            }
            catch (System.TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + Message));
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + "  " + ex.Message));
            }
        }


        public int EjecutarSQL(object pDataIN, out object pDataOUT, out String pStError)
        {

           

            try
            {
                object[] _DataIN = (object[])pDataIN;

                object[] _DataOut;
                int retorno = com.EjecutarSQL(_DataIN, out _DataOut, out pStError);
                pDataOUT = _DataOut;
                return retorno;
            }
            catch (FaultException ex)
            {
                throw (new COMException(ex.Message));
            }
            catch (CommunicationException)
            {
                // Reconnects, casts the input again and runs the statement once more. As in
                // AS_ApplyUpdates, a failure of this retry escapes unwrapped.
                InicializaServer();
                object[] _DataOut;
                object[] _DataIN = (object[])pDataIN;
                int retorno = com.EjecutarSQL(_DataIN, out _DataOut, out pStError);
                pDataOUT = _DataOut;
                return retorno;
            }
            catch (System.TimeoutException ex)
            {
                // The server may still be running the statement: running it again could repeat its changes.
                throw (new COMException(ex.GetType().FullName + "  " + Message));
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + "  " + ex.Message));
            }
        }
         #region Miembros de IDisposable

         /// <summary>
         /// Close performs a graceful shutdown and throws on a faulted channel, so a faulted
         /// channel is aborted instead. com keeps its reference afterwards.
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

         #endregion
    
    }

    
}
