// Stand-in for the Service Control Manager's command line sc.exe (see ../ServiceFolder.cs):
// "sc config <service> start= <type> depend= <a/b>" changes the registration of an installed
// service; "sc query <service>" shows its state, "sc start|stop <service>" starts or stops it. Exit code 0, else the Windows error number.
using System;
using System.IO;
using System.Linq;

namespace ServiceControlStandIn
{
    internal static class Sc
    {
        const int ErrorServiceDoesNotExist = 1060, ErrorInvalidParameter = 87;

        static int Main(string[] args)
        {
            if (args.Length < 2 || !new[] { "config", "query", "start", "stop" }.Contains(args[0], StringComparer.OrdinalIgnoreCase))
            {
                Console.Error.WriteLine("Syntax: sc config <Dienst> [start= <Typ>] [depend= <Dienste>] | sc query|start|stop <Dienst>");
                return ErrorInvalidParameter;
            }
            string name = args[1];
            if (!ServiceFolder.ServiceNames().Contains(name, StringComparer.OrdinalIgnoreCase))
            {
                Console.Error.WriteLine($"[SC] OpenService FEHLER {ErrorServiceDoesNotExist}:");
                return ErrorServiceDoesNotExist;
            }
            if (args[0].Equals("start", StringComparison.OrdinalIgnoreCase) || args[0].Equals("stop", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    if (args[0].Equals("start", StringComparison.OrdinalIgnoreCase)) ServiceFolder.Start(name);
                    else ServiceFolder.Stop(name);
                }
                catch (InvalidOperationException e)
                {
                    Console.Error.WriteLine("[SC] " + e.Message);
                    return args[0].Equals("start", StringComparison.OrdinalIgnoreCase) ? 1056 : 1062;
                }
            }
            if (!args[0].Equals("config", StringComparison.OrdinalIgnoreCase))
            {
                Console.WriteLine($"SERVICE_NAME: {name}");
                Console.WriteLine($"        STATE              : {ServiceFolder.Status(name)}");
                return 0;
            }
            var values = ServiceFolder.Read(name);
            for (int i = 2; i + 1 < args.Length; i += 2)
            {
                switch (args[i].ToLowerInvariant())
                {
                    case "start=": values["StartType"] = args[i + 1]; break;
                    case "depend=": values["DependsOn"] = args[i + 1].Replace('/', ','); break;
                    default:
                        Console.Error.WriteLine($"[SC] ChangeServiceConfig FEHLER {ErrorInvalidParameter}: {args[i]}");
                        return ErrorInvalidParameter;
                }
            }
            ServiceFolder.Write(name, values);
            Console.WriteLine("[SC] ChangeServiceConfig ERFOLG");
            return 0;
        }
    }
}
