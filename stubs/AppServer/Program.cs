// Stand-in for the application server, which is a separate program not rebuilt here: it hosts
// AppServerService at net.tcp://localhost:{port}/IKNmPreinWCF until it is killed.
using System;
using System.ServiceModel;
using System.Threading;
using KNmPreinBD.ServiceReference;

namespace AppServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8731;
            ServiceHost host = Open(port);
            Console.WriteLine("Listening on " + host.Description.Endpoints[0].Address.Uri);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Open(int port)
        {
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            host.AddServiceEndpoint(typeof(IKNmPreinWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/IKNmPreinWCF");
            host.Open();
            return host;
        }
    }
}
