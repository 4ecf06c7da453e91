/*
 * Adapts a WCF session channel for COM callers: each public method turns COM variants into the
 * object arrays the contract expects, calls the matching service operation, and turns failures
 * into COMException. Set_Appserver must run first, since every forwarding call uses the channel it
 * stores in com. ProgramLogin keeps its input so the session can be rebuilt later. On a lost
 * connection, AS_ApplyUpdates, AS_GetRecords, AS_DataRequest, AS_GetProviderNames, AS_GetParams,
 * AS_RowRequest and EjecutarSQL call InicializaServer, which builds a fresh channel, logs in again
 * with the stored input and then repeats the request once. The remaining methods only report the
 * failure.
 */
using System;
using KNmPreinBD.ServiceReference;
using System.Runtime.InteropServices;

namespace KNmPreinBD
{
    /// <summary>
    /// AutoDual exposes the class's own members to COM for both early and late binding, alongside
    /// the interface, under the fixed ProgId and Guid.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [ProgId("KNmPreinBD.KNmPrein")]
    [Guid("7907F1A5-F9C4-418E-B11A-B9F5FD88C077")]
    public class KNmPrein : IKNmPrein, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Follows an exception type name in the COMException text for communication and timeout
        /// failures in most methods, for example "System.TimeoutException" followed by this text.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Null until Set_Appserver runs, so any forwarding method called before then fails with a
        /// NullReferenceException that reaches the caller as a COMException. It is replaced on each
        /// reconnect.
        /// </summary>
        private IKNmPreinWCF com;
        /// <summary>
        /// The last login input, which InicializaServer sends again after it rebuilds the channel.
        /// </summary>
        private Object g_data_in;
        /// <summary>
        /// These two receive the output and error text of the automatic re-login. Only g_Txterror
        /// is read, to build the COMException when that login fails.
        /// </summary>
        private Object g_data_out;
        private String g_Txterror;
        /// <summary>
        /// Server and port from the last Set_Appserver call, reused by InicializaServer to rebuild
        /// the channel.
        /// </summary>
        private String g_server;
        private String g_port;

        #region IAppServer members
        /// <summary>
        /// A fault raised by the service is passed on as is; a communication failure rebuilds the
        /// channel, logs in again and retries once. A failure during that retry is not caught here
        /// and reaches the caller unwrapped. After a timeout the server may already have applied the
        /// delta, so the channel is rebuilt and the timeout reported without sending it again.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                // A null result is replaced by DBNull.Value, so the COM caller gets a null variant
                // and not a null reference. The retry below does the same.
                object pData = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (pData == null)
                    return DBNull.Value;
                else
                    return pData;

            }
            catch (System.ServiceModel.FaultException eFaultWCF)
            {
                // Only the fault's message is kept. Unlike the other branches, no exception type
                // name is added in front.
                throw new System.Runtime.InteropServices.COMException(eFaultWCF.Message);
            }
            catch (System.ServiceModel.CommunicationException eComm)
            {
                // If the re-login inside InicializaServer fails, its COMException leaves this
                // handler at once and the delta is not sent again.
                InicializaServer();

                object pData = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (pData == null)
                    return DBNull.Value;
                else
                    return pData;



            }
            catch (TimeoutException time)
            {
                InicializaServer();

                throw new System.Runtime.InteropServices.COMException(time.GetType().FullName + Message);



            }
            catch (Exception e)
            {
                // Any other exception is reported as its full type name followed directly by its
                // message, with no separator between them.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Normalizes the COM arguments into the object array the contract needs, then forwards;
        /// a communication or timeout failure rebuilds the channel, logs in again and retries once.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The contract takes a string, so a null command text is sent as an empty one.
            if (CommandText == null)
            {
                CommandText = "";
            }

            // A DBNull parameter becomes an empty string, which the next step wraps into the
            // one-element array { "" }.
            if (Params is System.DBNull)
            {
                Params = "";
            }


            object[] obj;

            // The contract needs object[]. An array is passed through as it is, and any other
            // single value is wrapped; for example, Params = 5 is sent as { 5 }.
            if (Params is System.Object[])
            {
                obj = (object[])Params;
            }
            else
            {
                obj = new object[] { Params };

            }
            try
            {

                Object pData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref obj, ref OwnerData);
                // Params is set to an empty string on return. The array that the service hands
                // back through obj is not copied back to the caller.
                Params = "";
                return pData;

            }
            catch (System.ServiceModel.FaultException eFaultWCF)
            {

                throw new System.Runtime.InteropServices.COMException(eFaultWCF.Message);
            }
            catch (System.ServiceModel.CommunicationException eComm)
            {
                InicializaServer();
                Object pData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref obj, ref OwnerData);
                Params = "";
                return pData;


            }
            catch (TimeoutException time)
            {

                // Unlike the other AS_ methods, a timeout here also reconnects and repeats the
                // call once. A second failure from the repeated call is not wrapped by this
                // method.
                InicializaServer();
                Object pData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref obj, ref OwnerData);
                Params = "";
                return pData;


            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Lost connections reconnect and retry once. Timeouts are only reported with the
        /// inactivity text.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] obj;


            // This conversion runs before the try. DBNull is sent as { "" }, and any value that is
            // neither DBNull nor an object array raises InvalidCastException directly, not as a
            // COMException.
            if (!(Data is System.DBNull))
            {
                obj = (object[])Data;
            }
            else
            {
                obj = new object[] { "" };
            }


            try
            {
                return com.AS_DataRequest(ProviderName, obj);
            }
            catch (System.ServiceModel.FaultException eFaultWCF)
            {

                throw new System.Runtime.InteropServices.COMException(eFaultWCF.Message);
            }
            catch (System.ServiceModel.CommunicationException eComm)
            {

                // An exception thrown inside this handler, from the re-login or from the retried
                // call, is not caught by the later catch clauses and reaches the caller as it was
                // raised.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, obj);

            }
            catch (TimeoutException time)
            {

                throw new System.Runtime.InteropServices.COMException(time.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Takes no arguments and follows the same recovery as AS_DataRequest: one reconnect and
        /// retry on a lost connection, and only a report on timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException eFaultWCF)
            {

                throw new System.Runtime.InteropServices.COMException(eFaultWCF.Message);
            }
            catch (System.ServiceModel.CommunicationException eComm)
            {
                InicializaServer();
                return com.AS_GetProviderNames();

            }
            catch (TimeoutException time)
            {

                throw new System.Runtime.InteropServices.COMException(time.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// OwnerData travels by reference in both the first call and the retry, so the value the
        /// service returns replaces the caller's value.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {

            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException eFaultWCF)
            {

                throw new System.Runtime.InteropServices.COMException(eFaultWCF.Message);
            }
            catch (System.ServiceModel.CommunicationException eComm)
            {

                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);

            }
            catch (TimeoutException time)
            {
                throw new System.Runtime.InteropServices.COMException(time.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Row goes to the service unchanged, without the DBNull or array conversion that
        /// AS_GetRecords applies. Its recovery is the same as in AS_GetParams.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException eFaultWCF)
            {

                throw new System.Runtime.InteropServices.COMException(eFaultWCF.Message);
            }
            catch (System.ServiceModel.CommunicationException eComm)
            {

                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException time)
            {
                throw new System.Runtime.InteropServices.COMException(time.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException eFaultWCF)
            {

                throw new System.Runtime.InteropServices.COMException(eFaultWCF.Message);
            }
            catch (System.ServiceModel.CommunicationException eComm)
            {

                // Unlike the other AS_ methods, a lost connection is not retried. It is passed on
                // with only its own message, and com keeps the failed channel.
                throw new System.Runtime.InteropServices.COMException(eComm.Message);
            }
            catch (TimeoutException time)
            {
                throw new System.Runtime.InteropServices.COMException(time.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }

        }

        #endregion

        #region IKNmPrein members



        /// <summary>
        /// Builds a new channel every time and aborts the old one. The arguments are kept for
        /// reconnects.
        /// </summary>
        public void Set_Appserver(string server, string port)
        {
            g_server = server;
            g_port = port;

            // The new channel is created before the old one is aborted. Abort, unlike Close, does
            // not throw when the old channel is faulted.
            KactusDiscovery.ServiceWrapper<IKNmPreinWCF> svcDiscovery =
                 new KactusDiscovery.ServiceWrapper<IKNmPreinWCF>(
                     server, port);
            // On the first call com is null, so nothing is aborted.
            if (com != null)
                ((System.ServiceModel.IClientChannel)com).Abort();
            com = svcDiscovery.Channel;


        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out String p_txtError)

        {

            try
            {
                // Stored before the cast, so even input that fails the cast is what
                // InicializaServer later sends.
                g_data_in = p_data_in;

                // A value that is not an object array fails here. Through the last handler, it
                // reaches the caller as a COMException that carries only the message.
                object[] pData = (Object[])p_data_in;



                Object[] pDataOut;

                // The service decides the return code. InicializaServer treats 1 as a failed
                // login.
                int pReturn = com.ProgramLogin(pData, out pDataOut, out p_txtError);
                p_data_out = pDataOut;
                return pReturn;

            }
            catch (System.ServiceModel.FaultException eFaultWCF)
            {
                throw new System.Runtime.InteropServices.COMException(eFaultWCF.Message);
            }
            catch (System.ServiceModel.CommunicationException eComm)
            {
                // A transport failure is not thrown. It comes back as result 1, a failed login, with
                // the message in p_txtError and 0 as the output data.
                p_data_out = 0;
                p_txtError = eComm.Message;
                return 1;

            }
            catch (TimeoutException time)
            {
                // A timeout is handled like a lost connection: the result is 1 and the timeout's
                // message becomes the error text.
                p_data_out = 0;
                p_txtError = time.Message;
                return 1;

            }
            catch (Exception e)
            {

                // Unlike most methods, no type name is put in front of the message here.
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }

        }


        public int Generic(Object pDataIN, out Object pDataOUT)
        {

            Object[] pData;

            // This runs outside the try. DBNull becomes { "" }, and any other value that is not an
            // array raises InvalidCastException without being wrapped.
            if (pDataIN is DBNull)
            {
                pData = new Object[] { "" };
            }
            else
            {
                pData = (Object[])pDataIN;
            }


            try
            {
                Object[] pDataOut;
                int pReturn = com.Generic(pData, out pDataOut);
                pDataOUT = pDataOut;
                return pReturn;

            }
            catch (System.ServiceModel.FaultException eFaultWCF)
            {
                throw new System.Runtime.InteropServices.COMException(eFaultWCF.Message);
            }
            catch (System.ServiceModel.CommunicationException eComm)
            {
                // There is no reconnect here. The caller gets the type name followed directly by
                // the inactivity text, and com keeps the failed channel.
                throw new System.Runtime.InteropServices.COMException(eComm.GetType().FullName + Message);
            }
            catch (TimeoutException time)
            {
                throw new System.Runtime.InteropServices.COMException(time.GetType().FullName + Message);
            }
            catch (Exception e)
            {

                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }

        }



        public DateTime BuscarFechaServidor()
        {

            try
            {


                return com.BuscarFechaServidor();

            }
            catch (System.ServiceModel.FaultException eFaultWCF)
            {

                throw new System.Runtime.InteropServices.COMException(eFaultWCF.Message);
            }

            catch (System.ServiceModel.CommunicationException eComm)
            {
                // From this method on, the type name and the text are separated by two spaces. A
                // lost connection is reported, not retried.
                throw new System.Runtime.InteropServices.COMException(eComm.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException time)
            {
                throw new System.Runtime.InteropServices.COMException(time.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {

                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }



        }



        /// <summary>
        /// Forwards the program code without conversion or retry. Each failure becomes a
        /// COMException.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {


            try
            {

                com.ActualizarSalidas(pStCodProg);


            }
            catch (System.ServiceModel.FaultException eFaultWCF)
            {

                throw new System.Runtime.InteropServices.COMException(eFaultWCF.Message);
            }
            catch (System.ServiceModel.CommunicationException eComm)
            {
                throw new System.Runtime.InteropServices.COMException(eComm.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException time)
            {
                throw new System.Runtime.InteropServices.COMException(time.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {

                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }


        }

        public void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array argument becomes a COMException whose
                // text names InvalidCastException. The three strings pass through unchanged.
                Object[] pData = (Object[])pArrPrograma;
                Object[] pDataOut;

                com.BuscarPathProgramaArreglo(pData, pStParams, pStTipUsua, pStCodUsua, out pDataOut);
                pDataOUT = pDataOut;

            }
            catch (System.ServiceModel.FaultException eFaultWCF)
            {

                throw new System.Runtime.InteropServices.COMException(eFaultWCF.Message);
            }
            catch (System.ServiceModel.CommunicationException eComm)
            {
                throw new System.Runtime.InteropServices.COMException(eComm.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException time)
            {
                throw new System.Runtime.InteropServices.COMException(time.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {

                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {

                // Casts to object[], forwards, and returns the service's integer unchanged. A
                // failed cast is reported like any other exception.
                Object[] pData = (Object[])pDataIN;

                return com.GenerarRMT(pData);
            }
            catch (System.ServiceModel.FaultException eFaultWCF)
            {

                throw new System.Runtime.InteropServices.COMException(eFaultWCF.Message);
            }
            catch (System.ServiceModel.CommunicationException eComm)
            {
                throw new System.Runtime.InteropServices.COMException(eComm.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException time)
            {
                throw new System.Runtime.InteropServices.COMException(time.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {

                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }

        }


        public void AsignaEmpresa(Object pDataIN)
        {


            try
            {

                // Same pattern as GenerarRMT, without a return value.
                Object[] pData = (Object[])pDataIN;

                com.AsignaEmpresa(pData);

            }
            catch (System.ServiceModel.FaultException eFaultWCF)
            {

                throw new System.Runtime.InteropServices.COMException(eFaultWCF.Message);
            }
            catch (System.ServiceModel.CommunicationException eComm)
            {
                throw new System.Runtime.InteropServices.COMException(eComm.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException time)
            {
                throw new System.Runtime.InteropServices.COMException(time.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {

                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        /// <summary>
        /// The only non-AS_ method that reconnects and retries, once, after a lost connection. After
        /// a timeout the server may already have run the SQL, so the channel is rebuilt and the
        /// timeout reported without sending it again.
        /// </summary>
        public int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError)
        {

            try
            {
                Object[] pData = (Object[])pDataIN;
                Object[] pDataOut;
                int pReturn = com.EjecutarSQL(pData, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return pReturn;

            }
            catch (System.ServiceModel.FaultException eFaultWCF)
            {
                throw new System.Runtime.InteropServices.COMException(eFaultWCF.Message);
            }
            catch (System.ServiceModel.CommunicationException eComm)
            {
                InicializaServer();
                // The input is cast again because the pData of the try block is out of scope here.
                // The retried call also sets pStError again.
                Object[] pData = (Object[])pDataIN;
                Object[] pDataOut;
                int pReturn = com.EjecutarSQL(pData, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return pReturn;
            }
            catch (TimeoutException time)
            {

                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(time.GetType().FullName + "  " + Message);



            }
            catch (Exception e)
            {

                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }

        }


        /// <summary>
        /// FunctionName is forwarded as it is, and the service's object array is returned to COM as
        /// a single object. Failures are reported without a retry.
        /// </summary>
        public int ExecRemoteFunction(string FunctionName, Object pDataIn, out Object pDataOut, out string pStError)
        {
            try
            {
                Object[] pData = (Object[])pDataIn;

                Object[] pDataOut2;
                int pReturn = com.ExecRemoteFunction(FunctionName, pData, out pDataOut2, out pStError);
                pDataOut = pDataOut2;
                return pReturn;
            }
            catch (System.ServiceModel.FaultException eFaultWCF)
            {

                throw new System.Runtime.InteropServices.COMException(eFaultWCF.Message);
            }
            catch (System.ServiceModel.CommunicationException eComm)
            {
                throw new System.Runtime.InteropServices.COMException(eComm.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException time)
            {
                throw new System.Runtime.InteropServices.COMException(time.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {

                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #endregion






        /// <summary>
        /// Rebuilds the channel from g_server and g_port, then logs in with g_data_in. ProgramLogin
        /// turns connection and timeout errors into result 1, so an unreachable server surfaces
        /// here as a COMException with that error text, and the caller's retry never runs.
        /// </summary>
        private void InicializaServer()
        {

            Set_Appserver(g_server, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }

        }


        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }





        #region IDisposable Members

        public void Dispose()
        {

            // Nothing happens if Set_Appserver never ran.
            if (com != null)
            {
                // Close on a faulted channel throws, so a faulted channel is aborted. A channel in
                // any other state is closed.
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)com).Abort();
                }
                else
                {
                    ((System.ServiceModel.IClientChannel)com).Close();
                }
            }

        }

        #endregion


    }
}
