/*
 * Forwards each call from a COM client to a WCF service channel that requires a session. It turns
 * variant-style arguments such as DBNull or single values into the object arrays the service
 * contract expects, and it turns failures into COMException. Set_Appserver has to run first,
 * because it stores the server address and service name and creates the channel. ProgramLogin
 * records its input so that InicializaServer can rebuild the channel and log in again with the
 * same data. Several methods handle a CommunicationException by doing that once and retrying.
 * Dispose closes the channel, or aborts it if it has faulted.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KNmPretrBD.ServiceReference;

namespace KNmPretrBD
{
    [ProgId("KNmPretrBD.KNmPretr")]
    [ComVisible(true)]
    [Guid("A87BF11A-B2CA-4DAA-A16D-B22ED208A964")]
    [ClassInterface(ClassInterfaceType.AutoDual)]

    public class KNmPretr : IKNmPretr, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// The service channel. It stays null until Set_Appserver runs, and every forwarding member
        /// dereferences it without checking.
        /// </summary>
        private IKNmPretrWCF com;
        //variables temporales siempre dentro de la clase
        private object g_data_in;
        /// <summary>
        /// Receives the output of a login replayed by InicializaServer. Nothing else in this class
        /// reads it.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text from a replayed login. InicializaServer throws it as the COMException message
        /// when that login returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Address and service name kept from Set_Appserver, so the channel can be rebuilt after a
        /// failure without the caller supplying them again.
        /// </summary>
        private string g_serverAddress;
        private string g_serviceName;
        /// <summary>
        /// Inactivity-timeout notice, in Spanish, asking the user to log in again. Most timeout
        /// handlers append it after the exception type name, and some communication-failure
        /// handlers do too.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Does nothing. The channel does not exist until Set_Appserver is called.
        /// </summary>
        public KNmPretr()
        {
        }

        /// <summary>
        /// Recreates the channel from the stored values, then replays the stored login.
        /// ProgramLogin reports communication failures and timeouts as a return value of 1 rather
        /// than throwing, so the check below turns that code into an exception for whichever method
        /// is retrying.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_serverAddress, g_serviceName);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }
        /// <summary>
        /// Called by the COM client.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors,
         out int ErrorCount, ref object OwnerData)
        {
            object pvarresult;
            try
            {
                // A null result from the service is returned as DBNull.Value, so the COM caller
                // gets a database-null variant instead of an empty one.
                pvarresult = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount,
                                ref OwnerData);
                if (pvarresult == null)
                {
                    return DBNull.Value;

                }
                else
                {
                    return pvarresult;
                }

            }
            catch (FaultException E)
            {
                // FaultException derives from CommunicationException, so this handler has to stay
                // ahead of the next one. Otherwise server-side faults would trigger a reconnect
                // and retry. Only the server's message is forwarded.
                throw new COMException(E.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and logs in again, then retries once. Nothing catches exceptions from
                // the retry, so a second failure reaches the caller as its original type.
                InicializaServer();
                pvarresult = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount,
                                ref OwnerData);

                if (pvarresult == null)
                    return DBNull.Value;
                else
                {
                    return pvarresult;
                }
            }
            catch (TimeoutException E)
            {
                // Not retried: the server may already have applied the delta.
                throw new COMException(E.GetType().FullName + Message);
            }
            catch (Exception E)
            {
                // The type name and message are joined with no separator, for example
                // "System.InvalidCastException" followed straight away by the message text.
                throw new COMException(E.GetType().FullName + E.Message);
            }
        }
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options,
            string CommandText, ref object Params, ref object OwnerData)
        {
            // The contract gets an empty string instead of a null command text.
            if (CommandText == null)
                CommandText = "";

            // A DBNull Params becomes "", which the next step wraps as a one-element array. For
            // example, DBNull gives {""}, 5 gives {5}, and an object[] passes through unchanged.
            if (Params is DBNull)
                Params = "";

            object[] pDataParams;
            if (Params is object[])
                pDataParams = (object[])Params;
            else
            {
                pDataParams = new object[1];
                pDataParams[0] = Params;
            }
            try
            {
                object pvarresult = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pDataParams, ref OwnerData);
                // Params is reset to "" after the call. Whatever the service wrote back into
                // pDataParams is therefore not returned to the COM caller.
                Params = "";
                return pvarresult;
            }
            catch (FaultException E)
            {
                throw new COMException(E.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object pvarresult = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pDataParams, ref OwnerData);
                Params = "";
                return pvarresult;
            }
            catch (TimeoutException)
            {
                // Unlike most methods here, a timeout on AS_GetRecords also triggers a reconnect
                // and one retry.
                InicializaServer();
                object pvarresult = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pDataParams, ref OwnerData);
                Params = "";
                return pvarresult;
            }
            catch (Exception E)
            {
                throw new COMException(E.GetType().FullName + E.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] pDataParams;

            // Any Data other than DBNull has to be an object[]. The cast is outside the try, so a
            // value of another type raises InvalidCastException directly instead of a
            // COMException.
            if (!(Data is DBNull))
                pDataParams = (object[])Data;
            else
            {
                pDataParams = new object[1];
                pDataParams[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, pDataParams);


            }
            catch (FaultException E)
            {
                throw new COMException(E.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, pDataParams);
            }
            catch (TimeoutException E)
            {
                throw new COMException(E.GetType().FullName + Message);
            }
            catch (Exception E)
            {
                throw new COMException(E.GetType().FullName + E.Message);
            }
        }


        /// <summary>
        /// Takes no arguments. It only forwards the call and applies the same reconnect-and-retry
        /// on communication failure.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();


            }
            catch (FaultException E)
            {
                throw new COMException(E.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException E)
            {
                throw new COMException(E.GetType().FullName + Message);
            }
            catch (Exception E)
            {
                throw new COMException(E.GetType().FullName + E.Message);
            }

        }

        /// <summary>
        /// OwnerData goes out and comes back by reference through the service. Otherwise the error
        /// handling matches AS_GetProviderNames.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);


            }
            catch (FaultException E)
            {
                throw new COMException(E.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException E)
            {
                throw new COMException(E.GetType().FullName + Message);
            }
            catch (Exception E)
            {
                throw new COMException(E.GetType().FullName + E.Message);
            }
        }

        /// <summary>
        /// Row and OwnerData are forwarded unchanged. Row is not converted to an array here.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType,
         ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);


            }
            catch (FaultException E)
            {
                throw new COMException(E.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException E)
            {
                throw new COMException(E.GetType().FullName + Message);
            }
            catch (Exception E)
            {
                throw new COMException(E.GetType().FullName + E.Message);
            }
        }

        /// <summary>
        /// Unlike the other AS_ methods, AS_Execute does not reconnect. A communication failure
        /// comes back as a COMException carrying just the exception's message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params,
         ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException E)
            {
                throw new COMException(E.Message);
            }
            catch (CommunicationException E)
            {
                throw new COMException(E.Message);
            }
            catch (TimeoutException E)
            {
                throw new COMException(E.GetType().FullName + Message);
            }
            catch (Exception E)
            {
                throw new COMException(E.GetType().FullName + E.Message);
            }

        }


        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the cast, so InicializaServer can replay it even if
                // this attempt fails.
                g_data_in = p_data_in;
                // The cast is inside the try. Input that is not an array is reported through the
                // general handler as a COMException holding only the message.
                object[] pDataIN = (object[])p_data_in;
                object[] pDataOUT;
                int retorno_ = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return retorno_;
            }
            catch (FaultException E)
            {
                throw new COMException(E.Message);
            }
            catch (CommunicationException E)
            {
                // Communication failures and timeouts do not throw; they return 1, the error code,
                // with the exception text in p_txtError and 0 in p_data_out.
                p_data_out = 0;
                // Both outputs must be assigned before returning, because they are out parameters.
                // The 0 stands in for the data the service did not send back.
                p_txtError = E.Message;
                return 1;
            }
            catch (TimeoutException E)
            {
                p_data_out = 0;
                p_txtError = E.Message;
                return 1;
            }
            catch (Exception E)
            {
                // Unlike most handlers in this class, this one omits the exception type name from
                // the message.
                throw new COMException(E.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] _pDataIN;

            // A DBNull input is sent as {""}. Any other value must already be an object[], and
            // that cast happens before the try.
            if (pDataIN is DBNull)
            {
                _pDataIN = new object[1];
                _pDataIN[0] = "";
            }
            else
            {
                _pDataIN = (object[])pDataIN;
            }

            try
            {
                object[] _pDataOUT;
                int retorno_ = com.Generic(_pDataIN, out _pDataOUT);
                pDataOUT = _pDataOUT;

                return retorno_;
            }
            catch (FaultException E)
            {
                throw new COMException(E.Message);
            }
            catch (CommunicationException E)
            {
                // Generic does not retry. A communication failure is reported the same way as a
                // timeout, with the inactivity notice.
                throw new COMException(E.GetType().FullName + Message);
            }
            catch (TimeoutException E)
            {
                throw new COMException(E.GetType().FullName + Message);
            }
            catch (Exception E)
            {
                throw new COMException(E.GetType().FullName + E.Message);
            }
        }



        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException E)
            {
                throw new COMException(E.Message);
            }
            catch (CommunicationException E)
            {
                // From this method on, the type name and the text are separated by two spaces.
                throw new COMException(E.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException E)
            {
                throw new COMException(E.GetType().FullName + "  " + Message);
            }
            catch (Exception E)
            {
                throw new COMException(E.GetType().FullName + "  " + E.Message);
            }
        }



        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // The return only ends the method early. The catch blocks apply only to the
                // forwarded call.
                com.ActualizarSalidas(pStCodProg);
                return;
            }
            catch (FaultException E)
            {
                throw new COMException(E.Message);
            }
            catch (CommunicationException E)
            {
                throw new COMException(E.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException E)
            {
                throw new COMException(E.GetType().FullName + "  " + Message);
            }
            catch (Exception E)
            {
                throw new COMException(E.GetType().FullName + "  " + E.Message);
            }

        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The program array must be an object[]. If it is not, the general handler reports
                // InvalidCastException as a COMException.
                object[] pDataArray = (object[])pArrPrograma;
                object[] pDataOUTTEMP;
                com.BuscarPathProgramaArreglo(pDataArray, pStParams, pStTipUsua, pStCodUsua, out pDataOUTTEMP);
                // The temporary array is needed because an out parameter of type object cannot be
                // passed directly where object[] is expected.
                pDataOUT = pDataOUTTEMP;

            }
            catch (FaultException E)
            {
                throw new COMException(E.Message);
            }
            catch (CommunicationException E)
            {
                throw new COMException(E.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException E)
            {
                throw new COMException(E.GetType().FullName + "  " + Message);
            }
            catch (Exception E)
            {
                throw new COMException(E.GetType().FullName + "  " + E.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The service's integer result is returned unchanged.
                object[] pDataArray = (object[])pDataIN;
                return com.GenerarRMT(pDataArray);
            }
            catch (FaultException E)
            {
                throw new COMException(E.Message);
            }
            catch (CommunicationException E)
            {
                throw new COMException(E.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException E)
            {
                throw new COMException(E.GetType().FullName + "  " + Message);
            }
            catch (Exception E)
            {
                throw new COMException(E.GetType().FullName + "  " + E.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // The cast happens inside the try, so input that is not an array is reported as a
                // COMException with its type name.
                object[] pDataArray = (object[])pDataIN;
                com.AsignaEmpresa(pDataArray);
            }
            catch (FaultException E)
            {
                throw new COMException(E.Message);
            }
            catch (CommunicationException E)
            {
                throw new COMException(E.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException E)
            {
                throw new COMException(E.GetType().FullName + "  " + Message);
            }
            catch (Exception E)
            {
                throw new COMException(E.GetType().FullName + "  " + E.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] pDataINArray;
            object[] pDataOUTArray;
            int retorno_;
            try
            {
                // The out parameters have to be assigned before returning. The service assigns
                // pStError, and pDataOUT is copied from the array it returns.
                pDataINArray = (object[])pDataIN;
                retorno_ = com.EjecutarSQL(pDataINArray, out pDataOUTArray, out pStError);
                pDataOUT = pDataOUTArray;
                return retorno_;
            }
            catch (FaultException E)
            {
                throw new COMException(E.Message);
            }
            catch (CommunicationException)
            {
                // After reconnecting, the input is cast again and the statement is sent a second
                // time. Both outputs then come from the retry.
                InicializaServer();

                object[] pDataINArray2 = (object[])pDataIN;
                object[] pDataOUTArray2;
                int retorno = com.EjecutarSQL(pDataINArray2, out pDataOUTArray2, out pStError);
                pDataOUT = pDataOUTArray2;
                return retorno;

            }
            catch (TimeoutException E)
            {
                // Not retried: the server may already have run the statement.
                throw new COMException(E.GetType().FullName + "  " + Message);
            }
            catch (Exception E)
            {
                throw new COMException(E.GetType().FullName + "  " + E.Message);
            }
        }

        public void Set_Appserver(string valueA, string valueB)
        {
            // Saved before the channel is replaced, so InicializaServer can call this method again
            // with the same values.
            g_serverAddress = valueA;
            g_serviceName = valueB;
            // Each call aborts the previous channel, which may be faulted, and replaces it.
            if (com != null)
                ((IClientChannel)com).Abort();
            // The new channel comes from the wrapper, built from the address and service name.
            // Every forwarding member uses it from here on.
            com = new KactusDiscovery.ServiceWrapper<IKNmPretrWCF>(valueA, valueB).Channel;
        }
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// Releases the channel if one was created. If Set_Appserver never ran, there is nothing to
        /// release.
        /// </summary>
        public void Dispose()
        {
            //Source: http://msdn.microsoft.com/en-us/library/aa355056.aspx
            if (com != null)
            {
                // Calling Close on a faulted channel throws, so a faulted channel is aborted
                // instead. A healthy channel is closed gracefully, which ends its session.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }


        }
    }
}
