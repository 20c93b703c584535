// Stands in for the TSO web service: serves it on 127.0.0.1 until standard input closes, Ctrl+C or SIGTERM.
// dotnet run --project stubs/TsoServer -- --port N [--client-id ID] [--client-secret KEY] [--user-id N] [--user-name NAME]
//     [--profile-text TEXT] [--balance N] [--capacity N]
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace TsoServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var (o, port) = (new TsoOptions(), 0);
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                var v = args[i + 1];
                switch (args[i])
                {
                    case "--port": port = int.Parse(v); break;
                    case "--client-id": o.ClientId = v; break;
                    case "--client-secret": o.ClientSecret = v; break;
                    case "--user-id": o.UserId = int.Parse(v); break;
                    case "--user-name": o.UserName = v; break;
                    case "--profile-text": o.ProfileText = v; break;
                    case "--balance": o.Balance = int.Parse(v); break;
                    case "--capacity": o.InventoryCapacity = int.Parse(v); break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }
            if (args.Length % 2 != 0) { Console.Error.WriteLine("missing value after " + args[^1]); return 2; }
            using var service = TsoService.Start(port, o);
            Console.WriteLine($"TSO stand-in listening on {service.Url} (client {o.ClientId}, user {o.UserId} {o.UserName})");
            Console.WriteLine($"UNITY_HOST_MAP=\"{service.HostMapEntry}\"");
            var done = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; done.Set(); };
            using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; done.Set(); });
            Task.Run(() => { while (Console.In.ReadLine() != null) { } done.Set(); });
            done.Wait();
            Console.WriteLine("TSO stand-in stopped");
            return 0;
        }
    }
}
