// Stand-in for the code-generation web service CodeGeneration.asmx that 004's ServiceInvokeMgr calls at
// {webserviceip}[/{webserviceaddress}]/CodeGeneration.asmx. Written from those callers: SOAP 1.1 posts
// (text/xml, the envelope namespace http://schemas.xmlsoap.org/soap/envelope/) whose body holds one
// of the seven operations the code sends, in the namespace http://tempuri.org/, with the elements the
// code writes. Each is answered as <OpResponse><OpResult>text</OpResult></OpResponse>, the text worked
// out from the request by the project's own code engine (004's CgsCodeMgr):
// - GenerateWebAccessCode, GenerateWebAccessCodeFromMgr, BLELockRequestAccess, CallCGSCodeGeneration,
//   GetCgsPlusCodeForApp: the code reply for the site's locks, as JSON of 004's CGSCodeInfo (SiteID,
//   Operation, CGSCode, CodeCollection of {CGSCode, AssetType}, StartTime, EndTime, RemainingTime,
//   Description). The site's locks are one per asset the request names (Assets, comma-separated;
//   LockId; assetTypeName; else one "Front Gate"), each with the system name and code taken from
//   SHA-256 of "site/asset" (bytes 0-3 and 4-9), so the same site and asset always get the same lock.
//   The validity (Validity, codeType) is a code type name or number of 004's EnumCodeType.
// - GetCGSPlusDynamicPassword: the 6-digit code of param1 (system name) and param2 (system code) for
//   the current 5-minute window.
// - ValidateSARN: "true" when a manager's grant (GenerateWebAccessCodeFromMgr) named this SARN for the
//   site, else "false".
// A request the stand-in can't take (another content type, no such operation, a missing or malformed
// element) gets a SOAP fault with status 500. Each call is recorded as one line in
// RUNDIR/CodeGeneration.messages.txt. Usage: CodeGeneration <port> <RUNDIR>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using CyvaNex.BusinessHandlers.Entities;
using CyvaNex.BusinessHandlers.Enumerators;
using CyvaNex.BusinessHandlers.Managers;

namespace CodeGenerationStandIn
{
    static class Program
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Tempuri = "http://tempuri.org/";
        static readonly HashSet<string> grantedSarns = new HashSet<string>();
        static string records;

        static void Main(string[] args)
        {
            records = Path.Combine(args[1], "CodeGeneration.messages.txt");
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("CodeGeneration.asmx stand-in listening on http://127.0.0.1:" + args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string operation = "?";
                try
                {
                    HttpListenerRequest request = context.Request;
                    if (request.HttpMethod != "POST" || !request.Url.AbsolutePath.EndsWith("/CodeGeneration.asmx"))
                        throw new FaultException("no such endpoint: " + request.HttpMethod + " " + request.Url.AbsolutePath);
                    if (request.ContentType == null || !request.ContentType.StartsWith("text/xml"))
                        throw new FaultException("SOAP 1.1 wants text/xml, not " + request.ContentType);
                    XElement body = XDocument.Load(request.InputStream).Root.Element(Soap + "Body");
                    XElement call = body == null ? null : body.Elements().FirstOrDefault();
                    if (call == null || call.Name.Namespace != Tempuri)
                        throw new FaultException("no operation in the namespace " + Tempuri + " in the SOAP 1.1 body");
                    operation = call.Name.LocalName;
                    var values = call.Elements().ToDictionary(e => e.Name.LocalName, e => e.Value);
                    string result = Compute(operation, new Request(values));
                    Record(operation + " " + string.Join(" ", values.Select(v => v.Key + "=" + v.Value)) + " => " + result);
                    Write(context, 200, new XElement(Tempuri + operation + "Response", new XElement(Tempuri + operation + "Result", result)));
                }
                catch (Exception e) when (e is FaultException || e is System.Xml.XmlException)
                {
                    Record(operation + " fault: " + e.Message);
                    Write(context, 500, new XElement(Soap + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", e.Message)));
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                    Write(context, 500, new XElement(Soap + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", e.Message)));
                }
            }
        }

        static string Compute(string operation, Request r)
        {
            switch (operation)
            {
                case "GenerateWebAccessCode":
                    return Codes(r.Int("UserkeyId"), r.Int("SiteRefID").ToString(), r.Text("OprType"), r.Text("Assets").Split(','), r.CodeType("Validity"), "English");
                case "GenerateWebAccessCodeFromMgr":
                    string site = r.Int("SiteRefID").ToString(), sarn = r.Text("SARN");
                    string codes = Codes(r.Int("UserkeyId"), site, r.Text("OprType"), r.Text("Assets").Split(','), r.CodeType("Validity"), "English");
                    if (sarn != "")
                        lock (grantedSarns) grantedSarns.Add(site + "/" + sarn);
                    return codes;
                case "BLELockRequestAccess":
                    return Codes(r.Int("userkeyID"), r.Text("SiteId"), r.Text("Operation"), new[] { r.Text("LockId") }, r.CodeType("codeType"), r.Text("language"));
                case "CallCGSCodeGeneration":
                    r.Number("longitude"); r.Number("latitude");
                    return Codes(r.Int("keyId"), r.Text("siteID"), r.Text("oprType"), new[] { r.Text("assetTypeName") }, r.CodeType("codeType"), r.Text("language"));
                case "GetCgsPlusCodeForApp":
                    r.Number("longitude"); r.Number("latitude"); r.Number("accuracy");
                    return Codes(r.Int("userkeyID"), r.Text("SiteId"), r.Text("Operation"), new string[0], r.CodeType("codeType"), r.Text("language"));
                case "GetCGSPlusDynamicPassword":
                    DateTime now = DateTime.Now;
                    DateTime window = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute - now.Minute % 5, 0);
                    return CgsCodeMgr.GetReales2CgsCode(window, Encoding.UTF8.GetBytes(r.Text("param1")), Encoding.UTF8.GetBytes(r.Text("param2")), EnumCodeType._10M, 6);
                case "ValidateSARN":
                    r.Text("IMEI");
                    lock (grantedSarns) return grantedSarns.Contains(r.Text("SiteId") + "/" + r.Text("SARN")) ? "true" : "false";
                default:
                    throw new FaultException("no operation " + operation);
            }
        }

        /// <summary>The code reply for the site's locks, one lock per asset named.</summary>
        static string Codes(int keyId, string siteId, string operation, IEnumerable<string> assets, EnumCodeType codeType, string language)
        {
            if (siteId.Trim() == "") throw new FaultException("no site");
            var names = assets.Select(a => a.Trim()).Where(a => a != "").ToList();
            if (names.Count == 0) names.Add("Front Gate");
            var locks = names.Select((asset, i) =>
            {
                byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(siteId.Trim() + "/" + asset));
                return new LockIdentity { LockId = i + 1, IsLock = true, LockNumber = siteId.Trim() + "-" + (i + 1), AssetTypeName = asset,
                    SystemName = hash.Take(4).ToArray(), SystemCode = hash.Skip(4).Take(6).ToArray() };
            }).ToList();
            CGSCodeInfo info = CgsCodeMgr.GetReales3CgsCodeAndLeftTimeForApp(keyId, siteId.Trim(), operation, locks, language == "" ? "English" : language, codeType);
            return JsonSerializer.Serialize(info);
        }

        static void Write(HttpListenerContext context, int status, XElement content)
        {
            var envelope = new XDocument(new XDeclaration("1.0", "utf-8", null), new XElement(Soap + "Envelope",
                new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", content)));
            byte[] bytes = Encoding.UTF8.GetBytes(envelope.Declaration + envelope.ToString(SaveOptions.DisableFormatting));
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        static void Record(string line)
        {
            File.AppendAllText(records, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + line + Environment.NewLine);
            Console.WriteLine(line);
        }
    }

    sealed class FaultException : Exception
    {
        public FaultException(string message) : base(message) { }
    }

    /// <summary>The elements of one operation, read as the code writes them.</summary>
    sealed class Request
    {
        readonly Dictionary<string, string> values;

        public Request(Dictionary<string, string> values)
        {
            this.values = values;
        }

        public string Text(string name)
        {
            string value;
            if (!values.TryGetValue(name, out value)) throw new FaultException("no element " + name);
            return value;
        }

        public int Int(string name)
        {
            int value;
            if (!int.TryParse(Text(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) throw new FaultException(name + " is no int: " + Text(name));
            return value;
        }

        public double Number(string name)
        {
            double value;
            if (!double.TryParse(Text(name), NumberStyles.Float, CultureInfo.InvariantCulture, out value)) throw new FaultException(name + " is no number: " + Text(name));
            return value;
        }

        /// <summary>A code type by name (_10M, 10M) or number (5).</summary>
        public EnumCodeType CodeType(string name)
        {
            string text = Text(name).Trim();
            EnumCodeType value;
            if ((Enum.TryParse("_" + text.TrimStart('_'), true, out value) || Enum.TryParse(text, out value)) && Enum.IsDefined(typeof(EnumCodeType), value))
                return value;
            throw new FaultException(name + " is no code type: " + text);
        }
    }
}
