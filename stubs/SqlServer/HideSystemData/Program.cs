// Build tool of the SQL Server stand-in (not part of any program): copies the net48 reference
// System.Data.dll with its System.Data.OleDb and System.Data.SqlClient types (and
// System.Data.Sql.SqlDataSourceEnumerator) made non-public, so
// that the projects compile against the stand-in's types of those names (SqlServer.StandIn.dll).
// At run time the real System.Data (Mono's) still serves DataTable and the rest.
// Usage: HideSystemData <reference System.Data.dll> <output System.Data.dll> [type full name ...]
// (with type names, those types of any reference assembly are hidden instead; stubs/ServiceControl).
using System;
using System.IO;
using System.Linq;
using Mono.Cecil;

namespace HideSystemData
{
    internal static class Program
    {
        static readonly string[] HiddenNamespaces = { "System.Data.OleDb", "System.Data.SqlClient" };
        static readonly string[] HiddenTypes = { "System.Data.Sql.SqlDataSourceEnumerator" };

        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: HideSystemData <System.Data.dll> <output.dll> [type ...]");
                return 2;
            }
            string source = args[0], target = args[1];
            string[] hiddenNamespaces = args.Length > 2 ? new string[0] : HiddenNamespaces, hiddenTypes = args.Length > 2 ? args.Skip(2).ToArray() : HiddenTypes;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(target)));
            int hidden = 0;
            using (var assembly = AssemblyDefinition.ReadAssembly(source))
            {
                foreach (TypeDefinition type in assembly.MainModule.Types)
                {
                    if ((Array.IndexOf(hiddenNamespaces, type.Namespace) < 0 && Array.IndexOf(hiddenTypes, type.FullName) < 0) || !type.IsPublic) continue;
                    type.Attributes = (type.Attributes & ~TypeAttributes.VisibilityMask) | TypeAttributes.NotPublic;
                    hidden++;
                }
                string temp = target + ".tmp";
                assembly.Write(temp);
                File.Copy(temp, target, true);
                File.Delete(temp);
            }
            Console.WriteLine($"HideSystemData: {hidden} types made non-public -> {target}");
            return 0;
        }
    }
}
