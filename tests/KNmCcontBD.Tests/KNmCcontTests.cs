using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KNmCcontBD.Tests
{
    /// <summary>
    /// Drives KNmCcont as a COM client does, against the stand-in application server opened on a
    /// port of this class's own.
    /// </summary>
    public class KNmCcontTests : IDisposable
    {
        /// <summary>
        /// One fixed port serves every test; xUnit runs the facts of one class one after another,
        /// so only one host holds it at a time.
        /// </summary>
        private const int Port = 18523;
        /// <summary>
        /// The tests only check that a message contains this text, never that it is the whole
        /// message.
        /// </summary>
        private const string Inactivity = "El tiempo de inactividad ha sido superado";
        /// <summary>
        /// Not readonly because DropSession swaps in a new host; the initializer runs before the
        /// constructor, so the server is listening before Set_Appserver is called.
        /// </summary>
        private ServiceHost host = AppServer.Program.Open(Port);
        private readonly KNmCcont server = new KNmCcont();
        private readonly object[] values = { "a", "b", "c" };
        private object dataOut;
        private string error;

        public KNmCcontTests()
        {
            server.Set_Appserver("localhost", Port.ToString());
        }

        public void Dispose()
        {
            // A test that has already disposed the client still gets this call, so a second
            // Dispose has to go through without throwing.
            server.Dispose();
            host.Close();
        }

        private void LogIn()
        {
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "secret" }, out dataOut, out error));
        }

        /// <summary>Drops every session: the server goes away and comes back on the same port.</summary>
        private void DropSession()
        {
            // The new host serves no session opened before it, while the static provider data
            // survives; the retry test depends on that to read its data back.
            host.Close();
            host = AppServer.Program.Open(Port);
        }

        /// <summary>Makes the current channel give up on a call before a slow server answers it.</summary>
        private void GiveUpBeforeTheServerAnswers()
        {
            // Reads the private field com by reflection; if that field were renamed, GetField
            // would return null and this line would throw NullReferenceException.
            var channel = (IContextChannel)typeof(KNmCcont).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
            channel.OperationTimeout = TimeSpan.FromMilliseconds(200);
        }

        [Fact]
        public void ProgramLogin_ReturnsZeroAndTheUser_OrOneAndTheServersMessage()
        {
            LogIn();
            Assert.Equal(new object[] { "ana" }, dataOut);
            Assert.Equal(1, server.ProgramLogin(new object[] { "" }, out dataOut, out error));
            Assert.Equal("No user given", error);
        }

        [Fact]
        public void ArrayOperations_HandTheArrayBackWithItsCount()
        {
            LogIn();
            Assert.Equal(3, server.Generic(values, out dataOut));
            Assert.Equal(values, dataOut);
            Assert.Equal(3, server.EjecutarSQL(values, out dataOut, out error));
            Assert.Equal(values, dataOut);
            Assert.Equal(3, server.Procesar(values, out dataOut, out error));
            Assert.Equal(values, dataOut);
            Assert.Equal(3, server.Progreso(values, out dataOut, out error));
            Assert.Equal(values, dataOut);
            server.BuscarPathProgramaArreglo(values, "", "", "ana", out dataOut);
            Assert.Equal(values, dataOut);
        }

        [Fact]
        public void OtherOperations_ReachTheServer()
        {
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now);
            LogIn();
            Assert.Equal(3, server.GenerarRMT(values));
            server.AsignaEmpresa(values);
            server.ActualizarSalidas("P1");
        }

        [Fact]
        public void ProviderData_IsWrittenThenRead()
        {
            LogIn();
            object owner = null, parameters = DBNull.Value;
            int count;
            var packet = new byte[] { 1, 2, 3 };
            Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("Written", packet, -1, out count, ref owner));
            Assert.Equal(packet, server.AS_GetRecords("Written", -1, out count, 0, null, ref parameters, ref owner));
            Assert.Equal(1, count);
            // Contains rather than Equal, since the static provider list may still hold names
            // written by other tests.
            Assert.Contains("Written", ((string)server.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void ProviderRequests_AreAnswered()
        {
            LogIn();
            object owner = null, parameters = "";
            Assert.Equal("Orders", server.AS_GetParams("Orders", ref owner));
            Assert.Equal("row", server.AS_RowRequest("Orders", "row", 0, ref owner));
            Assert.Equal("a,b,c", server.AS_DataRequest("Orders", values));
            server.AS_Execute("Orders", "run", ref parameters, ref owner);
        }

        [Fact]
        public void Dispose_ClosesTheChannel_AndDoesNothingWithoutOne()
        {
            server.Dispose();
            // After Dispose, a call is expected to raise a COMException whose message names
            // ObjectDisposedException.
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => server.BuscarFechaServidor()).Message);
            // A KNmCcont that was never given a server is expected to dispose without throwing.
            new KNmCcont().Dispose();
        }

        [Fact]
        public void ServerFaults_ReachTheCallerAsCOMException()
        {
            Assert.Equal("Generic: no user has logged in in this session", Assert.Throws<COMException>(() => server.Generic(values, out dataOut)).Message);
            LogIn();
            object parameters = "", owner = null;
            Assert.Equal("AS_Execute: no command given", Assert.Throws<COMException>(() => server.AS_Execute("Orders", "", ref parameters, ref owner)).Message);
        }

        [Fact]
        public void DBNullAndScalarArguments_AreSentAsArrays()
        {
            LogIn();
            Assert.Equal(1, server.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
            Assert.Equal("", server.AS_DataRequest("Orders", DBNull.Value));
            object owner = null, parameters = 5;
            int count;
            server.AS_ApplyUpdates("Scalar", "data", -1, out count, ref owner);
            Assert.Equal("data", server.AS_GetRecords("Scalar", -1, out count, 0, "", ref parameters, ref owner));
            // parameters starts as 5 and is expected to come back as an empty string after
            // AS_GetRecords.
            Assert.Equal("", parameters);
        }

        [Fact]
        public void DroppedSession_IsRebuiltWithTheStoredLogin_WhereTheCallRetries()
        {
            LogIn();
            object owner = null, parameters = "";
            int count;
            server.AS_ApplyUpdates("Dropped", "data", -1, out count, ref owner);
            DropSession();
            // The old session is gone, yet the data is expected back, so KNmCcont has to log in
            // again with the stored user and repeat the call.
            Assert.Equal("data", server.AS_GetRecords("Dropped", -1, out count, 0, "", ref parameters, ref owner));
        }

        [Fact]
        public void DroppedSession_IsReported_WhereTheCallDoesNotRetry()
        {
            LogIn();
            DropSession();
            // Generic is expected not to retry and to report the dropped session instead.
            Assert.Contains(Inactivity, Assert.Throws<COMException>(() => server.Generic(values, out dataOut)).Message);
            // Each part starts again with Set_Appserver and a login, so it does not rest on the
            // channel the previous failure left behind.
            server.Set_Appserver("localhost", Port.ToString());
            LogIn();
            DropSession();
            // Procesar is expected to report the drop through its results rather than throw: 0, a
            // dataOut of 0 and a non-empty error.
            Assert.Equal(0, server.Procesar(values, out dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.NotEmpty(error);
            server.Set_Appserver("localhost", Port.ToString());
            LogIn();
            DropSession();
            // The login result is 0 even though the call failed; only the non-empty error shows
            // the drop.
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "secret" }, out dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void Timeout_IsReported_WhereARetryWouldDoTheWorkAgain()
        {
            // Delay is static, so it slows every session, and the finally block has to put it back
            // for the tests that follow.
            AppServer.AppServerService.Delay = TimeSpan.FromSeconds(1);
            try
            {
                LogIn();
                GiveUpBeforeTheServerAnswers();
                // EjecutarSQL, Progreso and AS_ApplyUpdates are each expected to report the
                // timeout instead of retrying, since the server may already have done the work.
                Assert.Contains(Inactivity, Assert.Throws<COMException>(() => server.EjecutarSQL(values, out dataOut, out error)).Message);
                server.Set_Appserver("localhost", Port.ToString());
                LogIn();
                GiveUpBeforeTheServerAnswers();
                Assert.Contains(Inactivity, Assert.Throws<COMException>(() => server.Progreso(values, out dataOut, out error)).Message);
                server.Set_Appserver("localhost", Port.ToString());
                LogIn();
                GiveUpBeforeTheServerAnswers();
                object owner = null;
                int count;
                Assert.Contains(Inactivity, Assert.Throws<COMException>(() => server.AS_ApplyUpdates("Slow", "data", -1, out count, ref owner)).Message);
            }
            finally
            {
                AppServer.AppServerService.Delay = TimeSpan.Zero;
            }
        }
    }
}
