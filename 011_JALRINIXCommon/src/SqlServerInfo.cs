using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace JALRINIX.Common
{
    /// <summary>
    /// Eine SQL-Server-Instanz, wie sie der SQL Server Browser (UDP 1434) meldet. Eigene
    /// Ermittlung für den Fall, dass SqlDataSourceEnumerator nichts liefert.
    /// </summary>
    public class SqlServerInfo
    {
        public const int BrowserPort = 1434;

        public string ServerName { get; private set; }
        public string InstanceName { get; private set; }
        public bool IsClustered { get; private set; }
        public string Version { get; private set; }

        /// <summary>
        /// Fragt per Broadcast alle SQL Server Browser im Netz ab und sammelt die Antworten, bis
        /// timeoutMs lang keine mehr kommt.
        /// </summary>
        public static SqlServerInfo[] Seek(int timeoutMs = 2000)
        {
            var result = new List<SqlServerInfo>();
            using (var udp = new UdpClient())
            {
                udp.EnableBroadcast = true;
                udp.Client.ReceiveTimeout = timeoutMs;
                // CLNT_BCAST_EX: fragt alle Instanzen aller Server ab.
                udp.Send(new byte[] { 0x02 }, 1, new IPEndPoint(IPAddress.Broadcast, BrowserPort));
                while (true)
                {
                    byte[] answer;
                    try
                    {
                        var remote = new IPEndPoint(IPAddress.Any, 0);
                        answer = udp.Receive(ref remote);
                    }
                    catch (SocketException)
                    {
                        break;
                    }
                    result.AddRange(Parse(answer));
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Liest eine SVR_RESP-Antwort: 0x05, Länge (2 Byte), dann je Instanz
        /// "ServerName;X;InstanceName;Y;IsClustered;No;Version;Z;...;;".
        /// </summary>
        public static IEnumerable<SqlServerInfo> Parse(byte[] answer)
        {
            if (answer == null || answer.Length < 3 || answer[0] != 0x05)
                yield break;
            var text = Encoding.ASCII.GetString(answer, 3, answer.Length - 3);
            foreach (var instance in text.Split(new[] { ";;" }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = instance.Split(';');
                var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i + 1 < parts.Length; i += 2)
                    values[parts[i]] = parts[i + 1];
                if (!values.TryGetValue("ServerName", out var serverName))
                    continue;
                values.TryGetValue("InstanceName", out var instanceName);
                values.TryGetValue("IsClustered", out var clustered);
                values.TryGetValue("Version", out var version);
                yield return new SqlServerInfo
                {
                    ServerName = serverName,
                    InstanceName = instanceName,
                    IsClustered = string.Equals(clustered, "Yes", StringComparison.OrdinalIgnoreCase),
                    Version = version,
                };
            }
        }
    }
}
