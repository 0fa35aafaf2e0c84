using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using CyvaNex.BusinessHandlers.Common;
using CyvaNex.BusinessHandlers.Entities;
using CyvaNex.BusinessHandlers.Enumerators;
using CyvaNex.BusinessHandlers.Managers;
using Xunit;
using static BackEnd.Tests.Db;

namespace BackEnd.Tests
{
    // CyvaNex's one-time code requests by phone, SMS and key serial number, manager approval, the SMS
    // reply (through the SMS gateway's stand-in, scripts/cyvanex.sh), the request and access logs and
    // the cloud server registration, from their 004 calls as a host (web API, SMS gateway) makes them.
    public class CyvaNexCodeTests
    {
        const string Pin = "4711";
        readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 8);

        static int NewRow(string sql, params object[] values)
        {
            return Convert.ToInt32(Sql(sql + "; SELECT LAST_INSERT_ID()", values));
        }

        static byte[] Bytes(int n)
        {
            return Guid.NewGuid().ToByteArray().Take(n).ToArray();
        }

        /// <summary>A phone number whose last eight digits no other test's holder has.</summary>
        static string NewPhone()
        {
            return "+4479" + (10000000 + (uint)Guid.NewGuid().GetHashCode() % 90000000);
        }

        /// <summary>A site (lock group in use) with a front gate lock; returns the lock group id.</summary>
        int NewSite(string siteId)
        {
            int group = NewRow("INSERT INTO lockgroups (name, siteId, statusId, systemName, systemCode) VALUES (@p0, @p0, 2, @p1, @p2)",
                siteId, Bytes(3), Bytes(16));
            NewLock(group, 1, "FG " + siteId);
            return group;
        }

        int NewLock(int group, int assetType, string name)
        {
            return NewRow("INSERT INTO locks (name, lockNumber, serialNumber, lockGroupId, assetTypeId, systemName, systemCode) " +
                "VALUES (@p0, @p0, @p0, @p1, @p2, @p3, @p4)", name, group, assetType, Bytes(3), Bytes(16));
        }

        /// <summary>An active key holder with this phone and an initialized key with this firmware.</summary>
        int NewHolder(string phone, string firmware, string userType = "A")
        {
            int user = NewRow("INSERT INTO KeyUsers (fnameLang1, lnameLang1, Telephone, UserType, MgrPhone) VALUES (@p0, 'Lee', @p1, @p2, @p3)",
                "Ann" + tag, phone, userType, "+4470" + phone.Substring(phone.Length - 8));
            int key = NewRow("INSERT INTO `keys` (name, serialNumber, firmwareVersion, operationStatus, PIN, systemName, systemCode) " +
                "VALUES (@p0, @p0, @p1, 'init_Completed', @p2, @p3, @p4)", "K" + tag + phone.Substring(phone.Length - 4), firmware,
                AesHelper.AesEncrypt(Pin), Bytes(5), Bytes(16));
            Sql("INSERT INTO Keyuser_Keys (KeyId, KeyUserId) VALUES (@p0, @p1)", key, user);
            return key;
        }

        static void Right(int key, int group)
        {
            Sql("INSERT INTO accessrights (keyId, lockGroupId, scheduleType, startDateTime) VALUES (@p0, @p1, 'permenent', NOW() - INTERVAL 1 DAY)", key, group);
        }

        /// <summary>The engine's code for the site's lock in the window of now, as the reply shows it.</summary>
        static string SiteCode(int keyId, string siteId, int lockId)
        {
            var lockRow = new LockIdentity { LockId = lockId, AssetTypeName = "Front Gate",
                SystemName = (byte[])Sql("SELECT systemName FROM locks WHERE id = @p0", lockId),
                SystemCode = (byte[])Sql("SELECT systemCode FROM locks WHERE id = @p0", lockId) };
            string code = CgsCodeMgr.GetReales3CgsCodeAndLeftTimeForApp(keyId, siteId, "O", new List<LockIdentity> { lockRow }, "English", EnumCodeType._10M).CGSCode;
            return "'" + code.Insert(5, " ") + "'(Front Gate)";
        }

        static int FrontGate(int group)
        {
            return Convert.ToInt32(Sql("SELECT MIN(id) FROM locks WHERE lockGroupId = @p0", group));
        }

        [Fact]
        public void CgsPlusCodeBySmsIsTheEngineCodeOfTheSitesLocksAndIsLogged()
        {
            string phone = NewPhone(), site = "S" + tag;
            int group = NewSite(site), key = NewHolder(phone, "CGP1.0");
            Right(key, group);

            KeyValuePair<string, string> reply = CgsCodeInvokingMgr.GetCgsPlusCodeByPhone(phone.Substring(3), "O", site, Pin);
            Assert.Equal(phone, reply.Key);
            Assert.Contains(SiteCode(key, site, FrontGate(group)), reply.Value);
            Assert.StartsWith("10-minute code to open site " + site + ": ", reply.Value);

            // the same through the Calnorio call, to close the site
            RequestCGSPlusCodeResult result = new CyvaNexManager().GetCgsPlusCodeByPhone(phone, EnumCodeType._10M, "C", site, Pin);
            Assert.Equal(EnumRequestResult.RequestSuccess, result.Result);
            Assert.Equal(key, result.Requester.KeyInfo.ID);
            Assert.Equal("C", result.CodeInfo.Operation);
            Assert.Contains("'" + result.CodeInfo.CGSCode.Insert(5, " ") + "'(Front Gate)", SiteCode(key, site, FrontGate(group)));

            Assert.Equal("O1OPEN,C1CLOSE", Sql("SELECT GROUP_CONCAT(CONCAT(OperationType, ErrorIndex, Description) ORDER BY LogId) " +
                "FROM cgscoderequestlogs WHERE KeyId = @p0", key));
            string imei = "", op = "", desc = "";
            int status = 0;
            new CgsMobileMgr().GetLastRequestSiteByImei(phone, ref imei, ref op, ref desc, ref status);
            Assert.Equal(new object[] { phone, "C", "CLOSE", 1 }, new object[] { imei, op, desc, status });
        }
            [Fact]
        public void RefusedCodeRequestsGetTheCodesOwnTextsAndAreLogged()
        {
            string phone = NewPhone(), site = "S" + tag, other = "T" + tag;
            int group = NewSite(site), otherGroup = NewSite(other), key = NewHolder(phone, "CGP1.0");
            Right(key, otherGroup);
            Func<string, string, string, string> sms = (op, at, pin) => CgsCodeInvokingMgr.GetCgsPlusCodeByPhone(phone, op, at, pin).Value;

            Assert.Equal(new KeyValuePair<string, string>("-10000", ""), CgsCodeInvokingMgr.GetCgsPlusCodeByPhone(NewPhone(), "O", site, Pin));
            Assert.Equal("Please send your PIN with the request.", sms("O", site, ""));
            Assert.Equal("The PIN is not correct.", sms("O", site, "0000"));
            Assert.Equal("The site does not exist.", sms("O", "X" + tag, Pin));
            Assert.Equal("You have no access right to this site at this time.", sms("O", site, Pin));
            Assert.Equal("This close request is not valid.", sms("C", other, Pin));
            Assert.StartsWith("10-minute code to open site " + other, sms("O", other, Pin));
            Right(key, group);
            Assert.Equal("Site " + other + " has not been closed yet. Finish closing it first.", sms("O", site, Pin));
            Assert.StartsWith("10-minute code to close site " + other, sms("C", other, Pin));
            Assert.Equal(other + " has already been closed.", sms("C", other, Pin));
            Sql("UPDATE lockgroups SET statusId = 3 WHERE id = @p0", group);
            Assert.Equal("The site does not exist.", sms("O", site, Pin));
            Sql("UPDATE `keys` SET keyStatus = 'Deleted' WHERE id = @p0; INSERT INTO blacklistedKeys (keyid) VALUES (@p0)", key);
            Assert.Equal("Your key is blacklisted.", sms("O", other, Pin));

            var manager = new CyvaNexManager();
            Assert.Null(manager.GetCgsPlusCodeByPhone(NewPhone(), EnumCodeType._10M, "O", other, Pin));
            Assert.Equal(EnumRequestResult.WrongRequestFormat, manager.GetCgsPlusCodeByPhone(phone, EnumCodeType._10M, "X", other, Pin).Result);
            Assert.Equal(EnumRequestResult.BlacklistedKey, manager.GetCgsPlusCodeByPhone(phone, EnumCodeType._10M, "O", other, Pin).Result);

            Assert.Equal("95,100,116,119,118,1,113,1,120,116,103", Sql("SELECT GROUP_CONCAT(ErrorIndex ORDER BY LogId) FROM cgscoderequestlogs WHERE KeyId = @p0", key));
        }

        [Fact]
        public void TheRightsDatesAndDailySlotsDecideAnOpening()
        {
            string phone = NewPhone(), site = "S" + tag;
            int group = NewSite(site), key = NewHolder(phone, "CGP1.0");
            Func<string> open = () => CgsCodeInvokingMgr.GetCgsPlusCodeByPhone(phone, "O", site, Pin).Value;
            Sql("INSERT INTO accessrights (keyId, lockGroupId, scheduleType, startDateTime, endDateTime) " +
                "VALUES (@p0, @p1, 'temporary', NOW() - INTERVAL 2 DAY, NOW() - INTERVAL 1 DAY)", key, group);
            Assert.Equal("You have no access right to this site at this time.", open());

            int weekly = NewRow("INSERT INTO accessrights (keyId, lockGroupId, scheduleType, startDateTime) VALUES (@p0, @p1, 'weekly', NOW() - INTERVAL 1 DAY)", key, group);
            string elsewhen = DateTime.Now.Hour < 12 ? "13:00" : "01:00";
            Sql("INSERT INTO accessrightslots (accessRightId, dailyType, startTime, endTime) VALUES (@p0, 1, @p1, @p1)", weekly, elsewhen);
            Assert.Equal("You have no access right to this site at this time.", open());
            Sql("INSERT INTO accessrightslots (accessRightId, dailyType, startTime, endTime) VALUES (@p0, 1, '00:00', '24:00')", weekly);
            Assert.StartsWith("10-minute code to open site " + site, open());
        }

        [Fact]
        public void OthersCheckInAndOutWhileAKeyHasTheSiteOpen()
        {
            string opener = NewPhone(), visitor = NewPhone(), site = "S" + tag;
            int group = NewSite(site);
            Right(NewHolder(opener, "CGP1.0"), group);
            Right(NewHolder(visitor, "CGP1.0"), group);
            Func<string, string, string> sms = (phone, op) => CgsCodeInvokingMgr.GetCgsPlusCodeByPhone(phone, op, site, Pin).Value;

            Assert.Equal("Site " + site + " is not open, so you cannot check in.", sms(visitor, "CI"));
            Assert.StartsWith("10-minute code to open site " + site, sms(opener, "O"));
            Assert.Equal("You have checked in at site " + site + ".", sms(visitor, "CI"));
            Assert.Equal("You opened site " + site + ". Please close it.", sms(opener, "CO"));
            Assert.Equal("You have checked out of site " + site + ".", sms(visitor, "CO"));
        }

        [Fact]
        public void AppAndGatewayServicesGetTheSiteCodeWhereThePhoneIs()
        {
            string phone = NewPhone(), site = "S" + tag, imei = "35" + tag;
            int group = NewSite(site), key = NewHolder(phone, "CGP1.0");
            Right(key, group);
            Sql("UPDATE lockgroups SET latitude = '51.5007', longitude = '-0.1246' WHERE id = @p0", group);

            var far = CGSCodeHelper.GetCgsPlusCodeBySiteIdForAndriod(key, "O", site, imei, 2.3522, 48.8566, EnumCodeType._10M);
            Assert.Equal(EnumRequestResult.IncorrectLocation, far.Key);
            Assert.Equal("You are not at a location where this key may be used.", far.Value.Description);
            var near = CGSCodeHelper.GetCgsPlusCodeBySiteIdForAndriod(key, "O", site, imei, -0.1247, 51.5008, EnumCodeType._10M);
            Assert.Equal(EnumRequestResult.RequestSuccess, near.Key);
            Assert.Equal("[{\"CGSCode\":\"" + near.Value.CGSCode + "\",\"AssetType\":\"Front Gate\"}]", near.Value.Description);
            Assert.Contains("'" + near.Value.CGSCode.Insert(5, " ") + "'", SiteCode(key, site, FrontGate(group)));
            string app = CgsCodeInvokingMgr.GetCgsPlusCodeByPhone(phone, "O", site, Pin, true).Value;
            Assert.Matches("^\\[.*\\];[0-9]{2}:[0-9]{2}:[0-9]{2}$", app);
            Assert.Equal(EnumRequestResult.RequestSuccess, CGSCodeHelper.GetCgsPlusCodeBySiteIdForInvendis(key, "C", site, phone, EnumCodeType._10M).Key);

            Assert.Equal("3:107,3:1,3:1,4:1", Sql("SELECT GROUP_CONCAT(CONCAT(ServiceType, ':', ErrorIndex) ORDER BY LogId) FROM cgscoderequestlogs WHERE KeyId = @p0", key));
            string lastImei = "", op = "", desc = "";
            int status = 0;
            new CgsMobileMgr().GetLastRequestSiteByImei(imei, ref lastImei, ref op, ref desc, ref status);
            Assert.Equal(new object[] { imei, "O", "OPEN", 1 }, new object[] { lastImei, op, desc, status });
        }

        [Fact]
        public void AssetCodesFollowTheStepsOfAVisit()
        {
            string phone = NewPhone(), site = "S" + tag, cabinet = "Cabinet" + tag;
            int group = NewSite(site), key = NewHolder(phone, "CGP1.0", "B");
            int type = NewRow("INSERT INTO assettypes (TypeName, ShortName, ParentId) VALUES (@p0, @p1, 1)", cabinet, "C" + tag);
            NewLock(group, type, "Cab " + site);
            Right(key, group);
            Func<string, string, string> sms = (op, asset) => CgsCodeInvokingMgr.GetCgsPlusCodeByPhone(phone, op, site, Pin, assetTypeName: asset).Value;

            Assert.Equal("Please open the Front Gate of site " + site + " first.", sms("O", cabinet));
            Assert.StartsWith("open site " + site + ". To open the Front Gate enter ", sms("O", ""));
            Assert.StartsWith("site " + site + ". To open the " + cabinet + " enter ", sms("O", "C" + tag));
            Assert.Equal("Before you close the Front Gate, please close the " + cabinet + ".", sms("C", "Front Gate"));
            Assert.StartsWith("site " + site + ". To close the " + cabinet + " enter ", sms("C", cabinet));
            Assert.StartsWith("close site " + site + ". To close the Front Gate enter ", sms("C", "Front Gate"));
            Assert.Equal(site + " has already been closed.", sms("C", "Front Gate"));
        }

        [Fact]
        public void CgsKeyCodeByPhoneIsItsKeypadCodeForTheWindow()
        {
            string phone = NewPhone(), plusPhone = NewPhone(), site = "S" + tag;
            int key = NewHolder(phone, "CG6.1"), group = NewSite(site), plusKey = NewHolder(plusPhone, "CGP1.0");
            var name = (byte[])Sql("SELECT systemName FROM `keys` WHERE id = @p0", key);
            var code = (byte[])Sql("SELECT systemCode FROM `keys` WHERE id = @p0", key);

            KeyValuePair<string, string> reply = CgsCodeInvokingMgr.GetCgsCodeByPhone(" " + phone, Pin, "8H");
            DateTime now = DateTime.Now;
            Assert.Equal(phone, reply.Key);
            Assert.StartsWith("8-hour code: " + CgsCodeMgr.GetReales2CgsCode(now.AddMinutes(2 - now.Minute % 5), name, code, EnumCodeType._8H, 6) + ", valid from ", reply.Value);
            Assert.Equal("The PIN is not correct.", CgsCodeInvokingMgr.GetCgsCodeByPhone(phone, "1111", "8H").Value);
            Assert.Equal(new KeyValuePair<string, string>("-10000", "The phone number 123 is not registered for a key."), CgsCodeInvokingMgr.GetCgsCodeByPhone("123", Pin, "8H"));
            Assert.Equal(new KeyValuePair<string, string>("-10000", "The phone number is empty."), CgsCodeInvokingMgr.GetCgsCodeByPhone(" ", Pin, "8H"));

            // a CGS+ key names the lock instead of a code type
            string plus = CgsCodeInvokingMgr.GetCgsCodeByPhone(plusPhone, Pin, "FG " + site).Value;
            Assert.StartsWith("10-minute code: " + SiteCode(plusKey, site, FrontGate(group)) + ", valid from ", plus);
            Assert.Equal("The code type or lock name is not valid.", CgsCodeInvokingMgr.GetCgsCodeByPhone(plusPhone, Pin, "nolock" + tag).Value);

            Assert.Equal("2:", Sql("SELECT GROUP_CONCAT(CONCAT(CodeType, ':', IFNULL(LockId, ''))) FROM cgscoderequestlogs WHERE KeyId = @p0", key));
            Assert.Equal("0:" + FrontGate(group), Sql("SELECT GROUP_CONCAT(CONCAT(CodeType, ':', IFNULL(LockId, ''))) FROM cgscoderequestlogs WHERE KeyId = @p0", plusKey));
        }

        [Fact]
        public void CodeByKeySerialNumberIsTheKeysCodeWhenThePinIsItsOwn()
        {
            int key = NewHolder(NewPhone(), "CGN4.2");
            string serial = (string)Sql("SELECT serialNumber FROM `keys` WHERE id = @p0", key);
            var name = (byte[])Sql("SELECT systemName FROM `keys` WHERE id = @p0", key);
            var code = (byte[])Sql("SELECT systemCode FROM `keys` WHERE id = @p0", key);
            var manager = new CyvaNexManager();

            RequestCGSCodeResultExt result = manager.RequestCGSCode((int)EnumCodeType._8H, serial, Pin);
            DateTime now = DateTime.Now;
            Assert.Equal(EnumRequestResult.RequestSuccess, result.RequestResult);
            Assert.Equal(CgsCodeMgr.GetReales2CgsCode(now.AddMinutes(2 - now.Minute % 5), name, code, EnumCodeType._8H, 4), result.CGSCode);
            Assert.Equal("Ann" + tag + " Lee", result.FirstName + " " + result.LastName);
            Assert.StartsWith("Your code is " + result.CGSCode + ", valid from ", result.Description);
            Assert.Matches("^00:0[0-5]:[0-5][0-9]$", result.RemainingTime);

            result = manager.RequestCGSCode((int)EnumCodeType._8H, serial, "1111");
            Assert.Equal(new object[] { EnumRequestResult.IncorrectPin, "The PIN is not correct.", "" }, new object[] { result.RequestResult, result.Description, result.CGSCode });
            Assert.Equal(EnumRequestResult.IncorrectKeySerialNumber, manager.RequestCGSCode((int)EnumCodeType._8H, "no" + tag, Pin).RequestResult);
            Assert.Equal("1,100", Sql("SELECT GROUP_CONCAT(ErrorIndex ORDER BY LogId) FROM cgscoderequestlogs WHERE KeySerialNumber = @p0", serial));
            Assert.Equal(108, Sql("SELECT ErrorIndex FROM cgscoderequestlogs WHERE KeySerialNumber = @p0", "no" + tag));
        }

        [Fact]
        public void UnblockCodesAndTheCodeTexts()
        {
            string phone = NewPhone();
            NewHolder(phone, "CGP1.0");
            string reply = CgsCodeInvokingMgr.GetCgsPlusCodeByPhone(phone, "U", "", Pin, codeType: EnumCodeType._Unblocked).Value;
            Assert.Matches("^Unblock code: '[1-6]{5} [1-6]{5}', valid from ", reply);

            var result = EnumRequestResult.ServerBusy;
            Assert.Equal("Site S2 has not been closed yet. Finish closing it first.", CgsCodeMsgMgr.GetErrorMessage("English", 113, "O", ref result, "S1", "S2"));
            Assert.Equal(EnumRequestResult.InvalidRequest, result);
            Assert.Equal("30-minute|10-hour|Unblock", string.Join("|", new[] { EnumCodeType._30M, EnumCodeType._10H, EnumCodeType._Unblocked }
                .Select(t => CgsCodeMsgMgr.GetCodeTypeMessage("English", t))));
            Assert.Equal("This code has expired.", CgsCodeMsgMgr.GetLeftTimeMessage(DateTime.Today, DateTime.Today));
            Assert.Equal("This code has expired.", CgsCodeMsgMgr.GetLeftTimeMessage(DateTime.Today, DateTime.Today.AddMinutes(-5)));
            Assert.Equal("", CgsCodeMsgMgr.GetLeftTimeMessage(DateTime.Today, DateTime.Today.AddHours(2)));
            Assert.Equal(3, CGScodeSupportClass.GetCgsCodeType(EnumCodeType._10M));
            Assert.Equal("1111111226", CGScodeSupportClass.DigitConverterExt(47));
        }

        [Fact]
        public void ManagerApprovalHoldsACodeRequestUntilTheManagerReplies()
        {
            string phone = NewPhone(), site = "S" + tag;
            int key = NewHolder(phone, "CGP1.0");
            string mgrPhone = (string)Sql("SELECT u.MgrPhone FROM KeyUsers u JOIN Keyuser_Keys k ON k.KeyUserId = u.ID WHERE k.KeyId = @p0", key);
            Action<string, string> setting = (name, value) =>
                Sql("INSERT INTO settings (clientId, name, value) VALUES (0, @p0, @p1) ON DUPLICATE KEY UPDATE value = @p1", name, value);
            var helper = new CGSCodeHelper();
            Func<DataRow[]> answered = () => helper.processMgrMessageQueue("2").Rows.Cast<DataRow>().Where(r => (int)r["KeyId"] == key).ToArray();
            bool notify = false;
            string mgr = "";
            try
            {
                setting("CodeAuthorizationFromMgr", "1");
                setting("OpenCodeAuthorizationFromMgr", "1");
                setting("CloseCodeAuthorizationFromMgr", "0");
                setting("CodeNotificationToMgr", "1");
                setting("Workflow", "A");
                Assert.False(CGSCodeHelper.ApprovalMsgToMgr(key, "O", site, "Front Gate", phone, "A", "2", ref notify, ref mgr));
                Assert.True(CGSCodeHelper.ApprovalMsgToMgr(key, "C", site, "Front Gate", phone, "A", "2", ref notify, ref mgr));
            }
            finally
            {
                setting("CodeAuthorizationFromMgr", "0");
            }
            Assert.True(notify);
            Assert.Equal(mgrPhone, mgr);
            Assert.StartsWith("Ann" + tag + " Lee asks for a code to Open site " + site + " at ",
                (string)Sql("SELECT Msg FROM codeapprovalmessages WHERE KeyId = @p0 AND Status = 'Pending'", key));
            Assert.Empty(answered());

            CGSCodeHelper.InsertUpdApprovalMsg("", 0, "", "", "", "", mgrPhone, "Reply", "2", "", response: "Yes");
            DataRow answer = answered().Single();
            Assert.Equal(new object[] { "Approved", phone, site, "Open" }, new[] { answer["Status"], answer["UserPhone"], answer["SiteId"], answer["OprType"] });
            Assert.Empty(answered());
            CGSCodeHelper.InsertUpdApprovalMsg("Ann", key, site, "Front Gate", "Close", phone, mgrPhone, "Insert", "2", "A");
            CGSCodeHelper.InsertUpdApprovalMsg("", key, site, "", "", "", mgrPhone, "Reply", "2", "", response: "no");
            Assert.Equal("Rejected", answered().Single()["Status"]);
            Assert.Equal("Open|Close|Check In|Check Out|", string.Join("|", new[] { "O", "C", "CI", "CO", "o" }.Select(CGSCodeHelper.operationtype)));
        }

        [Fact]
        public void TheSmsReplyGoesThroughTheGateway()
        {
            string records = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../run/cyvanex/SmsGateway.messages.txt"));
            string phone = NewPhone(), text = "Your code " + tag;
            CgsCodeInvokingMgr.SendResultToRequesterViaInfobip(phone, text);
            CgsCodeInvokingMgr.SendResultToRequesterViaInfobip("not-a-phone", text + "!");
            CgsCodeInvokingMgr.SendResultToRequesterViaInfobip("", text);
            string[] sent = File.ReadAllLines(records).Where(l => l.Contains(tag)).ToArray();
            Assert.Equal(2, sent.Length);
            Assert.EndsWith("\tstatus=0\tto=" + phone + "\tfrom=Dormenia\ttype=longSMS\ttext=" + text, sent[0]);
            Assert.Contains("\tstatus=2\tto=not-a-phone\t", sent[1]);
        }

        [Fact]
        public void RequestSiteAndAccessLogsShowWhatWasRequestedAndOpened()
        {
            string phone = NewPhone(), site = "S" + tag;
            int group = NewSite(site), key = NewHolder(phone, "CGP1.0"), gate = FrontGate(group);
            Right(key, group);
            CgsCodeInvokingMgr.GetCgsPlusCodeByPhone(phone, "O", site, Pin);
            CgsCodeInvokingMgr.GetCgsPlusCodeByPhone(phone, "C", site, "0000");
            string closed = CgsCodeInvokingMgr.GetCgsPlusCodeByPhone(phone, "C", site, Pin).Value;
            var manager = new CyvaNexManager();

            List<CgsCodeRequestLog> logs = manager.GetCgsCodeRequestLogs("Ann" + tag, "Lee", "", "");
            Assert.Equal("C:1:" + site + ":FG " + site, string.Join(",", logs.Take(1).Select(l => l.OperationType + ":" + l.ErrorIndex + ":" + l.SiteId + ":" + l.LockSerialNumber)));
            Assert.Equal("C:100,O:1", string.Join(",", logs.Skip(1).Select(l => l.OperationType + ":" + l.ErrorIndex)));
            Assert.Empty(manager.GetCgsCodeRequestLogs("Ann" + tag, "", "2000-01-01", "2000-12-31"));
            Assert.Equal(closed.Trim(), manager.GetCgsCodeRequestLogsInIDs(logs[1].LogId).Single().ErrorDescription);

            SiteRequestLog visit = manager.GetSiteRequestLogs("Ann" + tag, "", "", "", 5).Single();
            Assert.Equal(new[] { site, phone, "K" + tag + phone.Substring(phone.Length - 4) }, new[] { visit.SiteId, visit.FieldEngineerMobile, visit.KeySerialNumber });
            Assert.NotEqual("", visit.ExitTime);
            Assert.Contains(manager.GetAllActivedKeyUsers(), u => u.FirstName == "Ann" + tag);
            Assert.Contains(manager.GetAllActivedCGSKeyUsers(), u => u.FirstName == "Ann" + tag);

            // accesses the encoder downloaded from the key
            var keyName = (byte[])Sql("SELECT systemName FROM `keys` WHERE id = @p0", key);
            string lockName = Hex((byte[])Sql("SELECT systemName FROM locks WHERE id = @p0", gate));
            int first = NewRow("INSERT INTO userkeylogs (keySystemName, lockSystemName, logDate, accessResult, leftCount) VALUES (@p0, @p1, '2024/03/15 09:30:00', '1', '5')", keyName, lockName);
            NewRow("INSERT INTO userkeylogs (keySystemName, lockSystemName, logDate, accessResult, leftCount) VALUES (@p0, @p1, '2024/03/16 10:00:00', '3', '4')", keyName, lockName);
            RequestLogResult access = manager.GetKeyUserAccessLogs("Ann" + tag, "Lee", "2024-03-01", "2024-03-31");
            Assert.Equal("success", access.Message);
            Assert.Equal(new[] { "2024-03-16 10:00:00 Access denied: wrong time", "2024-03-15 09:30:00 Access granted" },
                access.Logs.Select(l => l.AccessDateTime + " " + l.AccessResultDescription));
            Assert.Equal(new[] { "Ann" + tag, "Lee", "FG " + site, site }, new[] { access.Logs[0].FirstName, access.Logs[0].LastName, access.Logs[0].LockName, access.Logs[0].LockGroupName });
            KeyUserAccessLog after = manager.GetUserAccessLogs(first - 1).First();
            Assert.Equal(new object[] { first, "FG " + site, "2024-03-15 09:30", EnumKeyAccessResult.AccessGranted },
                new object[] { after.ID, after.LockName, after.AccessDateTime, after.AccessResult });
        }

        [Fact]
        public void MoreThanTenThousandAccessLogsGiveTheLimitMessage()
        {
            int key = NewHolder(NewPhone(), "CGP1.0");
            var keyName = (byte[])Sql("SELECT systemName FROM `keys` WHERE id = @p0", key);
            Sql("INSERT INTO userkeylogs (keySystemName, lockSystemName, logDate, accessResult, leftCount) " +
                "SELECT @p0, '000000', '2024/03/15 09:30:00', '1', '5' FROM seq_1_to_10001", keyName);
            try
            {
                RequestLogResult access = new CyvaNexManager().GetKeyUserAccessLogs("Ann" + tag, "", "", "");
                Assert.Equal("The request records exceed to 10000 records, please repeat to choose the filter condition.", access.Message);
                Assert.Null(access.Logs);
            }
            finally
            {
                Sql("DELETE FROM userkeylogs WHERE keySystemName = @p0", keyName);
            }
        }

        [Fact]
        public void CloudServerRegistrationIsStoredAndRemoved()
        {
            string token = "unchanged";
            Assert.True(CgsCloudSettingMgr.AddServer("old-" + tag, "t0"));
            Assert.True(CgsCloudSettingMgr.AddServer("srv-" + tag, "token-" + tag));
            Assert.Equal("srv-" + tag, CgsCloudSettingMgr.GetCloudServerId());
            Assert.Equal("srv-" + tag, CgsCloudSettingMgr.GetServerIdAndToken(ref token));
            Assert.Equal("token-" + tag, token);

            Assert.True(CgsCloudSettingMgr.RemoveServer("srv-" + tag));
            Assert.Equal("", CgsCloudSettingMgr.GetCloudServerId());
            token = "unchanged";
            Assert.Equal("", CgsCloudSettingMgr.GetServerIdAndToken(ref token));
            Assert.Equal("unchanged", token);
        }
    }
}
