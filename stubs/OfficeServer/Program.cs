// Stands in for the back office's REST server: starts it on 127.0.0.1 and the port given on the command line.
using System;
using System.Threading;

namespace OfficeServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: OfficeServer.exe PORT [seed.json]");
                return;
            }
            var server = new BackOfficeServer(args.Length > 1 ? args[1] : null);
            server.Start(int.Parse(args[0]));
            Console.WriteLine("Serving http://127.0.0.1:" + args[0] + "/outlook-office/v1/~DBAlias (any base path works); stop with Ctrl+C");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
