// ePharmGH REST stand-in (part of the HttpServers stand-in, see Program.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace HttpServersStandIn
{
    /// <summary>
    /// ePharmGH: POST /epharmgh/argeinfolistrequest, argeinfodatarequest and argeinfodocrequest, XML
    /// version 5.00, HTTP Basic. Users are the lines "user password customerId" of
    /// epharmgh/credentials.txt; a wrong user or password, or a customer id that is not the user's,
    /// gets 401. A customer's documents lie in epharmgh/&lt;customerId&gt;/&lt;supplier id&gt;&lt;branch&gt;/
    /// (e.g. HER01): &lt;DocNr&gt;.xml holds the DocumentData element of the data response (its date and
    /// its DeliveryNote/NarcoticNote/AlcoholNote/PoisonNote child give the list entry), &lt;DocNr&gt;.pdf
    /// the document.
    /// </summary>
    public sealed class EPharmGh
    {
        private const string VERSION = "5.00";
        private const string NO_RESULT = "803";
        private readonly string _folder;

        public EPharmGh(string folder) => _folder = folder;

        public Reply Handle(HttpListenerRequest request)
        {
            var path = request.Url.AbsolutePath.ToLowerInvariant();
            if (!path.StartsWith("/epharmgh/"))
            {
                return null;
            }
            if (request.HttpMethod != "POST")
            {
                return Reply.NotFound();
            }
            XElement body;
            using (var reader = new StreamReader(request.InputStream, request.ContentEncoding))
            {
                body = XElement.Parse(reader.ReadToEnd());
            }
            var customer = (string)body.Element("General")?.Element("Customer")?.Attribute("Id");
            if (!Authorized(request.Headers["Authorization"], customer))
            {
                return Reply.Text(401, "text/plain", "Unauthorized");
            }
            if ((string)body.Attribute("Version") != VERSION)
            {
                return Reply.Text(400, "text/plain", "Version " + VERSION + " expected");
            }
            var supplier = body.Element("General").Element("Supplier");
            var folder = Path.Combine(_folder, customer, (string)supplier.Attribute("Id") + (string)supplier.Attribute("Branch"));
            switch (path)
            {
                case "/epharmgh/argeinfolistrequest":
                    return Xml(List(folder, body.Element("InfoListRequest").Element("Period")));
                case "/epharmgh/argeinfodatarequest":
                    return Xml(Data(folder, body.Element("InfoDataRequest")));
                case "/epharmgh/argeinfodocrequest":
                    return Xml(Doc(folder, body.Element("InfoDocRequest")));
            }
            return Reply.NotFound();
        }

        private bool Authorized(string authorization, string customer)
        {
            if (authorization == null || !authorization.StartsWith("Basic "))
            {
                return false;
            }
            var userPassword = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6)));
            var file = Path.Combine(_folder, "credentials.txt");
            return File.Exists(file) && File.ReadAllLines(file)
                .Select(l => l.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                .Any(f => f.Length == 3 && f[0] + ":" + f[1] == userPassword && f[2] == customer);
        }

        /// <summary>
        /// The documents dated within the period (whole days), or ExceptionalCaseInfo 803 when there are none.
        /// </summary>
        private XElement List(string folder, XElement period)
        {
            var begin = XmlConvert.ToDateTime((string)period.Attribute("Begin"), XmlDateTimeSerializationMode.Unspecified).Date;
            var end = XmlConvert.ToDateTime((string)period.Attribute("End"), XmlDateTimeSerializationMode.Unspecified).Date;
            var documents = Documents(folder)
                .Where(d => d.Date.Date >= begin && d.Date.Date <= end)
                .Select(d => new XElement("Documents",
                    new XAttribute("DocType", d.Type), new XAttribute("DocNr", d.Nr),
                    new XAttribute("Date", XmlConvert.ToString(d.Date, XmlDateTimeSerializationMode.Unspecified)),
                    new XAttribute("DataAvailable", "true"), new XAttribute("DocAvailable", XmlConvert.ToString(d.Pdf))))
                .ToList();
            var response = new XElement("InfoListResponse", new XElement("Period", period.Attributes()));
            response.Add(documents.Count > 0 ? (object)documents : NoResult("Keine Dokumente im Zeitraum"));
            return new XElement("ArgeInfoListResponse", new XAttribute("Version", VERSION), response);
        }

        private XElement Data(string folder, XElement request)
        {
            var docType = (string)request.Attribute("DocType");
            var docNr = (string)request.Element("DocumentRef")?.Attribute("DocNr");
            var document = Documents(folder).FirstOrDefault(d => d.Nr == docNr && d.Type == docType);
            var response = new XElement("InfoDataResponse", new XAttribute("DocType", docType));
            response.Add(document != null ? XElement.Load(document.File) : NoResult("Dokument " + docNr + " nicht vorhanden"));
            return new XElement("ArgeInfoDataResponse", new XAttribute("Version", VERSION), response);
        }

        private XElement Doc(string folder, XElement request)
        {
            var docType = (string)request.Attribute("DocType");
            var docNr = (string)request.Element("DocumentRefPdf")?.Attribute("DocNr");
            var document = Documents(folder).FirstOrDefault(d => d.Nr == docNr && d.Type == docType && d.Pdf);
            var response = new XElement("InfoDocResponse");
            response.Add(document != null
                ? new XElement("DocumentPdf", new XAttribute("FileName", docNr + ".pdf"), Convert.ToBase64String(File.ReadAllBytes(Path.ChangeExtension(document.File, ".pdf"))))
                : NoResult("PDF zu " + docNr + " nicht vorhanden"));
            return new XElement("ArgeInfoDocResponse", new XAttribute("Version", VERSION), response);
        }

        private sealed class Document
        {
            public string File, Nr, Type;
            public DateTime Date;
            public bool Pdf;
        }

        private static IEnumerable<Document> Documents(string folder)
        {
            if (!Directory.Exists(folder))
            {
                yield break;
            }
            foreach (var file in Directory.GetFiles(folder, "*.xml").OrderBy(f => f))
            {
                var data = XElement.Load(file);
                yield return new Document
                {
                    File = file,
                    Nr = (string)data.Attribute("DocNr"),
                    Date = XmlConvert.ToDateTime((string)data.Attribute("DocDate"), XmlDateTimeSerializationMode.Unspecified),
                    Type = data.Elements().First().Name.LocalName,
                    Pdf = System.IO.File.Exists(Path.ChangeExtension(file, ".pdf")),
                };
            }
        }

        private static XElement NoResult(string text) =>
            new XElement("ExceptionalCaseInfo", new XAttribute("ExceptionCode", NO_RESULT), new XAttribute("ExceptionText", text));

        private static Reply Xml(XElement root) =>
            Reply.Text(200, "application/xml", new XDeclaration("1.0", "utf-8", null) + Environment.NewLine + root);
    }
}
