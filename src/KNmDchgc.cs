/*
 * Exposes a remote service to COM clients: each public method forwards its arguments to the
 * matching call on a WCF session channel and turns every failure into a COMException. Untyped COM
 * arguments are converted to the object[] the contract expects, and COM Null (DBNull) is replaced
 * with a one-element array holding an empty string where the code checks for it. Set_Appserver
 * must run first to build the channel, and ProgramLogin should follow, because it records the
 * login input that InicializaServer replays. After a communication failure, AS_GetRecords,
 * AS_DataRequest, AS_GetProviderNames, AS_GetParams and AS_RowRequest reconnect and retry once,
 * and AS_GetRecords also does so on a timeout. AS_ApplyUpdates and EjecutarSQL reconnect but
 * throw, and the remaining methods throw without reconnecting. Dispose closes the channel, or
 * aborts it if it is faulted.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using Midas;
using System.ServiceModel;
using KNmDchgcBD.ServiceReference;

namespace KNmDchgcBD
{
    /// <summary>
    /// AutoDual makes COM generate a dual interface from the public members of this class, so both
    /// early- and late-bound clients can call it. The fixed Guid and ProgId are the identity under
    /// which clients find the class in the registry.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("F4F4BB59-4156-4D0A-9753-C71F6D7A0940")]
    [ProgId("KNmDchgcBD.KNmDchgc")] 
    public class KNmDchgc: IGatewayService, IAppServer, IDisposable
    {
        /// <summary>
        /// Stays null until Set_Appserver runs, and every forwarding method dereferences it. The
        /// contract requires a session, so a rebuilt channel starts a new session, which is why
        /// InicializaServer logs in again after replacing it.
        /// </summary>
        IKNmDchgcWCF com;
        /// <summary>
        /// This is the input of the last ProgramLogin call, kept so that InicializaServer can
        /// repeat the same login on a new channel.
        /// </summary>
        object g_data_in;
        object g_data_out;
        /// <summary>
        /// Receives the error text of a replayed login, and InicializaServer uses it as the
        /// COMException message when that login returns 1.
        /// </summary>
        string g_Txterror;
        /// <summary>
        /// Set_Appserver stores these two values so that InicializaServer can rebuild the channel
        /// without being given them again.
        /// </summary>
        string g_servidor;
        string g_puerto;

        public KNmDchgc()
        {
        }

        #region IAppServer Members
        /// <summary>
        /// After a communication failure or timeout the channel is rebuilt and logged in again, but
        /// the Delta is not sent again, as the server may already have applied it; the failure
        /// reaches the caller as a COMException.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                // A null result is replaced with DBNull.Value, so the COM caller receives a Null
                // VARIANT rather than an empty one.
                object obTemp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (obTemp == null)
                    return System.DBNull.Value;
                else
                    return obTemp;
            }
            catch (System.ServiceModel.FaultException exc)
            {
                // A FaultException is an error reported by the service itself, so only its message
                // is passed on; most other branches prefix the exception type name.
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException exc)
            {
                //Si el servidor se cae por un reinicio, se reconecta sin reenviar el Delta
                InicializaServer();
                // If the replayed login fails, InicializaServer throws its own COMException, and
                // that exception reaches the caller in place of this one.
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message);
            }
            catch (TimeoutException exc)
            {
                //Cuando excede el tiempo de espera, se reconecta sin volver a pedir
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + MensajeInactividad);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null) CommandText = "";

            object[] arrParams;
            // Trace of Params: DBNull becomes "" and is then wrapped as {""}. A scalar such as 5
            // is wrapped as {5}. An object[] is passed unchanged.
            if (Params is DBNull)
                Params = "";

            if (Params is object[] && !(Params is DBNull))
                arrParams = (object[])Params;
            else
            {
                arrParams = new object[1];
                arrParams[0] = Params;
            }
            try
            {
                // arrParams is passed by reference, but whatever the service writes back is not
                // copied to the caller. Params is set to an empty string once the call returns.
                object obTemp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return obTemp;
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                //Si el servidor se cae por un reinicio, se intenta nuevamente
                InicializaServer();
                // This retry runs on the rebuilt channel. An exception it throws is not handled by
                // the sibling catch clauses, so it reaches the caller without being wrapped in a
                // COMException.
                object obTemp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return obTemp;
            }
            catch (TimeoutException)
            {
                //Cuando excede el tiempo de espera, se intenta volver a pedir
                InicializaServer();
                // Unlike the other AS_ methods, a timeout here also leads to a reconnect and one
                // retry.
                object obTemp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return obTemp;
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arrDatos = null;
            // The cast runs before the try block, so a Data that is neither DBNull nor object[]
            // raises an InvalidCastException that is not wrapped. DBNull is sent as {""}.
            if (!(Data is DBNull))
                arrDatos = (object[])Data;
            else
            {
                arrDatos = new object[1];
                arrDatos[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, arrDatos);
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                //Si el servidor se cae por un reinicio, se intenta nuevamente
                InicializaServer();
                // The call is retried once on the new channel. A timeout, by contrast, is reported
                // without reconnecting.
                return com.AS_DataRequest(ProviderName, arrDatos);
            }
            catch (System.TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + MensajeInactividad);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                //Si el servidor se cae por un reinicio, se intenta nuevamente
                InicializaServer();
                // A second failure here escapes unwrapped, in the same way as the retries in
                // AS_GetRecords.
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + MensajeInactividad);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData travels both ways through the service call, so the caller sees any
                // value the service writes back into it.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                //Si el servidor se cae por un reinicio, se intenta nuevamente
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + MensajeInactividad);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row is sent as a plain object. The contract lists object[] as a known type, so
                // an array passed from COM can be serialized.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                //Si el servidor se cae por un reinicio, se intenta nuevamente
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + MensajeInactividad);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // Neither a communication failure nor a timeout rebuilds the channel here, so
                // later calls keep using the current channel until Set_Appserver is called again.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException exc)
            {
                // The communication failure is passed on with its message only, without the type
                // name that the other methods add.
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (System.TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + MensajeInactividad);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message);
            }
        }

        #endregion

        #region IGatewayService Members

        /// <summary>
        /// Aborts the previous channel, which may be faulted, before replacing it.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            if (com != null)
                (com as IClientChannel).Abort();
            g_servidor = pStServidor;
            g_puerto = pStPuerto;
            // Only the channel is stored. The wrapper object that created it is not kept.
            com = new ServiceWrapper<IKNmDchgcWCF>(pStServidor, pStPuerto).Channel;
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the call, so a later reconnect replays this login
                // even if the login itself fails.
                g_data_in = p_data_in;
                // Because the cast is inside the try block, an input that is not an object[] ends
                // up as a COMException from the last catch.
                object[] p_dataIN = (object[])p_data_in;
                object[] p_dataOUT;
                int n = com.ProgramLogin(p_dataIN, out p_dataOUT, out p_txtError);

                p_data_out = p_dataOUT;
                return n;
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException exc)
            {
                // An out parameter must be assigned before returning, so p_data_out becomes the
                // integer 0 rather than an array. The failure is reported as the return value 1
                // together with the message, not as an exception.
                p_data_out = 0;
                p_txtError = exc.Message;

                return 1;
            }
            catch (System.TimeoutException exc)
            {
                p_data_out = 0;
                p_txtError = exc.Message;

                return 1;
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] p_dataIN;
            // DBNull is sent as {""}. Any other value is cast to object[] before the try block, so
            // a wrong type raises an InvalidCastException that is not wrapped.
            if (pDataIN is DBNull)
            {
                p_dataIN = new object[1];
                p_dataIN[0] = "";
            }
            else
                p_dataIN = (object[])pDataIN;
            try
            {
                object[] pTemDataOUT;

                int n = com.Generic(p_dataIN, out pTemDataOUT);

                pDataOUT = pTemDataOUT;
                return n;
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException exc)
            {
                // A communication failure is reported with the inactivity message, and no
                // reconnect is attempted.
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + MensajeInactividad);
            }
            catch (System.TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + MensajeInactividad);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException exc)
            {
                // In this method and the ones after it, the type name and the message are
                // separated by two spaces.
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // Because the cast is inside the try block, a pArrPrograma that is not an object[]
                // is reported as a COMException.
                object[] p_dataIN = (object[])pArrPrograma;
                object[] p_dataOUT;
                com.BuscarPathProgramaArreglo(p_dataIN, pStParams, pStTipUsua, pStCodUsua, out p_dataOUT);
                pDataOUT = p_dataOUT;
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // A pDataIN that is not an object[] fails this cast inside the try block and is
                // reported as a COMException. DBNull gets no special handling here.
                object[] p_dataIN = (object[])pDataIN;
                return com.GenerarRMT(p_dataIN);
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] p_dataIN = (object[])pDataIN;
                com.AsignaEmpresa(p_dataIN);
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] p_dataIN = (object[])pDataIN;

                object[] pTemDataOUT;

                // pStError is filled directly by the service, and the failure branches do not
                // assign it because they throw instead.
                int n = com.EjecutarSQL(p_dataIN, out pTemDataOUT, out pStError);

                pDataOUT = pTemDataOUT;
                return n;
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException exc)
            {
                // EjecutarSQL reconnects and logs in again but does not send the statement again,
                // as it may have run on the server before the connection failed.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + exc.Message);
            }
            catch (TimeoutException exc)
            {
                // The channel and the login are restored so that later calls can work, but the
                // statement is not sent again.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        #endregion

        /// <summary>
        /// Rebuilds the channel through Set_Appserver, which aborts the old channel, and then
        /// replays the stored login on the new session. ProgramLogin never calls this method, so a
        /// failed replay cannot loop. A FaultException raised during the replayed login reaches the
        /// caller as a COMException.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);

            // A login that hits a communication failure or timeout also returns 1.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }

        }

        /// <summary>
        /// The user-facing text for expired sessions. It is used for every timeout, and in several
        /// methods for communication failures as well.
        /// </summary>
        string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel cannot be closed gracefully, so it is aborted. Any other state
                // is closed normally.
                if (((com as IClientChannel).State == CommunicationState.Faulted))
                    (com as IClientChannel).Abort();
                else
                    (com as IClientChannel).Close();
            }
        }

        #endregion
    }
}
