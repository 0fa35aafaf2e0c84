using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Xml;
using Dormenia.Common;
using Dormenia.Common.Entities;
using Dormenia.Common.Enums;
using Dormenia.DataAccess;
using Xunit;
using static BackEnd.Tests.Db;

namespace BackEnd.Tests
{
    /// <summary>
    /// The reports and logs through CommandsManager (direct path), on rows the tests make through
    /// the calls that write them: keys, locks and transfer keys through their CommandsManager calls,
    /// the logs as the encoder uploads them (through GarvaRix). Each test has a department of its own.
    /// </summary>
    public class ReportsTests
    {
        const string Cs = Hosts.ConnectString;
        readonly CommandsManager cm = new CommandsManager();
        readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
        readonly int dept, account;

        public ReportsTests()
        {
            servicesettings.WCFServiceIP = Hosts.GarvaRixBase;
            dept = Insert("insert into departments (nameLang1) values (@p0)", "D" + tag);
            cm.InsertNewAccount(Cs, 0, "", new Account { Login = "r" + tag, Password = "x", DepartmentID = dept, FnameLang1 = "Eve", LnameLang1 = tag, JobTitleLang1 = "Clerk" });
            account = Convert.ToInt32(Sql("select ID from accounts where loginName = @p0", "r" + tag));
        }

        static int Insert(string sql, params object[] values)
        {
            return Convert.ToInt32(Sql(sql + "; select last_insert_id()", values));
        }

        static SqlXml Xml(string text)
        {
            return new SqlXml(XmlReader.Create(new StringReader(text)));
        }

        // a key of a new key user of the department, initialized at the encoder
        int NewKey(string first, out byte[] name, string vendor = "V")
        {
            int id = 0;
            byte[] code = null;
            string ids = "";
            name = null;
            cm.InsertNewKey(Cs, new UserKey { AccountID = account, SessionID = "s", NameLang1 = "K" + first + tag, UserKeySerialNumber = "SN" + first + tag, VendorName = vendor,
                KeyUser = new KeyUser { AccountID = account, SessionID = "s", FnameLang1 = first, LnameLang1 = tag, DepartID = dept, MgrName = "Boss" } }, ref id, ref name, ref code, ref ids);
            cm.UpdateKeyStatus(Cs, name, 1, 1);
            return id;
        }

        // a site of the department with a lock on its door, of an asset type of the test's own
        int NewLock(out byte[] name)
        {
            int type = Insert("insert into assettypes (TypeName) values (@p0)", "Pump" + tag);
            int output = -1;
            var rows = new List<KeyValuePair<int, KeyValuePair<byte[], byte[]>>>();
            cm.InsertNewLockGroup(Cs, account, "s", Xml("<LockGroups><LockGroup rowid=\"1\" namelang1=\"Site" + tag + "\" deptid=\"" + dept + "\" SiteId=\"S" + tag + "\" /></LockGroups>"), ref output, ref rows);
            int site = cm.GetLockGroupsInDepartment(Cs, dept).Single().ID;
            cm.InsertNewLocks(Cs, "<Locks><Lock rowid=\"1\" lockgroupid=\"" + site + "\" namelang1=\"Door" + tag + "\" assetTypeId=\"" + type + "\" /></Locks>", account, "s", ref output, ref rows);
            Lock made = cm.GetLocksInLockGroup(Cs, site).Single();
            name = made.SystemName;
            cm.UpdateLocksStatus(Cs, "<Locks><Lock SystemName=\"" + Hex(name) + "\" /></Locks>", true);
            return made.ID;
        }

        string Door { get { return "Door" + tag + " (Pump" + tag + ")"; } }

        static AccessRights Rights(EnumScheduleType type, int lockId, string end)
        {
            return new AccessRights { new AccessRight { ScheduleType = type, LockID = lockId, EntityStatus = EnumEntityStatus.Added, StartDate = "2024-03-01 08:00", EndDate = end } };
        }

        // what a user key recorded, uploaded as the encoder does (date, lock, access result + 1)
        void UploadKeyLogs(byte[] key, params string[] logs)
        {
            cm.UpdateUserKeyAccessLogs("", key, 1, 1, "<ArrayOfUserKeyLog>" + string.Concat(logs.Select(l => l.Split(' '))
                .Select(l => "<UserKeyLog LogDate=\"" + l[0] + " " + l[1] + "\" LockSysName=\"" + l[2] + "\" AccessResult=\"" + l[3] + "\" LeftCount=\"5\"/>")) + "</ArrayOfUserKeyLog>");
        }

        [Fact]
        public void UsersLocksAndWhatWasDeletedOrBarred()
        {
            byte[] keyName, lockName;
            int key = NewKey("Ann", out keyName);
            ListOfUsers user = cm.GetListOfUsersByCondition(Cs, account, "s", dept, "", "").Single();
            Assert.Equal(new[] { "Ann," + tag, "SNAnn" + tag, "D" + tag, "V", "Boss" }, new[] { user.UserName1, user.SerialNumber, user.DeptName1, user.VendorName, user.KeyMgrName });
            Assert.Empty(cm.GetListOfUsersByCondition(Cs, account, "s", dept, "2000-01-01", "2000-12-31", "+08:00"));

            int lockId = NewLock(out lockName);
            ListOfLocks listed = cm.GeListOfLocksByCondition(Cs, account, "s", dept, "", "").Single();
            Assert.Equal(new[] { Door, "S" + tag, "Site" + tag, "D" + tag }, new[] { listed.NameLang1, listed.SiteId, listed.LockgroupName1, listed.DepartmentName1 });
            ListOfLocksInSites site = cm.GetListOfLocksInSites(Cs, account, "s", dept).Single();
            Assert.Equal(new object[] { "Site" + tag, 1 }, new object[] { site.SiteName, site.LockCount });

            // a lock on its door deleted by the account
            cm.DeleteLock(Cs, account, "s", lockId);
            Assert.Empty(cm.GeListOfLocksByCondition(Cs, account, "s", dept, "", ""));
            ListOfDeletedLocks deleted = cm.GetListOfDeletedLocksByCondition(Cs, account, "s", dept, "", "").Single();
            Assert.Equal(new[] { Door, "Eve," + tag, "S" + tag }, new[] { deleted.NameLang1, deleted.AcctNameLang1, deleted.SiteId });
            Assert.Empty(cm.GetListOfDeletedLocksByCondition(Cs, account, "s", dept, "2000-01-01", "2000-12-31"));

            // A key lost is barred from the locks of its rights. The rows of the deleted and the
            // barred keys name their reason through Messages (WPF): under Mono these reports stop
            // at their first row, as GetBlacklistedLocksKeysData does.
            string ids = "";
            cm.InsertNewAccessRight(Cs, account, "s", SerializationHelper.Serialize(Rights(EnumScheduleType.Permanent, lockId, "0")), key, ref ids);
            Assert.Empty(cm.GetListOfDeletedUserKeysByCondition(Cs, account, "s", dept, "", ""));
            Assert.Empty(cm.GetListOfBlacklistedUserKeys(Cs, account, "s", dept, "", ""));
            cm.BlacklistKeyBySmsGateway(Cs, account, "s", key);
            Assert.Empty(cm.GetListOfUsersByCondition(Cs, account, "s", dept, "", ""));
            Assert.Empty(cm.GetListOfDeletedUserKeysByCondition(Cs, account, "s", dept, "2000-01-01", "2000-12-31"));
            Assert.Throws<FileNotFoundException>(() => cm.GetListOfDeletedUserKeysByCondition(Cs, account, "s", dept, "", ""));
            Assert.Throws<FileNotFoundException>(() => cm.GetListOfBlacklistedUserKeys(Cs, account, "s", dept, "", ""));
            Assert.Throws<FileNotFoundException>(() => cm.GetBlacklistedLocksKeysData(Cs, dept, EnumSystemStatus.PendingBlacklistLocks));
            // another department sees none of this department's barred locks
            int otherDept = Insert("insert into departments (nameLang1) values (@p0)", "E" + tag);
            Assert.Empty(cm.GetBlacklistedLocksKeysData(Cs, otherDept, EnumSystemStatus.PendingBlacklistLocks));
        }

        [Fact]
        public void AccessLogsOfKeysAndLocks()
        {
            byte[] keyName, lockName;
            NewKey("Bob", out keyName);
            NewLock(out lockName);
            string door = Hex(lockName);
            UploadKeyLogs(keyName, "2024/03/15 09:30:00 " + door + " 1", "2024/03/15 09:40:00 " + door + " 2",
                "2024/03/15 09:50:00 FFFFFE 1", "2024/03/15 10:00:00 000000 3");

            var keyLogs = cm.GetListOfAccessLogsOfUserKeysByCondition(Cs, account, "s", dept, "2024-03-15", "2024-03-15");
            Assert.Equal(new[] { Door, Door, "Unknown Lock", "Blank Lock" }, keyLogs.Select(l => l.LockName1));
            Assert.Equal(new[] { "AccessGranted", "AccessDenyWithoutRight", "AccessGranted", "AccessDenyWrongTime" }, keyLogs.Select(l => l.Operation));
            Assert.Equal(new[] { "Bob," + tag, "S" + tag, "V" }, new[] { keyLogs[0].UserName1, keyLogs[0].SiteId, keyLogs[0].VendorName });
            Assert.Empty(cm.GetListOfAccessLogsOfUserKeysByCondition(Cs, account, "s", dept, "2024-03-16", ""));
            Assert.Equal(new[] { "03-15-2024 09:30:00", "03-15-2024 09:40:00", "03-15-2024 09:50:00", "03-15-2024 10:00:00" },
                cm.GetListOfUserActionsByCondition(Cs, account, "s", dept, "", "").Select(a => a.UserActionTime));

            // the refused accesses, and the lock opened that the key was not pulled out of
            var refused = cm.GetListOfUnauthorizedAccessLogs(Cs, account, "s", dept, "", "");
            Assert.Equal(new[] { 2, 3 }, refused.Select(l => l.ResultTypeId));
            Assert.Equal(new object[] { Door, "Site" + tag, 1, new DateTime(2024, 3, 15, 9, 40, 0), "Boss" },
                new object[] { refused[0].LockName, refused[0].SiteName, refused[0].LogType, refused[0].LogDate, refused[0].ManagerName });
            Assert.Equal(new[] { "Door" + tag }, cm.GetListOfUnlockedPadLocks(Cs, account, "s", dept, "", "").Select(p => p.LockName));
            UploadKeyLogs(keyName, "2024/03/15 09:35:00 " + door + " 8");
            Assert.Empty(cm.GetListOfUnlockedPadLocks(Cs, account, "s", dept, "", ""));

            // what the lock recorded, brought back by a transfer key
            cm.UpdateTransferKeyLogs("", Guid.NewGuid().ToByteArray().Take(5).ToArray(), 1, 1, "<ArrayOfTransferKeyLog><TransferKeyLog lockSystemName=\"" + door +
                "\" logDate=\"2024/03/16 08:00:00\" userKeySystemName=\"" + Hex(keyName) + "\" accessResult=\"1\"/></ArrayOfTransferKeyLog>");
            ListOfAccessLogsOfLocks lockLog = cm.GetListOfAccessLogsOfLocksByCondition(Cs, account, "s", dept, "2024-03-16", "").Single();
            // (only Front Gate and Guard locks get their asset type added here)
            Assert.Equal(new[] { "Bob," + tag, "Door" + tag, "AccessGranted", "Site" + tag }, new[] { lockLog.UserName1, lockLog.LockName1, lockLog.Operation, lockLog.LockGroup1 });

            // the site's accesses granted: by the key at 09:30 and by the lock on the 16th
            Assert.Equal(2, cm.GetListOfSiteAccessLogs(Cs, account, "s", dept, "", "", 2).Single().AccessTimes);
            Assert.Empty(cm.GetListOfSiteAccessLogs(Cs, account, "s", dept, "", "", 3));
        }

        [Fact]
        public void OperationsOfProgrammersTransferKeysAndAccounts()
        {
            cm.InsertNewStations(Cs, account, "s", new Station { HostName = "pc" + tag });
            int station = cm.GetAllStations(Cs, account, "s").Single(s => s.HostName == "pc" + tag).ID;
            int output = -1;
            cm.InsertNewProgrammers(Cs, account, "s", Xml(SerializationHelper.Serialize(new List<Programmer> {
                new Programmer { ID = new Random().Next(2000000, 9000000), NameLang1 = "enc" + tag, DescLang1 = "desk", StationId = station } })), ref output);
            ListOfProgrammers programmer = cm.GetListOfProgrammersByCondition(Cs, account, "s", dept).Single();
            Assert.Equal(new[] { "enc" + tag, "desk", "pc" + tag }, new[] { programmer.Name1, programmer.Description1, programmer.Station });

            // what the account's transfer key did at the lock
            byte[] lockName, tk = null, code = null, keyName;
            int lockId = NewLock(out lockName), tkId = 0;
            cm.InsertNewTransKeys(Cs, account, "s", Xml("<TransKeys><TransKey namelang1=\"TK" + tag + "\" deptid=\"" + dept + "\" /></TransKeys>"), ref tkId, ref tk, ref code);
            string evt = "<TransferKeyEvent eventType=\"{0}\" eventDate=\"2024/03/15 09:3{1}:00\" lockSystemName=\"" + Hex(lockName) + "\" resultStatus=\"Succeed\"/>";
            cm.UpdateTransferKeyEvents("", tk, 1, 1, "<ArrayOfTransferKeyEvent>" + string.Format(evt, "ACSYSEVENT_INSERT", 0) + string.Format(evt, "ACSYSEVENT_FAILED", 1) + "</ArrayOfTransferKeyEvent>");
            var events = cm.GetListOfTransferKeyOperations(Cs, account, "s", dept, "2024-03-15", "2024-03-15");
            Assert.Equal(new[] { "ACSYSEVENT_INSERT successful", "ACSYSEVENT_FAILED failed" }, events.Select(e => e.Action + " " + e.ActionResult));
            Assert.Equal(new[] { "TK" + tag, "Eve," + tag, "D" + tag, Door }, new[] { events[0].TransKeyNameLang1, events[0].AccountNameLang1, events[0].DepartNameLang1, events[0].TargetLockNameLang1 });

            // an account's operation (nothing writes them yet)
            int key = NewKey("Cy", out keyName);
            Sql("insert into accountoperations (accountId, eventDate, evtAction, keyType, keyId, lockId, actionResult) values (@p0, '2024-03-15 09:00', 'DeleteLock', 'UKEY', @p1, @p2, 'Done')", account, key, lockId);
            ListOfAccountOperations op = cm.GetListOfAccountOperations(Cs, account, "s", dept, "2024-03-15", "2024-03-15").Single();
            Assert.Equal(new[] { "Eve," + tag, "Clerk", "KCy" + tag, Door, "DeleteLock UKEY Done" },
                new[] { op.AccountNameLang1, op.EnglishPosition, op.TargetKeyNameLang1, op.TargetLockNameLang1, op.Action + " " + op.KeyType + " " + op.ActionResult });
            Assert.Empty(cm.GetListOfAccountOperations(Cs, account, "s", dept, "2024-03-16", ""));
        }

        [Fact]
        public void LowBatteryExpiredAndUnusedKeys()
        {
            byte[] ann, bob;
            int used = NewKey("Ann", out ann), other = NewKey("Bob", out bob, "W");
            cm.UpdateKeyBatteryStatusAndVersion("", "UKEY", ann, 0, "UK01");
            Assert.Equal(new[] { "SNAnn" + tag }, cm.GetListOfLowBatteryKeys(Cs, account, "s", dept, "", "").Select(k => k.KeySerialNumber));
            cm.UpdateKeyBatteryStatusAndVersion("", "UKEY", ann, 1, "UK01");
            Assert.Empty(cm.GetListOfLowBatteryKeys(Cs, account, "s", dept, "", ""));

            // Ann's rights have all ended, Bob's do not end
            string ids = "";
            cm.InsertNewAccessRight(Cs, account, "s", SerializationHelper.Serialize(Rights(EnumScheduleType.Temporary, 0, "2024-03-31 18:00")), used, ref ids);
            cm.InsertNewAccessRight(Cs, account, "s", SerializationHelper.Serialize(Rights(EnumScheduleType.Permanent, 0, "0")), other, ref ids);
            Assert.Equal(new[] { 1, 0 }, new[] { cm.GetRowsOfExpiredUserKeys(Cs, account, "s", dept, "", ""), cm.GetRowsOfExpiredUserKeys(Cs, account, "s", dept, "", "W") });
            ListOfExpiredUserKeys expired = cm.GetListOfExpiredUserKeys(Cs, account, "s", dept, "", "").Single();
            Assert.Equal(new object[] { used, "Ann", true, true }, new object[] { expired.KeyId, expired.FirstName, expired.IsExpired, expired.PastDays > 600 });
            // a page past the last row is empty, but the email service gets every row
            Assert.Empty(cm.GetListOfExpiredUserKeys(Cs, account, "s", dept, "2", "2", "", 0));
            Assert.Single(cm.GetListOfExpiredUserKeys(Cs, account, "s", dept, "2", "2", "", 1));

            // Ann's key was last used in 2024; Bob's never (listed when UnusedDays allows a new key)
            UploadKeyLogs(ann, "2024/03/15 09:30:00 0C0001 1");
            var unused = cm.GetListOfUnusedUserKeys(Cs, account, "s", dept, "", "");
            ListOfUnusedUserKeys annKey = unused.Single(k => k.KeyId == used);
            Assert.Equal(new object[] { false, true, new DateTime(2024, 3, 15, 9, 30, 0) }, new object[] { annKey.IsUnused, annKey.PastDays > 600, DateTime.Parse(annKey.LastAccessTime) });
            Assert.All(unused.Where(k => k.KeyId == other), k => Assert.True(k.IsUnused));
            int rows = cm.GetRowsOfUnusedUserKeys(Cs, account, "s", dept, "", "");
            Assert.Equal(unused.Count, rows);
            Assert.Equal(1, cm.GetRowsOfUnusedUserKeys(Cs, account, "s", dept, annKey.KeyUserID.ToString(), ""));
            Assert.Equal(new[] { unused.Last().KeyId }, cm.GetListOfUnusedUserKeys(Cs, account, "s", dept, rows.ToString(), rows.ToString()).Select(k => k.KeyId));
        }

        // These reports translate names through Messages before they reach the database (the
        // rights and the detailed log through GetAssetTypes, the pending data through its
        // descriptions), which needs WPF: under Mono they stop there.
        [Fact]
        public void ReportsThatReachWpfFirst()
        {
            Assert.Throws<FileNotFoundException>(() => cm.GetListOfAccessRightsOfUserKeys(Cs, account, "s", dept, "", "", "", ""));
            Assert.Throws<FileNotFoundException>(() => cm.GetListOfDetailedAccessLog(Cs, account, "s", dept, "", "", "", "", ""));
            foreach (EnumSystemStatus status in Enum.GetValues(typeof(EnumSystemStatus)))
                Assert.Throws<FileNotFoundException>(() => cm.GetSystemPendingData(Cs, dept, status));
        }
    }
}
