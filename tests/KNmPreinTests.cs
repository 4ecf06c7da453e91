using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace KNmPreinBD.Tests
{
    /// <summary>
    /// Hosts the stand-in server's service on a loopback port and reaches it only through
    /// KNmPrein, as a COM caller does.
    /// </summary>
    public class KNmPreinTests : IDisposable
    {
        /// <summary>
        /// The port is kept so that tests that close the host can reopen it at the same address the
        /// client already uses.
        /// </summary>
        private readonly int port;
        /// <summary>
        /// This field is not readonly because tests replace the host after closing it.
        /// </summary>
        private ServiceHost host;
        private readonly KNmPrein client = new KNmPrein();

        public KNmPreinTests()
        {
            // Port 0 lets the system pick a free port. The listener is stopped right away so the
            // service host can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = AppServer.Program.Open(port);
            client.Set_Appserver("localhost", port.ToString());
        }

        public void Dispose()
        {
            client.Dispose();
            host.Close();
        }

        private void Login()
        {
            object dataOut;
            string error;
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
        }

        /// <summary>
        /// Captures what the stand-in prints; after the first line that starts with slowAfter it
        /// holds the server for 1.5 s, so that call has run when a shortened client wait ends.
        /// </summary>
        private class SlowWriter : StringWriter
        {
            /// <summary>
            /// slowAfter is cleared after the first match, so only one server call is delayed.
            /// </summary>
            private string slowAfter;

            public SlowWriter(string slowAfter)
            {
                this.slowAfter = slowAfter;
            }

            public override void WriteLine(string value)
            {
                base.WriteLine(value);
                if (slowAfter != null && value.StartsWith(slowAfter))
                {
                    slowAfter = null;
                    // 1.5 s is three times the 0.5 s wait that ShortenTimeout sets, so the client
                    // gives up first.
                    Thread.Sleep(1500);
                }
            }
        }

        /// <summary>
        /// Makes the client's current channel wait 0.5 s for a reply; a rebuilt channel waits as
        /// long as usual.
        /// </summary>
        private void ShortenTimeout()
        {
            // This reads the private instance field "com" of KNmPrein by reflection. If that field
            // is renamed, GetField returns null and this line throws; it must also hold an
            // IContextChannel.
            FieldInfo com = typeof(KNmPrein).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance);
            ((IContextChannel)com.GetValue(client)).OperationTimeout = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// Runs the action with the console captured and returns what the stand-in printed.
        /// </summary>
        private static string Printed(Action action, string slowAfter = null)
        {
            TextWriter console = Console.Out;
            StringWriter printed = new SlowWriter(slowAfter);
            Console.SetOut(printed);
            try
            {
                action();
            }
            finally
            {
                // Restoring the console in finally keeps a failing assertion from leaving output
                // redirected for later code.
                Console.SetOut(console);
            }
            return printed.ToString();
        }

        [Fact]
        public void ProgramLogin_ReturnsUserOrErrorText()
        {
            object dataOut;
            string error;
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
            Assert.Equal("ana", ((object[])dataOut)[0]);
            Assert.Equal("", error);

            Assert.Equal(1, client.ProgramLogin(new object[] { "" }, out dataOut, out error));
            Assert.Equal("The user is not valid", error);
        }

        [Fact]
        public void Generic_HandsBackDataAndSendsDBNullAsEmptyString()
        {
            Login();
            object dataOut;
            Assert.Equal(2, client.Generic(new object[] { "a", 5 }, out dataOut));
            Assert.Equal(new object[] { "a", 5 }, (object[])dataOut);

            Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, (object[])dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsServerClock()
        {
            Login();
            // Client and server run on one machine, so a ±5 s window is enough.
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddSeconds(-5), DateTime.Now.AddSeconds(5));
        }

        [Fact]
        public void ActualizarSalidasAndAsignaEmpresa_ReachServer()
        {
            Login();
            string printed = Printed(() =>
            {
                client.ActualizarSalidas("NM001");
                client.AsignaEmpresa(new object[] { "EMP7" });
            });
            Assert.Contains("ActualizarSalidas NM001", printed);
            Assert.Contains("AsignaEmpresa [EMP7]", printed);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_ReturnsOnePathPerProgram()
        {
            Login();
            object dataOut;
            client.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "", "A", "ana", out dataOut);
            Assert.Equal(new object[] { "/programas/NM001.exe", "/programas/NM002.exe" }, (object[])dataOut);
        }

        [Fact]
        public void GenerarRMT_ReturnsServerResult()
        {
            Login();
            Assert.Equal(3, client.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void EjecutarSQL_HandsBackDataOrServerError()
        {
            Login();
            object dataOut;
            string error;
            Assert.Equal(1, client.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])dataOut);
            Assert.Equal("", error);

            // An empty statement gives 0 and error text, not an exception.
            Assert.Equal(0, client.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("EjecutarSQL: the statement is empty", error);

            // The client times out after the server ran the statement: the timeout is reported, the
            // statement is not sent again, and the rebuilt channel serves the next call.
            ShortenTimeout();
            // The server prints "EjecutarSQL" and then stalls 1.5 s, so the client's 0.5 s wait
            // expires and the call raises COMException.
            string printed = Printed(() => Assert.Throws<COMException>(() => client.EjecutarSQL(new object[] { "UPDATE t" }, out dataOut, out error)), "EjecutarSQL");
            Assert.Single(Regex.Matches(printed, "EjecutarSQL"));
            Assert.Equal(1, client.EjecutarSQL(new object[] { "SELECT 2" }, out dataOut, out error));
        }

        [Fact]
        public void ExecRemoteFunction_SendsNameAndDataAndHandsBackData()
        {
            Login();
            object dataOut = null;
            string error = null;
            int result = 0;
            string printed = Printed(() => result = client.ExecRemoteFunction("Calcular", new object[] { "x" }, out dataOut, out error));
            Assert.Contains("ExecRemoteFunction Calcular | [x]", printed);
            Assert.Equal(1, result);
            Assert.Equal(new object[] { "x" }, (object[])dataOut);
        }

        [Fact]
        public void AS_ApplyUpdates_StoresPacketThatGetRecordsAndProviderNamesReadBack()
        {
            Login();
            int errorCount;
            object ownerData = null;
            byte[] packet = Encoding.UTF8.GetBytes("datos");
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("dspStore", packet, 0, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);

            int recsOut;
            object parameters = DBNull.Value;
            Assert.Equal(packet, client.AS_GetRecords("dspStore", -1, out recsOut, 0, null, ref parameters, ref ownerData));
            Assert.Equal(1, recsOut);
            parameters = new object[] { "p" };
            client.AS_GetRecords("dspStore", -1, out recsOut, 0, "", ref parameters, ref ownerData);
            Assert.Equal("", parameters);
            // Contains is used because the packet table is static, so names stored by other tests
            // and sessions may be listed too.
            Assert.Contains("dspStore", (string)client.AS_GetProviderNames());

            ShortenTimeout();
            string printed = Printed(() => Assert.Throws<COMException>(() => client.AS_ApplyUpdates("dspStore", packet, 0, out errorCount, ref ownerData)), "AS_ApplyUpdates");
            // A single match shows the timed-out update was not sent a second time.
            Assert.Single(Regex.Matches(printed, "AS_ApplyUpdates"));
        }

        [Fact]
        public void AS_GetParamsRowRequestAndDataRequest_ReturnServerAnswers()
        {
            Login();
            object ownerData = null;
            Assert.Equal("dspParams", client.AS_GetParams("dspParams", ref ownerData));
            Assert.Equal(42, client.AS_RowRequest("dspParams", 42, 1, ref ownerData));
            Assert.Equal(2, client.AS_DataRequest("dspParams", new object[] { "a", "b" }));

            object result = null;
            string printed = Printed(() => result = client.AS_DataRequest("dspParams", DBNull.Value));
            Assert.Equal(1, result);
            Assert.Contains("AS_DataRequest dspParams | []", printed);
        }

        [Fact]
        public void AS_Execute_PassesOrRaisesServerFault()
        {
            Login();
            object parameters = "p";
            object ownerData = null;
            client.AS_Execute("dspExec", "UPDATE t", ref parameters, ref ownerData);

            COMException fault = Assert.Throws<COMException>(() => client.AS_Execute("dspExec", "", ref parameters, ref ownerData));
            Assert.Equal("AS_Execute: the command text is empty", fault.Message);
        }

        [Fact]
        public void Dispose_ClosesChannel()
        {
            Login();
            client.Dispose();
            // After Dispose the test expects a plain COMException, which shows no channel is
            // rebuilt.
            Assert.Throws<COMException>(() => client.BuscarFechaServidor());
        }

        [Fact]
        public void CallBeforeLogin_RaisesServerFault()
        {
            COMException fault = Assert.Throws<COMException>(() => client.BuscarFechaServidor());
            Assert.Equal("BuscarFechaServidor: the session has not logged in", fault.Message);
        }

        [Fact]
        public void LostConnection_RebuildsChannelLogsInAgainAndRetries()
        {
            Login();
            host.Close();
            // The reopened host starts without the old session, so the next call fails on the old
            // channel. It can only succeed on a new channel with a new login.
            host = AppServer.Program.Open(port);

            int recsOut;
            object parameters = DBNull.Value;
            object ownerData = null;
            Assert.Null(client.AS_GetRecords("dspNone", -1, out recsOut, 0, "", ref parameters, ref ownerData));
            Assert.Equal(0, recsOut);
        }

        [Fact]
        public void ProgramLogin_WhileServerIsGone_ReturnsTransportError()
        {
            Login();
            host.Close();
            object dataOut;
            string error;
            // With the host closed, the test expects ProgramLogin to report the transport failure
            // as 1 plus error text rather than throwing.
            Assert.Equal(1, client.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
            Assert.NotEmpty(error);
            // The host is reopened before the test ends, so Dispose closes a host that is open.
            host = AppServer.Program.Open(port);
        }

        [Fact]
        public void ValueThatIsNoObjectArray_RaisesCastError()
        {
            Login();
            object dataOut;
            string error;
            // A string where an object array is expected fails inside the client. The test expects
            // the message to begin with the InvalidCastException type name.
            COMException fault = Assert.Throws<COMException>(() => client.EjecutarSQL("SELECT 1", out dataOut, out error));
            Assert.StartsWith("System.InvalidCastException", fault.Message);
        }
    }
}
