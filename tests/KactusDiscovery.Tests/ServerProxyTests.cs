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
    // Starts the stand-in server as its Main does, and keeps what it prints of the calls it receives.
    public sealed class ServerFixture : IDisposable
    {
        public readonly StringWriter Log = new StringWriter();
        public readonly int Port = FreePort();
        readonly ServiceHost host;

        public ServerFixture()
        {
            Console.SetOut(TextWriter.Synchronized(Log));
            host = AppServer.Program.Start(Port);
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            host.Close();
        }
    }

    public class ServerProxyTests : IClassFixture<ServerFixture>, IDisposable
    {
        const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        readonly ServerFixture server;
        readonly ServerProxy proxy;
        readonly IAppServer appServer;

        public ServerProxyTests(ServerFixture server)
        {
            this.server = server;
            proxy = Connect(server.Port);
            appServer = proxy;
        }

        public void Dispose()
        {
            proxy.Dispose();
        }

        static ServerProxy Connect(int port)
        {
            var proxy = new ServerProxy();
            proxy.Set_Appserver("localhost", port.ToString());
            object dataOut;
            string error;
            Assert.Equal(0, proxy.ProgramLogin(new object[] { "ana", "secreta" }, out dataOut, out error));
            return proxy;
        }

        [Fact]
        public void ProgramLogin_AcceptsAUserAndRefusesAnEmptyOne()
        {
            var login = new ServerProxy();
            login.Set_Appserver("localhost", server.Port.ToString());
            object dataOut;
            string error;
            Assert.Equal(0, login.ProgramLogin(new object[] { "luis", "clave" }, out dataOut, out error));
            Assert.Equal(new object[] { "luis", "clave" }, dataOut);
            Assert.Equal(1, login.ProgramLogin(new object[] { "", "clave" }, out dataOut, out error));
            Assert.Equal("The user is empty.", error);
            login.Dispose();
        }

        [Fact]
        public void GetRecords_SendsItsArgumentsAndClearsParams()
        {
            object parameters = DBNull.Value, ownerData = null;
            int recsOut;
            Assert.Equal("dspNone|5||[\"\"]", appServer.AS_GetRecords("dspNone", 5, out recsOut, 0, null, ref parameters, ref ownerData));
            Assert.Equal(1, recsOut);
            Assert.Equal("", parameters);
            parameters = 7;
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
            Assert.Equal(DBNull.Value, appServer.AS_ApplyUpdates("dspApply", new byte[] { 1, 2, 3 }, -1, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            Assert.Equal("owner", ownerData);
            Assert.Equal(new byte[] { 1, 2, 3 }, appServer.AS_GetRecords("dspApply", -1, out recsOut, 0, "", ref parameters, ref ownerData));
        }

        [Fact]
        public void GetProviderNamesAndParams_ReturnTheServersAnswers()
        {
            object ownerData = null;
            int errorCount;
            appServer.AS_ApplyUpdates("dspNames", new byte[] { 9 }, -1, out errorCount, ref ownerData);
            Assert.Contains("dspNames", ((string)appServer.AS_GetProviderNames()).Split(','));
            Assert.Equal("dspNames", appServer.AS_GetParams("dspNames", ref ownerData));
        }

        [Fact]
        public void DataAndRowRequests_ReachTheServer()
        {
            object ownerData = null;
            Assert.Equal("[\"\"]", appServer.AS_DataRequest("dspData", DBNull.Value));
            Assert.Equal("[\"x\", 2]", appServer.AS_DataRequest("dspData", new object[] { "x", 2 }));
            Assert.Equal(new byte[] { 4, 5 }, appServer.AS_RowRequest("dspData", new byte[] { 4, 5 }, 1, ref ownerData));
        }

        [Fact]
        public void Execute_ReturnsParamsAndOwnerData()
        {
            object parameters = "p1", ownerData = null;
            appServer.AS_Execute("dspExec", "delete from t", ref parameters, ref ownerData);
            Assert.Equal("p1", parameters);
            Assert.Equal("delete from t", ownerData);
        }

        [Fact]
        public void Generic_SendsDBNullAsAnEmptyString()
        {
            object dataOut;
            Assert.Equal(1, proxy.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
            Assert.Equal(2, proxy.Generic(new object[] { "a", 1 }, out dataOut));
            Assert.Equal(new object[] { "a", 1 }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServersDate()
        {
            Assert.InRange(proxy.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_SendsTheProgramCode()
        {
            proxy.ActualizarSalidas("NMPROG42");
            Assert.Contains("ActualizarSalidas(\"NMPROG42\")", server.Log.ToString());
        }

        [Fact]
        public void BuscarPathProgramaArreglo_SendsAllArguments()
        {
            object dataOut;
            proxy.BuscarPathProgramaArreglo(new object[] { "NM01" }, "params", "A", "ana", out dataOut);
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
            Assert.Contains("AsignaEmpresa([\"EMP77\"])", server.Log.ToString());
        }

        [Fact]
        public void EjecutarSQL_ReturnsResultDataAndError()
        {
            object dataOut;
            string error;
            Assert.Equal(1, proxy.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "select 1" }, dataOut);
            Assert.Equal("", error);
            Assert.Equal(0, proxy.EjecutarSQL(new object[0], out dataOut, out error));
            Assert.Equal("No SQL to execute.", error);
        }

        [Fact]
        public void ServerFaults_ArriveAsCOMExceptionsWithTheirText()
        {
            object parameters = "", ownerData = null, dataOut;
            Assert.Equal("No command text to execute.", Assert.Throws<COMException>(() => appServer.AS_Execute("dspExec", "", ref parameters, ref ownerData)).Message);
            var notLoggedIn = new ServerProxy();
            notLoggedIn.Set_Appserver("localhost", server.Port.ToString());
            Assert.Equal("The session has not logged in.", Assert.Throws<COMException>(() => notLoggedIn.Generic(DBNull.Value, out dataOut)).Message);
            notLoggedIn.Dispose();
        }

        [Fact]
        public void DroppedConnection_IsRecoveredByRetryingCallsAndReportedByTheOthers()
        {
            int port = ServerFixture.FreePort();
            var host = AppServer.Program.Start(port);
            var dropped = Connect(port);
            IAppServer dataSnap = dropped;
            try
            {
                host.Close();
                host = AppServer.Program.Start(port);
                object dataOut, parameters = "", ownerData = null;
                string error;
                Assert.Contains(Inactivity, Assert.Throws<COMException>(() => dropped.Generic(DBNull.Value, out dataOut)).Message);
                string failure = Assert.Throws<COMException>(() => dataSnap.AS_Execute("dspExec", "x", ref parameters, ref ownerData)).Message;
                Assert.DoesNotContain(Inactivity, failure);
                Assert.Equal(0, dropped.ProgramLogin(new object[] { "ana", "secreta" }, out dataOut, out error));
                Assert.Equal(failure, error);
                Assert.IsType<string>(dataSnap.AS_GetProviderNames());
                host.Close();
                host = AppServer.Program.Start(port);
                Assert.Equal(1, dropped.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
                dropped.Dispose();
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            var closing = Connect(server.Port);
            closing.Dispose();
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => closing.BuscarFechaServidor()).Message);
        }
    }
}
