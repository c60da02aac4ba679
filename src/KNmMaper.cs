/*
 * Lets COM clients call a WCF service through one object. Each public method forwards its
 * arguments over the channel in com, turning COM variants such as DBNull into the object arrays
 * the contract expects and turning WCF errors into COMException. Set_Appserver must run first,
 * since it builds the channel from host and port and keeps both. ProgramLogin keeps its input, so
 * InicializaServer can rebuild the channel and log in again after a channel failure. Some methods
 * then retry once; the rest only report the error, often with the inactivity text in Message.
 */
using Midas;
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using System.ServiceModel;

namespace KNmMaperBD
{
    /// <summary>
    /// AutoDual exposes the public members, including the IAppServer ones, to early- and late-bound
    /// COM clients. The fixed Guid and ProgId keep the class reachable under the same identity
    /// across builds.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("0FE339E6-C293-452F-81C8-5ACD2AA46562")]
    [ProgId("KNmMaperBD.KNmMaper")]
    public class KNmMaper : IKNmMaper, Midas.IAppServer, IDisposable
    {
        // este es el puente entre el WCF y el COM
        private ServiceReference.IKNmMaperWCF com;

        /// <summary>
        /// A CommunicationException triggers one reconnect, re-login and retry. A failure on the retry
        /// is not caught here and leaves the method as the raw exception. A TimeoutException only
        /// reconnects and re-logs in: the server may have applied the delta already, so it is not
        /// sent again and the caller gets a COMException.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object obj;
            try
            {
                obj = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result goes back as DBNull.Value, so the COM caller receives a Null
                // variant instead of an Empty one.
                return obj == null ? DBNull.Value : obj;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this catch must come
                // first. A fault is the service's own answer and is passed on with its message
                // only, without a reconnect.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                obj = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return obj == null ? DBNull.Value : obj;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Adapts the COM arguments to the contract: a null CommandText is sent as an empty string,
        /// and Params always travels as object[]. For example, DBNull becomes a one-element array
        /// holding an empty string, a single value 5 becomes an array holding 5, and an object[] is
        /// passed unchanged.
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
            object[] objParams;
            if (Params is object[])
            {
                objParams = (object[])Params;
            }
            else
            {
                objParams = new object[1];
                objParams[0] = Params;
            }
            object obj;
            try
            {
                obj = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                // Params is reset to an empty string after the call, so values the service writes
                // back into objParams do not reach the caller.
                Params = "";
                return obj;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                obj = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                Params = "";
                return obj;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                obj = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                Params = "";
                return obj;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull or an object[], and DBNull is sent as a one-element array holding an
        /// empty string. Any other non-null value fails the cast before the try block, so it
        /// escapes as an InvalidCastException rather than a COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] objDataIN;
            if (Data is DBNull)
            {
                objDataIN = new object[1];
                objDataIN[0] = "";
            }
            else
            {
                objDataIN = (object[])Data;
            }
            try
            {
                return com.AS_DataRequest(ProviderName, objDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, objDataIN);
            }
            catch (TimeoutException ex)
            {
                // A timeout neither reconnects nor uses ex.Message. The caller gets the exception
                // type name joined directly to the inactivity text in Message.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Follows the same pattern as AS_DataRequest: a CommunicationException leads to one
        /// reconnect, re-login and retry, while a timeout is reported with the inactivity text.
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
            catch (CommunicationException)
            {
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
                // OwnerData is passed by reference, so changes the service makes to it come back
                // to the COM caller.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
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

        /// <summary>
        /// Row is forwarded as received, with no DBNull or array conversion. The retry rules match
        /// AS_GetParams.
        /// </summary>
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
            catch (CommunicationException)
            {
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
        /// This is the only AS_ method here that does not reconnect: a CommunicationException
        /// becomes a COMException with its own message, and the call is not repeated. Params goes
        /// by reference without the array conversion that AS_GetRecords applies.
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
        /// Inactivity notice that several channel and timeout catches report instead of the
        /// exception's own text, always placed after the exception type name.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Unlike the other methods, a channel failure or timeout does not throw here. The method
        /// returns 0, sets p_data_out to 0 and puts the exception message in p_txtError.
        /// InicializaServer treats only a result of 1 as a failed login, so such a failure during
        /// re-login does not stop the retry that follows it.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast so that InicializaServer can repeat this login with the
                // same data. It is kept even when the cast or the call then fails.
                this.g_data_in = p_data_in;

                // A value that is not an object[] fails here and comes back as a COMException
                // carrying the InvalidCastException message.
                object[] objArrParDatIN = (object[])p_data_in;
                object[] objArrParDatOUT;

                int result = com.ProgramLogin(objArrParDatIN, out objArrParDatOUT, out p_txtError);
                p_data_out = objArrParDatOUT;

                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ce)
            {
                p_data_out = 0;
                p_txtError = ce.Message;
                return 0;
            }
            catch (TimeoutException tex)
            {
                p_data_out = 0;
                p_txtError = tex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// DBNull is sent as a one-element array holding an empty string, and the cast sits outside
        /// the try, as in AS_DataRequest. No failure is retried. For a channel failure the text is,
        /// for example, System.ServiceModel.CommunicationException followed directly, with no
        /// space, by the inactivity notice.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] objDataIN;
            if (pDataIN is DBNull)
            {
                objDataIN = new object[1];
                objDataIN[0] = "";
            }
            else
            {
                objDataIN = (object[])pDataIN;
            }
            try
            {
                object[] objDataOUT;
                int result = this.com.Generic(objDataIN, out objDataOUT);
                pDataOUT = objDataOUT;

                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + Message);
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
        /// Never retries, and every failure becomes a COMException. In this and the following
        /// methods, the type name and the text are separated by two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return this.com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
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
        /// Forwards the program code unchanged; failures are handled as in BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                this.com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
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
        /// Busca el path del programa que se quiere ejecutar en la aplicación 
        /// teniendo en cuenta el usuario que lo ejecuta
        /// </summary>
        /// <param name="pArrPrograma">Arreglo con datos</param>
        /// <param name="pDataOUT">Arreglo resultado</param>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array argument returns as a COMException
                // naming InvalidCastException. A null argument passes the cast as null and is sent
                // as null.
                object[] objArrPrograma = (object[])pArrPrograma;
                object[] objDataOUT;
                this.com.BuscarPathProgramaArreglo(objArrPrograma, pStParams, pStTipUsua, pStCodUsua, out objDataOUT);
                pDataOUT = objDataOUT;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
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
                // Uses the same conversion and error handling as BuscarPathProgramaArreglo, and
                // returns the service's integer result unchanged.
                object[] objDataIN = (object[])pDataIN;
                return this.com.GenerarRMT(objDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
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
                // Works the same as GenerarRMT, but has no result to return.
                object[] objDataIN = (object[])pDataIN;
                this.com.AsignaEmpresa(objDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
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
        /// Ejecuto una cadena SQL
        /// </summary>
        /// <param name="pDataIN">Cadena de consulta o comando SQL a ejecutar en el motor</param>
        /// <param name="pDataOUT">Valores devueltos por el motor </param>
        /// <param name="pStError">Mensaje de error devuelto por el motor en caso de una consulta verifique el detalle de ejecución</param>
        /// <returns>Filas afectadas por el motor</returns>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] objDataIN = (object[])pDataIN;
                object[] objDataOUT;
                int result = this.com.EjecutarSQL(objDataIN, out objDataOUT, out pStError);
                pDataOUT = objDataOUT;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The objDataIN from the try block is out of scope here, so the argument is cast
                // again before the single retry that follows the reconnect and re-login.
                object[] objDataIN = (object[])pDataIN;
                object[] objDataOUT;
                // A failure on this retry is not caught and leaves the method as the raw
                // exception.
                int result = this.com.EjecutarSQL(objDataIN, out objDataOUT, out pStError);
                pDataOUT = objDataOUT;
                return result;
            }
            catch (TimeoutException ex)
            {
                // The server may have run the command already, so it is not sent again.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
            catch (Exception ex)
            {            
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the channel with the host and port kept by Set_Appserver, then repeats the last
        /// ProgramLogin with its stored input. A login result of 1 throws a COMException with the
        /// server's error text. g_data_out and g_Txterror only receive the login's outputs, and
        /// only g_Txterror is read, for that message.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }


        /// <summary>
        /// Input of the last ProgramLogin, replayed by InicializaServer.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Host and port from the last Set_Appserver, used to rebuild the channel after a failure.
        /// </summary>
        private string g_host;
        private string g_port;
        /// <summary>
        /// Keeps the factory behind com so Dispose can abort it. It is replaced on every
        /// Set_Appserver call.
        /// </summary>
        private ServiceWrapper<ServiceReference.IKNmMaperWCF> serviceWrapper;

        /// <summary>
        /// The arguments are stored before the channel is created so InicializaServer can rebuild
        /// the channel later with the same values. The channel and factory built before are released
        /// first, as Dispose does.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_host = valueA;
            g_port = valueB;
            // On the first call com is still null, and Dispose has nothing to release.
            this.Dispose();
            this.serviceWrapper = new ServiceWrapper<ServiceReference.IKNmMaperWCF>(valueA, valueB);

            // Every forwarding method reads com, so from here on calls go to the new endpoint.
            this.com = serviceWrapper.Channel;
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted channel must be aborted, because Close on a faulted channel throws. A channel
        /// in any other state is closed normally, and aborted when Close fails. The factory is
        /// aborted last, which drops the connection it kept for reuse.
        /// </summary>
        public void Dispose()
        {
            // com and serviceWrapper are set together in Set_Appserver, so a non-null com means
            // there is a factory to abort. Neither field is cleared afterwards, so a second
            // Dispose works on the same channel and factory.
            if (com != null)
            {
                // The cast assumes com is a WCF client channel, which implements IClientChannel
                // and so provides the State, Close and Abort used here.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();//paquete cerrado 
                }
                else
                {
                    try
                    {
                        ((IClientChannel)com).Close();//Paquete cerrado sobre seguro
                    }
                    catch (CommunicationException)
                    {
                        ((IClientChannel)com).Abort();
                    }
                    catch (TimeoutException)
                    {
                        ((IClientChannel)com).Abort();
                    }
                }
                this.serviceWrapper.Factory.Abort();
            }
        }
    }
}
