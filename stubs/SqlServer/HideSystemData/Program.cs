// Build tool of the SQL Server stand-in (not part of any program): copies the net48 reference
// System.Data.dll with its System.Data.OleDb and System.Data.SqlClient types (and
// System.Data.Sql.SqlDataSourceEnumerator) made non-public, so
// that the projects compile against the stand-in's types of those names (SqlServer.StandIn.dll).
// At run time the real System.Data (Mono's) still serves DataTable and the rest.
// Usage: HideSystemData <reference System.Data.dll> <output System.Data.dll>
using System;
using System.IO;
using Mono.Cecil;

namespace HideSystemData
{
    internal static class Program
    {
        static readonly string[] HiddenNamespaces = { "System.Data.OleDb", "System.Data.SqlClient" };
        static readonly string[] HiddenTypes = { "System.Data.Sql.SqlDataSourceEnumerator" };

        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: HideSystemData <System.Data.dll> <output.dll>");
                return 2;
            }
            string source = args[0], target = args[1];
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(target)));
            int hidden = 0;
            using (var assembly = AssemblyDefinition.ReadAssembly(source))
            {
                foreach (TypeDefinition type in assembly.MainModule.Types)
                {
                    if ((Array.IndexOf(HiddenNamespaces, type.Namespace) < 0 && Array.IndexOf(HiddenTypes, type.FullName) < 0) || !type.IsPublic) continue;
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
