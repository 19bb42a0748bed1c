// Console host of the stand-in application server: serves AppServerService on
// net.tcp://localhost:{port}/ until Enter is pressed or its input ends, and writes each call.
using System;
using System.ServiceModel;

namespace AppServerStub
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            ServiceHost host = AppServerService.Open(port);
            Console.WriteLine("Stand-in application server on net.tcp://localhost:" + port + "/ (Enter stops it)");
            Console.ReadLine();
            host.Close();
        }
    }
}
