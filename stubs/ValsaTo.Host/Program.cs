// Stands in for the phone's Xamarin.Forms platform: the program start (the launcher opening the
// app). Boots the app and runs the text screen from stdin, a script file, or -c "cmd; cmd".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ValsaTo.Host
{
    static class Program
    {
        static int Main(string[] args)
        {
            IEnumerable<string> commands = null;
            bool verbose = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "-c" && i + 1 < args.Length) commands = args[++i].Split(';');
                else if (args[i] == "-v") verbose = true;
                else commands = File.ReadLines(args[i]);
            }
            Console.OutputEncoding = System.Text.Encoding.UTF8;

            using (var host = HostDriver.Boot())
            {
                Console.WriteLine("ValsaTo on the host stand-in; data " + host.DataDir + ", server " + host.ServerBase);
                Console.WriteLine(HostDriver.Help);
                Console.WriteLine(host.Screen());
                int logged = 0;
                foreach (var raw in commands ?? ReadStdin())
                {
                    var line = raw.Trim();
                    if (line == "" || line.StartsWith("#")) continue;
                    if (line == "quit" || line == "exit") break;
                    if (commands != null || Console.IsInputRedirected) Console.WriteLine("> " + line);
                    string output;
                    try { output = host.Run(line); }
                    catch (Exception e) when (e is ArgumentException || e is FormatException) { output = "? " + e.Message; }
                    if (verbose) { foreach (var l in host.Log.Skip(logged)) Console.Error.WriteLine(l); logged = host.Log.Count; }
                    Console.WriteLine(output);
                    if (host.Exited) break;
                }
                return host.Errors.Count == 0 ? 0 : 1;
            }
        }

        static IEnumerable<string> ReadStdin()
        {
            while (true)
            {
                if (!Console.IsInputRedirected) Console.Write("> ");
                var line = Console.ReadLine();
                if (line == null) yield break;
                yield return line;
            }
        }
    }
}
