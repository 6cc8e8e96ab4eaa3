// Stand-in for the Windows Net.Tcp Port Sharing Service (SMSvcHost), which Mono lacks; see the class comment.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace NetTcpPortSharingStandIn
{
    /// <summary>
    /// Stand-in for the Windows Net.Tcp Port Sharing Service, used under Mono, whose net.tcp
    /// transport opens one listener per endpoint and so cannot put several services on one port:
    /// accepts the connections on the public port, reads the Via of the net.tcp framing preamble
    /// and passes the connection on to the local address of the service it names.
    /// </summary>
    public sealed class NetTcpPortSharing : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly Func<string, Uri> _targetForVia;
        private volatile bool _stopped;

        public NetTcpPortSharing(int port, Func<string, Uri> targetForVia)
        {
            _targetForVia = targetForVia;
            _listener = new TcpListener(IPAddress.Any, port);
            _listener.Start();
            new Thread(AcceptLoop) { IsBackground = true, Name = "net.tcp port sharing" }.Start();
        }

        private void AcceptLoop()
        {
            while (!_stopped)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    if (_stopped) return;
                    continue;
                }
                Task.Run(() =>
                {
                    try
                    {
                        Forward(client);
                    }
                    catch (Exception)
                    {
                        // A broken connection only ends this connection.
                    }
                });
            }
        }

        private void Forward(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                // Version record (0x00 major minor), mode record (0x01 mode), via record (0x02
                // length uri).
                var head = Read(stream, 6);
                var length = 0;
                for (var shift = 0; ; shift += 7)
                {
                    var b = Read(stream, 1)[0];
                    length |= (b & 0x7F) << shift;
                    if ((b & 0x80) == 0) break;
                }
                var target = _targetForVia(Encoding.UTF8.GetString(Read(stream, length)));
                if (target == null) return;

                // The service checks the Via against its own address, so the forwarded preamble
                // carries the service's address.
                var forwarded = new MemoryStream();
                forwarded.Write(head, 0, head.Length);
                var targetVia = Encoding.UTF8.GetBytes(target.ToString());
                for (var rest = targetVia.Length; ; rest >>= 7)
                {
                    if (rest < 0x80)
                    {
                        forwarded.WriteByte((byte)rest);
                        break;
                    }
                    forwarded.WriteByte((byte)((rest & 0x7F) | 0x80));
                }
                forwarded.Write(targetVia, 0, targetVia.Length);

                using (var targetClient = new TcpClient(target.Host == "localhost" ? "127.0.0.1" : target.Host, target.Port))
                {
                    var targetStream = targetClient.GetStream();
                    targetStream.Write(forwarded.ToArray(), 0, (int)forwarded.Length);
                    var up = stream.CopyToAsync(targetStream);
                    var down = targetStream.CopyToAsync(stream);
                    Task.WaitAny(up, down);
                }
            }
        }

        private static byte[] Read(Stream stream, int count)
        {
            var buffer = new byte[count];
            var read = 0;
            while (read < count)
            {
                var n = stream.Read(buffer, read, count - read);
                if (n == 0) throw new EndOfStreamException();
                read += n;
            }
            return buffer;
        }

        public void Dispose()
        {
            _stopped = true;
            _listener.Stop();
        }

        /// <summary>
        /// Lets a service behind the port sharing accept messages addressed to the public port.
        /// </summary>
        public class AnyAddressBehavior : IServiceBehavior
        {
            public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
            {
            }

            public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
            {
                foreach (ChannelDispatcher channelDispatcher in serviceHostBase.ChannelDispatchers)
                {
                    foreach (var endpointDispatcher in channelDispatcher.Endpoints)
                    {
                        endpointDispatcher.AddressFilter = new MatchAllMessageFilter();
                    }
                }
            }

            public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
            {
            }
        }
    }
}
