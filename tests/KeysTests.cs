using System;
using System.Linq;
using Dormenia.Common;
using Dormenia.Common.Entities;
using Dormenia.Common.Enums;
using Dormenia.DataAccess;
using Xunit;
using static BackEnd.Tests.Db;

namespace BackEnd.Tests
{
    /// <summary>User keys, access rights and access-right profiles through CommandsManager (direct path).</summary>
    public class KeysTests
    {
        const string Cs = Hosts.ConnectString;
        readonly CommandsManager cm = new CommandsManager();
        readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 8);

        int NewKey(UserKey key, out byte[] name)
        {
            int id = 0;
            byte[] code = null;
            string arIds = "";
            name = null;
            key.AccountID = 7;
            key.SessionID = "s";
            cm.InsertNewKey(Cs, key, ref id, ref name, ref code, ref arIds);
            return id;
        }

        static int Insert(string sql, params object[] values)
        {
            return Convert.ToInt32(Sql(sql + "; select last_insert_id()", values));
        }

        static AccessRight Right(EnumScheduleType type, int lockId, string start, string end)
        {
            return new AccessRight { ScheduleType = type, LockID = lockId, EntityStatus = EnumEntityStatus.Added, StartDate = start, EndDate = end };
        }

        [Fact]
        public void UserKeyInsertReadModifyDelete()
        {
            int dept = Insert("insert into departments (nameLang1) values (@p0)", "D" + tag);
            int user = Insert("insert into KeyUsers (fnameLang1, lnameLang1, deptId) values ('Ann', @p0, @p1)", tag, dept);
            int group = Insert("insert into keygroups (nameLang1) values (@p0)", "G" + tag);
            int asset = Insert("insert into assettypes (TypeName) values (@p0)", "A" + tag);
            Sql("insert into keytypes (name) values (@p0)", "T" + tag);
            var key = new UserKey { NameLang1 = "K" + tag, NameLang2 = "K2", DescLang1 = "desc", UserKeySerialNumber = "SN" + tag, UserKeyGroupID = group,
                KeyUser = new KeyUser { UserID = user }, UserKeyType = "T" + tag, VendorName = "V",
                UserKeyAssetTypes = new[] { new UserKeyToAssetType { AssetTypeId = asset } }.ToList() };
            byte[] name;
            int id = NewKey(key, out name);
            Assert.Equal(5, name.Length);
            // the row the encoder takes: the account's, waiting for Userkey_Init
            Assert.Equal("7 Userkey_Init Pending", Sql("select concat_ws(' ', userId, processType, operationStatus) from `keys` where id = @p0", id));

            UserKey detail = cm.GetUserKeyDetail(Cs, 7, "s", id);
            Assert.Equal(new object[] { "K" + tag, "SN" + tag, group, asset.ToString(), 0, dept },
                new object[] { detail.NameLang1, detail.UserKeySerialNumber, detail.UserKeyGroupID, detail.AssetTypeId, detail.OprArea, detail.DepartmentID });
            Assert.Equal("K2", cm.GetAllKeys(Cs, 7, "s").Single(k => k.UserKeyID == id).NameLang2);
            Assert.Equal(id, cm.GetKeysInKeyGroup(Cs, group).Single().UserKeyID);
            Assert.DoesNotContain(cm.GetFreeUserKeys(Cs, 7, "s"), k => k.UserKeyID == id);
            UserKey found = cm.GetUserKeysByKeyword(Cs, 7, "s", tag).Single();
            Assert.Equal(new object[] { id, "Ann", "G" + tag, "T" + tag, Hex(name), "A" + tag, "D" + tag },
                new object[] { found.ID, found.KeyUser.FnameLang1, found.KeyGroupName, found.UserKeyType, Hex(found.SystemName), found.UserKeyAssetTypes.Single().AssetTypeName, found.DepartmentName });
            Assert.Equal("SN" + tag, cm.GetSerialNumberByKeySystemName(Cs, name));
            Assert.Equal(1, cm.CheckKeyNameIsExist(Cs, 7, "s", "K" + tag, "", 0));
            Assert.Equal(0, cm.CheckKeyNameIsExist(Cs, 7, "s", "K" + tag, "", id));
            Assert.Equal(1, cm.CheckKeySerialNumberIsExist(Cs, 7, "s", "SN" + tag, 0, 0));
            // a key with an operational area names it through Messages (WPF), so this one has none
            Assert.Equal(user, cm.GetToBeActivatedUserKeys(Cs, 7, "s").Single(k => k.ID == id).KeyUser.UserID);

            key.UserKeyID = key.ID = id;
            key.NameLang1 = "M" + tag;
            key.KeyUser.DepartID = 4;
            key.OprArea = 2;
            key.UserKeyAssetTypes = null;
            string arIds = "";
            cm.ModifyKey(Cs, key, ref arIds);
            detail = cm.GetUserKeyDetail(Cs, 7, "s", id);
            Assert.Equal(new object[] { "M" + tag, 4, 2, "" }, new object[] { detail.NameLang1, detail.DepartmentID, detail.OprArea, detail.AssetTypeId });

            Assert.Equal((int)EnumUserKeyStatus.Original, cm.IsActiveUserKey(Cs, 7, "s", id));
            cm.UpdateKeyStatus(Cs, name, 1, 1);
            Assert.Equal((int)EnumUserKeyStatus.Initialized, cm.IsActiveUserKey(Cs, 7, "s", id));

            // a returned key is erased by the encoder when it next sees it
            cm.DeleteKey(Cs, 7, "s", id, true, 0, "Deleted");
            Assert.Equal((int)EnumUserKeyStatus.Cancelled, cm.IsActiveUserKey(Cs, 7, "s", id));
            Assert.Equal("PendingDelete " + user, Sql("select concat_ws(' ', keyStatus, deletedKeyUserId) from `keys` where id = @p0", id));
            Assert.Null(Sql("select KeyUserId from Keyuser_Keys where KeyId = @p0", id));
            Assert.DoesNotContain(cm.GetAllKeys(Cs, 7, "s"), k => k.UserKeyID == id);
            Assert.Empty(cm.GetUserKeysByKeyword(Cs, 7, "s", tag));
            // an id that does not exist reads as an empty key
            Assert.Equal(0, cm.GetUserKeyDetail(Cs, 7, "s", -1).UserKeyID);
        }

        // The rights a key is given, read back by the desktop and by the encoder (007's procedure
        // through GarvaRix), changed, deleted and brought onto the key.
        [Fact]
        public void AccessRightsOfAKey()
        {
            servicesettings.WCFServiceIP = Hosts.GarvaRixBase;
            int group = Insert("insert into lockgroups (name, systemName, systemCode) values (@p0, @p1, @p1)", "S" + tag, new byte[] { 0x0C, 1 });
            byte[] lockName = Guid.NewGuid().ToByteArray().Take(3).ToArray();
            int lockId = Insert("insert into locks (name, systemName, systemCode, lockGroupId) values (@p0, @p1, @p1, @p2)", "L" + tag, lockName, group);
            byte[] name;
            int keyId = NewKey(new UserKey { NameLang1 = "K" + tag }, out name);
            Assert.Contains(cm.GetFreeUserKeys(Cs, 7, "s"), k => k.UserKeyID == keyId);

            var weekly = Right(EnumScheduleType.Weekly, lockId, "2024-03-01 08:00", "0");
            weekly.DailySlots.Everyday.Add(new Slot { StartTime = "08:00", EndTime = "17:00" });
            weekly.DailySlots.Monday.Add(new Slot { StartTime = "18:00", EndTime = "24:00" });
            weekly.Renewable = true;
            weekly.RenewableSchedule = new RenewableSchedule { RenewableType = EnumRenewableType.Weekly, NumberInterval = 1, DayNumber = 2, RenewTime = "06:00" };
            var group1 = Right(EnumScheduleType.Permanent, 0, "2024-03-01 00:00", "0");
            group1.LockGroupID = group;
            var rights = new AccessRights { Right(EnumScheduleType.Temporary, lockId, "2024-03-01 08:00", "2024-03-31 18:00"), group1, weekly };
            string ids = "";
            cm.InsertNewAccessRight(Cs, 7, "s", SerializationHelper.Serialize(rights), keyId, ref ids);
            int[] id = ids.Split(',').Select(int.Parse).ToArray();
            Assert.Equal(3, id.Length);

            AccessRights read = cm.GetAccessRightsByKeyID(Cs, 7, "s", keyId, EnumAccessRightType.KeyAccessRight, true);
            Assert.Equal("Temporary Permanent Weekly", string.Join(" ", read.Select(r => r.ScheduleType)));
            Assert.Equal(new[] { "L" + tag, "ALL", "L" + tag }, read.Select(r => r.LockName));
            Assert.Equal("2024-03-31 18:00:00", read[0].EndDate);
            Assert.Equal(new object[] { "08:00", "18:00", EnumRenewableType.Weekly, true },
                new object[] { read[2].DailySlots.Everyday.Single().StartTime, read[2].DailySlots.Monday.Single().StartTime, read[2].RenewableSchedule.RenewableType, read[2].Renewable });
            var encoder = cm.GetKeyUpdatedAccessRights("", name);
            Assert.Equal(id, encoder.Keys.OrderBy(i => i));
            Assert.Equal(2, encoder[id[2]].DailySlots.Monday.Count); // every day's slot and its own
            Assert.Equal(Hex(lockName), Hex(encoder[id[0]].LockSystemName));
            // the renewable weekly right goes onto the key cut to the end of its cycle
            var image = Dormenia.Communication.AccessRightUtil.GenerateKeyRenewAccessRights(name, name, new System.Collections.Generic.List<AccessRight> { encoder[id[2]] });
            Assert.NotEqual("FFFFFFFF", Hex(image.WeeklyRights[id[2]].EndDateTime));

            Assert.Equal(2, cm.CheckKeyAccessRightExist(Cs, 7, "s", 0, keyId, lockId, 0, EnumAccessRightType.KeyAccessRight));
            Assert.Equal(1, cm.CheckKeyAccessRightExist(Cs, 7, "s", id[0], keyId, lockId, 0, EnumAccessRightType.KeyAccessRight));
            Assert.Equal(1, cm.CheckKeyAccessRightExist(Cs, 7, "s", 0, keyId, 0, group, EnumAccessRightType.KeyAccessRight));

            read[0].EndDate = "2024-04-30 18:00";
            cm.ModifyAccessRight(Cs, 7, "s", id[0], SerializationHelper.Serialize(new AccessRights { read[0] }));
            Assert.Equal("2024-04-30 18:00:00", cm.GetAccessRightsByKeyID(Cs, 7, "s", keyId, EnumAccessRightType.KeyAccessRight, true)[0].EndDate);

            // the key's rights by their status: one added, the weekly one changed, the group one deleted
            read[1].EntityStatus = EnumEntityStatus.Deleted;
            read[2].EntityStatus = EnumEntityStatus.Changed;
            read[2].DailySlots = new DailySlots();
            read[2].DailySlots.Weekends.Add(new Slot { StartTime = "10:00", EndTime = "12:00" });
            var edit = new AccessRights { read[1], read[2], Right(EnumScheduleType.Permanent, lockId, "2024-05-01 00:00", "0") };
            ids = "";
            cm.ModifyKeyAccessRight(Cs, 7, "s", SerializationHelper.Serialize(edit), keyId, ref ids);
            int added = int.Parse(ids.Split(',')[1]);
            read = cm.GetAccessRightsByKeyID(Cs, 7, "s", keyId, EnumAccessRightType.KeyAccessRight, true);
            Assert.Equal(new[] { id[0], id[2], added }, read.Select(r => r.ID));
            Assert.Equal("10:00", read[1].DailySlots.Weekends.Single().StartTime);

            cm.DeleteAccessRight(Cs, 7, "s", id[0]);
            Assert.Equal(new[] { id[2], added }, cm.GetAccessRightsByKeyID(Cs, 7, "s", keyId, EnumAccessRightType.KeyAccessRight, true).Select(r => r.ID));
            encoder = cm.GetKeyUpdatedAccessRights("", name);
            Assert.Equal(EnumEntityStatus.Deleted, encoder[id[0]].EntityStatus);

            // a CGS Plus key's rights take effect without the encoder
            cm.UpdateAccessRightStatus(Cs, 7, "s", keyId, added.ToString());
            Assert.DoesNotContain(added, cm.GetKeyUpdatedAccessRights("", name).Keys);
            // the encoder's result of writing the changes
            cm.UpdateAccessRightAfterUpdated(Cs, name, false);
            Assert.Equal((int)EnumUserKeyStatus.AccessRightsFailed, cm.IsActiveUserKey(Cs, 7, "s", keyId));
            cm.UpdateAccessRightAfterUpdated(Cs, name, true);
            Assert.Empty(cm.GetKeyUpdatedAccessRights("", name));
            Assert.Equal((int)EnumUserKeyStatus.Original, cm.IsActiveUserKey(Cs, 7, "s", keyId));
        }

        // InsertNewKey and ActivateAccessRights store the rights, then compare the key type with
        // Messages' text, which needs WPF: under Mono they throw there.
        [Fact]
        public void KeyRightsAreStoredBeforeTheKeyTypeCheckReachesWpf()
        {
            int lockId = Insert("insert into locks (name, systemName, systemCode) values (@p0, RANDOM_BYTES(3), RANDOM_BYTES(16))", "L" + tag);
            var key = new UserKey { NameLang1 = "K" + tag, UserKeyType = "Normal Key" };
            key.AccessRightList.Add(Right(EnumScheduleType.Permanent, lockId, "2024-03-01 00:00", "0"));
            int id = 0;
            byte[] name = null, code = null;
            string ids = "";
            Assert.Throws<System.IO.FileNotFoundException>(() => cm.InsertNewKey(Cs, key, ref id, ref name, ref code, ref ids));
            key.ID = id;
            Assert.Single(cm.GetAccessRightsByKeyID(Cs, 7, "s", key.ID, EnumAccessRightType.KeyAccessRight, true));

            key.AccessRightList[0].LockID = 0;
            Assert.Throws<System.IO.FileNotFoundException>(() => cm.ActivateAccessRights(Cs, key));
            Assert.Equal(2, cm.GetAccessRightsByKeyID(Cs, 7, "s", key.ID, EnumAccessRightType.KeyAccessRight, true).Count);
        }

        [Fact]
        public void AccessRightProfiles()
        {
            int lockId = Insert("insert into locks (name, systemName, systemCode) values (@p0, RANDOM_BYTES(3), RANDOM_BYTES(16))", "L" + tag);
            var weekly = Right(EnumScheduleType.Weekly, lockId, "2024-03-01 00:00", "0");
            weekly.DailySlots.Weekdays.Add(new Slot { StartTime = "07:00", EndTime = "19:00" });
            var profile = new AccessRightProfile { NameLang1 = "P" + tag, NameLang2 = "P2" + tag, DescLang1 = "d",
                AccessRightList = new AccessRights { weekly, Right(EnumScheduleType.Temporary, lockId, "2024-03-01 00:00", "2024-03-02 00:00") } };
            cm.InsertNewAccessRightsProfile(Cs, 7, "s", profile);
            profile.ID = cm.GetAccessRightProfilesByKeyword(Cs, 7, "s", tag).Single().ID;
            Assert.Equal(1, cm.CheckARProfileNameIsExist(Cs, 7, "s", "P" + tag, "", 0));
            Assert.Equal(0, cm.CheckARProfileNameIsExist(Cs, 7, "s", "P" + tag, "P2" + tag, profile.ID));
            AccessRights read = cm.GetAccessRightsByKeyID(Cs, 7, "s", profile.ID, EnumAccessRightType.AccessRightProfile, true);
            Assert.Equal("07:00", read[0].DailySlots.Weekdays.Single().StartTime);
            Assert.Equal(2, cm.CheckKeyAccessRightExist(Cs, 7, "s", 0, profile.ID, lockId, 0, EnumAccessRightType.AccessRightProfile));
            Assert.Equal(1, cm.CheckKeyAccessRightExist(Cs, 7, "s", read[0].ID, profile.ID, lockId, 0, EnumAccessRightType.AccessRightProfile));

            // an empty list keeps the stored rights; a right marked deleted goes
            profile.NameLang1 = "Q" + tag;
            profile.AccessRightList = null;
            cm.UpdateAccessRightProfile(Cs, 7, "s", profile);
            Assert.Equal(2, cm.GetAccessRightsByKeyID(Cs, 7, "s", profile.ID, EnumAccessRightType.AccessRightProfile, true).Count);
            profile.AccessRightList[1].EntityStatus = EnumEntityStatus.Deleted;
            cm.UpdateAccessRightProfile(Cs, 7, "s", profile);
            Assert.Equal(EnumScheduleType.Weekly, cm.GetAccessRightsByKeyID(Cs, 7, "s", profile.ID, EnumAccessRightType.AccessRightProfile, true).Single().ScheduleType);
            Assert.Equal("Q" + tag, cm.GetAccessRightProfilesByKeyword(Cs, 7, "s", tag).Single().NameLang1);

            cm.DeleteAccessRightProfile(Cs, 7, "s", profile);
            Assert.Empty(cm.GetAccessRightProfilesByKeyword(Cs, 7, "s", tag));
            Assert.Empty(cm.GetAccessRightsByKeyID(Cs, 7, "s", profile.ID, EnumAccessRightType.AccessRightProfile, true));
        }

        // A key lost and reported by SMS is barred from its locks (read as the encoder reads the
        // list for a transfer key); the site its CGS requests opened must be closed again.
        [Fact]
        public void BlacklistKeyBySmsAndRequestedSite()
        {
            servicesettings.WCFServiceIP = Hosts.GarvaRixBase;
            byte[] lockName = Guid.NewGuid().ToByteArray().Take(3).ToArray();
            int lockId = Insert("insert into locks (name, systemName, systemCode) values (@p0, @p1, @p1)", "L" + tag, lockName);
            byte[] name;
            int keyId = NewKey(new UserKey { NameLang1 = "K" + tag }, out name);
            string ids = "";
            cm.InsertNewAccessRight(Cs, 7, "s", SerializationHelper.Serialize(new AccessRights { Right(EnumScheduleType.Permanent, lockId, "2024-03-01 00:00", "0") }), keyId, ref ids);
            cm.UpdateKeyStatus(Cs, name, 1, 1);

            Assert.True(cm.CheckRequestedSiteClosedByKey(Cs, keyId));
            Sql("insert into cgscoderequestlogs (KeyId, LockGroupId, OperationType, Description, ErrorIndex) values (@p0, 1, 'O', 'OPENED', 1)", keyId);
            Assert.False(cm.CheckRequestedSiteClosedByKey(Cs, keyId));
            Sql("insert into cgscoderequestlogs (KeyId, LockGroupId, OperationType, Description, ErrorIndex, EventTime) values (@p0, 1, 'C', 'CLOSED', 1, now() + interval 1 second)", keyId);
            Assert.True(cm.CheckRequestedSiteClosedByKey(Cs, keyId));

            cm.BlacklistKeyBySmsGateway(Cs, 7, "s", keyId);
            Assert.Equal((int)EnumUserKeyStatus.Cancelled, cm.IsActiveUserKey(Cs, 7, "s", keyId));
            Assert.Equal(Hex(name), Hex(cm.GetBlackListLocks("")[FunctionFactory.ToHexString(lockName)].KeySysNameList.Single()));
            Assert.Equal("4 Blacklisted", Sql("select concat_ws(' ', k.deleteReason, k.deleteType) from `keys` k join blacklistedKeys b on b.keyid = k.id where k.id = @p0", keyId));
            Assert.Empty(cm.GetAccessRightsByKeyID(Cs, 7, "s", keyId, EnumAccessRightType.KeyAccessRight, true));
        }
    }
}
