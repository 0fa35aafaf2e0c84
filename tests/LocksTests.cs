using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Xml;
using Dormenia.Common.Entities;
using Dormenia.DataAccess;
using GarvaRix;
using Xunit;
using static BackEnd.Tests.Db;

namespace BackEnd.Tests
{
    // Locks, lock groups (sites) and transfer keys through CommandsManager on the direct path.
    public class LocksTests
    {
        // The account whose encoder takes the locks and transfer keys the tests make.
        static readonly int Account = new Random().Next(1000, 100000) * 100 + 20;
        readonly CommandsManager cm = new CommandsManager();
        readonly string cs = Hosts.ConnectString, tag = Guid.NewGuid().ToString("N").Substring(0, 8);

        static SqlXml Xml(string text)
        {
            return new SqlXml(XmlReader.Create(new StringReader(text)));
        }

        static List<KeyValuePair<int, KeyValuePair<byte[], byte[]>>> Rows()
        {
            return new List<KeyValuePair<int, KeyValuePair<byte[], byte[]>>>();
        }

        // A site of the department through InsertNewLockGroup, in time zone 28 (+08:00 as 103_accounts.sql seeds it).
        LockGroup NewSite(string name, int deptId)
        {
            Sql("INSERT IGNORE INTO timezones (id, name, `offset`) VALUES (28, '+08:00', 8)");
            int output = -1;
            var rows = Rows();
            cm.InsertNewLockGroup(cs, Account, "s", Xml(string.Format("<LockGroups><LockGroup rowid=\"3\" namelang1=\"{0}\" namelang2=\"{0}-2\" " +
                "loclang1=\"Quay 1\" deptid=\"{1}\" timezoneid=\"28\" latitude=\"22.3\" longitude=\"114.2\" SiteId=\"S{0}\" /></LockGroups>", name, deptId)), ref output, ref rows);
            Assert.Equal(0, output);
            Assert.Equal(3, rows.Single().Key);
            Assert.Equal(3, rows[0].Value.Key.Length);
            return cm.GetLockGroupsWithoutDept(cs, Account, "s").Single(g => g.NameLang1 == name);
        }

        // Locks of the site through InsertNewLocks; their ids in the order made.
        List<int> NewLocks(int siteId, params string[] names)
        {
            int errorRowID = -1;
            var rows = Rows();
            string xml = string.Concat(names.Select((n, i) => string.Format("<Lock rowid=\"{0}\" lockgroupid=\"{1}\" namelang1=\"{2}\" LockNumber=\"N{0}\" />", i + 1, siteId, n)));
            cm.InsertNewLocks(cs, "<Locks>" + xml + "</Locks>", Account, "s", ref errorRowID, ref rows);
            Assert.Equal(0, errorRowID);
            Assert.Equal(Enumerable.Range(1, names.Length), rows.Select(r => r.Key));
            return cm.GetLocksInLockGroup(cs, siteId).Select(l => l.ID).ToList();
        }

        static ITransferkey Service()
        {
            return new ChannelFactory<ITransferkey>(new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue },
                new EndpointAddress(Hosts.GarvaRixBase + "/Transferkey.svc")).CreateChannel();
        }

        static string LocksXml(IEnumerable<byte[]> systemNames)
        {
            return "<Locks>" + string.Concat(systemNames.Select(n => "<Lock SystemName=\"" + Hex(n) + "\" />")) + "</Locks>";
        }

        [Fact]
        public void LockGroupsMadeReadChangedAndDeleted()
        {
            int dept = Convert.ToInt32(Sql("INSERT INTO departments (nameLang1, nameLang2) VALUES (@p0, 'D2'); SELECT LAST_INSERT_ID()", "Dept" + tag));
            LockGroup site = NewSite("Site" + tag, dept);

            LockGroup listed = cm.GetLockGroups(cs, Account, "s").Single(g => g.ID == site.ID);
            Assert.Equal(new object[] { "Site" + tag + "-2", "Quay 1", "22.3", "S" + "Site" + tag, dept, "Dept" + tag, "Dept" + tag, 28, "+08:00", 1 },
                new object[] { listed.NameLang2, listed.LocationLang1, listed.Latitude, listed.SiteId, listed.Department.ID, listed.Department.NameLang1, listed.DepartNameLang1, listed.Timezone.ID, listed.Timezone.Name, listed.IsActive });
            LockGroup plain = cm.GetLockGroupsWithoutDept(cs, Account, "s").Single(g => g.ID == site.ID);
            Assert.Equal("SSite" + tag + " : Site" + tag, plain.SiteLabel);
            Assert.Equal(3, plain.SystemName.Length);
            Assert.Equal("Dept" + tag, cm.GetLockGroupsInDepartment(cs, dept).Single().DepartNameLang1);

            LockGroup detail = cm.GetLockGroupDetail(cs, Account, "s", site.ID);
            detail.NameLang1 = "Moved" + tag;
            detail.LocationLang1 = "Quay 2";
            detail.SiteId = "T" + tag;
            cm.ModifyLockGroup(cs, detail);
            detail = cm.GetLockGroupDetail(cs, Account, "s", site.ID);
            Assert.Equal(new object[] { site.ID, "Moved" + tag, "Quay 2", dept, 28, "114.2" },
                new object[] { detail.ID, detail.NameLang1, detail.LocationLang1, detail.Department.ID, detail.Timezone.ID, detail.Longitude });
            LockGroup found = cm.GetLockGroupsByKeyword(cs, Account, "s", "Moved" + tag).Single();
            Assert.Equal(new object[] { site.ID, "Dept" + tag, 8.0, 0 }, new object[] { found.ID, found.Department.NameLang1, found.TimezoneOffset, found.TotalLocks });

            int errorRowID = -1;
            var rows = Rows();
            cm.ResetLockgroupIdentity(cs, "<LockGroups><LockGroup rowid=\"4\" lockgroupid=\"" + site.ID + "\" /></LockGroups>", Account, "s", ref errorRowID, ref rows);
            Assert.Equal(0, errorRowID);
            Assert.Equal(rows.Single().Value.Key, cm.GetLockGroupsWithoutDept(cs, Account, "s").Single(g => g.ID == site.ID).SystemName);
            Assert.NotEqual(found.SystemName, rows[0].Value.Key);

            cm.DeleteLockGroup(cs, Account, "s", site.ID);
            Assert.DoesNotContain(cm.GetLockGroups(cs, Account, "s"), g => g.ID == site.ID);
            Assert.Equal(0, cm.GetLockGroups(cs, Account, "s", 0).Single(g => g.ID == site.ID).IsActive);
        }

        [Fact]
        public void LocksMadeReadChangedAndDeleted()
        {
            LockGroup site = NewSite("Site" + tag, 0);
            int assetType = new Random().Next(1000, 1000000);
            Sql("INSERT INTO assettypes (ID, TypeName) VALUES (@p0, @p1)", assetType, "Pump" + tag);
            List<int> ids = NewLocks(site.ID, "Door" + tag, "Gate" + tag);

            Lock door = cm.GetLocksByCondition(cs, Account, "s", "Door" + tag).Single();
            Assert.Equal(new object[] { ids[0], site.ID, "Site" + tag, "N1", "SSite" + tag, 8.0, "+08:00", 3 },
                new object[] { door.ID, door.LockGroupID, door.SiteName, door.LockNumber, door.SiteId, door.TimezoneOffset, door.TimezoneName, door.SystemName.Length });
            Assert.Equal(ids, cm.GetLocksWithoutRight(cs, Account, "s", "Site" + tag).Select(l => l.ID));
            Assert.Equal(ids, cm.GetLocksByLockGroupIDList(cs, Account, "s", site.ID + ",0"));
            Assert.Contains(cm.GetAllLocksSystem(cs), n => n.SequenceEqual(door.SystemName));

            // GarvaRix hands the new locks to the account's encoder, with the site's system name
            var waiting = Service().GetTransferkeyValues("GETCONNECTLOCKVALUES", "Lock_Init", Account.ToString(), null).Rows.Cast<System.Data.DataRow>();
            Assert.Equal(site.SystemName, (byte[])waiting.Single(r => Convert.ToInt32(r[0]) == ids[0])[4]);

            door.NameLang1 = "Hatch" + tag;
            door.AssetTypeId = assetType;
            door.LockNumber = "N7";
            cm.ModifyLockInfo(cs, door, Account, "s");
            Assert.Equal("Hatch" + tag, cm.GetLockInfo(cs, Account, "s", ids[0]).NameLang1);
            Lock hatch = cm.GetLocksInLockGroup(cs, site.ID).Single(l => l.ID == ids[0]);
            Assert.Equal(new object[] { "N7", "Site" + tag }, new object[] { hatch.LockNumber, hatch.LockGroupName });
            Assert.Equal("Pump" + tag, cm.GetLocksByCondition(cs, Account, "s", "Hatch" + tag).Single().AssetName);

            Assert.Equal(1, cm.CheckLockNameIsExist(cs, Account, "s", "Hatch" + tag, "", ids[1]));
            Assert.Equal(0, cm.CheckLockNameIsExist(cs, Account, "s", "Hatch" + tag, "", ids[0]));
            Assert.Equal(1, cm.CheckIsLockExisted(cs, Account, "s", "N7", site.ID, 0, ids[1]));
            Assert.Equal(1, cm.CheckIsLockExisted(cs, Account, "s", "Gate" + tag, site.ID, 1, ids[0]));
            Assert.Equal(0, cm.CheckIsLockExisted(cs, Account, "s", "Gate" + tag, site.ID, 0, ids[0]));

            int errorRowID = -1;
            var rows = Rows();
            cm.ResetLockIdentity(cs, "<Locks><Lock rowid=\"9\" lockid=\"" + ids[1] + "\" /></Locks>", Account, "s", ref errorRowID, ref rows);
            Assert.Equal(0, errorRowID);
            Assert.Equal(rows.Single().Value.Key, cm.GetLocksInLockGroup(cs, site.ID).Single(l => l.ID == ids[1]).SystemName);

            // a lock still waiting for its transfer key goes at once; one on its door waits to be taken off it
            cm.UpdateLocksStatus(cs, LocksXml(new[] { rows[0].Value.Key }), true);
            cm.DeleteLock(cs, Account, "s", ids[0]);
            cm.DeleteLock(cs, Account, "s", ids[1]);
            Assert.Empty(cm.GetLocksInLockGroup(cs, site.ID));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM locks WHERE id = @p0", ids[0])));
            Assert.Equal("3 Lock_Delete Pending", Sql("SELECT CONCAT_WS(' ', statusId, processType, operationStatus) FROM locks WHERE id = @p0", ids[1]));
        }

        [Fact]
        public void EncoderResultsAndChecksOnMadeLocks()
        {
            LockGroup site = NewSite("Site" + tag, 0);
            int active;
            cm.CheckIsFullLocksInDb(cs, Account, "s", out active);
            List<int> ids = NewLocks(site.ID, "A" + tag, "B" + tag);
            Assert.Equal(0, cm.CheckIsFullLocksInDb(cs, Account, "s", out int now));
            Assert.Equal(active + 2, now);
            Sql("INSERT INTO settings (clientId, name, value) VALUES (0, 'MaxLocks', @p0)", now);
            try { Assert.Equal(1, cm.CheckIsFullLocksInDb(cs, Account, "s", out now)); }
            finally { Sql("DELETE FROM settings WHERE clientId = 0 AND name = 'MaxLocks'"); }

            List<byte[]> names = cm.GetLocksInLockGroup(cs, site.ID).Select(l => l.SystemName).ToList();
            Assert.False(cm.GetBlacklistStatusAfterCreateLocks(cs, LocksXml(names)));
            int keyId = Convert.ToInt32(Sql("INSERT INTO `keys` (name, systemName, systemCode) VALUES (@p0, RANDOM_BYTES(5), RANDOM_BYTES(16)); SELECT LAST_INSERT_ID()", "K" + tag));
            Sql("INSERT INTO blacklists (keyId, lockId) VALUES (@p0, @p1)", keyId, ids[1]);
            Assert.True(cm.GetBlacklistStatusAfterCreateLocks(cs, LocksXml(names)));

            cm.UpdateLocksStatus(cs, LocksXml(names.Take(1)), true);
            cm.UpdateLocksStatus(cs, LocksXml(names.Skip(1)), false);
            Assert.Equal("2 init_Completed,4 Pending", Sql("SELECT GROUP_CONCAT(CONCAT_WS(' ', statusId, operationStatus) ORDER BY id) FROM locks WHERE lockGroupId = @p0", site.ID));
            // a failed lock is no longer one of the system's names, nor of the locks available for rights
            Assert.DoesNotContain(cm.GetAllLocksSystem(cs), n => n.SequenceEqual(names[1]));
            Assert.Equal(ids.Take(1), cm.GetLocksWithoutRight(cs, Account, "s", tag).Select(l => l.ID));

            List<byte[]> fresh = cm.GetNewLockSystems(cs, 3);
            Assert.Equal(3, fresh.Select(Hex).Distinct().Count());
            Assert.DoesNotContain(fresh, n => n.Length != 3 || cm.GetAllLocksSystem(cs).Any(m => m.SequenceEqual(n)));
            // a database that can't be reached gives its own error
            Assert.Throws<System.Data.SqlClient.SqlException>(() => cm.GetAllLocksSystem(cs.Replace("14330", "1")));

            // a right in force on the lock keeps it, and its asset type, as they are
            Assert.Equal(1, cm.CheckIsAllowDeleteLocks(cs, Account, "s", ids[0]));
            Assert.Equal(1, cm.CheckIsAllowChangeLockAssetType(cs, Account, "s", ids[0], 5));
            Sql("INSERT INTO accessrights (keyId, lockId, scheduleType, startDateTime) VALUES (@p0, @p1, 'permenent', NOW())", keyId, ids[0]);
            Assert.Equal(0, cm.CheckIsAllowDeleteLocks(cs, Account, "s", ids[0]));
            Assert.Equal(0, cm.CheckIsAllowChangeLockAssetType(cs, Account, "s", ids[0], 5));
            Assert.Equal(1, cm.CheckIsAllowChangeLockAssetType(cs, Account, "s", ids[0], 0));
        }

        [Fact]
        public void TransferKeysMadeReadChangedAndDeleted()
        {
            int dept = Convert.ToInt32(Sql("INSERT INTO departments (nameLang1) VALUES (@p0); SELECT LAST_INSERT_ID()", "Dept" + tag));
            int id = 0;
            byte[] name = null, code = null;
            cm.InsertNewTransKeys(cs, Account, "s", Xml("<TransKeys><TransKey namelang1=\"TK" + tag + "\" namelang2=\"TK2\" desclang1=\"spare\" deptid=\"" + dept + "\" programmerid=\"0\" /></TransKeys>"),
                ref id, ref name, ref code);
            Assert.Equal(new[] { 5, 16 }, new[] { name.Length, code.Length });

            TransKey key = cm.GetAllTransKeys(cs, Account, "s").Single(k => k.ID == id);
            Assert.Equal(new object[] { "TK" + tag, "TK2", "spare", dept, "Dept" + tag }, new object[] { key.NameLang1, key.NameLang2, key.DescLang1, key.DepartmentID, key.DepartNameLang1 });
            // GarvaRix hands it to the account's encoder to be initialized
            Assert.Equal(id, Convert.ToInt32(Service().GetKeyValuesByID("GETKEYVALUESBYID", id, "Transferkey_Init", Account.ToString()).Rows[0][0]));

            key.CUserID = Account;
            key.SessionID = "s";
            key.NameLang1 = "Spare" + tag;
            cm.ModifyTransKey(cs, key);
            Assert.Equal(id, cm.GetAllTransKeysByKeyword(cs, Account, "s", "Spare" + tag).Single().ID);
            Assert.Equal(-1, cm.CheckTransKeyNameIsExist(cs, Account, "s", "Spare" + tag, "", 0));
            Assert.Equal(1, cm.CheckTransKeyNameIsExist(cs, Account, "s", "Spare" + tag, "", id));

            Assert.Equal(0, cm.IsActiveTransferKey(cs, Account, "s", id));
            cm.UpdateTransferKeyStatus(cs, name);
            Assert.Equal(1, cm.IsActiveTransferKey(cs, Account, "s", id));

            // an initialized key is erased when the encoder next sees it
            cm.DeleteTransKey(cs, Account, "s", id);
            Assert.DoesNotContain(cm.GetAllTransKeys(cs, Account, "s"), k => k.ID == id);
            Assert.Equal(0, cm.IsActiveTransferKey(cs, Account, "s", id));
            Assert.Equal("PendingDelete", Sql("SELECT keyStatus FROM transkeys WHERE id = @p0", id));
        }

        [Fact]
        public void MistakesComeBackAsTheCodeMeansThem()
        {
            LockGroup site = NewSite("Site" + tag, 0);
            List<int> ids = NewLocks(site.ID, "Door" + tag);

            // a name in use: the row is named and nothing is made
            int errorRowID = -1;
            var rows = Rows();
            cm.InsertNewLocks(cs, string.Format("<Locks><Lock rowid=\"1\" lockgroupid=\"{0}\" namelang1=\"New{1}\" /><Lock rowid=\"2\" lockgroupid=\"{0}\" namelang1=\"Door{1}\" /></Locks>", site.ID, tag),
                Account, "s", ref errorRowID, ref rows);
            Assert.Equal(2, errorRowID);
            Assert.Empty(rows);
            Assert.Equal(ids, cm.GetLocksInLockGroup(cs, site.ID).Select(l => l.ID));
            cm.ResetLockIdentity(cs, "<Locks><Lock rowid=\"5\" lockid=\"-1\" /></Locks>", Account, "s", ref errorRowID, ref rows);
            Assert.Equal(5, errorRowID);
            cm.ResetLockgroupIdentity(cs, "<LockGroups><LockGroup rowid=\"6\" lockgroupid=\"-1\" /></LockGroups>", Account, "s", ref errorRowID, ref rows);
            Assert.Equal(6, errorRowID);

            // ids that are not there
            Assert.Equal(0, cm.GetLockInfo(cs, Account, "s", -1).ID);
            Assert.Equal(0, cm.GetLockGroupDetail(cs, Account, "s", -1).ID);
            Assert.Equal(-1, cm.IsActiveTransferKey(cs, Account, "s", -1));

            // a site name in use (3034) and a site that still has locks (3036) stop at the error's
            // text, which needs WPF under Mono
            int output = 0;
            Assert.ThrowsAny<Exception>(() => cm.InsertNewLockGroup(cs, Account, "s",
                Xml("<LockGroups><LockGroup rowid=\"8\" namelang1=\"Site" + tag + "\" /></LockGroups>"), ref output, ref rows));
            Assert.Equal(8, output);
            Assert.Single(cm.GetLockGroupsWithoutRight(cs, Account, "s"), g => g.NameLang1 == "Site" + tag);
            Assert.ThrowsAny<Exception>(() => cm.DeleteLockGroup(cs, Account, "s", site.ID));
            Assert.Contains(cm.GetLockGroups(cs, Account, "s"), g => g.ID == site.ID);
            cm.DeleteLock(cs, Account, "s", ids[0]);
            cm.DeleteLockGroup(cs, Account, "s", site.ID);
            Assert.DoesNotContain(cm.GetLockGroups(cs, Account, "s"), g => g.ID == site.ID);
        }

        [Fact]
        public void AnAccountsListsHoldItsDepartments()
        {
            int mine = Convert.ToInt32(Sql("INSERT INTO departments (nameLang1) VALUES (@p0); SELECT LAST_INSERT_ID()", "Mine" + tag));
            int other = Convert.ToInt32(Sql("INSERT INTO departments (nameLang1) VALUES (@p0); SELECT LAST_INSERT_ID()", "Other" + tag));
            int account = Convert.ToInt32(Sql("INSERT INTO accounts (loginName, pwdHash, departmentId) VALUES (@p0, '', @p1); SELECT LAST_INSERT_ID()", "a" + tag, mine));
            LockGroup site = NewSite("Site" + tag, other);
            NewLocks(site.ID, "Door" + tag);
            int id = 0;
            byte[] name = null, code = null;
            cm.InsertNewTransKeys(cs, Account, "s", Xml("<TransKeys><TransKey namelang1=\"TK" + tag + "\" deptid=\"" + other + "\" /></TransKeys>"), ref id, ref name, ref code);

            Assert.DoesNotContain(cm.GetLockGroups(cs, account, "s"), g => g.ID == site.ID);
            Assert.Empty(cm.GetLockGroupsByKeyword(cs, account, "s", tag));
            Assert.Empty(cm.GetLocksByCondition(cs, account, "s", tag));
            Assert.Empty(cm.GetAllTransKeysByKeyword(cs, account, "s", tag));
            Assert.Contains(cm.GetLockGroupsWithoutRight(cs, account, "s"), g => g.ID == site.ID);
            Assert.Single(cm.GetLocksWithoutRight(cs, account, "s", tag));
            Assert.Single(cm.GetAllTransKeysByKeyword(cs, Account, "s", tag));
        }
    }
}
