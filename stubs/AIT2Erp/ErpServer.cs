// Stand-in for the AIT2 ERP system: hosting of the services and their data files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Xml;
using Newtonsoft.Json;
using QUAVABEX.WCF.Serialization;

namespace AIT2ErpStandIn
{
    /// <summary>
    /// Hosts every contract of 012's StatusService.v1 and Service.v1-v6 at base address + "v{n}/{interface}",
    /// each over the BasicHttpBinding with the Hyperion formatter, as the 009 clients call them.
    /// </summary>
    public sealed class ErpServer : IDisposable
    {
        private static readonly Type[] ServiceTypes =
        {
            typeof(StatusService), typeof(ApothekenInfoService), typeof(ArtikelService), typeof(GeschaeftspartnerService),
            typeof(RetourenService), typeof(WareneingangsService),
        };

        private readonly List<ServiceHost> _hosts = new List<ServiceHost>();

        public static ErpServer Open(string baseUri, string dataFolder)
        {
            var data = new ErpData(dataFolder);
            var server = new ErpServer();
            foreach (var serviceType in ServiceTypes)
            {
                var host = new ServiceHost(Activator.CreateInstance(serviceType, data));
                foreach (var contract in serviceType.GetInterfaces().Where(i => i.Namespace.StartsWith("JALRINIX.Contracts.ERP.")))
                {
                    var version = contract.Namespace.Substring(contract.Namespace.LastIndexOf('.') + 1);
                    var endpoint = host.AddServiceEndpoint(contract, Binding(), baseUri + version + "/" + contract.Name);
                    endpoint.EndpointBehaviors.Add(new HyperionFormatterEndpointBehavior());
                }
                host.Open();
                server._hosts.Add(host);
            }
            return server;
        }

        /// <summary>The binding of the 009 clients, with their message size and reader quotas.</summary>
        private static BasicHttpBinding Binding()
        {
            const int max = 20971520;
            return new BasicHttpBinding
            {
                MaxReceivedMessageSize = max,
                ReaderQuotas = new XmlDictionaryReaderQuotas { MaxStringContentLength = max, MaxArrayLength = max, MaxBytesPerRead = max, MaxDepth = max, MaxNameTableCharCount = max },
            };
        }

        public void Dispose()
        {
            foreach (var host in _hosts)
            {
                try { host.Close(); } catch (CommunicationException) { host.Abort(); }
            }
        }
    }

    /// <summary>
    /// The ERP system's data: one JSON file per kind in the data folder, read on every call and written
    /// back by the commands.
    /// </summary>
    public class ErpData
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { Formatting = Newtonsoft.Json.Formatting.Indented, NullValueHandling = NullValueHandling.Ignore, ObjectCreationHandling = ObjectCreationHandling.Replace, Converters = { new Newtonsoft.Json.Converters.VersionConverter() } };
        private readonly string _folder;

        public ErpData(string folder)
        {
            _folder = folder;
        }

        public T Read<T>(string name) where T : new()
        {
            lock (this)
            {
                var path = Path.Combine(_folder, name + ".json");
                return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path), Settings) : new T();
            }
        }

        /// <summary>Reads a file, lets the command change it and writes it back, under one lock.</summary>
        public TResult Change<T, TResult>(string name, Func<T, TResult> change) where T : new()
        {
            lock (this)
            {
                var content = Read<T>(name);
                var result = change(content);
                File.WriteAllText(Path.Combine(_folder, name + ".json"), JsonConvert.SerializeObject(content, Settings));
                return result;
            }
        }
    }
}
