using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using CyvaNex.DataAccess;
using Xunit;
using static BackEnd.Tests.Db;

namespace BackEnd.Tests
{
    // CyvaNex.DataAccess's helpers that CyvaNex.BusinessHandlers does not call, each from its own
    // public call, through the SQL Server stand-in (tests/App.config's ConnectString).
    public class CyvaNexDataTests
    {
        const string cs = Hosts.ConnectString;
        readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
        readonly CgsUserKeyHelper keys = new CgsUserKeyHelper();
        readonly CgsMobileHelper mobile = new CgsMobileHelper();

        static int NewRow(string sql, params object[] values)
        {
            return Convert.ToInt32(Sql(sql + "; SELECT LAST_INSERT_ID()", values));
        }

        // A site (lock group) of its own client, at Paris.
        int NewSite(int clientId)
        {
            return NewRow("INSERT INTO lockgroups (name, siteId, latitude, longitude, clientId, statusId, systemName, systemCode) VALUES (@p0, @p0, '48.8566', '2.3522', @p1, 2, RANDOM_BYTES(3), RANDOM_BYTES(16))",
                "S" + tag, clientId);
        }

        // An active key user with this phone.
        int NewKeyUser(string phone)
        {
            return NewRow("INSERT INTO KeyUsers (fnameLang1, lnameLang1, AreaCode, Telephone, IMEI, StatusID) VALUES (@p0, 'Lee', '+33', @p1, @p2, 2)",
                "Ann" + tag, phone, "I" + tag);
        }

        // An initialized CGS key with this PIN, held by the key user.
        int NewKey(int user, string serial, string pin)
        {
            int key = NewRow("INSERT INTO `keys` (name, serialNumber, PIN, firmwareVersion, operationStatus, systemName, systemCode) " +
                "VALUES (@p0, @p0, @p1, 'CGP1', 'init_Completed', RANDOM_BYTES(5), RANDOM_BYTES(16))", serial, pin);
            Sql("INSERT INTO Keyuser_Keys (KeyId, KeyUserId) VALUES (@p0, @p1)", key, user);
            return key;
        }

        // A right of the key on the site, in force.
        void NewRight(int key, int site)
        {
            Sql("INSERT INTO accessrights (keyId, lockGroupId, scheduleType, startDateTime) VALUES (@p0, @p1, 'permenent', NOW() - INTERVAL 1 DAY)", key, site);
        }

        // A lock of the site, of a new asset type of its own.
        int NewAssetLock(int site, string assetType)
        {
            int type = NewRow("INSERT INTO assettypes (TypeName, ShortName, ParentId) VALUES (@p0, @p0, 1)", assetType);
            return NewRow("INSERT INTO locks (name, lockGroupId, assetTypeId, systemName, systemCode) VALUES (@p0, @p1, @p2, RANDOM_BYTES(3), RANDOM_BYTES(16))",
                "L" + assetType, site, type);
        }

        static DataTable Read(SqlDataReader reader)
        {
            var table = new DataTable();
            table.Load(reader);
            reader.Close();
            return table;
        }

        // Scripts split at GO through the SMO stand-in; the object look-up and the connection check.
        [Fact]
        public void BulkScriptsAndObjectLookup()
        {
            string table = "bulk" + tag;
            Assert.True(SqlDataHelper.ConfirmSqlConnection());
            Assert.False(SqlDataHelper.IsExistSqlObject(table));
            // two statements without a separator run only as two batches
            Assert.True(SqlDataHelper.ExecuteBulkSqlScripts("USE dormenia_db\r\nGO\r\nCREATE TABLE " + table + " (id INT)\r\ngo\r\n" +
                "INSERT INTO " + table + " VALUES (1)\r\nGO\r\nINSERT INTO " + table + " VALUES (2)\r\n"));
            Assert.Equal(3L, Convert.ToInt64(Sql("SELECT SUM(id) FROM " + table)));
            Assert.True(SqlDataHelper.IsExistSqlObject(table));
            Assert.True(SqlDataHelper.IsExistSqlObject("dbo.usp_ACUpdateSetAccessRights"));
            Assert.False(SqlDataHelper.IsExistSqlObject(""));
            // a failing batch gives false; the batches before it stay done
            Assert.False(SqlDataHelper.ExecuteBulkSqlScripts("DROP TABLE " + table + "\nGO\nDROP TABLE " + table));
            Assert.False(SqlDataHelper.IsExistSqlObject(table));
        }

        // The parameter names of a procedure as SQL Server's catalog gives them (with @).
        [Fact]
        public void ProcedureParameters()
        {
            Assert.Equal(new[] { "@ticketNumber", "@footPrintsTicketID", "@dormeniaTicketID" },
                CommonHelper.GetProcedureParameters(cs, "usp_UpdateRoutineTicketSyncInfo"));
            Assert.Empty(CommonHelper.GetProcedureParameters(cs, "usp_NoSuch" + tag));
            Assert.Empty(CommonHelper.GetProcedureParameters(cs, null));
        }

        // Great-circle distance in km on a 40,000 km circumference: a quarter circle, London-Paris,
        // and a route of three points.
        [Fact]
        public void Distances()
        {
            Location equator = new Location { Latitude = 0, Longitude = 0 }, east = new Location { Latitude = 0, Longitude = 90 };
            Location pole = new Location { Latitude = 90, Longitude = 0 };
            Assert.Equal(10000, TrackingHelper.CalculateDistance(equator, east), 6);
            Assert.InRange(TrackingHelper.CalculateDistance(new Location { Latitude = 51.5074, Longitude = -0.1278 },
                new Location { Latitude = 48.8566, Longitude = 2.3522 }), 342, 345);
            Assert.Equal(0, TrackingHelper.CalculateDistance(east, east));
            Assert.Equal(20000, TrackingHelper.CalculateDistance(equator, east, pole), 6);
            Assert.Equal(0, TrackingHelper.CalculateDistance(equator));
        }

        // A guard's key opens the asset type Guard.
        [Fact]
        public void GuardKeys()
        {
            int guard = NewRow("INSERT INTO `keys` (name, systemName, systemCode) VALUES (@p0, RANDOM_BYTES(5), RANDOM_BYTES(16))", "G" + tag), other = NewRow("INSERT INTO `keys` (name, systemName, systemCode) VALUES (@p0, RANDOM_BYTES(5), RANDOM_BYTES(16))", "K" + tag);
            Sql("INSERT INTO keyassettypes (KeyId, AssetTypeId) SELECT @p0, ID FROM assettypes WHERE TypeName IN ('Front Gate', 'Guard')", guard);
            Sql("INSERT INTO keyassettypes (KeyId, AssetTypeId) SELECT @p0, ID FROM assettypes WHERE TypeName = 'Front Gate'", other);
            Assert.True(keys.IsGuardKey(guard));
            Assert.False(keys.IsGuardKey(other));
            Assert.False(keys.IsGuardKey(0));
        }

        // The GPS check at a site or at a way point of its client: 50 m, then the phone's accuracy
        // (at least 100 m), more; none when the client's CHECKGPS is not true.
        [Fact]
        public void RadianceAccuracy()
        {
            int client = new Random().Next(100000, 2000000000), site = NewSite(client);
            Sql("INSERT INTO settings (clientId, name, value) VALUES (@p0, 'CHECKGPS', 'true')", client);
            Sql("INSERT INTO iAMS_Waypoints (ClientId, WaypointName, latitude, longitude) VALUES (@p0, 'WP1', '48.8666', '2.3522')", client);
            Assert.Equal(new[] { "48.8566", "2.3522", "", "", "true" }, keys.GetLockGroupRadAcc(site));
            Assert.True(keys.CheckRadianceAccuracy(site, 2.3522, 48.8570, 5));
            // 1.1 km north: outside 150 m, inside 50 m + 2 km
            Assert.False(keys.CheckRadianceAccuracy(site, 2.3522, 48.8666, 5));
            Assert.True(keys.CheckRadianceAccuracy(site, 2.3522, 48.8666, 2000));
            Assert.True(keys.CheckRadianceAccuracy(site, 2.3522, 48.8666, 5, "WP1"));
            Assert.False(keys.CheckRadianceAccuracy(site, 2.3522, 48.8566, 5, "WP1"));
            Sql("UPDATE settings SET value = 'false' WHERE clientId = @p0", client);
            Assert.True(keys.CheckRadianceAccuracy(site, 2.3522, 48.8666, 5));
        }

        // The locks a key's rights in force open, given its PIN; the lock's done requests confirmed.
        [Fact]
        public void RelatedLocksAndDoneRequests()
        {
            int key = NewRow("INSERT INTO `keys` (name, PIN, systemName, systemCode) VALUES (@p0, 'pin1', RANDOM_BYTES(5), RANDOM_BYTES(16))", "K" + tag), site = NewSite(0);
            Func<int, int> newLock = group => NewRow("INSERT INTO locks (name, lockGroupId, systemName, systemCode) VALUES ('L', @p0, RANDOM_BYTES(3), RANDOM_BYTES(16))", group);
            int single = newLock(0), inSite1 = newLock(site), inSite2 = newLock(site), deleted = newLock(0), expired = newLock(0);
            Action<int, int, int, string> right = (lockId, groupId, status, end) => Sql("INSERT INTO accessrights (keyId, lockId, lockGroupId, " +
                "scheduleType, startDateTime, endDateTime, statusId) VALUES (@p0, @p1, @p2, 'temporary', NOW() - INTERVAL 1 DAY, " + end + ", @p3)", key, lockId, groupId, status);
            right(single, 0, 1, "NULL");
            right(0, site, 1, "NOW() + INTERVAL 1 DAY");
            right(deleted, 0, 2, "NULL");
            right(expired, 0, 1, "NOW() - INTERVAL 1 HOUR");
            Assert.Equal(new object[] { single, inSite1, inSite2 }, keys.GetRelatedLocksOfMobile(key, "pin1").Rows.Cast<DataRow>().Select(r => r["lockId"]));
            Assert.Empty(keys.GetRelatedLocksOfMobile(key, "pin2").Rows);

            Func<string, int> log = description => NewRow("INSERT INTO cgscoderequestlogs (KeyId, LockGroupId, OperationType, Description) VALUES (@p0, @p1, 'O', @p2)", key, site, description);
            int open = log("OPEN"), close = log("CLOSE"), opened = log("OPENED"), other = log("OPEN");
            keys.UpdateRefStatus(open + "," + close + "," + opened);
            Assert.Equal("OPENED,CLOSED,OPENED,OPEN", Sql("SELECT GROUP_CONCAT(Description ORDER BY LogId) FROM cgscoderequestlogs WHERE LogId IN (@p0, @p1, @p2, @p3)", open, close, opened, other));
        }

        // A ticket found by its number or by the phone, site and asset type of an SMS; the locks its
        // code opens (front gate and the ticket's asset types), and those a key's asset types open.
        [Fact]
        public void TicketsAndTheirLocks()
        {
            string phone = new Random().Next(10000000, 99999999).ToString();
            int user = NewKeyUser(phone), site = NewSite(0);
            int gate = NewRow("INSERT INTO locks (name, lockGroupId, assetTypeId, systemName, systemCode) VALUES ('Gate', @p0, 1, RANDOM_BYTES(3), RANDOM_BYTES(16))", site);
            int cab = NewAssetLock(site, "Cab" + tag), gen = NewAssetLock(site, "Gen" + tag);
            int ticket = NewRow("INSERT INTO DormeniaX_Tickets (TicketNumber, Title, KeyUserId, LockGroupId, StartTime, EndTime) " +
                "VALUES (@p0, 'Fix', @p1, @p2, NOW() - INTERVAL 1 HOUR, NOW() + INTERVAL 1 HOUR)", "T" + tag, user, site);
            Sql("INSERT INTO DormeniaX_TicketAssetTypes (TicketId, AssetTypeId) SELECT @p0, assetTypeId FROM locks WHERE id = @p1", ticket, cab);
            Func<SqlDataReader, string> tickets = reader => string.Join(",", Read(reader).Rows.Cast<DataRow>().Select(r => r["ID"] + " " + r["AssetTypeNames"]));
            Func<SqlDataReader, string> locks = reader => string.Join(",", Read(reader).Rows.Cast<DataRow>().Select(r => r["lockId"]));
            Assert.Equal(ticket + " Cab" + tag, tickets(keys.GetTicketInfoBySms(new SqlConnection(cs), "T" + tag, null, null, true)));
            Assert.Equal(ticket + " Cab" + tag, tickets(keys.GetTicketInfoBySms(new SqlConnection(cs), "Cab" + tag, "+33" + phone, "S" + tag)));
            Assert.Equal(ticket + " Cab" + tag, tickets(keys.GetTicketInfoBySms(new SqlConnection(cs), "", phone, "S" + tag)));
            Assert.Equal("", tickets(keys.GetTicketInfoBySms(new SqlConnection(cs), "Gen" + tag, phone, "S" + tag)));
            Assert.Null(keys.GetTicketInfoBySms(new SqlConnection(cs), "Cab" + tag, "", "S" + tag));

            Assert.Equal(gate + "," + cab, locks(mobile.GetSitePlusLocksByTicketAssets(new SqlConnection(cs), "T" + tag)));
            int key = NewRow("INSERT INTO `keys` (name, systemName, systemCode) VALUES (@p0, RANDOM_BYTES(5), RANDOM_BYTES(16))", "K" + tag);
            Sql("INSERT INTO keyassettypes (KeyId, AssetTypeId) SELECT @p0, assetTypeId FROM locks WHERE id IN (@p1, @p2)", key, gate, gen);
            Assert.Equal(gate + "," + gen, locks(mobile.GetSitePlusLocksByAssets(new SqlConnection(cs), key, site)));
        }

        // The helpdesk's tickets: checked one by one, the good ones imported with their asset
        // types, then linked to the helpdesk's ids.
        [Fact]
        public void FootprintsTickets()
        {
            string phone = new Random().Next(10000000, 99999999).ToString(), cab = "Cab" + tag;
            int user = NewKeyUser(phone), site = NewSite(0);
            NewAssetLock(site, cab);
            Func<string, string, string, string> ticket = (number, mobile, end) => string.Format("<Ticket TicketNumber=\"{0}\" MobileNumber=\"{1}\" " +
                "SiteId=\"S{2}\" AssetTypes=\"{3}\" Title=\"Fix &amp; check\" Description=\"d\" StartTime=\"2024-03-07 08:00:00\" EndTime=\"{4}\" />",
                number, mobile, tag, cab, end);
            string xml = "<Tickets>" + ticket("FP1" + tag, "0033" + phone, "2024-03-07 18:00:00") + ticket("FP2" + tag, "+1" + (phone[0] == '9' ? "1" : "9") + phone.Substring(1), "2024-03-07 18:00:00") +
                ticket("FP3" + tag, phone, "2024-03-07 07:00:00") + "</Tickets>";
            var helper = new FootPrintTicketHelper();
            using (SqlDataReader reader = helper.GetErrorIndexOfTickets(cs, 1, xml))
            {
                var errors = new List<string>();
                while (reader.Read()) errors.Add(reader["TicketNumber"] + ":" + reader["ErrorIndex"]);
                Assert.Equal(new[] { "FP1" + tag + ":0", "FP2" + tag + ":135", "FP3" + tag + ":117" }, errors);
            }
            Assert.True(helper.InsertFootprintsTickets(cs, 1, xml));
            Assert.Equal(user + " " + site + " Fix & check 6 " + cab, Sql("SELECT CONCAT_WS(' ', t.KeyUserId, t.LockGroupId, t.Title, t.StatusId, a.TypeName) " +
                "FROM DormeniaX_Tickets t JOIN DormeniaX_TicketAssetTypes ta ON ta.TicketId = t.ID JOIN assettypes a ON a.ID = ta.AssetTypeId WHERE t.TicketNumber = @p0", "FP1" + tag));
            Assert.Equal(0L, Sql("SELECT COUNT(*) FROM DormeniaX_Tickets WHERE TicketNumber IN (@p0, @p1)", "FP2" + tag, "FP3" + tag));
            // the same number again: nothing to import
            Assert.False(helper.InsertFootprintsTickets(cs, 1, "<Tickets>" + ticket("FP1" + tag, phone, "2024-03-07 18:00:00") + "</Tickets>"));

            helper.UpdateFootprintsTicketSyncInfo(cs, "FP1" + tag, 4711);
            int routine = NewRow("INSERT INTO DormeniaX_Tickets (Title, KeyUserId, LockGroupId) VALUES ('Routine', @p0, @p1)", user, site);
            helper.UpdateRoutineTicketSyncInfo(cs, "FP4" + tag, 4712, routine);
            Assert.Equal("FP1" + tag + ":4711,FP4" + tag + ":4712", Sql("SELECT GROUP_CONCAT(TicketNumber, ':', FootPrintsTicketId ORDER BY ID) " +
                "FROM DormeniaX_Tickets WHERE TicketNumber IN (@p0, @p1)", "FP1" + tag, "FP4" + tag));
        }

        // The app's phone: registered with the key, a code for the key where it has rights, its
        // requests logged, what the app says of itself kept for the service updates.
        [Fact]
        public void PhoneRegistrationAndCode()
        {
            int user = NewKeyUser(tag), site = NewSite(0), key = NewKey(user, "SN" + tag, "pin1");
            NewRight(key, site);
            string imei = "I" + tag;
            Func<string, string, object> register = (serial, pin) => mobile.RegisterMobile(serial, pin, imei, "English").Rows[0]["ReturnCode"];
            Assert.Equal(108, register("SN?" + tag, "pin1"));
            Assert.Equal(100, register("SN" + tag, "pin2"));
            Assert.Equal(1, register("SN" + tag, "pin1"));
            Assert.Equal(107, register("SN" + tag, "pin1"));
            Assert.Equal(101, mobile.RegisterMobile("SN" + tag, "pin1", "other" + tag, "English").Rows[0]["ReturnCode"]);
            Assert.Equal(key, keys.GetCGSPlusKeyIdByImei(imei));

            int keyId = 0;
            DateTime serverTime = DateTime.MinValue, endTime = DateTime.MinValue;
            byte[] name = null, code = null;
            string firm = null;
            Assert.Equal(1, mobile.RequestCGSCode(cs, "pin1", imei, 2.3522, 48.8570, 20, ref keyId, ref serverTime, ref endTime, ref name, ref code, ref firm));
            Assert.Equal(new object[] { key, "CGP1", 0, 0 }, new object[] { keyId, firm, endTime.Minute % 5, endTime.Second });
            Assert.Equal(Sql("SELECT systemCode FROM `keys` WHERE id = @p0", key), code);
            Assert.InRange(endTime - serverTime, TimeSpan.Zero, TimeSpan.FromMinutes(10));
            Assert.Equal(100, mobile.RequestCGSCode(cs, "pin2", imei, 0, 0, 0, ref keyId, ref serverTime, ref endTime, ref name, ref code, ref firm));
            Assert.Equal(107, mobile.RequestCGSCode(cs, "pin1", imei, 2.3522, 48.8666, 20, ref keyId, ref serverTime, ref endTime, ref name, ref code, ref firm));
            Assert.Equal(101, mobile.RequestCGSCode(cs, "pin1", "other" + tag, 0, 0, 0, ref keyId, ref serverTime, ref endTime, ref name, ref code, ref firm));

            mobile.WriteRequestCGSLog(5, imei, 1, "123456");
            Assert.Equal(key + " 5 1 123456 3", Sql("SELECT CONCAT_WS(' ', KeyId, CodeType, ErrorIndex, CgsCode, ServiceType) FROM cgscoderequestlogs WHERE MobileNumber = @p0", imei));
            // a check-in is logged at the site the phone last asked for, with its position
            Sql("INSERT INTO cgscoderequestlogs (KeyId, LockGroupId, OperationType, ErrorIndex, MobileNumber) VALUES (@p0, @p1, 'O', 1, @p2)", key, site, imei);
            mobile.WriteRequestCGSLogCheckIn(5, imei, 502, "", "ci", "3", 2.3522, 48.8566);
            Assert.Equal(site + " CI 502 3 48.8566", Sql("SELECT CONCAT_WS(' ', LockGroupId, OperationType, ErrorIndex, ServiceType, Latitude) " +
                "FROM cgscoderequestlogs WHERE MobileNumber = @p0 ORDER BY LogId DESC LIMIT 1", imei));

            Assert.Equal("100", mobile.AppInformation("CyvaNex", "7", "Acme", "Android", "14", "srv", imei, key.ToString(), "pin2", "c", "c1", "tok" + tag));
            Assert.Equal("1", mobile.AppInformation("CyvaNex", "7", "Acme", "Android", "14", "srv", imei, key.ToString(), "pin1", "c", "c1", "tok" + tag));
            DataRow active = mobile.GetActiveUserListServiceUpdation().Rows.Cast<DataRow>().Single(r => r["IMEI"].Equals(imei));
            Assert.Equal(new object[] { "tok" + tag, "Android", "7" }, new[] { active["DeviceToken"], active["Platform"], active["Build"] });
        }

        // Each registration of the app is logged with the key user whose phone it is.
        [Fact]
        public void AppRegisterLog()
        {
            int user = NewKeyUser(tag);
            mobile.WriteAppRegisterLog("I" + tag, 100);
            Assert.Equal(user + ":100", Sql("SELECT CONCAT(KeyUserId, ':', ErrorIndex) FROM cgsappregisterlogs WHERE IMEI = @p0", "I" + tag));
        }

        // The encoder's results in bulk: rights now on the key, deleted rights gone from it.
        [Fact]
        public void AccessRightsOnKey()
        {
            int key = NewRow("INSERT INTO `keys` (name, systemName, systemCode) VALUES (@p0, RANDOM_BYTES(5), RANDOM_BYTES(16))", "K" + tag);
            Func<int, int> right = status => NewRow("INSERT INTO accessrights (keyId, lockGroupId, scheduleType, startDateTime, statusId) VALUES (@p0, 1, 'permenent', NOW(), @p1)", key, status);
            int set1 = right(1), set2 = right(1), deleted = right(2), untouched = right(1);
            mobile.UpdateSetAccessRights(new List<int> { set1, set2, deleted });
            mobile.UpdateDeleteAccessRights(new List<int> { deleted, untouched });
            Assert.Equal("1,1,1,0", Sql("SELECT GROUP_CONCAT(onKey ORDER BY id) FROM accessrights WHERE keyId = @p0", key));
        }

        // Check-in and check-out at a site's BLE lock while the site is open, what the site's details
        // then show, and the check-out that a valid open request elsewhere makes.
        [Fact]
        public void CheckInAndOut()
        {
            int site = NewSite(0), other = NewRow("INSERT INTO lockgroups (name, siteId, statusId, systemName, systemCode) VALUES ('O', @p0, 2, RANDOM_BYTES(3), RANDOM_BYTES(16))", "O" + tag);
            NewRow("INSERT INTO locks (name, lockGroupId, systemName, systemCode) VALUES (@p0, @p1, RANDOM_BYTES(3), RANDOM_BYTES(16))", "BLE" + tag, site);
            int opener = NewKey(NewKeyUser("1" + tag), "A" + tag, "p"), user = NewKey(NewKeyUser("2" + tag), "B" + tag, "p");
            Func<int, string, int> check = (key, op) =>
            {
                int error = 0;
                string lastSite = null;
                Assert.False(keys.CheckCGSPlusRequestValidBLE(key, site, op, ref error, ref lastSite, "I" + tag, "BLE" + tag));
                return error;
            };
            Action<int, string> siteRequest = (key, op) => Sql("INSERT INTO cgscoderequestlogs (KeyId, LockGroupId, OperationType, ErrorIndex) VALUES (@p0, @p1, @p2, 1)", key, site, op);
            Assert.Equal(501, check(user, "CI"));
            siteRequest(opener, "O");
            Assert.Equal(502, check(user, "CI"));
            Assert.Equal(503, check(opener, "CI"));
            int error2 = 0;
            string none = null;
            Assert.False(keys.CheckCGSPlusRequestValidBLE(user, site, "CI", ref error2, ref none, "I" + tag, "NoSuchLock"));
            Assert.Equal(125, error2);

            DataRow detail = Read(mobile.GetSiteDetailBySiteID(new SqlConnection(cs), "S" + tag, "I" + tag)).Rows[0];
            Assert.Equal(new object[] { site, 1, 2L }, new[] { detail["LockGroupId"], Convert.ToInt32(detail["IsOpen"]), detail["CheckedInCount"] });
            Assert.Equal(new[] { user, opener }, mobile.CheckInSiteDetails("I" + tag, "S" + tag).Rows.Cast<DataRow>().Select(r => (int)r["KeyId"]));

            Assert.Equal(512, check(opener, "CO"));
            Assert.Equal(513, check(user, "CO"));
            Assert.Equal(113, check(user, "CO"));
            Assert.Equal(502, check(user, "CI"));
            siteRequest(opener, "C");
            // the site closed, the user is the last one there (the opener checked in, too: 2 users)
            Assert.Equal(513, check(opener, "CO"));
            Assert.Equal(511, check(user, "CO"));

            // opening another site checks the user out of this one
            keys.AutoCheckOut(user, other, "O", "I" + tag);
            Assert.Empty(mobile.CheckInSiteDetails("I" + tag, "S" + tag).Rows);
        }

        // A site handed over: the receiver's phone is notified, the receiver accepts (the site is then
        // open for the receiver's key), the giver is told once; a hand-over nobody answers is
        // canceled with its notification.
        [Fact]
        public void SiteHandOver()
        {
            int site = NewSite(0), giver = NewKey(NewKeyUser("1" + tag), "A" + tag, "p"), receiver = NewKey(NewKeyUser("2" + tag), "B" + tag, "p");
            // (both holders have the phone "I" + tag: it is the receiver's, the newer)
            Sql("INSERT INTO DormeniaX_AppUsers (KeyUserId, RegisterId) SELECT KeyUserId, @p1 FROM Keyuser_Keys WHERE KeyId = @p0", receiver, "tok" + tag);
            Sql("INSERT INTO cgscoderequestlogs (KeyId, LockGroupId, OperationType, Description, ErrorIndex) VALUES (@p0, @p1, 'O', 'OPEN', 1)", giver, site);
            Func<string, int> handOver = since => NewRow("INSERT INTO DormeniaX_SiteHandOver (LockGroupId, FromKeyId, ToKeyId, RequestTime) VALUES (@p0, @p1, @p2, " + since + ")", site, giver, receiver);
            int first = handOver("NOW() - INTERVAL 2 MINUTE");
            string sent = mobile.InsertPushNotificationDetails("Android", "{\"code\":1}", "tok" + tag, "ok", first);
            Assert.Equal("Sent " + first, Sql("SELECT CONCAT(n.Status, ' ', n.SiteHandOverId) FROM DormeniaX_PushNotifications n JOIN Keyuser_Keys k ON k.KeyUserId = n.KeyUserId " +
                "WHERE n.ID = @p0 AND k.KeyId = @p1", sent, receiver));

            Assert.Equal("Accepted", mobile.SitehandOverUpdate("B" + tag, "Y"));
            Assert.Equal("", mobile.SitehandOverUpdate("B" + tag, "Y"));
            Assert.Equal(1, Convert.ToInt32(Read(mobile.GetSiteDetailBySiteID(new SqlConnection(cs), "S" + tag, "I" + tag)).Rows[0]["IsOpenedByMe"]));
            Assert.Contains(mobile.AcknowledgeSiteHandOver().Rows.Cast<DataRow>(), r => r["SiteHandOverId"].Equals(first) && r["Status"].Equals("Accepted"));
            Assert.DoesNotContain(mobile.AcknowledgeSiteHandOver().Rows.Cast<DataRow>(), r => r["SiteHandOverId"].Equals(first));

            int late = handOver("NOW() - INTERVAL 10 MINUTE"), recent = handOver("NOW()");
            string lateSent = mobile.InsertPushNotificationDetails("Android", "m", "tok" + tag, "ok", late);
            mobile.AutoCancelPushNotification(5);
            Assert.Equal("Canceled,Pending,Canceled", Sql("SELECT CONCAT_WS(',', (SELECT Status FROM DormeniaX_SiteHandOver WHERE ID = @p0), " +
                "(SELECT Status FROM DormeniaX_SiteHandOver WHERE ID = @p1), (SELECT Status FROM DormeniaX_PushNotifications WHERE ID = @p2))", late, recent, lateSent));
            Assert.Equal("Declined", mobile.SitehandOverUpdate("B" + tag, "N"));
        }

        // The app asks the user's manager to authorize a code (a lock's, or an unblock code); the
        // manager answers once; requests left waiting get no answer.
        [Fact]
        public void ManagerAuthorization()
        {
            string mgrPhone = new Random().Next(10000000, 99999999).ToString(), service = tag;
            int manager = NewRow("INSERT INTO KeyUsers (fnameLang1, Telephone, StatusID) VALUES ('Boss', @p0, 2)", mgrPhone);
            Sql("INSERT INTO DormeniaX_AppUsers (KeyUserId, RegisterId) VALUES (@p0, @p1)", manager, "mgrtok" + tag);
            int user = NewKeyUser(tag), site = NewSite(0);
            Sql("UPDATE KeyUsers SET MgrName = 'Boss', MgrPhone = @p0 WHERE ID = @p1", mgrPhone, user);
            NewAssetLock(site, "Cab" + tag);
            DataRow info = mobile.GetCodeAuthorizationManagerInfo("I" + tag, "LCab" + tag).Rows[0];
            Assert.Equal(new object[] { 1, "S" + tag, "Cab" + tag, "O", mgrPhone, "mgrtok" + tag },
                new[] { info["Result"], info["SiteId"], info["AssetName"], info["OprType"], info["MgrPhone"], info["MgrDeviceToken"] });
            string authId = info["AuthId"].ToString();
            Assert.Equal("Approved", mobile.UpdateCodeAuthManagerRes(authId, "Y"));
            Assert.Equal("Approved", mobile.UpdateCodeAuthManagerResInt(int.Parse(authId), "N"));
            Assert.Equal("", mobile.UpdateCodeAuthManagerRes("0", "Y"));
            DataRow unblock = mobile.GetUnblockCodeAuthorizationManagerInfo("I" + tag).Rows[0];
            Assert.Equal("U", unblock["OprType"]);
            Assert.Equal("Rejected", mobile.UpdateCodeAuthManagerResInt(Convert.ToInt32(unblock["AuthId"]), "N"));
            Assert.Equal(101, mobile.GetCodeAuthorizationManagerInfo("nobody" + tag).Rows[0]["Result"]);
            Assert.Equal(128, mobile.GetCodeAuthorizationManagerInfo("I" + tag, "NoSuchLock").Rows[0]["Result"]);

            int old = NewRow("INSERT INTO codeapprovalmessages (KeyId, ServiceType, RequestTime) VALUES (1, @p0, NOW() - INTERVAL 1 HOUR)", service);
            NewRow("INSERT INTO codeapprovalmessages (KeyId, ServiceType) VALUES (1, @p0)", service);
            Assert.Equal("1", mobile.UpdateManagerNotRespondCodeRequest(service));
            Assert.Equal("NoResponse,Pending", Sql("SELECT GROUP_CONCAT(Status ORDER BY ID) FROM codeapprovalmessages WHERE ServiceType = @p0", service));
        }

        // The SME app's BLE locks: the keys it may keep for a site, what it did at a lock, a free
        // lock put on a site's asset and taken off again, its requests logged.
        [Fact]
        public void BleLocksOfTheSmeApp()
        {
            int user = NewKeyUser(tag), site = NewSite(0), key = NewKey(user, "SN" + tag, "pin1");
            NewRight(key, site);
            int cab = NewAssetLock(site, "Cab" + tag), ticket = NewRow("INSERT INTO DormeniaX_Tickets (TicketNumber) VALUES (@p0)", "T" + tag);
            var ble = new Dormenia.Common.Entities.BLELockGroup { IMEI = "I" + tag, LockGroupID = site, PinCode = "pin1", Mode = 1 };
            DataSet loaded = mobile.BLELockKeysINSUPDLoad(ble);
            Assert.Equal(1, loaded.Tables[0].Rows[0]["Result"]);
            Assert.Equal(Sql("SELECT systemCode FROM locks WHERE id = @p0", cab), loaded.Tables[1].Rows.Cast<DataRow>().Single()["SystemCode"]);
            ble.Mode = 2;
            ble.LockId = cab;
            ble.Operation = "O";
            ble.TicketId = ticket;
            ble.Power = "80";
            ble.Latitude = "48.8566";
            ble.Longitude = "2.3522";
            Assert.Equal(1, mobile.BLELockKeysINSUPDLoad(ble).Tables[0].Rows[0]["Result"]);
            Assert.Equal("OPENED Cab" + tag + " T" + tag + " 48.8566 80", Sql("SELECT CONCAT_WS(' ', c.Description, c.AssetTypeName, c.TicketNumber, c.Latitude, l.powerStatus) " +
                "FROM cgscoderequestlogs c JOIN locks l ON l.id = c.LockId WHERE c.LockId = @p0", cab));
            ble.PinCode = "pin2";
            Assert.Equal(100, mobile.BLELockKeysINSUPDLoad(ble).Tables[0].Rows[0]["Result"]);

            int free = NewRow("INSERT INTO locks (name, lockGroupId, systemName, systemCode) VALUES (@p0, 0, RANDOM_BYTES(3), RANDOM_BYTES(16))", "F" + tag);
            DataSet list = mobile.FreeLockList("I" + tag);
            Assert.Contains(list.Tables[1].Rows.Cast<DataRow>(), r => r["LockId"].Equals(free));
            Assert.Equal(133, mobile.LockAssigndal("I" + tag, "S" + tag, "NoSuchType", "F" + tag, "pin1").Tables[0].Rows[0]["Result"]);
            Assert.Equal(1, mobile.LockAssigndal("I" + tag, "S" + tag, "Cab" + tag, "F" + tag, "pin1").Tables[0].Rows[0]["Result"]);
            Assert.Equal(128, mobile.LockAssigndal("I" + tag, "S" + tag, "Cab" + tag, "F" + tag, "pin1").Tables[0].Rows[0]["Result"]);
            Assert.Equal(site, Sql("SELECT lockGroupId FROM locks WHERE id = @p0", free));
            Assert.Equal(1, mobile.LockUnassigndal("I" + tag, "S" + tag, "Cab" + tag, "F" + tag, "pin1").Tables[0].Rows[0]["Result"]);
            Assert.Contains(mobile.FreeLockList("I" + tag).Tables[1].Rows.Cast<DataRow>(), r => r["LockId"].Equals(free));
            Assert.Equal(101, mobile.FreeLockList("nobody" + tag).Tables[0].Rows[0]["Result"]);

            object logId = mobile.WriteLogiAMS("I" + tag, "S" + tag, 116, 5).Tables[0].Rows[0]["LogId"];
            Assert.Equal(key + " " + site + " 116 5", Sql("SELECT CONCAT_WS(' ', KeyId, LockGroupId, ErrorIndex, ServiceType) FROM cgscoderequestlogs WHERE LogId = @p0", logId));
        }

        // A one-time password sent to the phone's user is right once, and only the last one sent.
        [Fact]
        public void OneTimePasswords()
        {
            string imei = "I" + tag, mail = tag + "@example.com";
            Sql("INSERT INTO iams_MobileAppOtps (IMEI, EmailId, Otp, CreatedTime) VALUES (@p0, @p1, '1111', NOW() - INTERVAL 1 MINUTE)", imei, mail);
            Sql("INSERT INTO iams_MobileAppOtps (IMEI, EmailId, Otp) VALUES (@p0, @p1, '2222')", imei, mail);
            Func<string, object> validate = otp => mobile.ValidateOTP(imei, mail, otp).Tables[0].Rows[0]["Result"];
            Assert.Equal(0, validate("1111"));
            Assert.Equal(1, validate("2222"));
            Assert.Equal(0, validate("2222"));
        }

        // A photo is announced, then sent onto the announced row; one never announced gets its own.
        [Fact]
        public void ActionPhotos()
        {
            string user = "U" + tag, at = "2024-03-07 10:37:00";
            string id = mobile.PreImageProcessing(user, "S1", "A1", "open", "O", at, 7, at, "L1");
            Assert.Equal(id, mobile.PostImageProcessing(user, "S1", "A1", "open", "O", at, new byte[] { 1, 2, 3 }, 7, at, "L1"));
            Assert.Equal(new byte[] { 1, 2, 3 }, Sql("SELECT Photo FROM iAMSSME_ImageDetails WHERE ID = @p0", id));
            string other = mobile.PostImageProcessing(user, "S1", "A1", "close", "C", at, new byte[] { 4 }, 7, at, "L1");
            Assert.NotEqual(id, other);
            Assert.Equal("L1 close", Sql("SELECT CONCAT(LockId, ' ', Action) FROM iAMSSME_ImageDetails WHERE ID = @p0 AND Photo IS NOT NULL", other));
        }

        // A client's checklist: its items with the user's answers, an answer stored and replaced, an
        // item of another client refused.
        [Fact]
        public void Checklists()
        {
            int client = new Random().Next(100000, 2000000000);
            int list = NewRow("INSERT INTO iAMS_Checklists (ClientId, ChecklistName) VALUES (@p0, 'Before opening')", client);
            int item1 = NewRow("INSERT INTO iAMS_ChecklistItems (ChecklistId, ItemText, ItemOrder) VALUES (@p0, 'Door intact?', 1)", list);
            int item2 = NewRow("INSERT INTO iAMS_ChecklistItems (ChecklistId, ItemText, ItemOrder) VALUES (@p0, 'Alarm off?', 2)", list);
            var answer = new Dormenia.Common.Entities.ChecklistTemplate.ChecklistTemplateParam { Clientid = client, Userid = 5, IMEI = "I" + tag, Checklistid = list, CheckListItemId = item2, Answer = "no", Mode = 2 };
            Assert.Equal(1, Convert.ToInt32(mobile.ChecklistINSUPDLoad(answer).Tables[0].Rows[0]["Result"]));
            answer.Answer = "yes";
            mobile.ChecklistINSUPDLoad(answer);
            answer.Mode = 1;
            DataTable items = mobile.ChecklistINSUPDLoad(answer).Tables[0];
            Assert.Equal(new object[] { item1, DBNull.Value, item2, "yes" }, items.Rows.Cast<DataRow>().SelectMany(r => new[] { r["ChecklistItemId"], r["Answer"] }));
            answer.Clientid = client + 1;
            answer.Mode = 2;
            Assert.Equal(0, Convert.ToInt32(mobile.ChecklistINSUPDLoad(answer).Tables[0].Rows[0]["Result"]));
        }

        // The calls whose procedures are 104_cyvanex.sql's (the code engine's, the logs', the manager
        // replies'): they run once that file is loaded.
        [Fact]
        public void CallsOnTheCodeEngineProcedures()
        {
            string phone = new Random().Next(10000000, 99999999).ToString(), imei = "I" + tag;
            int user = NewKeyUser(phone), site = NewSite(0), key = NewKey(user, "SN" + tag, "pin1");
            NewRight(key, site);
            int gate = NewRow("INSERT INTO locks (name, lockGroupId, assetTypeId, systemName, systemCode) VALUES ('Gate', @p0, 1, RANDOM_BYTES(3), RANDOM_BYTES(16))", site), cab = NewAssetLock(site, "Cab" + tag);
            Func<SqlDataReader, IEnumerable<object>> lockIds = reader => Read(reader).Rows.Cast<DataRow>().Select(r => r["lockId"]);
            Assert.Equal(new object[] { gate }, lockIds(mobile.GetPlusLockBySiteId(new SqlConnection(cs), key, "S" + tag)));
            Assert.Equal(new object[] { gate, cab }, lockIds(mobile.GetPlusLockByLockGroupId(new SqlConnection(cs), key, site)));
            Assert.Equal(cab, mobile.GetSpecifyPlusLockInfo("LCab" + tag).Rows[0]["lockId"]);
            Assert.Equal(key, keys.GetCGSPlusKeyIdByMobile("+33" + phone));

            int error = 0;
            string lastSite = null;
            Assert.False(keys.CheckCGSPlusRequestValidCheckIn(key, imei, site, "CI", ref error, ref lastSite));
            Assert.Equal(501, error);
            Sql("INSERT INTO cgscoderequestlogs (KeyId, LockGroupId, OperationType, Description, ErrorIndex, MobileNumber) VALUES (@p0, @p1, 'O', 'OPEN', 1, @p2)", key, site, imei);
            DataRow last = Read(mobile.GetLastRequestSiteByImei(new SqlConnection(cs), imei)).Rows[0];
            Assert.Equal(new object[] { "O", "OPEN", "S" + tag }, new[] { last["OperationType"], last["Description"], last["SiteId"] });

            int log = NewRow("INSERT INTO userkeylogs (keySystemName, lockSystemName, logDate, accessResult) SELECT k.systemName, HEX(l.systemName), " +
                "'2024/03/07 10:37:00', '1' FROM `keys` k, locks l WHERE k.id = @p0 AND l.id = @p1", key, cab);
            DataRow access = Read(keys.GetUserAccessLogsInIds(new SqlConnection(cs), new List<SqlParameter> { new SqlParameter("@ID", log - 1) })).Rows[0];
            Assert.Equal(new object[] { log, "LCab" + tag, "S" + tag }, new[] { access["id"], access["lockName"], access["siteInfo"] });

            Sql("INSERT INTO codeapprovalmessages (KeyId, ServiceType, Status, MgrResponse) VALUES (@p0, @p1, 'Approved', 'Y')", key, tag);
            Assert.Equal("Y", keys.getMgrResponseMsg(tag, cs).Rows.Cast<DataRow>().Single()["MgrResponse"]);
            Assert.Empty(keys.getMgrResponseMsg(tag, cs).Rows);
        }
    }
}
