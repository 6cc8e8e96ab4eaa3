// AVS REST stand-in (part of the HttpServers stand-in, see Program.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HttpServersStandIn
{
    /// <summary>
    /// AVS REST: GET status/GetSupportedStatusContractVersions and status/v1/GetSupportedContractVersions,
    /// POST data/v1/&lt;operation&gt; with the credentials in the body's BaseRequest (or the body itself being
    /// the BaseRequest). Users are the lines "user password mandantId[,mandantId...]" of avs/credentials.txt.
    /// The data of a Mandant are JSON arrays in avs/&lt;mandantId&gt;/&lt;file&gt;.json, selected by the request's
    /// keys, dates and PZNs. Every answer carries ReturnValue 1 for success, else ReturnValue 0 and ErrorText.
    /// </summary>
    public sealed class AvsRest
    {
        private readonly string _folder;

        public AvsRest(string folder) => _folder = folder;

        public Reply Handle(HttpListenerRequest request)
        {
            var path = request.Url.AbsolutePath.TrimStart('/');
            if (path == "status/GetSupportedStatusContractVersions" && request.HttpMethod == "GET")
            {
                return Json(Success("SupportedStatusContractVersions", new JArray(1)));
            }
            if (path == "status/v1/GetSupportedContractVersions" && request.HttpMethod == "GET")
            {
                return Json(Success("SupportedContractVersions", new JArray(1)));
            }
            if (!path.StartsWith("data/v1/") || request.HttpMethod != "POST")
            {
                return path.StartsWith("status/") || path.StartsWith("data/") ? Reply.NotFound() : null;
            }

            JObject body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = JObject.Parse(reader.ReadToEnd());
            }
            var baseRequest = body["BaseRequest"] as JObject ?? body;
            var mandanten = Mandanten((string)baseRequest["Username"], (string)baseRequest["Password"]);
            if (mandanten == null)
            {
                return Json(Failure("Benutzername oder Passwort ungültig"));
            }
            var operation = path.Substring("data/v1/".Length);
            if (operation == "GetMandantIds")
            {
                return Json(Success("IDList", new JArray(mandanten)));
            }
            var mandant = (string)baseRequest["MandantId"];
            if (!mandanten.Contains(mandant))
            {
                return Json(Failure("Mandant " + mandant + " ist für diesen Benutzer nicht freigegeben"));
            }

            var pzns = new HashSet<int>((body["Artikel"] ?? new JArray()).Select(a => (int)a["PZN"]));
            switch (operation)
            {
                case "GetGeneralInfo":
                    return Json(Success("ApothekenInfoDto", GeneralInfo(Rows(mandant, "GeneralInfo").Single())));
                case "GetWareneingaengeModifiedSince":
                    return Json(Success("WareneingangDtoV1List", Rows(mandant, "Wareneingaenge").Where(w => (DateTime)w["BearbeitetAm"] >= (DateTime)body["Since"])));
                case "GetRetourenModifiedSince":
                    return Json(Success("RetoureDtoV2List", Rows(mandant, "Retouren").Where(r => r["Positionen"].Any(p => (DateTime)p["BearbeitetAm"] >= (DateTime)body["Since"]))));
                case "GetRueckstaende":
                    return Json(Success("WareneingangDtoV1List", Rows(mandant, "Rueckstaende")));
                case "ReadAllGH":
                    return Json(Success("LieferantDtoV1List", Rows(mandant, "Lieferanten")));
                case "FindArtikelByKey":
                    return Json(Success("ArtikelDtoList", Rows(mandant, "Artikel").Where(a => pzns.Contains((int)a["PZN"]))));
                case "OffeneNachfragenFor":
                    return Json(Success("ArtikelNachfrageDtoList", Rows(mandant, "Nachfragen").Where(n => pzns.Contains((int)n["Artikel"]["PZN"]))));
                case "InventoryInfoFor":
                    var keys = body["InfosFor"].Select(k => ((int)k["PZN"], (string)k["Charge"])).ToList();
                    return Json(Success("InventoryInfoDtoList", Rows(mandant, "Inventory").Where(i => keys.Contains(((int)i["Artikel"]["PZN"], (string)i["Artikel"]["Charge"])))));
                case "GetAbsatzstatistik":
                    return Json(Success("ArtikelAbsatzstatistikDtoList", Rows(mandant, "Absatzstatistik")
                        .Where(a => pzns.Contains((int)a["PZN"]) && (int)a["Jahr"] >= ((DateTime)body["StartDatum"]).Year && (int)a["Jahr"] <= ((DateTime)body["EndDatum"]).Year)));
                case "GetBestellInfo":
                    return Json(Success("BestellInfoDtoV1List", Rows(mandant, "BestellInfo")
                        .Where(b => pzns.Contains((int)b["PZN"]) && (DateTime)b["BestellZeitpunkt"] >= (DateTime)body["StartDatum"] && (DateTime)b["BestellZeitpunkt"] < ((DateTime)body["EndDatum"]).AddDays(1))));
            }
            return Reply.NotFound();
        }

        private List<string> Mandanten(string user, string password)
        {
            var file = Path.Combine(_folder, "credentials.txt");
            return !File.Exists(file) ? null : File.ReadAllLines(file)
                .Select(l => l.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(f => f.Length == 3 && f[0] == user && f[1] == password)
                .Select(f => f[2].Split(',').ToList())
                .FirstOrDefault();
        }

        private IEnumerable<JToken> Rows(string mandant, string name) =>
            JArray.Parse(File.ReadAllText(Path.Combine(_folder, mandant, name + ".json")));

        /// <summary>
        /// AVS hands the SAP password over encrypted with the SAP user name (XOR with the user's
        /// random sequence and the fixed key, as the data service's AVSEncrypter reverses it); the
        /// data file holds it plain as SAP_Passwort.
        /// </summary>
        private static JToken GeneralInfo(JToken info)
        {
            var user = (string)info["SAP_Benutzername"];
            var password = Encoding.UTF8.GetBytes((string)info["SAP_Passwort"] ?? "");
            var digits = new string(user.Where(char.IsDigit).ToArray());
            var key = new byte[password.Length];
            new Random(int.TryParse(digits, out var seed) ? seed : user.Aggregate(0, (i, c) => i * 31 + c)).NextBytes(key);
            ((JObject)info).Remove("SAP_Passwort");
            info["SAP_PWD"] = new JArray(password.Select((b, i) => (int)(byte)(b ^ key[i] ^ FIXED_KEY[i % FIXED_KEY.Length])));
            return info;
        }

        private static readonly byte[] FIXED_KEY = new byte[16];

        private static JObject Success(string name, object value) =>
            new JObject { ["ReturnValue"] = 1, ["ErrorText"] = null, [name] = value as JToken ?? new JArray(value) };

        private static JObject Failure(string text) => new JObject { ["ReturnValue"] = 0, ["ErrorText"] = text };

        private static Reply Json(JObject result) => Reply.Text(200, "application/json", result.ToString(Formatting.None));
    }
}
