// Starts the update controller stand-in, or prepares a machine for the update agent to use it.
using System;
using System.IO;

namespace UpdateServerStub
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length >= 2 && args[0] == "--setup-agent")
            {
                AgentMachine.Setup(args[1], "https://127.0.0.1", args.Length > 2 ? args[2] : "1.0.0.0");
                Console.WriteLine("Agent in " + args[1] + " now points at https://127.0.0.1");
                return 0;
            }
            if (args.Length < 1)
            {
                Console.WriteLine("UpdateServer <data folder> [port]  |  UpdateServer --setup-agent <agent folder> [installed VDA version]");
                return 1;
            }
            using (var server = new UpdateServer(Path.GetFullPath(args[0]), UpdateServer.LoadCertificate(), args.Length > 1 ? int.Parse(args[1]) : 443))
            {
                server.Start();
                Console.WriteLine("Update server stand-in on https://127.0.0.1:" + server.Port + UpdateServer.BasePath + ", data from " + args[0] + ". Enter stops it.");
                if (Console.ReadLine() == null)
                {
                    System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
                }
            }
            return 0;
        }
    }
}
