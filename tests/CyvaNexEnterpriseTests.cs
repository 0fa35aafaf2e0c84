using System;
using System.Collections.Generic;
using System.Data;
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
        static void InIosHost(CrossAppDomainDelegate send, string token, int code = 0, int id = 0, params string[] pairs)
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
                domain.SetData("send", new object[] { token, code, id, pairs, dir });
                domain.DoCallBack(send);
                Assert.Equal("{\"success\":1}", domain.GetData("result"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        static object[] SendData()
        {
            return (object[])AppDomain.CurrentDomain.GetData("send");
        }

        static void SendIos()
        {
            object[] d = SendData();
            AppDomain.CurrentDomain.SetData("result", PushNotificationHelper.IosPushNotification((string)d[0], Pairs((string[])d[3]), (int)d[1], (int)d[2]));
        }

        static void SendIosNew()
        {
            object[] d = SendData();
            AppDomain.CurrentDomain.SetData("result", PushNotificationHelper.IosPushNotificationNew((string)d[0], Pairs((string[])d[3]), (int)d[1], (int)d[2]));
        }

        static void SendIosCheck()
        {
            // The test sender reads its certificate from the current directory.
            string before = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory((string)SendData()[4]);
            try
            {
                new PushNotificationHelper().IosCheckingPushNotification();
                AppDomain.CurrentDomain.SetData("result", "{\"success\":1}");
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
            InIosHost(SendIos, token, 250, 32, "User", "Ann \"A\" Lee", "SiteId", "S-77");
            string line = Recorded("ApplePush", "token=" + token);
            Assert.Contains("command 2 ", line);
            Assert.Contains("payload={\"aps\":{\"alert\":{\"loc-key\":\"PanicAccess_body\",\"loc-args\":[\"Ann \\\"A\\\" Lee\",\"S-77\"]},\"sound\":\"panic_alarm.caf\"}}", line);
            Assert.Contains("client=\"CN=CyvaNex push client\"", line);

            token = NewToken();
            InIosHost(SendIosNew, token, 200, 33, "Message", "Site S-77 left open");
            Assert.Contains("\"alert\":{\"title\":\"Dormenia Mobile\",\"body\":\"Site S-77 left open\"}}", Recorded("ApplePush", "token=" + token));
            token = NewToken();
            InIosHost(SendIosNew, token, 200, 34, "Message", "Café Zürich left open");
            Assert.Contains("\"body\":\"Café Zürich left open\"}}", Recorded("ApplePush", "token=" + token));
            // a send that fails (here no client certificate beside the test's program) answers so
            Assert.Equal("{\"success\":0}", PushNotificationHelper.IosPushNotification(NewToken(), Pairs("User", "Ann", "SiteId", "S-77"), 250, 35));

            // the test sender's fixed token, in the simple frame (command 0)
            InIosHost(SendIosCheck, null);
            string check = Recorded("ApplePush", "token=9cabce98dc5fc956b03c6f7ac7c12d68179f7fd95efa1eec11a608aff6bbbf75");
            Assert.Contains("command 0 ", check);
            Assert.Contains("Sample Push Notification", check);
        }

        /// <summary>Sends a job's notification to one receiver's device, as the job's caller does; gives the stand-in's record of it.</summary>
        static string Deliver(DataRow receiver, params string[] pairs)
        {
            string device = (string)receiver["DeviceId"];
            int code = Convert.ToInt32(receiver["NotificationCode"]), id = Convert.ToInt32(receiver["NotificationId"]);
            Assert.True(id > 0);
            if ((string)receiver["DeviceType"] == "iOS")
            {
                InIosHost(SendIos, device, code, id, pairs);
                return Recorded("ApplePush", "token=" + device);
            }
            Assert.Contains("\"success\":1", PushNotificationHelper.AndroidPushNotification(device, Pairs(pairs), code, id));
            return Recorded("AndroidPush", "to=" + device);
        }

        // enterprise jobs ----------------------------------------------------------------------------------

        static readonly CyvaNexManager Manager = new CyvaNexManager();

        static int Id(string sql, params object[] values)
        {
            return Convert.ToInt32(Sql(sql + "; SELECT LAST_INSERT_ID()", values));
        }

        /// <summary>
        /// A manager (an iOS app) with two users (Ann, an Android app; Bob, an Android app) in a
        /// department of their own, each with a key (PIN 1234); its two sites 2 km apart, the first
        /// with a front gate and a guard lock.
        /// </summary>
        sealed class Team
        {
            public string Tag, MgrImei, UserImei, OtherImei, SiteId, Site2Id, MgrToken, UserToken, OtherToken;
            public int Dept, Mgr, User, Other, Site, Site2, FrontGate, Guard, Key, OtherKey, MgrKey;
        }

        static Team NewTeam()
        {
            var t = new Team { Tag = Unique(), Dept = new Random().Next(10000000, 90000000) };
            t.MgrImei = "M" + t.Tag; t.UserImei = "U" + t.Tag; t.OtherImei = "O" + t.Tag;
            t.SiteId = "S" + t.Tag; t.Site2Id = "T" + t.Tag;
            t.MgrToken = NewToken(); t.UserToken = "android-u-" + t.Tag; t.OtherToken = "android-o-" + t.Tag;
            string person = "INSERT INTO KeyUsers (fnameLang1, lnameLang1, Telephone, MgrPhone, IMEI, deptId) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)";
            t.Mgr = Id(person, "Mia", "Boss", "T" + t.Tag, null, t.MgrImei, t.Dept);
            t.User = Id(person, "Ann", "Field", null, "T" + t.Tag, t.UserImei, t.Dept);
            t.Other = Id(person, "Bob", "Field", null, "T" + t.Tag, t.OtherImei, t.Dept);
            string site = "INSERT INTO lockgroups (name, siteId, latitude, longitude, deptId, statusId, systemName, systemCode) VALUES (@p0, @p1, @p2, '114.1700', @p3, 2, RANDOM_BYTES(3), RANDOM_BYTES(16))";
            t.Site = Id(site, "Tower " + t.Tag, t.SiteId, "22.3000", t.Dept);
            t.Site2 = Id(site, "Depot " + t.Tag, t.Site2Id, "22.3180", t.Dept);
            t.FrontGate = Id("INSERT INTO locks (name, lockGroupId, assetTypeId, systemName, systemCode) VALUES (@p0, @p1, 1, RANDOM_BYTES(3), RANDOM_BYTES(16))", "FG" + t.Tag, t.Site);
            t.Guard = Id("INSERT INTO locks (name, lockGroupId, assetTypeId, systemName, systemCode) VALUES (@p0, @p1, 2, RANDOM_BYTES(3), RANDOM_BYTES(16))", "GD" + t.Tag, t.Site);
            string key = "INSERT INTO `keys` (name, serialNumber, PIN, operationStatus, systemName, systemCode) VALUES (@p0, @p0, @p1, 'init_Completed', RANDOM_BYTES(5), RANDOM_BYTES(16))";
            t.Key = Id(key, "K" + t.Tag, AesHelper.AesEncrypt("1234"));
            t.OtherKey = Id(key, "L" + t.Tag, AesHelper.AesEncrypt("1234"));
            t.MgrKey = Id(key, "N" + t.Tag, AesHelper.AesEncrypt("1234"));
            Sql("INSERT INTO Keyuser_Keys (KeyId, KeyUserId) VALUES (@p0, @p1), (@p2, @p3), (@p4, @p5)", t.Key, t.User, t.OtherKey, t.Other, t.MgrKey, t.Mgr);
            Sql("INSERT INTO DormeniaX_AppUsers (KeyUserId, KeyId, RegisterId) VALUES (@p0, @p1, @p2), (@p3, @p4, @p5), (@p6, @p7, @p8)",
                t.Mgr, t.MgrKey, t.MgrToken, t.User, t.Key, t.UserToken, t.Other, t.OtherKey, t.OtherToken);
            return t;
        }

        /// <summary>A code request that passed (a site request: front gate), as the code requests log it.</summary>
        static void Request(int key, int site, string operation, string asset = "Front Gate", int minutesAgo = 0)
        {
            Sql("INSERT INTO cgscoderequestlogs (KeyId, LockGroupId, OperationType, Description, ErrorIndex, EventTime, AssetTypeName, ServiceType) " +
                "VALUES (@p0, @p1, @p2, @p3, 1, NOW() - INTERVAL @p4 MINUTE, @p5, 3)", key, site, operation, operation == "O" ? "OPEN" : "CLOSE", minutesAgo, asset);
        }

        static DataRow Only(DataTable table)
        {
            return Assert.Single(table.Rows.Cast<DataRow>());
        }

        static void AssertResult(int result, DataTable table)
        {
            Assert.Equal(result, Convert.ToInt32(table.Rows[0]["Result"]));
        }

        [Fact]
        public void WatchListWatchesAManagedUserAtASite()
        {
            Team t = NewTeam();
            AssertResult(1, Manager.UpdateWatchList(t.MgrImei, t.SiteId, t.User, 1));
            DataRow row = Only(Manager.GetWatchList(t.MgrImei).Tables[1]);
            Assert.Equal(new object[] { t.User, "Ann Field", t.SiteId, "Closed" }, new[] { row["UserId"], row["FullName"], row["SiteId"], row["SiteStatus"] });
            Assert.Equal(1, Sql("SELECT IsWatchable FROM DormeniaX_AppUsers WHERE KeyUserId = @p0", t.User));

            Request(t.Key, t.Site, "O");
            row = Only(Manager.GetWatchList(t.MgrImei).Tables[1]);
            Assert.Equal("Open", row["SiteStatus"]);
            Assert.Equal("O", row["LastOperation"]);

            AssertResult(1, Manager.UpdateWatchList(t.MgrImei, t.SiteId, t.User, 0));
            Assert.Empty(Manager.GetWatchList(t.MgrImei).Tables[1].Rows);
            Assert.Equal(0, Sql("SELECT IsWatchable FROM DormeniaX_AppUsers WHERE KeyUserId = @p0", t.User));
        }

        [Fact]
        public void WatchListTakesOnlyTheManagersUsersAndSites()
        {
            Team t = NewTeam();
            AssertResult(101, Manager.UpdateWatchList("no-" + t.Tag, t.SiteId, t.User, 1));
            AssertResult(113, Manager.UpdateWatchList(t.MgrImei, t.SiteId, t.Mgr, 1));
            AssertResult(113, Manager.UpdateWatchList(t.UserImei, t.SiteId, t.Other, 1));
            DataTable unknownSite = Manager.UpdateWatchList(t.MgrImei, "no-" + t.Tag, t.User, 1);
            AssertResult(116, unknownSite);
            Assert.Equal("The site does not exist.", unknownSite.Rows[0]["Description"]);
            Assert.Equal(101, Convert.ToInt32(Manager.GetWatchList("no-" + t.Tag).Tables[0].Rows[0]["Result"]));
        }

        [Fact]
        public void WatchingManagersAreToldOfTheUsersAccess()
        {
            Team t = NewTeam();
            Manager.UpdateWatchList(t.MgrImei, t.SiteId, t.User, 1);
            Request(t.Key, t.Site, "O");

            DataRow listed = Only(Manager.GetWacthListMgrNotify(t.UserImei, t.SiteId, 0, "FG" + t.Tag));
            Assert.Equal(0, Convert.ToInt32(listed["NotificationId"]));
            DataRow manager = Only(Manager.GetWacthListMgrNotify(t.UserImei, t.SiteId, 1, "FG" + t.Tag));
            Assert.Equal(new object[] { t.Mgr, t.MgrToken, "iOS", "Ann Field", "Front Gate", "0" },
                new[] { manager["ManagerId"], manager["DeviceId"], manager["DeviceType"], manager["User"], manager["AssetName"], manager["Operation"] });
            string line = Deliver(manager, "User", (string)manager["User"], "LockId", (string)manager["LockId"], "SiteId", t.SiteId,
                "AssetName", (string)manager["AssetName"], "DateTime", (string)manager["DateTime"], "Operation", (string)manager["Operation"]);
            Assert.Contains("AccessNotificationOpened_body", line);
            Assert.Contains("\"Ann Field\",\"FG" + t.Tag + "\",\"" + t.SiteId + "\",\"Front Gate\"", line);

            // a user no one watches there tells no one
            Assert.Empty(Manager.GetWacthListMgrNotify(t.OtherImei, t.SiteId, 1, "FG" + t.Tag).Rows);
        }

        [Fact]
        public void SitesAndWhoHasThemOpenAreListed()
        {
            Team t = NewTeam();
            Request(t.Key, t.Site, "O", minutesAgo: 20);
            DataTable sites = Manager.GetAllSiteList(t.MgrImei);
            Assert.Equal(new[] { t.SiteId, t.Site2Id }, sites.Rows.Cast<DataRow>().Select(r => (string)r["SiteId"]));
            Assert.Equal(new[] { 1, 0 }, sites.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["IsOpen"])));
            Assert.Empty(Manager.GetAllSiteList("no-" + t.Tag).Rows);

            DataRow field = Only(Manager.GetFieldActivity(t.MgrImei).Tables[1]);
            Assert.Equal(new object[] { t.SiteId, t.User, "Ann Field" }, new[] { field["SiteId"], field["UserId"], field["FullName"] });
            Assert.InRange(Convert.ToInt32(field["MinutesOpen"]), 19, 21);

            Request(t.Key, t.Site, "C");
            Assert.Empty(Manager.GetFieldActivity(t.MgrImei).Tables[1].Rows);
        }

        [Fact]
        public void AccessActivityAndTheUserListShowTodaysAccesses()
        {
            Team t = NewTeam();
            Request(t.Key, t.Site, "O", minutesAgo: 5);
            Request(t.OtherKey, t.Site2, "C", "Guard");
            DataTable accesses = Manager.GetAccessActivity(t.MgrImei).Tables[1];
            Assert.Equal(new[] { "Bob Field/" + t.Site2Id + "/Guard", "Ann Field/" + t.SiteId + "/Front Gate" },
                accesses.Rows.Cast<DataRow>().Select(r => r["FullName"] + "/" + r["SiteId"] + "/" + r["AssetName"]));

            DataTable users = Manager.GetUserListDash(t.MgrImei).Tables[1];
            Assert.Equal(new object[] { t.User, t.Other }, users.Rows.Cast<DataRow>().Select(r => r["UserId"]));
            Assert.Equal(new object[] { t.SiteId, t.Site2Id }, users.Rows.Cast<DataRow>().Select(r => r["LastSiteId"]));
            // Ann has her site open, Bob closed his
            Assert.Equal(new[] { 1, 0 }, users.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["SitesOpen"])));
            Assert.Equal(101, Convert.ToInt32(Manager.GetUserListDash("no-" + t.Tag).Tables[0].Rows[0]["Result"]));
        }

        [Fact]
        public void DashboardCountsTheManagersTeam()
        {
            Team t = NewTeam();
            Manager.UpdateWatchList(t.MgrImei, t.SiteId, t.User, 1);
            Request(t.Key, t.Site, "O");
            Request(t.OtherKey, t.Site2, "O");
            Request(t.OtherKey, t.Site2, "C");
            Sql("INSERT INTO DormeniaX_Tickets (TicketNumber, TicketTypeId, KeyUserId, LockGroupId, StatusId) VALUES (@p0, 1, @p1, @p2, 6), (@p3, 1, @p1, @p2, 11)",
                "A" + t.Tag, t.User, t.Site, "B" + t.Tag);
            DataRow row = Only(Manager.GetDashboard(t.MgrImei).Tables[1]);
            Assert.Equal(new long[] { 2, 2, 1, 2, 1, 1, 1, 3 }, new[] { "Users", "AppUsers", "WatchedUsers", "Sites", "SitesOpen", "TicketsOpen", "TicketsCompleted", "AccessesToday" }
                .Select(c => Convert.ToInt64(row[c])));
            Assert.Single(Manager.GetDashboard("no-" + t.Tag).Tables);
        }

        [Fact]
        public void PanicAlertsTellTheManagerAndWhoeverIsOnASiteNearby()
        {
            Team t = NewTeam();
            Request(t.OtherKey, t.Site2, "O");
            DataSet panic = Manager.NotifyPanicAccess(t.UserImei, t.SiteId, "1234", "22.3005", "114.1700");
            DataRow alert = Only(panic.Tables[0]);
            Assert.Equal(new object[] { 1, 250, "Ann Field", t.SiteId }, new[] { alert["Result"], alert["NotificationCode"], alert["User"], alert["SiteId"] });
            Assert.Equal(new[] { t.SiteId, t.Site2Id }, panic.Tables[1].Rows.Cast<DataRow>().Select(r => (string)r["SiteId"]));
            Assert.Equal(new object[] { t.Mgr, t.Other }, panic.Tables[2].Rows.Cast<DataRow>().Select(r => r["UserId"]));
            foreach (DataRow receiver in panic.Tables[2].Rows)
            {
                string line = Deliver(receiver, "User", "Ann Field", "SiteId", t.SiteId);
                Assert.Contains((string)receiver["DeviceType"] == "iOS" ? "\"loc-args\":[\"Ann Field\",\"" + t.SiteId + "\"]" : "\"NotificationCode\":250", line);
            }
            Assert.Equal(2L, Sql("SELECT COUNT(*) FROM DormeniaX_PushNotifications WHERE NotificationCode = 250 AND KeyUserId IN (@p0, @p1)", t.Mgr, t.Other));

            DataSet wrongPin = Manager.NotifyPanicAccess(t.UserImei, t.SiteId, "9999", "22.3005", "114.1700");
            Assert.Equal("The PIN is not correct.", Only(wrongPin.Tables[0])["Description"]);
            Assert.Single(wrongPin.Tables);
            AssertResult(101, Manager.NotifyPanicAccess("no-" + t.Tag, t.SiteId, "1234", "22.3", "114.17").Tables[0]);
        }

        [Fact]
        public void ASiteLeftOpenTellsTheManager()
        {
            Team t = NewTeam();
            Request(t.Key, t.Site, "O");
            DataSet near = Manager.SiteLeftOpen(t.UserImei, t.SiteId, "22.3005", "114.1700");
            Assert.Equal(0, Convert.ToInt32(near.Tables[0].Rows[0]["IsLeftOpen"]));
            Assert.Empty(near.Tables[1].Rows);

            DataSet away = Manager.SiteLeftOpen(t.UserImei, t.SiteId, "22.3100", "114.1700");
            Assert.Equal(new object[] { 1, 1, "Ann Field" }, new[] { away.Tables[0].Rows[0]["Result"], away.Tables[0].Rows[0]["IsLeftOpen"], away.Tables[0].Rows[0]["User"] });
            DataRow manager = Only(away.Tables[1]);
            Assert.Equal(t.Mgr, manager["UserId"]);
            Assert.Contains("PanicAccess_body", Deliver(manager, "User", "Ann Field", "SiteId", t.SiteId));

            // Bob has no site open
            Assert.Equal(0, Convert.ToInt32(Manager.SiteLeftOpen(t.OtherImei, t.SiteId, "22.3100", "114.1700").Tables[0].Rows[0]["IsLeftOpen"]));
            AssertResult(116, Manager.SiteLeftOpen(t.UserImei, "no-" + t.Tag, "22.31", "114.17").Tables[0]);
        }

        [Fact]
        public void NotifySiteLeftOpenChangesTheKeysPinAsChangeUserKeyPinDoes()
        {
            Team t = NewTeam();
            Assert.Equal(1, Manager.notifysiteleftopen(t.UserImei, "K" + t.Tag, "1234", "5678"));
            Assert.Equal(AesHelper.AesEncrypt("5678"), Sql("SELECT PIN FROM `keys` WHERE id = @p0", t.Key));
            Assert.Equal(100, Manager.notifysiteleftopen(t.UserImei, "K" + t.Tag, "1234", "4321"));
        }

        static int NewTicket(Team t, int type, string number, int site)
        {
            return Id("INSERT INTO DormeniaX_Tickets (TicketNumber, TicketTypeId, Title, LockGroupId) VALUES (@p0, @p1, 'Check the doors', @p2)", number, type, site);
        }

        [Fact]
        public void MaintenanceTicketsAreAssignedToAManagedUser()
        {
            Team t = NewTeam();
            Assert.Contains("Maintenance", Manager.GetTicketType().Rows.Cast<DataRow>().Select(r => (string)r["TicketTypeName"]));
            int first = NewTicket(t, 1, "A" + t.Tag, t.Site), second = NewTicket(t, 1, "B" + t.Tag, t.Site2);
            NewTicket(t, 2, "R" + t.Tag, t.Site);
            Assert.Equal(new object[] { first, second }, Manager.GetMaintenanceList(t.MgrImei, "1").Tables[1].Rows.Cast<DataRow>().Select(r => r["MaintenanceId"]));

            DateTime start = DateTime.Today.AddHours(9);
            DataTable assigned = Manager.AssignTicket(t.MgrImei, "Maintenance", first + "," + second, t.User, start, start.AddHours(8));
            Assert.Equal(new object[] { first, second }, assigned.Rows.Cast<DataRow>().Select(r => r["TicketId"]));
            DataRow row = assigned.Rows[0];
            Assert.Equal(new object[] { 1, t.User, "Created", t.UserToken, "Android", 212 }, new[] { row["Result"], row["UserId"], row["Status"], row["DeviceId"], row["DeviceType"], row["NotificationCode"] });
            Assert.Contains("\"NotificationCode\":212", Deliver(row, "TicketId", "A" + t.Tag, "DateTime", (string)row["DateTime"]));
            Assert.Equal("R" + t.Tag, Only(Manager.GetMaintenanceList(t.MgrImei, "Repair").Tables[1])["TicketNumber"]);
            Assert.Empty(Manager.GetMaintenanceList(t.MgrImei, "1").Tables[1].Rows);

            var mine = Manager.getticketList(t.UserImei).Tables[1].Rows.Cast<DataRow>();
            Assert.Equal(new[] { "A" + t.Tag, "B" + t.Tag }, mine.Select(r => (string)r["TicketNumber"]));
            Assert.Equal(start, mine.First()["StartTime"]);
            Assert.Equal(2, Manager.getticketList(t.MgrImei).Tables[1].Rows.Count);
            Assert.Empty(Manager.getticketList(t.OtherImei).Tables[1].Rows);
        }

        [Fact]
        public void TicketsAreAssignedOnlyToTheManagersUsersAndFromTheList()
        {
            Team t = NewTeam();
            int ticket = NewTicket(t, 1, "A" + t.Tag, t.Site);
            DateTime start = DateTime.Today;
            AssertResult(113, Manager.AssignTicket(t.MgrImei, "1", ticket.ToString(), t.Mgr, start, start.AddHours(1)));
            AssertResult(113, Manager.AssignTicket(t.MgrImei, "1", ticket.ToString(), t.User, start, start.AddHours(-1)));
            AssertResult(132, Manager.AssignTicket(t.MgrImei, "2", ticket.ToString(), t.User, start, start.AddHours(1)));
            AssertResult(101, Manager.AssignTicket("no-" + t.Tag, "1", ticket.ToString(), t.User, start, start.AddHours(1)));
            Assert.Equal(DBNull.Value, Sql("SELECT KeyUserId FROM DormeniaX_Tickets WHERE ID = @p0", ticket));
        }

        [Fact]
        public void TicketsAreClosedAndReopened()
        {
            Team t = NewTeam();
            int ticket = NewTicket(t, 1, "A" + t.Tag, t.Site);
            Manager.AssignTicket(t.MgrImei, "1", ticket.ToString(), t.User, DateTime.Today, DateTime.Today.AddDays(1));

            DataRow closed = Only(Manager.CloseReopenTicket(t.MgrImei, "A" + t.Tag));
            Assert.Equal(new object[] { 1, ticket, "Completed", t.User, 214 }, new[] { closed["Result"], closed["TicketId"], closed["Status"], closed["NotifyUserId"], closed["NotificationCode"] });
            Assert.Contains("\"NotificationCode\":214", Deliver(closed, "TicketId", "A" + t.Tag, "DateTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));

            // reopened for Bob, who is told, as is Ann's manager when Ann reopens her own
            DataRow reopened = Only(Manager.CloseReopenTicket(t.MgrImei, ticket.ToString(), t.Other, "reopen"));
            Assert.Equal(new object[] { "Created", t.Other, t.Other, 213 }, new[] { reopened["Status"], reopened["UserId"], reopened["NotifyUserId"], reopened["NotificationCode"] });
            Assert.Equal(t.Mgr, Only(Manager.CloseReopenTicket(t.OtherImei, ticket.ToString(), 0, "close"))["NotifyUserId"]);

            AssertResult(134, Manager.CloseReopenTicket(t.MgrImei, "no-" + t.Tag));
            AssertResult(113, Manager.CloseReopenTicket(t.UserImei, ticket.ToString()));
            AssertResult(113, Manager.CloseReopenTicket(t.MgrImei, ticket.ToString(), t.Mgr, "reopen"));
        }

        [Fact]
        public void TicketStatusAndEffortComeFromTheAccessesWhileItRan()
        {
            Team t = NewTeam();
            int ticket = NewTicket(t, 1, "A" + t.Tag, t.Site);
            Manager.AssignTicket(t.MgrImei, "1", ticket.ToString(), t.User, DateTime.Now.AddHours(-2), DateTime.Now.AddHours(2));
            Request(t.Key, t.Site, "O", minutesAgo: 50);
            Request(t.Key, t.Site, "O", "Guard", 40);
            Request(t.Key, t.Site, "C", minutesAgo: 20);
            Request(t.Key, t.Site2, "O", minutesAgo: 10);

            DataRow status = Only(Manager.GetTicketStatus(t.MgrImei).Tables[1]);
            Assert.Equal(new object[] { ticket, "A" + t.Tag, "Created", 3L }, new[] { status["TicketId"], status["TicketNumber"], status["Status"], status["Accesses"] });
            DataRow effort = Only(Manager.GetTicketEffort(t.UserImei).Tables[1]);
            Assert.Equal(30L, effort["EffortMinutes"]);
            Assert.Equal(101, Convert.ToInt32(Manager.GetTicketEffort("no-" + t.Tag).Tables[0].Rows[0]["Result"]));
        }

        [Fact]
        public void AccessRightsAreAssignedByAsset()
        {
            Team t = NewTeam();
            int result;
            DataSet assets = Manager.GetSiteAssetForUserId(t.MgrImei, t.User, out result);
            Assert.Equal(1, result);
            Assert.Equal(new[] { t.SiteId, t.Site2Id }, assets.Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["SiteId"]));
            Assert.Equal(new[] { "Front Gate:0", "Guard:0" }, assets.Tables[1].Rows.Cast<DataRow>().Select(r => r["AssetName"] + ":" + r["Assigned"]));

            Assert.Equal(1, Manager.AssignAccessRightsForUserId(t.MgrImei, t.User, t.SiteId, "1"));
            Assert.Equal(new[] { "Front Gate:1", "Guard:0" }, Manager.GetSiteAssetForUserId(t.MgrImei, t.User, out result).Tables[1].Rows.Cast<DataRow>().Select(r => r["AssetName"] + ":" + r["Assigned"]));
            DataRow right = Only(Manager.GetAccessPolicyInfoForUserId(t.MgrImei, t.User));
            Assert.Equal(new object[] { t.SiteId, "FG" + t.Tag, "Front Gate", "permenent" }, new[] { right["SiteId"], right["LockName"], right["AssetName"], right["ScheduleType"] });

            // the guard instead: the front gate's right is deleted, to come off the key
            Assert.Equal(1, Manager.AssignAccessRightsForUserId(t.MgrImei, t.User, t.SiteId, "2"));
            Assert.Equal("GD" + t.Tag, Only(Manager.GetAccessPolicyInfoForUserId(t.UserImei, t.User))["LockName"]);
            Assert.Equal(2, Sql("SELECT statusId FROM accessrights WHERE keyId = @p0 AND lockId = @p1", t.Key, t.FrontGate));
            Assert.Empty(Manager.GetAccessPolicyInfoForUserId(t.OtherImei, t.User).Rows);

            DataRow device = Only(Manager.GetDeviceIdForUser(t.User, "2", t.SiteId));
            Assert.Equal(new object[] { t.UserToken, "Android", "Guard", "Tower " + t.Tag }, new[] { device["DeviceId"], device["DeviceType"], device["AssetName"], device["SiteName"] });
        }

        [Fact]
        public void AccessRightsAreAssignedOnlyOnTheManagersSitesAssetsAndUsers()
        {
            Team t = NewTeam();
            int result;
            Assert.Equal(125, Manager.AssignAccessRightsForUserId(t.MgrImei, t.User, t.Site2Id, "1"));
            Assert.Equal(116, Manager.AssignAccessRightsForUserId(t.MgrImei, t.User, "no-" + t.Tag, "1"));
            Assert.Equal(113, Manager.AssignAccessRightsForUserId(t.MgrImei, t.Mgr, t.SiteId, "1"));
            Assert.Equal(101, Manager.AssignAccessRightsForUserId("no-" + t.Tag, t.User, t.SiteId, "1"));
            Sql("DELETE FROM Keyuser_Keys WHERE KeyUserId = @p0", t.User);
            Assert.Equal(150, Manager.AssignAccessRightsForUserId(t.MgrImei, t.User, t.SiteId, "1"));
            Assert.Equal(0L, Sql("SELECT COUNT(*) FROM accessrights WHERE keyId = @p0", t.Key));
            Manager.GetSiteAssetForUserId(t.UserImei, t.Other, out result);
            Assert.Equal(113, result);
        }

        [Fact]
        public void TheAppsIdsKeysAndFormatsAreLookedUp()
        {
            Team t = NewTeam();
            int ticket = NewTicket(t, 1, "A" + t.Tag, t.Site);
            Sql("INSERT INTO iAMS_Waypoints (ClientId, WaypointName, latitude, longitude) VALUES (0, @p0, '22.31', '114.18')", "W" + t.Tag);
            DataRow ids = Only(Manager.GetUserIdsDetails(t.UserImei, t.SiteId, t.User, "A" + t.Tag, "GD" + t.Tag, "W" + t.Tag).Tables[1]);
            Assert.Equal(new object[] { "Ann Field", "Tower " + t.Tag, ticket, t.Guard, "Guard", "22.31" },
                new[] { ids["FullName"], ids["SiteName"], ids["TicketId"], ids["LockId"], ids["AssetName"], ids["WaypointLatitude"] });
            Assert.Single(Manager.GetUserIdsDetails("no-" + t.Tag, t.SiteId, t.User, "", "", "").Tables);

            DataSet key = Manager.PushNotifyDetailByKeyId(t.Key);
            Assert.Equal(new object[] { "K" + t.Tag, "Ann Field", t.UserToken, "Android" }, new[] { key.Tables[0].Rows[0]["KeyNo"], key.Tables[0].Rows[0]["User"], key.Tables[0].Rows[0]["DeviceId"], key.Tables[0].Rows[0]["DeviceType"] });
            Assert.Equal(t.MgrToken, Only(key.Tables[1])["DeviceId"]);

            int client = t.Dept;
            DataRow format = Only(Manager.GetDateTimeformat(client));
            Assert.Equal("dd/MM/yyyy HH:mm", format["DateTimeFormat"]);
            Sql("INSERT INTO settings (clientId, name, value) VALUES (@p0, 'DateFormat', 'yyyy-MM-dd'), (@p0, 'TimeFormat', 'hh:mm tt')", client);
            Assert.Equal("yyyy-MM-dd hh:mm tt", Only(Manager.GetDateTimeformat(client))["DateTimeFormat"]);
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

            // a server whose culture writes a decimal comma sends the same location
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                AssertCodes(Codes(ServiceInvokeMgr.GetCgsPlusCodeForApp(501, 5, "1234", "35000001", 114.1, 22.3, 5f, "English", "O", "S-1"), "GetCgsPlusCodeForApp"),
                    "S-1", "O", "Front Gate");
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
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
