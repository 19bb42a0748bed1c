using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using AppServerStub;
using Xunit;

namespace AppServerBridge.Tests
{
    /// <summary>
    /// Each test drives AppServerClient as its host does, against the stand-in server hosted in
    /// this process on a loopback port of its own.
    /// </summary>
    public class AppServerClientTests : IDisposable
    {
        /// <summary>
        /// Text that the expected COMException messages end with when a call runs over a dropped
        /// session. The type name comes before it.
        /// </summary>
        private const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Each test instance takes the next port through Interlocked.Increment, so the first
        /// instance gets 18701 and the next 18702. No port is reused within the process.
        /// </summary>
        private static int lastPort = 18700;

        private readonly int port = Interlocked.Increment(ref lastPort);
        private readonly List<string> received = new List<string>();
        private readonly AppServerClient bridge = new AppServerClient();
        private ServiceHost host;

        public AppServerClientTests()
        {
            // Received is static, so each constructor points it at this instance's list. The stub
            // invokes it from service calls, so the list is locked here and in LastReceived.
            AppServerService.Received = line => { lock (received) received.Add(line); };
            host = AppServerService.Open(port);
        }

        public void Dispose()
        {
            // The bridge is disposed before the host closes, while its channel still has a server
            // to talk to.
            bridge.Dispose();
            host.Close();
        }

        private string LastReceived
        {
            // The stub logs a call before it checks the login, so this also holds calls it
            // refused.
            get { lock (received) return received.Last(); }
        }

        private int Connect(string user, out object dataOut, out string error)
        {
            // Points the bridge at this test's port on every connect, so a Connect after a Restart
            // starts a new session.
            bridge.Set_Appserver("localhost", port.ToString());
            return bridge.ProgramLogin(new object[] { user }, out dataOut, out error);
        }

        private void Connect(string user)
        {
            object dataOut;
            string error;
            Assert.Equal(0, Connect(user, out dataOut, out error));
        }

        /// <summary>
        /// Closing the host drops every session along with the stub's per-session user and company,
        /// while the static rows stay.
        /// </summary>
        private void Restart()
        {
            host.Close();
            host = AppServerService.Open(port);
        }

        /// <summary>
        /// The stub replaces the provider's rows with the delta split at each newline.
        /// </summary>
        private object Store(string provider, string delta)
        {
            int errorCount;
            object ownerData = null;
            return bridge.AS_ApplyUpdates(provider, delta, 0, out errorCount, ref ownerData);
        }

        private object GetRecords(string provider, int count, out int recsOut, string commandText, ref object parameters)
        {
            object ownerData = null;
            return bridge.AS_GetRecords(provider, count, out recsOut, 0, commandText, ref parameters, ref ownerData);
        }

        [Fact]
        public void ProgramLoginGivesTheServersAnswerOrItsErrorText()
        {
            object dataOut;
            string error;
            Assert.Equal(0, Connect("ana", out dataOut, out error));
            // The 1 is the length of the login array the stub received.
            Assert.Equal(new object[] { "Welcome ana", 1 }, dataOut);

            Assert.Equal(1, bridge.ProgramLogin(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Login refused: the user is empty", error);
        }

        [Fact]
        public void GetRecordsSendsParamsAsAnArrayAndReturnsTheRows()
        {
            Connect("ana");
            string large = new string('x', 20000);
            // Three rows are stored; the third is long.
            Store("records", "1;Ana\n2;Luis\n" + large);

            int recsOut;
            object parameters = DBNull.Value;
            // DBNull parameters and a null command text are expected to reach the server as [""]
            // and "", and the parameters come back as "". Count 2 takes the first two rows.
            Assert.Equal("1;Ana\n2;Luis", GetRecords("records", 2, out recsOut, null, ref parameters));
            Assert.Equal(2, recsOut);
            Assert.Equal("", parameters);
            Assert.Equal("AS_GetRecords(\"records\", 2, 0, \"\", [\"\"], null)", LastReceived);

            // A single value is expected to be wrapped into a one-element array, as the logged [7]
            // shows.
            parameters = 7;
            GetRecords("records", 1, out recsOut, "select", ref parameters);
            Assert.Equal("AS_GetRecords(\"records\", 1, 0, \"select\", [7], null)", LastReceived);

            parameters = new object[] { 1, "b" };
            // Count -1 makes the stub return every row, so recsOut is 3. An array parameter is
            // sent as it stands.
            Assert.Equal("1;Ana\n2;Luis\n" + large, GetRecords("records", -1, out recsOut, "", ref parameters));
            Assert.Equal(3, recsOut);
            Assert.Equal("AS_GetRecords(\"records\", -1, 0, \"\", [1, \"b\"], null)", LastReceived);
        }

        [Fact]
        public void ApplyUpdatesStoresTheRowsAndGivesDBNullForNoAnswer()
        {
            Connect("ana");
            // The stub returns null, and the bridge is expected to hand back DBNull.Value instead.
            Assert.Same(DBNull.Value, Store("updates", "1;Ana"));

            int recsOut;
            object parameters = DBNull.Value;
            Assert.Equal("1;Ana", GetRecords("updates", -1, out recsOut, null, ref parameters));
        }

        [Fact]
        public void GetProviderNamesListsTheProvidersThatHoldRows()
        {
            Connect("ana");
            Store("names", "1;Ana");
            // Rows are static across tests, so other providers may appear too, and only membership
            // is checked.
            Assert.Contains("names", ((string)bridge.AS_GetProviderNames()).Split('\n'));
        }

        [Fact]
        public void ProviderCallsReachTheServerAndGiveBackItsAnswerAndRefValues()
        {
            Connect("ana");
            object ownerData = "o";
            // The stub echoes the call line into OwnerData and the result, which shows that ref
            // values travel both ways.
            Assert.Equal("AS_GetParams(\"p\", \"o\")", bridge.AS_GetParams("p", ref ownerData));
            Assert.Equal("AS_GetParams(\"p\", \"o\")", ownerData);

            ownerData = "o";
            Assert.Equal("AS_RowRequest(\"p\", 5, 2, \"o\")", bridge.AS_RowRequest("p", 5, 2, ref ownerData));
            Assert.Equal("AS_RowRequest(\"p\", 5, 2, \"o\")", ownerData);

            Assert.Equal("AS_DataRequest(\"p\", [\"\"])", bridge.AS_DataRequest("p", DBNull.Value));

            object parameters = 3;
            ownerData = "o";
            bridge.AS_Execute("p", "update", ref parameters, ref ownerData);
            Assert.Equal("AS_Execute(\"p\", \"update\", 3, \"o\")", parameters);
            Assert.Equal("AS_Execute(\"p\", \"update\", 3, \"o\")", ownerData);
        }

        [Fact]
        public void ServerCallsReachTheServerAndGiveBackItsAnswer()
        {
            Connect("ana");
            object dataOut;
            // DBNull is sent as a one-element array, so the stub returns length 1. The company
            // slot is null because AsignaEmpresa has not run yet.
            Assert.Equal(1, bridge.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "Generic([\"\"])", null }, dataOut);

            bridge.AsignaEmpresa(new object[] { "01" });
            // AsignaEmpresa set the session's company to "01", which Generic now returns, along
            // with 2 for the two-element array.
            Assert.Equal(2, bridge.Generic(new object[] { "a", 2 }, out dataOut));
            Assert.Equal(new object[] { "Generic([\"a\", 2])", "01" }, dataOut);

            Assert.InRange(bridge.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

            bridge.ActualizarSalidas("P01");
            Assert.Equal("ActualizarSalidas(\"P01\")", LastReceived);

            bridge.BuscarPathProgramaArreglo(new object[] { "P01" }, "x", "A", "ana", out dataOut);
            Assert.Equal(new object[] { "BuscarPathProgramaArreglo([\"P01\"], \"x\", \"A\", \"ana\")" }, dataOut);

            Assert.Equal(2, bridge.GenerarRMT(new object[] { "r", 1 }));
            Assert.Equal("GenerarRMT([\"r\", 1])", LastReceived);

            string error;
            Assert.Equal(1, bridge.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "EjecutarSQL([\"select 1\"])" }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void FailuresReachTheCallerAsComExceptions()
        {
            // Before Set_Appserver there is no channel, and the failure is expected as a
            // COMException whose message starts with the .NET exception type.
            COMException before = Assert.Throws<COMException>(() => bridge.AS_GetProviderNames());
            Assert.StartsWith("System.NullReferenceException", before.Message);

            bridge.Set_Appserver("localhost", port.ToString());
            // After Set_Appserver without a login, the stub's fault text is expected to pass
            // through unchanged as the COMException message.
            COMException refused = Assert.Throws<COMException>(() => bridge.AS_GetProviderNames());
            Assert.Equal("Session not logged in: AS_GetProviderNames refused", refused.Message);
        }

        [Fact]
        public void DataRequestAndGenericRejectOtherTypesWithInvalidCast()
        {
            Connect("ana");
            object dataOut;
            // A string is neither an array nor DBNull, and the bridge is expected to reject it
            // with InvalidCastException rather than a COMException.
            Assert.Throws<InvalidCastException>(() => bridge.AS_DataRequest("p", "x"));
            Assert.Throws<InvalidCastException>(() => bridge.Generic("x", out dataOut));
        }

        [Fact]
        public void RetryingCallsLogInAgainAfterARestartWithTheStoredLogin()
        {
            Connect("ana");
            Store("retry", "1;Ana");
            Restart();
            int recsOut;
            object parameters = DBNull.Value;
            Assert.Equal("1;Ana", GetRecords("retry", -1, out recsOut, null, ref parameters));
            // The line before the retried AS_GetRecords must be a new ProgramLogin with the stored
            // "ana", which shows the bridge logged in again before retrying.
            Assert.Equal("ProgramLogin([\"ana\"])", received[received.Count - 2]);

            object dataOut;
            string error;
            // This refused login is expected to become the stored one, so after the next restart
            // the retry logs in with an empty user and fails with the server's error text.
            Assert.Equal(1, bridge.ProgramLogin(new object[] { "" }, out dataOut, out error));
            Restart();
            COMException failed = Assert.Throws<COMException>(() => GetRecords("retry", -1, out recsOut, null, ref parameters));
            Assert.Equal("Login refused: the user is empty", failed.Message);
        }

        [Fact]
        public void CallsThatDoNotRetryReportTheDroppedSession()
        {
            Connect("ana");
            Restart();
            object dataOut;
            string error;
            // A login over the dropped session is expected to report success with 0 as its data
            // and a non-empty error, without throwing.
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.NotEmpty(error);

            Connect("ana");
            Restart();
            COMException generic = Assert.Throws<COMException>(() => bridge.Generic(DBNull.Value, out dataOut));
            // The text between the type name and Inactivity differs per call: Generic here has
            // none, while BuscarFechaServidor and EjecutarSQL have two spaces.
            Assert.Equal("System.TimeoutException" + Inactivity, generic.Message);

            Connect("ana");
            Restart();
            COMException date = Assert.Throws<COMException>(() => bridge.BuscarFechaServidor());
            Assert.Equal("System.TimeoutException  " + Inactivity, date.Message);

            // A timed-out update or SQL may have run on the server already, so it is not sent again.
            Connect("ana");
            Restart();
            COMException update = Assert.Throws<COMException>(() => Store("once", "1;Ana"));
            Assert.Equal("System.TimeoutException" + Inactivity, update.Message);

            Connect("ana");
            Restart();
            COMException sql = Assert.Throws<COMException>(() => bridge.EjecutarSQL(new object[] { "insert" }, out dataOut, out error));
            Assert.Equal("System.TimeoutException  " + Inactivity, sql.Message);
            Assert.DoesNotContain(received, line => line.StartsWith("AS_ApplyUpdates") || line.StartsWith("EjecutarSQL"));
        }
    }
}
