// Stands in for the bank's server process: starts the stand-in on a loopback port and runs until killed.
using System;
using System.Threading;

namespace BankServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = 0;
            if (args.Length > 0) port = int.Parse(args[0]);
            else if (int.TryParse(Environment.GetEnvironmentVariable("VALSATO_SERVER_PORT"), out var p)) port = p;
            var server = Server.Start(port);
            server.SmsSent += (phone, code) => Console.WriteLine("SMS to " + phone + ": " + code);
            Console.WriteLine(server.BaseAddress);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
