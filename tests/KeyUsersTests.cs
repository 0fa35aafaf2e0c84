using System;
using System.Collections.Generic;
using System.Linq;
using Dormenia.Common;
using Dormenia.Common.Entities;
using Dormenia.DataAccess;
using Xunit;
using static BackEnd.Tests.Db;

namespace BackEnd.Tests
{
    // Key users, key groups, vendors, operational areas, asset types, sites and organizations on the
    // direct path (CommandsManager with the stand-in's connection string).
    public class KeyUsersTests
    {
        readonly CommandsManager cm = new CommandsManager();
        const string cs = Hosts.ConnectString;
        readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
        // the signed-in account: one of no department, which sees every department's rows
        readonly int account = Convert.ToInt32(Sql("INSERT INTO accounts (loginName, pwdHash) VALUES (@p0, ''); SELECT LAST_INSERT_ID()", "k" + Guid.NewGuid().ToString("N")));

        int NewKeyUser(string first)
        {
            int id = 0;
            cm.InsertNewKeyUser(cs, new KeyUser { AccountID = account, SessionID = "s", FnameLang1 = first, LnameLang1 = "Lee",
                EmpID = "E" + first, IMEI = "I" + first, Password = "pin", Telephone = "555", Photo = new byte[] { 1, 2, 3 } }, ref id);
            return id;
        }

        int NewRow(string sql, params object[] values)
        {
            return Convert.ToInt32(Sql(sql + "; SELECT LAST_INSERT_ID()", values));
        }

        [Fact]
        public void KeyUsers()
        {
            int id = NewKeyUser("Ann" + tag);
            Assert.True(id > 0);
            KeyUser user = cm.GetKeyUsers(cs, account, "s", 1).Single(u => u.UserID == id);
            Assert.Equal("Ann" + tag, user.FnameLang1);
            Assert.Equal(FunctionFactory.GetMD5_32("pin", "ASCII"), user.Password);
            Assert.Equal(new object[] { 1, "555", new byte[] { 1, 2, 3 } }, new object[] { user.IsActive, user.Telephone, user.Photo });
            Assert.Contains(cm.GetFreeKeyUsers(cs, account, "s"), u => u.UserID == id);

            user.AccountID = account;
            user.Employer = "Acme";
            user.Password = "";
            cm.ModifyKeyUser(cs, user);
            user = cm.GetKeyUsers(cs, account, "s", 1).Single(u => u.UserID == id);
            Assert.Equal("Acme", user.Employer);
            Assert.Equal(FunctionFactory.GetMD5_32("pin", "ASCII"), user.Password);

            Assert.Equal(0, cm.CheckIsKeyUserExisted(cs, account, "s", "EAnn" + tag, 0, id));
            Assert.Equal(1, cm.CheckIsKeyUserExisted(cs, account, "s", "EAnn" + tag, 0, 0));
            Assert.Equal(1, cm.CheckIsKeyUserExisted(cs, account, "s", "Ann" + tag + " Lee", 1, 0));
            Assert.Equal(0, cm.CheckIsIMEIExisted(cs, account, "s", id, "IAnn" + tag));
            Assert.Equal(1, cm.CheckIsIMEIExisted(cs, account, "s", 0, "IAnn" + tag));

            cm.DeleteKeyUser(cs, account, "s", id);
            Assert.DoesNotContain(cm.GetKeyUsers(cs, account, "s", 1), u => u.UserID == id);
            Assert.Equal(0, cm.GetKeyUsers(cs, account, "s", 0).Single(u => u.UserID == id).IsActive);
            Assert.Contains(cm.GetInactiveKeyUsers(cs, account, "s"), u => u.UserID == id);
            Assert.Equal("Acme", cm.GelInactiveKeyUsersByKeyword(cs, account, "s", "Ann" + tag).Single().Employer);
        }

        // a key user's rights to sites through its key; the key's failed start removes the user
        [Fact]
        public void KeyUserAccessRights()
        {
            int id = NewKeyUser("Bob" + tag);
            int keyId = NewRow("INSERT INTO `keys` (name, systemName, systemCode) VALUES (@p0, RANDOM_BYTES(5), RANDOM_BYTES(16))", "K" + tag);
            Sql("INSERT INTO Keyuser_Keys (KeyId, KeyUserId) VALUES (@p0, @p1)", keyId, id);
            int dept = NewRow("INSERT INTO departments (nameLang1) VALUES (@p0)", "D" + tag);
            int siteA = NewRow("INSERT INTO lockgroups (name, siteId, deptId, systemName, systemCode) VALUES ('A', @p0, @p1, RANDOM_BYTES(3), RANDOM_BYTES(16))", "A" + tag, dept);
            int siteB = NewRow("INSERT INTO lockgroups (name, siteId, deptId, systemName, systemCode) VALUES ('B', @p0, @p1, RANDOM_BYTES(3), RANDOM_BYTES(16))", "B" + tag, dept);
            Assert.DoesNotContain(cm.GetFreeKeyUsers(cs, account, "s"), u => u.UserID == id);

            DateTime start = new DateTime(2024, 3, 1, 8, 0, 0), end = new DateTime(2024, 4, 1, 18, 30, 0);
            cm.InsertKeyUserAccessRight(cs, account, "s", keyId, SerializationHelper.Serialize(new List<UserAccessRight> {
                new UserAccessRight { LockGroupId = siteA, StartTime = start, EndTime = end } }));
            UserAccessRight right = cm.GetKeyUserAccessRights(cs, account, "s", id).Single();
            Assert.Equal(new object[] { id, "A" + tag, "A", "D" + tag, start, end },
                new object[] { right.KeyUserId, right.SiteId, right.SiteName, right.Department, right.StartTime, right.EndTime });

            cm.UpdateKeyUserAccessRight(cs, account, "s", id, SerializationHelper.Serialize(new List<UserAccessRight> {
                new UserAccessRight { LockGroupId = siteB, StartTime = start, EndTime = end.AddDays(1) } }));
            right = cm.GetKeyUserAccessRights(cs, account, "s", id).Single();
            Assert.Equal(new object[] { siteB, end.AddDays(1) }, new object[] { right.LockGroupId, right.EndTime });

            cm.RemoveKeyUser(cs, account, "s", keyId);
            Assert.DoesNotContain(cm.GetKeyUsers(cs, account, "s", 0), u => u.UserID == id);
        }

        [Fact]
        public void KeyGroups()
        {
            int dept = NewRow("INSERT INTO departments (nameLang1, nameLang2) VALUES (@p0, 'D2')", "D" + tag);
            cm.InsertNewKeyGroup(cs, new KeyGroup { CUserID = account, SessionID = "s", DepartID = dept, NameLang1 = "G" + tag, NameLang2 = "G2" + tag, DescLang1 = "d" });
            KeyGroup group = cm.GetKeyGroups(cs, account, "s").Single(g => g.NameLang1 == "G" + tag);
            Assert.Equal(new object[] { dept, "D" + tag, "D2" }, new object[] { group.DepartID, group.DepartNameLang1, group.DepartNameLang2 });
            Assert.Contains(cm.GetKeyGroupsWithoutDepts(cs, account, "s"), g => g.ID == group.ID && g.DescLang1 == "d");
            Assert.Equal(group.ID, cm.GetKeyGroupsInDepartment(cs, dept).Single().ID);

            group.NameLang1 = "H" + tag;
            group.DescLang2 = "e";
            cm.ModifyKeyGroup(cs, group);
            KeyGroup detail = cm.GetKeyGroupDetail(cs, account, "s", group.ID);
            Assert.Equal(new object[] { "H" + tag, "e", dept }, new object[] { detail.NameLang1, detail.DescLang2, detail.DepartID });
            Assert.Equal(1, cm.CheckKeyGroupNameIsExist(cs, account, "s", "H" + tag, "", 0));
            Assert.Equal(1, cm.CheckKeyGroupNameIsExist(cs, account, "s", "x", "G2" + tag, 0));
            Assert.Equal(0, cm.CheckKeyGroupNameIsExist(cs, account, "s", "H" + tag, "G2" + tag, group.ID));

            // a group that holds a key is not deleted (3038; its text needs WPF, so the call throws)
            int keyId = NewRow("INSERT INTO `keys` (name, keyGroupId, systemName, systemCode) VALUES (@p0, @p1, RANDOM_BYTES(5), RANDOM_BYTES(16))", "K" + tag, group.ID);
            Assert.ThrowsAny<Exception>(() => cm.DeleteKeyGroup(cs, account, "s", group.ID));
            Assert.Equal("H" + tag, cm.GetKeyGroupDetail(cs, account, "s", group.ID).NameLang1);
            // once its only key is deleted (the key lists leave it out), the group is
            cm.DeleteKey(cs, account, "s", keyId, true, 0, "Deleted");
            Assert.Empty(cm.GetKeysInKeyGroup(cs, group.ID));
            cm.DeleteKeyGroup(cs, account, "s", group.ID);
            Assert.Equal(0, cm.GetKeyGroupDetail(cs, account, "s", group.ID).ID);
        }

        // asset types added, changed, checked against locks and keys, deleted; the seeded lists
        [Fact]
        public void AssetTypesVendorsAreas()
        {
            cm.UpdateAssetType(cs, account, "s", 0, "Pump" + tag, "P", "pumps", 0, 1);
            AssetType pump = cm.GetAssetTypes(cs, account, "s", "Pump" + tag, 0).Single();
            cm.UpdateAssetType(cs, account, "s", 0, "Valve" + tag, "V", "valves", pump.ID, 1);
            AssetType valve = cm.GetAssetTypes(cs, account, "s", "Valve" + tag, 1).Single();
            Assert.Equal(new object[] { "V", "valves", pump.ID, "Pump" + tag, 2 },
                new object[] { valve.ShortName, valve.Descriptions, valve.ParentId, valve.ParentName, valve.LevelNumber });
            cm.UpdateAssetType(cs, account, "s", valve.ID, "Valve" + tag, "V2", "valves", pump.ID, 2);
            Assert.Equal("V2", cm.GetAssetTypes(cs, account, "s", "Valve" + tag, 0).Single().ShortName);

            // deleted locks and keys (statusId 3, keyStatus Deleted) do not count
            Sql("INSERT INTO locks (name, assetTypeId, systemName, systemCode, statusId) VALUES (@p0, @p1, RANDOM_BYTES(3), RANDOM_BYTES(16), 2), " +
                "(@p0, @p1, RANDOM_BYTES(3), RANDOM_BYTES(16), 3)", "L" + tag, pump.ID);
            Sql("INSERT INTO `keys` (name, keyStatus, systemName, systemCode) VALUES (@p0, NULL, RANDOM_BYTES(5), RANDOM_BYTES(16)), " +
                "(@p0, NULL, RANDOM_BYTES(5), RANDOM_BYTES(16)), (@p0, 'Deleted', RANDOM_BYTES(5), RANDOM_BYTES(16))", "K" + tag);
            Sql("INSERT INTO keyassettypes (KeyId, AssetTypeId) SELECT k.id, @p1 FROM `keys` k WHERE k.name = @p0", "K" + tag, pump.ID);
            Assert.Equal(new[] { 1, 2, 3, 0 }, new[] { cm.CheckAssetType2LocksKeys(cs, account, "s", pump.ID, 0),
                cm.CheckAssetType2LocksKeys(cs, account, "s", pump.ID, 1), cm.CheckAssetType2LocksKeys(cs, account, "s", pump.ID, 2),
                cm.CheckAssetType2LocksKeys(cs, account, "s", valve.ID, 2) });

            cm.UpdateAssetType(cs, account, "s", valve.ID, "", "", "", 0, 3);
            Assert.Empty(cm.GetAssetTypes(cs, account, "s", "Valve" + tag, 0));

            Assert.Equal(new[] { "Contractor", "Internal staff" }, cm.GetVendors(cs, account, "s", "").Select(v => v.VendorName).Take(2));
            Assert.Equal("Contractor", cm.GetVendors(cs, account, "s", "tract").Single().VendorName);
            Assert.Equal(new[] { "North", "South", "East", "West" }, cm.GetOperationalAreas(cs, account, "s").Take(4).Select(a => a.Name));
        }

        [Fact]
        public void SitesAndOrganizations()
        {
            int top = NewRow("INSERT INTO departments (nameLang1) VALUES (@p0)", "HQ" + tag);
            int dept = NewRow("INSERT INTO departments (nameLang1, parentId) VALUES ('Sales', @p0)", top);
            Assert.Equal("HQ" + tag + "/Sales/", cm.GetFullOrganizations(cs, dept));

            int site = NewRow("INSERT INTO lockgroups (name, siteId, deptId, latitude, longitude, systemName, systemCode) VALUES ('Yard', @p0, @p1, '1.5', @p2, RANDOM_BYTES(3), RANDOM_BYTES(16))",
                "S" + tag, dept, tag);
            Assert.Equal(new[] { 1, 0, 1, 0, 0 }, new[] { cm.CheckIsSiteExisted(cs, account, "s", "S" + tag, dept, 0, 0),
                cm.CheckIsSiteExisted(cs, account, "s", "S" + tag, dept, 0, site), cm.CheckIsSiteExisted(cs, account, "s", "Yard", dept, 1, 0),
                cm.CheckIsSiteExisted(cs, account, "s", "Yard", top, 1, 0), cm.CheckIsSiteExisted(cs, account, "s", "Yard", dept, 1, site) });
            Assert.Equal(new[] { 1, 0, 0 }, new[] { cm.CheckIsSiteLatLongExisted(cs, account, "s", "1.5", tag, 0),
                cm.CheckIsSiteLatLongExisted(cs, account, "s", "1.5", tag, site), cm.CheckIsSiteLatLongExisted(cs, account, "s", "1.6", tag, 0) });
        }
    }
}
