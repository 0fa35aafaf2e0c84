using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml.Linq;
using CyvaNex.BusinessHandlers.Common;
using CyvaNex.BusinessHandlers.Entities;
using CyvaNex.BusinessHandlers.Enumerators;
using CyvaNex.BusinessHandlers.Managers;
using Xunit;
using static BackEnd.Tests.Db;

namespace BackEnd.Tests
{
    /// <summary>
    /// CyvaNex's enterprise jobs, its push notifications (through the stand-ins for the Android push
    /// service and Apple's push gateway) and its code-generation web service calls (through that
    /// service's stand-in), as scripts/cyvanex.sh starts them.
    /// </summary>
    public class CyvaNexEnterpriseTests
    {
        static readonly string Run = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../run/cyvanex"));

        static string Unique()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        static string NewToken()
        {
            return Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
        }

        /// <summary>The stand-in's record of the message that holds the text (it may come a moment after the send).</summary>
        static string Recorded(string standIn, string text)
        {
            string file = Path.Combine(Run, standIn + ".messages.txt");
            for (int i = 0; i < 50; i++, Thread.Sleep(100))
            {
                string line = File.Exists(file) ? File.ReadLines(file).LastOrDefault(l => l.Contains(text)) : null;
                if (line != null) return line;
            }
            return null;
        }

        static List<KeyValuePair<string, object>> Pairs(params string[] keysAndValues)
        {
            var pairs = new List<KeyValuePair<string, object>>();
            for (int i = 0; i < keysAndValues.Length; i += 2)
                pairs.Add(new KeyValuePair<string, object>(keysAndValues[i], keysAndValues[i + 1]));
            return pairs;
        }

        // push notifications ------------------------------------------------------------------------

        [Fact]
        public void AndroidSendsReachThePushServiceWithTheServerKey()
        {
            string device = "android-" + Unique();
            string reply = PushNotificationHelper.AndroidPushNotification(device, Pairs("User", "Ann Lee", "SiteId", "S-77"), 250, 31);
            Assert.Contains("\"success\":1", reply);
            string line = Recorded("AndroidPush", "to=" + device);
            Assert.Contains("\"NotificationId\":31,\"NotificationCode\":250", line);
            Assert.Contains("{\\\"Key\\\":\\\"User\\\",\\\"Value\\\":\\\"Ann Lee\\\"}", line);
            Assert.Contains(Regex(reply, "\"message_id\":\"([^\"]+)\""), line);

            string checking = "android-" + Unique();
            Assert.Contains("\"success\":1", new PushNotificationHelper().AndroidCheckingPushNotification(checking));
            Assert.Contains("\"message\":\"aaaa\"", Recorded("AndroidPush", "to=" + checking));
        }

        /// <summary>
        /// The iOS sends read their client certificate (IOSfileName) beside the host's program, the
        /// entry assembly, which the test runner has none of: each send runs in an app domain whose
        /// entry assembly is a host program in run/cyvanex/ios, where the run made the certificate.
        /// </summary>
        static string InIosHost(CrossAppDomainDelegate send, string token)
        {
            string dir = Path.Combine(Run, "ios");
            var host = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("PushHost"), AssemblyBuilderAccess.Save, dir);
            var type = host.DefineDynamicModule("PushHost", "PushHost.exe").DefineType("Program");
            var main = type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes);
            main.GetILGenerator().Emit(OpCodes.Ret);
            type.CreateType();
            host.SetEntryPoint(main);
            host.Save("PushHost.exe");
            AppDomain domain = AppDomain.CreateDomain("PushHost", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.ExecuteAssembly(Path.Combine(dir, "PushHost.exe"));
                domain.SetData("token", token);
                domain.SetData("dir", dir);
                domain.DoCallBack(send);
                return (string)domain.GetData("result");
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        static void SendPanic()
        {
            AppDomain d = AppDomain.CurrentDomain;
            d.SetData("result", PushNotificationHelper.IosPushNotification((string)d.GetData("token"), Pairs("User", "Ann \"A\" Lee", "SiteId", "S-77"), 250, 32));
        }

        static void SendMessage()
        {
            AppDomain d = AppDomain.CurrentDomain;
            d.SetData("result", PushNotificationHelper.IosPushNotificationNew((string)d.GetData("token"), Pairs("Message", "Site S-77 left open"), 200, 33));
        }

        static void SendCheck()
        {
            // The test sender reads its certificate from the current directory.
            string before = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory((string)AppDomain.CurrentDomain.GetData("dir"));
            try
            {
                new PushNotificationHelper().IosCheckingPushNotification();
            }
            finally
            {
                Directory.SetCurrentDirectory(before);
            }
        }

        [Fact]
        public void IosSendsReachThePushGatewayOverTlsWithTheClientCertificate()
        {
            string token = NewToken();
            Assert.Equal("{\"success\":1}", InIosHost(SendPanic, token));
            string line = Recorded("ApplePush", "token=" + token);
            Assert.Contains("command 2 ", line);
            Assert.Contains("payload={\"aps\":{\"alert\":{\"loc-key\":\"PanicAccess_body\",\"loc-args\":[\"Ann \\\"A\\\" Lee\",\"S-77\"]},\"sound\":\"panic_alarm.caf\"}}", line);
            Assert.Contains("client=\"CN=CyvaNex push client\"", line);

            token = NewToken();
            InIosHost(SendMessage, token);
            Assert.Contains("\"alert\":{\"title\":\"Dormenia Mobile\",\"body\":\"Site S-77 left open\"}}", Recorded("ApplePush", "token=" + token));

            // the test sender's fixed token, in the simple frame (command 0)
            InIosHost(SendCheck, null);
            string check = Recorded("ApplePush", "token=9cabce98dc5fc956b03c6f7ac7c12d68179f7fd95efa1eec11a608aff6bbbf75");
            Assert.Contains("command 0 ", check);
            Assert.Contains("Sample Push Notification", check);
        }

        // the code-generation web service ---------------------------------------------------------------

        static string Regex(string text, string pattern)
        {
            return System.Text.RegularExpressions.Regex.Match(text, pattern).Groups[1].Value;
        }

        /// <summary>The operation's result in the SOAP 1.1 answer.</summary>
        static string Result(string answer, string operation)
        {
            XNamespace tempuri = "http://tempuri.org/";
            return XDocument.Parse(answer).Descendants(tempuri + operation + "Result").Single().Value;
        }

        static CGSCodeInfo Codes(string answer, string operation)
        {
            using (var json = new MemoryStream(Encoding.UTF8.GetBytes(Result(answer, operation))))
                return (CGSCodeInfo)new DataContractJsonSerializer(typeof(CGSCodeInfo)).ReadObject(json);
        }

        static void AssertCodes(CGSCodeInfo info, string site, string operation, params string[] assets)
        {
            Assert.Equal(site, info.SiteID);
            Assert.Equal(operation, info.Operation);
            Assert.Equal(assets, info.CodeCollection.Select(c => c.AssetType));
            Assert.All(info.CodeCollection, c => Assert.Matches("^[1-6]{10}$", c.CGSCode));
            Assert.Equal(info.CodeCollection[0].CGSCode, info.CGSCode);
        }

        [Fact]
        public void WebAccessCodesComeForTheSitesAssets()
        {
            string answer = ServiceInvokeMgr.GenerateWebAccessCode(1, 501, "1234", 4711, "Front Gate,Cabinet", "O", "_15M", 2, "N", "", "visit", 9, "T-1", "", 0);
            AssertCodes(Codes(answer, "GenerateWebAccessCode"), "4711", "O", "Front Gate", "Cabinet");
            Assert.StartsWith("15-minute code to open site 4711", Codes(answer, "GenerateWebAccessCode").Description);
            // a validity the service does not know: its fault comes back as the code's own text
            Assert.StartsWith("Web service connection problem. ", ServiceInvokeMgr.GenerateWebAccessCode(1, 501, "1", 4711, "Cabinet", "O", "forever", 2, "N", "", "", 9, "", "", 0));
        }

        [Fact]
        public void ManagersGrantNamesTheSarnThatValidates()
        {
            string sarn = "SARN-" + Unique();
            string answer = ServiceInvokeMgr.GenerateWebAccessCodeFromMgr(1, 3, 501, 1234, 4712, "Cabinet", "L-3", "C", "8H", 2, 9, SARN: sarn);
            AssertCodes(Codes(answer, "GenerateWebAccessCodeFromMgr"), "4712", "C", "Cabinet");
            Assert.Equal("true", Result(ServiceInvokeMgr.ValidateSARN("35000001", "4712", sarn), "ValidateSARN"));
            Assert.Equal("false", Result(ServiceInvokeMgr.ValidateSARN("35000001", "4713", sarn), "ValidateSARN"));
            Assert.Equal("false", Result(ServiceInvokeMgr.ValidateSARN("35000001", "4712", sarn + "x"), "ValidateSARN"));
        }

        [Fact]
        public void AppAndBleCodeRequestsGetTheSitesCodes()
        {
            AssertCodes(Codes(ServiceInvokeMgr.GetCgsPlusCodeForApp(501, 5, "1234", "35000001", 114.1, 22.3, 5f, "English", "O", "S-1"), "GetCgsPlusCodeForApp"),
                "S-1", "O", "Front Gate");
            AssertCodes(Codes(ServiceInvokeMgr.BLELockRequestAccess(501, 5, "1234", "35000001", "114.1", "22.3", "5", "English", "C", "S-1", "T-9", LockId: "BLE-7"), "BLELockRequestAccess"),
                "S-1", "C", "BLE-7");
            var info = Codes(ServiceInvokeMgr.CallCGSCodeGeneration(501, "O", "S-1", "35000001", 114.1, 22.3, EnumServiceType.AndriodApp, EnumCodeType._8H, "English", "Cabinet"), "CallCGSCodeGeneration");
            AssertCodes(info, "S-1", "O", "Cabinet");
            Assert.StartsWith("8-hour code to open site S-1", info.Description);
        }

        [Fact]
        public void DynamicPasswordsAreSixKeypadDigits()
        {
            Assert.Matches("^[1-6]{6}$", Result(ServiceInvokeMgr.GetCGSPlusDynamicPassword("1A2B3C4D", "55667788"), "GetCGSPlusDynamicPassword"));
        }

        [Fact]
        public void TheGarvaRixClientReachesGarvaRix()
        {
            Assert.Equal("Please update station details", ServiceInvokeMgr.CreateWCFRequest().CheckSystemIP(new Random().Next(2000000, 3000000)));
        }
    }
}
