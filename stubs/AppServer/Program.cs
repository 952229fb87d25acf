// Plain stand-in for the Kactus application server: hosts the IKNmDisrfWCF contract so that the proxy's calls can run.
using System;
using System.ServiceModel;

namespace AppServer
{
    public static class Program
    {
        public static ServiceHost Start(int port)
        {
            var host = new ServiceHost(typeof(RemoteService));
            host.AddServiceEndpoint(typeof(RemoteClient.ServiceReference.IRemoteService), new NetTcpBinding(SecurityMode.Transport), "net.tcp://localhost:" + port + "/");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            var host = Start(int.Parse(args[0]));
            Console.WriteLine("Listening on port " + args[0] + "; press Enter to stop.");
            Console.ReadLine();
            host.Close();
        }
    }
}
