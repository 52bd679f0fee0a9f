/*
 * Exposes a sessionful WCF client channel to COM callers, covering the IAppServer data calls plus
 * the login and processing operations of the remote contract. Set_Appserver builds the channel and
 * saves its two values, and ProgramLogin saves the login input. When some calls hit a
 * CommunicationException, InicializaServer replays both to open a new session and the call is
 * repeated once. Methods that take data cast or wrap COM variants into object arrays. Most methods
 * turn WCF errors into COMException, passing a fault's message through and tagging transport or
 * timeout errors with the exception type name.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using KNmCcontBD.ServiceReference;

namespace KNmCcontBD
{
    /// <summary>
    /// AutoDual exposes the public methods as a dual COM interface. COM clients register and look
    /// the class up by the GUID and ProgId, so changing either detaches existing clients.
    /// </summary>
    [Guid("F3EF40FD-975D-4221-A93D-5947C1E358F4")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmCcontBD.KNmCcont")]
    [ComVisible(true)]
    public class KNmCcont : IKNmCcont, Midas.IAppServer, IDisposable
    {
        #region Variables
        /// <summary>
        /// Client channel for the remote contract. It is replaced by every Set_Appserver call,
        /// including the rebuild in InicializaServer, and closed or aborted by Dispose. Before the
        /// first Set_Appserver it is null, and calls fail with a COMException wrapping a
        /// NullReferenceException.
        /// </summary>
        private IKNmCcontWCF com;
        /// <summary>
        /// Last login input, saved by ProgramLogin so InicializaServer can log in again on a new
        /// channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the output of the replayed login. The retry does not read it.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text of the replayed login, used as the COMException message when that login
        /// returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Values from the last Set_Appserver call, reused when the channel is rebuilt.
        /// </summary>
        private string g_valueA;
        private string g_valueB;
        /// <summary>
        /// Appended to the exception type name for timeouts and, in some methods, transport errors.
        /// The earlier methods join the two with no separator, and methods from BuscarFechaServidor
        /// on put two spaces between them.
        /// </summary>
        private string InactivityMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        #endregion

        #region Constructors/Destructors
        /// <summary>
        /// Leaves the channel unset. Set_Appserver and then ProgramLogin must run before data
        /// calls, and before any reconnect can replay them.
        /// </summary>
        public KNmCcont()
        {           
        }

        /// <summary>
        /// Rebuilds the session after a transport error. The contract requires a session, and each
        /// channel carries its own, so a new channel is created first and the saved login is
        /// replayed on it. A replayed login returning 1 stops the retry with the server's error
        /// text.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(this.g_valueA, this.g_valueB);
            int resp = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);
            if (resp == 1)
                throw new COMException(g_Txterror);
        }
        #endregion

        #region Methods

        ///<summary>
        ///<para>Inicializa el dataservice</para>
        ///<para>Date: 31 May/2012</para>
        ///</summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            // Saved before the channel is built so that InicializaServer reconnects with the same
            // values.
            g_valueA = valueA; g_valueB = valueB;
            // The channel it replaces, often left faulted by a failure, is released first.
            if (this.com != null)
                ((IClientChannel)this.com).Abort();
            // Only the wrapper's Channel is kept, and later code casts it to IClientChannel, so it
            // must implement that interface.
            this.com = new ServiceWrapper<IKNmCcontWCF>(valueA, valueB).Channel;
        }

        #region IAppserver

        /// <summary>
        /// Applies a client delta on the server. A null result becomes DBNull.Value, so the COM
        /// caller receives a null variant rather than an empty one.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so its catch must stay ahead of
            // that one or server faults would trigger a reconnect. TimeoutException is not a
            // CommunicationException and needs its own catch.
            try
            {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (result == null)
                    return DBNull.Value;
                return result;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // One retry on a new session. An exception from the retry is thrown inside this
                // catch block, so the sibling catches below do not convert it and it reaches the
                // caller unwrapped.
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return DBNull.Value;
                return result;
            }
            catch (TimeoutException ets)
            {
                // Not retried: the server may already have applied the delta.
                throw new COMException(ets.GetType().FullName + this.InactivityMessage);
            }
            catch (Exception ea)
            {
                // Any other error, such as the null channel before Set_Appserver, is reported as
                // its full type name followed directly by its message.
                throw new COMException(ea.GetType().FullName + ea.Message);
            }
        }

        /// <summary>
        /// Fetches records for a provider. The contract takes Params as object[], so a COM array
        /// passes through unchanged and any other value is wrapped in a one-element array. A null
        /// CommandText is sent as an empty string.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";

            // DBNull becomes an empty string and so reaches the server as { "" }. A single value
            // such as 5 is sent as { 5 }.
            if (Params is System.DBNull)
                Params = "";

            object[] arr;
            if (!(Params is System.DBNull) && (Params is object[]))
            {
                arr = (object[])Params;
            }
            else
            {
                arr = new object[1];
                arr[0] = Params;
            }

            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arr, ref OwnerData);
                // Params is set to an empty string after the call, so the caller does not receive
                // the array that came back through ref arr.
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arr, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                // Unlike the calls that change data, a read is repeated after a timeout as well,
                // on a new session.
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arr, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ea)
            {
                throw new COMException(ea.GetType().FullName + ea.Message);
            }
        }


        /// <summary>
        /// Sends a provider request, with DBNull becoming { "" }. The cast runs before the try, so
        /// a Data that is neither DBNull nor object[] ends in an InvalidCastException instead of a
        /// COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arr;

            if (!(Data is System.DBNull))
            {
                arr = (object[])Data;
            }
            else
            {
                arr = new object[1];
                arr[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, arr);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Retried once after reconnecting. Timeouts are not retried here.
                return com.AS_DataRequest(ProviderName, arr);
            }
            catch (TimeoutException ets)
            {
                throw new COMException(ets.GetType().FullName + this.InactivityMessage);
            }
            catch (Exception ea)
            {
                throw new COMException(ea.GetType().FullName + ea.Message);
            }
        }

        /// <summary>
        /// Returns the server's provider list. A transport error gets one reconnect and retry.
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
            catch (TimeoutException ets)
            {
                throw new COMException(ets.GetType().FullName + this.InactivityMessage);
            }
            catch (Exception ea)
            {
                throw new COMException(ea.GetType().FullName + ea.Message);
            }
        }

        /// <summary>
        /// OwnerData goes by reference, so whatever the server writes back reaches the COM caller.
        /// The retry sends the value as it stands after the failed attempt.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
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
            catch (TimeoutException ets)
            {
                throw new COMException(ets.GetType().FullName + this.InactivityMessage);
            }
            catch (Exception ea)
            {
                throw new COMException(ea.GetType().FullName + ea.Message);
            }
        }

        /// <summary>
        /// Row and RequestType go to the server unconverted. Transport errors get one reconnect and
        /// retry, and timeouts get none.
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
            catch (TimeoutException ets)
            {
                throw new COMException(ets.GetType().FullName + this.InactivityMessage);
            }
            catch (Exception ea)
            {
                throw new COMException(ea.GetType().FullName + ea.Message);
            }
        }

        /// <summary>
        /// Runs a provider command with no retry, so every error, transport ones included, becomes
        /// a COMException. Params and OwnerData come back from the server by reference.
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
            catch (TimeoutException ets)
            {
                throw new COMException(ets.GetType().FullName + this.InactivityMessage);
            }
            catch (Exception ea)
            {
                throw new COMException(ea.GetType().FullName + ea.Message);
            }
        }
        #endregion

        ///<summary>
        ///<para>Verifica las credenciales de usuario</para>
        ///<para>Date: 24/05/2012</para>
        ///</summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            // The input is saved before the call, even if this login then fails, so a later
            // reconnect replays the latest attempt. A non-array input fails the cast and surfaces
            // as a COMException through the general catch.
            try
            {
                g_data_in = p_data_in;
                var pDataIn = (object[])p_data_in;
                object[] pDataOut;
                int result = com.ProgramLogin(pDataIn, out pDataOut, out p_txtError);
                p_data_out = pDataOut;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Transport errors and timeouts do not throw. They return 0, set the output to 0
                // and put the exception message in p_txtError, so callers must check that text.
                // InicializaServer throws only on a result of 1.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        ///<summary>
        ///<para>Metodo generico</para>
        ///<para>Date: 24/05/2012</para>
        ///</summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] Arreglo;
            // DBNull is sent as { "" }. Any other input is cast before the try, so a non-array
            // input surfaces as an InvalidCastException.
            if (pDataIN is System.DBNull)
            {
                Arreglo = new object[1];
                Arreglo[0] = "";
            }
            else
            {
                Arreglo = (object[])pDataIN;
            }

            try
            {
                object[] pDataOut;
                int result = com.Generic(Arreglo, out pDataOut);
                pDataOUT = pDataOut;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Transport errors are not retried here and are reported like timeouts. The
                // message is the type name followed directly by the inactivity text, e.g.
                // "System.ServiceModel.CommunicationException" plus that text.
                throw new COMException(ex.GetType().FullName + this.InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        ///<summary>
        ///<para>Busca la Fecha del Servidor</para>
        ///<para>Date: 24/05/2012</para>
        ///</summary>
        public DateTime BuscarFechaServidor()
        {
            // Returns the server's clock value without retrying. Errors other than faults put two
            // spaces between the type name and the text.
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        ///<summary>
        ///<para>Actualizar Programas Salidas</para>
        ///<para>Date: 15/june/2012</para>
        ///</summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            // Sends the program code to the server with no reconnect. Errors map as in
            // BuscarFechaServidor.
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        ///<summary>
        ///<para>Busca el path de un programa en un arreglo de allarys</para>
        ///<para>Date: 24/05/2012</para>
        ///</summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // A value that is not an object[] fails here and is reported through the general
                // catch, e.g. "System.InvalidCastException" plus two spaces and the message.
                var pArrProgramaIn = (object[])pArrPrograma;
                object[] pDataOut;
                com.BuscarPathProgramaArreglo(pArrProgramaIn, pStParams, pStTipUsua, pStCodUsua, out pDataOut);
                pDataOUT = pDataOut;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        ///<summary>
        ///<para>Genera el RMT</para>
        ///<para>Date: 24/05/2012</para>
        ///</summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Returns the server's integer result unchanged. Errors follow the
                // BuscarFechaServidor mapping, with no reconnect.
                var pDataArrayIN = (object[])pDataIN;
                return com.GenerarRMT(pDataArrayIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        ///<summary>
        ///<para>Actualiza los informaciones de la empresa</para>
        ///<para>Date: 24/05/2012</para>
        ///</summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Passes the array to the server with no reconnect on transport errors, unlike
                // EjecutarSQL and Progreso.
                var pDataArrayIN = (object[])pDataIN;
                com.AsignaEmpresa(pDataArrayIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        ///<summary>
        ///<para>Ejecuta cualquier comando de SQL</para>
        ///<para>Date: 24/05/2012</para>
        ///</summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                // The server fills pStError and the output array. The integer result is returned
                // as the server gives it.
                var pDataArrayIN = (object[])pDataIN;
                object[] pDataArrayOut;
                int result = com.EjecutarSQL(pDataArrayIN, out pDataArrayOut, out pStError);
                pDataOUT = pDataArrayOut;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // A transport error rebuilds the session and runs the command once more. A failure
                // of that second run leaves this catch block without conversion.
                InicializaServer();
                // Cast again because the variable declared in the try block is out of scope here.
                var pDataArrayIN = (object[])pDataIN;
                object[] pDataArrayOut;
                int result = com.EjecutarSQL(pDataArrayIN, out pDataArrayOut, out pStError);
                pDataOUT = pDataArrayOut;
                return result;
            }
            catch (TimeoutException ex)
            {
                // Not retried: the server may already have run the command.
                throw new COMException(ex.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }


        ///<summary>
        ///<para>Procesa transacciones especificas</para>
        ///<para>Date: 24/05/2012</para>
        ///</summary>
        public int Procesar(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                var pDataInArrayIN = (object[])pDataIn;
                object[] pDataOutArrayOut;
                int result = com.Procesar(pDataInArrayIN, out pDataOutArrayOut, out pStError);
                pDataOut = pDataOutArrayOut;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Transport errors and timeouts are returned, not thrown, as in ProgramLogin:
                // result 0, output 0 and the exception message in pStError. No reconnect is tried.
                pDataOut = 0;
                pStError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                pDataOut = 0;
                pStError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        ///<summary>
        ///<para>Procesa transacciones especificas con estado de progreso</para>
        ///<para>Date: 24/05/2012</para>
        ///</summary>
        public int Progreso(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                var pDataInArrayIN = (object[])pDataIn;
                object[] pDataOutArrayOut;
                int result = com.Progreso(pDataInArrayIN, out pDataOutArrayOut, out pStError);
                pDataOut = pDataOutArrayOut;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and repeats the transaction once on a transport error. The input is
                // cast again because the try block's variable is out of scope.
                InicializaServer();
                var pDataInArrayIN = (object[])pDataIn;
                object[] pDataOutArrayOut;
                int result = com.Progreso(pDataInArrayIN, out pDataOutArrayOut, out pStError);
                pDataOut = pDataOutArrayOut;
                return result;
            }
            catch (TimeoutException ex)
            {
                // Not retried: the server may already have processed the transaction.
                throw new COMException(ex.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Ciclo de vida del servidor. Se llama cuando la instancia/objeto COM se elimina de la memoria.
        /// </summary>
        public void Dispose()
        {
            // Nothing to release if Set_Appserver never ran.
            if (com == null) return;
            // Close throws on a faulted channel, so that one is only aborted. A healthy channel is
            // closed, and if closing fails on the transport or times out, it is aborted so the
            // channel is still released.
            if (((IClientChannel)com).State == CommunicationState.Faulted)
            {
                ((IClientChannel)com).Abort();
            }
            else
            {
                try
                {
                    ((IClientChannel)com).Close();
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
        }
    }
}
