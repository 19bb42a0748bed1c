// Plays the part of the Delphi host, which can't be had here: creates the bridge, points it at
// the application server, logs in, writes rows to a provider, reads them back and disposes it.
using System;
using AppServerBridge;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.WriteLine("usage: Example.exe host port user provider [row ...]");
                return 2;
            }

            using (AppServerClient bridge = new AppServerClient())
            {
                bridge.Set_Appserver(args[0], args[1]);

                object dataOut;
                string error;
                if (bridge.ProgramLogin(new object[] { args[2] }, out dataOut, out error) != 0)
                {
                    Console.WriteLine("Login failed: " + error);
                    return 1;
                }
                Console.WriteLine("Logged in: " + ((object[])dataOut)[0]);

                int errorCount;
                object ownerData = null;
                bridge.AS_ApplyUpdates(args[3], string.Join("\n", args, 4, args.Length - 4), 0, out errorCount, ref ownerData);

                int recsOut;
                object parameters = DBNull.Value;
                object records = bridge.AS_GetRecords(args[3], -1, out recsOut, 0, null, ref parameters, ref ownerData);
                Console.WriteLine(recsOut + " rows from " + args[3] + ":");
                Console.WriteLine(records);
            }
            return 0;
        }
    }
}
