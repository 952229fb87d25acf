/*
 * xUnit tests that run ServerProxy against the in-process stub server on a free loopback port,
 * through both its own calls and its IAppServer calls. xUnit builds a new instance per test, so
 * the constructor sends Console output to log, starts a server and logs in as "ana" each time, and
 * Dispose closes the proxy before the host. Calls that return nothing are checked by reading the
 * server's printed echo from log. Server faults are expected to surface as COMException carrying
 * the server's text.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Midas;
using RemoteClient;
using Xunit;

namespace KactusDiscovery.Tests
{
    // Each test has a stand-in server of its own, started as its Main does: Mono's net.tcp listener can lose a
    // connection that arrives while a session that has just closed is still being released.
    public class ServerProxyTests : IDisposable
    {
        /// <summary>
        /// Text expected in the message of a call that finds its connection dropped by a server
        /// restart.
        /// </summary>
        const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Collects what the stub server prints for each call; it is wrapped with
        /// TextWriter.Synchronized because WCF can run those calls on other threads.
        /// </summary>
        readonly StringWriter log = new StringWriter();
        readonly int port = FreePort();
        /// <summary>
        /// Not readonly because the dropped-connection test closes the host and starts a new one on
        /// the same port.
        /// </summary>
        ServiceHost host;
        readonly ServerProxy proxy;
        readonly IAppServer appServer;

        public ServerProxyTests()
        {
            Console.SetOut(TextWriter.Synchronized(log));
            host = AppServer.Program.Start(port);
            proxy = Connect();
            appServer = proxy;
        }

        public void Dispose()
        {
            proxy.Dispose();
            host.Close();
        }

        /// <summary>
        /// Binding to port 0 makes the system pick an unused port; the listener is stopped so the
        /// stub server can bind that port.
        /// </summary>
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int free = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return free;
        }

        /// <summary>
        /// Asserts a successful login with an empty error, so a proxy it returns has a logged-in
        /// session on the server.
        /// </summary>
        ServerProxy Connect()
        {
            var connected = new ServerProxy();
            connected.Set_Appserver("localhost", port.ToString());
            object dataOut;
            string error;
            Assert.Equal(0, connected.ProgramLogin(new object[] { "ana", "secreta" }, out dataOut, out error));
            Assert.Equal("", error);
            return connected;
        }

        [Fact]
        public void ProgramLogin_AcceptsAUserAndRefusesAnEmptyOne()
        {
            object dataOut;
            string error;
            Assert.Equal(0, proxy.ProgramLogin(new object[] { "luis", "clave" }, out dataOut, out error));
            Assert.Equal(new object[] { "luis", "clave" }, dataOut);
            // A second login on the same proxy with an empty user is refused with 1 and the
            // server's text in error.
            Assert.Equal(1, proxy.ProgramLogin(new object[] { "", "clave" }, out dataOut, out error));
            Assert.Equal("The user is empty.", error);
        }

        [Fact]
        public void GetRecords_SendsItsArgumentsAndClearsParams()
        {
            object parameters = DBNull.Value, ownerData = null;
            int recsOut;
            // The expected text is ProviderName|Count|CommandText|Params as the stub echoes it:
            // null CommandText adds nothing, and DBNull.Value is expected to arrive as [""], which
            // also makes recsOut 1.
            Assert.Equal("dspNone|5||[\"\"]", appServer.AS_GetRecords("dspNone", 5, out recsOut, 0, null, ref parameters, ref ownerData));
            Assert.Equal(1, recsOut);
            // After the call, parameters is expected to hold an empty string, not the array that
            // was sent.
            Assert.Equal("", parameters);
            parameters = 7;
            // A scalar such as 7 is expected to arrive wrapped as a one-element array.
            Assert.Equal("dspNone|-1|select *|[7]", appServer.AS_GetRecords("dspNone", -1, out recsOut, 0, "select *", ref parameters, ref ownerData));
            parameters = new object[] { "a", "b" };
            appServer.AS_GetRecords("dspNone", -1, out recsOut, 0, "", ref parameters, ref ownerData);
            Assert.Equal(2, recsOut);
        }

        [Fact]
        public void ApplyUpdates_KeepsTheDeltaAsTheProvidersPacket()
        {
            object ownerData = "owner", parameters = DBNull.Value;
            int errorCount, recsOut;
            // The stub returns null, so DBNull.Value here means the proxy is expected to turn a
            // null result into DBNull.Value.
            Assert.Equal(DBNull.Value, appServer.AS_ApplyUpdates("dspApply", new byte[] { 1, 2, 3 }, -1, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            Assert.Equal("owner", ownerData);
            // The stub keeps the delta as the packet for that provider, so GetRecords returns the
            // same bytes instead of its echo string.
            Assert.Equal(new byte[] { 1, 2, 3 }, appServer.AS_GetRecords("dspApply", -1, out recsOut, 0, "", ref parameters, ref ownerData));
        }

        [Fact]
        public void GetProviderNamesAndParams_ReturnTheServersAnswers()
        {
            object ownerData = null;
            int errorCount;
            appServer.AS_ApplyUpdates("dspNames", new byte[] { 9 }, -1, out errorCount, ref ownerData);
            // The stub's packet store is static and outlives each host, so other tests' providers
            // can appear; only membership is checked.
            Assert.Contains("dspNames", ((string)appServer.AS_GetProviderNames()).Split(','));
            Assert.Equal("dspNames", appServer.AS_GetParams("dspNames", ref ownerData));
        }

        [Fact]
        public void DataAndRowRequests_ReachTheServer()
        {
            object ownerData = null;
            // DBNull.Value is expected to reach AS_DataRequest as one empty string, as it does for
            // Generic.
            Assert.Equal("[\"\"]", appServer.AS_DataRequest("dspData", DBNull.Value));
            Assert.Equal("[\"x\", 2]", appServer.AS_DataRequest("dspData", new object[] { "x", 2 }));
            Assert.Equal(new byte[] { 4, 5 }, appServer.AS_RowRequest("dspData", new byte[] { 4, 5 }, 1, ref ownerData));
        }

        [Fact]
        public void Execute_ReturnsParamsAndOwnerData()
        {
            object parameters = "p1", ownerData = null;
            appServer.AS_Execute("dspExec", "delete from t", ref parameters, ref ownerData);
            // Params is expected back unchanged, and OwnerData is expected to come back holding
            // the command text that the stub writes into it.
            Assert.Equal("p1", parameters);
            Assert.Equal("delete from t", ownerData);
        }

        [Fact]
        public void Generic_SendsDBNullAsAnEmptyString()
        {
            object dataOut;
            // DBNull.Value is expected to arrive as one empty string, so the stub returns a count
            // of 1.
            Assert.Equal(1, proxy.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
            Assert.Equal(2, proxy.Generic(new object[] { "a", 1 }, out dataOut));
            Assert.Equal(new object[] { "a", 1 }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServersDate()
        {
            // The stub returns DateTime.Now on the same machine, so a one-minute window either
            // side absorbs the call's delay.
            Assert.InRange(proxy.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_SendsTheProgramCode()
        {
            proxy.ActualizarSalidas("NMPROG42");
            // The only check here is the server's printed echo, since the call returns nothing.
            Assert.Contains("ActualizarSalidas(\"NMPROG42\")", log.ToString());
        }

        [Fact]
        public void BuscarPathProgramaArreglo_SendsAllArguments()
        {
            object dataOut;
            proxy.BuscarPathProgramaArreglo(new object[] { "NM01" }, "params", "A", "ana", out dataOut);
            // The stub appends the three strings to the array it receives, so all four values show
            // that every argument arrived.
            Assert.Equal(new object[] { "NM01", "params", "A", "ana" }, dataOut);
        }

        [Fact]
        public void GenerarRMT_ReturnsTheServersResult()
        {
            Assert.Equal(3, proxy.GenerarRMT(new object[] { "2026", "12", "RMT" }));
        }

        [Fact]
        public void AsignaEmpresa_SendsTheData()
        {
            proxy.AsignaEmpresa(new object[] { "EMP77" });
            Assert.Contains("AsignaEmpresa([\"EMP77\"])", log.ToString());
        }

        [Fact]
        public void EjecutarSQL_ReturnsResultDataAndError()
        {
            object dataOut;
            string error;
            Assert.Equal(1, proxy.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "select 1" }, dataOut);
            Assert.Equal("", error);
            // An empty array gives a count of 0 together with the stub's error text.
            Assert.Equal(0, proxy.EjecutarSQL(new object[0], out dataOut, out error));
            Assert.Equal("No SQL to execute.", error);
        }

        [Fact]
        public void ServerFaults_ArriveAsCOMExceptionsWithTheirText()
        {
            object parameters = "", ownerData = null, dataOut;
            // An empty command text makes the stub throw a FaultException; it is expected to
            // arrive as a COMException with the same message.
            Assert.Equal("No command text to execute.", Assert.Throws<COMException>(() => appServer.AS_Execute("dspExec", "", ref parameters, ref ownerData)).Message);
            // A proxy that never logs in has a new server session that is not logged in, so the
            // stub refuses its call.
            var notLoggedIn = new ServerProxy();
            notLoggedIn.Set_Appserver("localhost", port.ToString());
            Assert.Equal("The session has not logged in.", Assert.Throws<COMException>(() => notLoggedIn.Generic(DBNull.Value, out dataOut)).Message);
            notLoggedIn.Dispose();
        }

        [Fact]
        public void DroppedConnection_IsRecoveredByRetryingCallsAndReportedByTheOthers()
        {
            // Restarting on the same port drops the proxy's open connection and leaves a server
            // that knows of no login.
            host.Close();
            host = AppServer.Program.Start(port);
            object dataOut, parameters = "", ownerData = null;
            string error;
            // Generic is expected to fail with the inactivity text, while the AS_Execute call
            // after it is expected to fail with other text.
            Assert.Contains(Inactivity, Assert.Throws<COMException>(() => proxy.Generic(DBNull.Value, out dataOut)).Message);
            string failure = Assert.Throws<COMException>(() => appServer.AS_Execute("dspExec", "x", ref parameters, ref ownerData)).Message;
            Assert.DoesNotContain(Inactivity, failure);
            // A new login is expected to succeed and to hand back, in error, the message of the
            // failure just reported.
            Assert.Equal(0, proxy.ProgramLogin(new object[] { "ana", "secreta" }, out dataOut, out error));
            Assert.Equal(failure, error);
            // The stub refuses calls from a session that has not logged in, so this result shows
            // that the new login serves IAppServer calls too.
            Assert.IsType<string>(appServer.AS_GetProviderNames());
            host.Close();
            host = AppServer.Program.Start(port);
            // After a second restart, the test never calls ProgramLogin, yet the stub answers only
            // sessions that have logged in, so this success means the proxy got a logged-in
            // session again by itself.
            Assert.Equal(1, proxy.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            var closing = Connect();
            closing.Dispose();
            // A call after Dispose is expected to fail with a COMException whose message names
            // ObjectDisposedException.
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => closing.BuscarFechaServidor()).Message);
        }
    }
}
