// Stand-in for the SAP SOAP web services (DeliveryOverview_O, DeliveryDetail_O, InvoiceOverview_O, InvoiceDetail_O,
// ArchiveDocDownload_O, BackorderOverview_O, BackorderCancel_O, BatchRecall_O, Agreement_O) that the data service's
// SAP jobs and commands call; see the class comment.
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace SapSoapStandIn
{
    /// <summary>
    /// A small SOAP 1.1 server: <c>POST http://localhost:&lt;Port&gt;/&lt;any path&gt;/&lt;Operation&gt;</c> with an
    /// unwrapped body (one request element). Checks HTTP Basic credentials (User/Password): without them it sends
    /// the 401 challenge, wrong ones get 401 as well. The answer is the file
    /// <c>&lt;DataFolder&gt;/&lt;CustomerId&gt;/&lt;Operation&gt;.xml</c> (the response element, sent in the namespace of the
    /// request element), from which every element carrying selection attributes is dropped unless they fit the
    /// request's fields: <c>Date</c> must lie in the request's FromDate..ToDate (or from RecallsSince on), any other
    /// attribute must equal the request field of its name when the request gives that field. An attribute
    /// <c>File</c> puts that file of the customer's folder in Base64 into the element. BackorderCancel_O cancels the items that the customer's BackorderOverview_O.xml
    /// holds and lists the others as failed, and its later overviews leave the cancelled positions out (kept in
    /// <c>&lt;RecordFolder&gt;/&lt;CustomerId&gt;-BackorderCancelled.txt</c>). Every request is recorded as
    /// <c>&lt;RecordFolder&gt;/&lt;n&gt;-&lt;Operation&gt;.xml</c>.
    /// Settings: appSettings of SapSoap.exe.config, each overridable as Key=Value on the command line.
    /// </summary>
    public static class SapSoap
    {
        private const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly string[] SelectionKeys = { "Date", "File" };
        private static string _dataFolder, _recordFolder, _user, _password;
        private static int _requestNumber;

        public static int Main(string[] args)
        {
            string Setting(string key) =>
                args.Select(a => a.Split(new[] { '=' }, 2)).Where(a => a.Length == 2 && a[0].Equals(key, StringComparison.OrdinalIgnoreCase)).Select(a => a[1]).LastOrDefault()
                ?? ConfigurationManager.AppSettings[key];

            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            _dataFolder = Path.GetFullPath(Path.Combine(baseDir, Setting("DataFolder") ?? "data"));
            _recordFolder = Path.GetFullPath(Path.Combine(baseDir, Setting("RecordFolder") ?? "received"));
            _user = Setting("User") ?? "";
            _password = Setting("Password") ?? "";
            Directory.CreateDirectory(_recordFolder);

            var listener = new HttpListener();
            listener.Prefixes.Add($"http://localhost:{Setting("Port")}/");
            listener.Prefixes.Add($"http://127.0.0.1:{Setting("Port")}/");
            listener.Start();
            Console.WriteLine($"SAP SOAP stand-in on port {Setting("Port")}, data {_dataFolder}, records {_recordFolder}");
            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                if (!Authorized(context.Request.Headers["Authorization"]))
                {
                    response.StatusCode = 401;
                    response.AddHeader("WWW-Authenticate", "Basic realm=\"SAP\"");
                    Send(response, "text/plain", "Unauthorized");
                    return;
                }
                var operation = context.Request.Url.Segments.Last().Trim('/');
                XDocument envelope;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    envelope = XDocument.Parse(reader.ReadToEnd());
                }
                File.WriteAllText(Path.Combine(_recordFolder, $"{Interlocked.Increment(ref _requestNumber):D4}-{operation}.xml"), envelope.ToString());
                var request = envelope.Root.Element(XName.Get("Body", SoapNs)).Elements().First();
                var answer = operation == "BackorderCancel_O" ? Cancel(request) : Select(operation, request);
                Send(response, "text/xml; charset=utf-8", new XElement(XName.Get("Envelope", SoapNs), new XAttribute(XNamespace.Xmlns + "s", SoapNs),
                    new XElement(XName.Get("Body", SoapNs), answer)).ToString(SaveOptions.DisableFormatting));
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                try
                {
                    response.StatusCode = 500;
                    Send(response, "text/xml; charset=utf-8", new XElement(XName.Get("Envelope", SoapNs), new XElement(XName.Get("Body", SoapNs),
                        new XElement(XName.Get("Fault", SoapNs), new XElement("faultcode", "s:Server"), new XElement("faultstring", ex.Message)))).ToString());
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        private static bool Authorized(string header)
        {
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return false;
            var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())).Split(new[] { ':' }, 2);
            return pair.Length == 2 && pair[0] == _user && pair[1] == _password;
        }

        private static void Send(HttpListenerResponse response, string contentType, string body)
        {
            var bytes = Encoding.UTF8.GetBytes(body);
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private static string Field(XElement request, string name) =>
            request.Descendants().Where(e => e.Name.LocalName == name && !e.HasElements).Select(e => e.Value).FirstOrDefault(v => v != "");

        private static string CustomerFolder(XElement request) =>
            Path.Combine(_dataFolder, Field(request, "CustomerId") ?? Field(request, "CustomerNumber") ?? "");

        /// <summary>The response element of the customer's data file, reduced to what the request selects.</summary>
        private static XElement Select(string operation, XElement request)
        {
            var folder = CustomerFolder(request);
            var file = Path.Combine(folder, operation + ".xml");
            if (!File.Exists(file))
                return Status(request, "E", $"Keine Daten für Kunde {Field(request, "CustomerId")} und {operation}");
            var data = XElement.Load(file);
            var answer = new XElement(request.Name.Namespace + data.Name.LocalName, data.Nodes());
            var cancelled = operation == "BackorderOverview_O" ? Cancelled(request) : new string[0];
            foreach (var element in answer.DescendantsAndSelf().Where(e => e.HasAttributes).ToList())
            {
                if (!Fits(element, request) || cancelled.Contains(element.Attribute("OrderNumber")?.Value + "/" + element.Attribute("OrderPosition")?.Value))
                {
                    element.Remove();
                    continue;
                }
                var content = element.Attribute("File")?.Value;
                if (content != null)
                    element.Value = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(folder, content)));
                element.Attributes().Where(a => !a.IsNamespaceDeclaration).Remove();
            }
            return answer;
        }

        private static bool Fits(XElement element, XElement request)
        {
            foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                var name = attribute.Name.LocalName;
                if (name == "Date")
                {
                    var date = XmlConvert.ToDateTime(attribute.Value, XmlDateTimeSerializationMode.Unspecified).Date;
                    var from = Field(request, "FromDate") ?? Field(request, "RecallsSince");
                    var to = Field(request, "ToDate");
                    if (from != null && date < XmlConvert.ToDateTime(from, XmlDateTimeSerializationMode.Unspecified).Date
                        || to != null && date > XmlConvert.ToDateTime(to, XmlDateTimeSerializationMode.Unspecified).Date)
                        return false;
                }
                else if (!SelectionKeys.Contains(name))
                {
                    var wanted = Field(request, name);
                    if (wanted != null && wanted != attribute.Value)
                        return false;
                }
            }
            return true;
        }

        /// <summary>The file in the record folder that keeps the customer's cancelled backorder positions.</summary>
        private static string CancelledFile(XElement request) => Path.Combine(_recordFolder, Field(request, "CustomerId") + "-BackorderCancelled.txt");

        private static string[] Cancelled(XElement request)
        {
            var file = CancelledFile(request);
            return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
        }

        /// <summary>
        /// Cancels the requested backorder positions that the customer's backorder overview holds; like the real
        /// service it lists only the positions it could not cancel (status W), none when all were cancelled (S).
        /// </summary>
        private static XElement Cancel(XElement request)
        {
            var folder = CustomerFolder(request);
            var overview = Path.Combine(folder, "BackorderOverview_O.xml");
            var open = File.Exists(overview)
                ? XElement.Load(overview).Descendants().Where(e => e.Attribute("OrderNumber") != null).Select(e => e.Attribute("OrderNumber").Value + "/" + e.Attribute("OrderPosition")?.Value).Except(Cancelled(request)).ToList()
                : new System.Collections.Generic.List<string>();
            var failed = new XElement("BackorderCancelItems");
            foreach (var item in request.Descendants().Where(e => e.Name.LocalName == "BackorderCancelItem"))
            {
                var key = Field(item, "OrderNumber") + "/" + Field(item, "OrderPosition");
                if (open.Contains(key))
                {
                    File.AppendAllText(CancelledFile(request), key + "\n");
                    continue;
                }
                failed.Add(new XElement("BackorderCancelItem", new XElement("OrderNumber", Field(item, "OrderNumber")), new XElement("OrderPosition", Field(item, "OrderPosition")),
                    new XElement("BackorderCancelResponseStatus", new XElement("MessageNumber", "004"), new XElement("MessageType", "E"), new XElement("MessageText", "Rückstand nicht offen"))));
            }
            return new XElement(request.Name.Namespace + "BackorderCancelResponse",
                new XElement("Status", new XElement("MessageType", failed.HasElements ? "W" : "S"), new XElement("MessageText", failed.HasElements ? "Nicht alle Positionen abgesagt" : "Absage durchgeführt")),
                failed.HasElements ? failed : null);
        }

        private static XElement Status(XElement request, string type, string text) =>
            new XElement(request.Name.Namespace + request.Name.LocalName.Replace("Request", "Response"),
                new XElement("Status", new XElement("MessageType", type), new XElement("MessageText", text)));
    }
}
