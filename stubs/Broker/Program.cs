// Starts the broker stand-in (see BrokerService.cs): Broker.exe <data.json> <port>
using System;
using System.Threading;

namespace Dravenor.Broker.StandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2 || !int.TryParse(args[1], out var port))
            {
                Console.Error.WriteLine("Usage: Broker.exe <data.json> <port>");
                return 1;
            }
            var host = BrokerService.Open(args[0], port);
            Console.WriteLine($"Broker stand-in listening on {host.Description.Endpoints[0].Address.Uri}; stop it with Ctrl+C.");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
