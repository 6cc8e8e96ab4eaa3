using QUAVABEX.Threading;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;

namespace JALRINIX.Common
{
    public static class Helper
    {
        private static ILogger _logger;

        private static SHA1 hash = SHA1.Create();
        private static RSACryptoServiceProvider decryptor = new RSACryptoServiceProvider(2048);

        public static void Init(ILogger logger)
        {
            _logger = logger;
        }

        public static void CreateTask(bool sync, ManualResetEvent ShutdownEvent)
        {
            string appDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            if (Environment.OSVersion.Version.Major >= 6)
            {
                try
                {
                    using (Process proc = new Process())
                    {
                        proc.StartInfo.FileName = "schtasks";
                        proc.StartInfo.Arguments = "/create /SC BEIMSTART /TN \"Obleza Digital Datendienst starten\" /RU \"\" /RL HÖCHSTE /TR \"\\\"" + Path.Combine(appDir, "JALRINIX.DataService.exe") + "\\\" /starts\" /F";
                        proc.StartInfo.CreateNoWindow = true;
                        proc.StartInfo.UseShellExecute = false;
                        if (sync)
                        {
                            proc.StartInfo.RedirectStandardOutput = true;
                            proc.Start();
                            while (!proc.StandardOutput.EndOfStream)
                            {
                                _logger.LogInformation("Console" + proc.StandardOutput.ReadLine());
                            }
                        }
                        else
                        {
                            proc.Start();
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "");
                }
            }
            else
            {
                try
                {
                    using (Process proc = new Process())
                    {
                        proc.StartInfo.FileName = "schtasks";
                        proc.StartInfo.Arguments = "/create /SC BEIMSTART /TN \"Obleza Digital Datendienst starten\" /RU \"\" /TR \"\\\"" + Path.Combine(appDir, "JALRINIX.DataService.exe") + "\\\" /starts\" /F";
                        proc.StartInfo.CreateNoWindow = true;
                        proc.StartInfo.UseShellExecute = false;
                        if (sync)
                        {
                            proc.StartInfo.RedirectStandardOutput = true;
                            proc.Start();
                            while (!proc.StandardOutput.EndOfStream)
                            {
                                _logger.LogInformation("Console" + proc.StandardOutput.ReadLine());
                            }
                        }
                        else
                        {
                            proc.Start();
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "");
                }
            }
        }

        public static void SetSuBinAcl()
        {
            try
            {
                string toolPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\Tools\\subinacl.exe";
                if (File.Exists(toolPath))
                {
                    using (Process proc = new Process())
                    {
                        proc.StartInfo.FileName = toolPath;
                        proc.StartInfo.Arguments = "/service JALRINIX.DataService /grant=S-1-5-32-545=LQSTOP";
                        proc.StartInfo.CreateNoWindow = true;
                        proc.StartInfo.UseShellExecute = false;
                        proc.Start();
                    }
                }
                else
                {
                    _logger.LogError("Datei nicht gefunden: " + toolPath);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "");
            }
        }

        public static string GetSHA1HashFromFile(string fileName)
        {
            byte[] hashBytes = null;
            StringBuilder sb;
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                hashBytes = hash.ComputeHash(fs);
            }
            sb = new StringBuilder();
            for (int i = 0; i < hashBytes.Length; i++)
            {
                sb.Append(hashBytes[i].ToString("x2"));
            }
            return sb.ToString();
        }

        public static void GenerateKeyPair()
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048) { PersistKeyInCsp = false };
            Console.WriteLine(rsa.ToXmlString(false));
            Console.WriteLine(rsa.ToXmlString(true));
        }

        public static bool KeySet { get; private set; }

        public static void SetKey(string key)
        {
            decryptor = new RSACryptoServiceProvider(2048);
            decryptor.PersistKeyInCsp = false;
            decryptor.FromXmlString(key);
            KeySet = true;
        }

        public static string HashAndSignBytes(byte[] DataToSign)
        {
            try
            {
                return Convert.ToBase64String(decryptor.SignData(DataToSign, CryptoConfig.MapNameToOID("SHA1")));
            }
            catch (CryptographicException ex)
            {
                _logger.LogError(ex, "");
                return null;
            }
        }

        public static bool VerifySignedHash(byte[] DataToVerify, string Hashed)
        {
            try
            {
                byte[] signature = Convert.FromBase64String(Hashed);
                return decryptor.VerifyData(DataToVerify, CryptoConfig.MapNameToOID("SHA1"), signature);
            }
            catch (CryptographicException ex)
            {
                _logger.LogError(ex, "");
                return false;
            }
        }

        public static bool IsElevated
        {
            get
            {
                return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        public static string TrimEnd(string word, string trim)
        {
            if (word == null)
            {
                return null;
            }
            if (word.EndsWith(trim))
            {
                return word.Substring(0, word.Length - trim.Length);
            }
            return word;
        }

        public static string StartProcessReturnStdOut(string strFilename, string strArguments, int iTimeoutInMs = 30000)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                Thread thread = new Thread(() =>
                {
                    try
                    {
                        Process proc = new Process();
                        proc.StartInfo.FileName = strFilename;
                        proc.StartInfo.Arguments = strArguments;
                        proc.StartInfo.CreateNoWindow = true;
                        proc.StartInfo.RedirectStandardOutput = true;
                        proc.StartInfo.UseShellExecute = false;
                        proc.Start();
                        while (!proc.StandardOutput.EndOfStream)
                        {
                            lock (sb)
                            {
                                sb.AppendLine(proc.StandardOutput.ReadLine());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        lock (sb)
                        {
                            sb.AppendLine("Fehler beim Ausführen des Prozesses: \r\n" + ex.ToString());
                        }
                    }
                });
                ThreadExtensions.Start2(thread, "StartProcessReturnStdOut");
                if (!thread.Join(iTimeoutInMs))
                {
                    lock (sb)
                    {
                        sb.AppendLine("Process still alive!");
                    }
                }
                lock (sb)
                {
                    return sb.ToString();
                }
            }
            catch (Exception ex)
            {
                return "Fehler beim Ausführen des Prozesses: \r\n" + ex.ToString();
            }
        }

        public static string GetCleanFilename(string fileName, string fallback = "untitled", string replaceChar = "_")
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return fallback;
            }
            return string.Join(replaceChar, fileName.Split(Path.GetInvalidFileNameChars()));
        }

        public static class PlatFormDetect
        {
            public static EPlatformType PlatformType
            {
                get
                {
                    EPlatformType platformType;
                    if (Environment.OSVersion.Platform == PlatformID.Unix)
                    {
                        platformType = EPlatformType.Unix;
                    }
                    else if (Environment.Is64BitProcess)
                    {
                        platformType = EPlatformType.Native64Bit;
                    }
                    else if (Environment.Is64BitOperatingSystem)
                    {
                        platformType = EPlatformType.WOW64;
                    }
                    else
                    {
                        platformType = EPlatformType.Native32Bit;
                    }
                    return platformType;
                }
            }

            public enum EPlatformType
            {
                Native32Bit = 0,
                Native64Bit = 1,
                WOW64 = 2,
                Windows64 = Native64Bit,
                Win64 = Native64Bit,
                Unix = 3,
                Win32s = 4,
            }
        }
    }
}
