using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using KNmPreinBD;
using Xunit;

namespace KNmPreinBD.Tests
{
    /// <summary>
    /// Hosts the stand-in server's service on a loopback port and reaches it only through
    /// KNmPrein, as a COM caller does.
    /// </summary>
    public class KNmPreinTests : IDisposable
    {
        private readonly int port;
        private ServiceHost host;
        private readonly KNmPrein client = new KNmPrein();

        public KNmPreinTests()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = AppServer.Program.Open(port);
            client.Set_Appserver("localhost", port.ToString());
        }

        public void Dispose()
        {
            host.Close();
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
    }
}
