// Stand-in for the Windows shell's explorer.exe: "explorer.exe /select,<path>" shows the folder of
// <path> with the file selected; here the file is named on the console.
using System;
using System.IO;

namespace Explorer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var arg = string.Join(" ", args);
            var path = arg.StartsWith("/select,", StringComparison.OrdinalIgnoreCase) ? arg.Substring("/select,".Length).Trim('"') : arg.Trim('"');
            if (!File.Exists(path) && !Directory.Exists(path))
            {
                Console.Error.WriteLine($"explorer: '{path}' nicht gefunden.");
                return 1;
            }
            Console.WriteLine($"explorer: {Path.GetFullPath(path)}");
            return 0;
        }
    }
}
