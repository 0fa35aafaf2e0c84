using System;
using System.Collections.Generic;
using System.Linq;
using Dormenia.Common.Entities;
using Dormenia.Common.Enums;
using Dormenia.Communication;
using Dormenia.DataAccess;
using Xunit;
using static BackEnd.Tests.Db;

namespace BackEnd.Tests
{
    /// <summary>
    /// The encoder station's steps through GarvaRix's relay (CommandsManager, and 002's EncoderManager
    /// and CommandDBEnginee where they wrap them), on the tests' own rows.
    /// </summary>
    public class EncoderStationTests
    {
        static readonly byte[] Code = { 0xC0, 0xDE, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0x23 };
        readonly CommandsManager cm = new CommandsManager();

        public EncoderStationTests()
        {
            servicesettings.WCFServiceIP = Hosts.GarvaRixBase;
        }

        static string Unique()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        static byte[] NewName(byte first, int length)
        {
            return new[] { first }.Concat(Guid.NewGuid().ToByteArray()).Take(length).ToArray();
        }

        static int Insert(string sql, params object[] values)
        {
            return Convert.ToInt32(Sql(sql + "; select last_insert_id()", values));
        }

        [Fact]
        public void RegisteredStationGetsItsClientsPasswordAndSettingsAndAnUnregisteredOneIsRefused()
        {
            string host = "pc-" + Unique(), mac = Unique(), cpu = "cpu-" + Unique(), hdd = "hdd-" + Unique();
            int client = new Random().Next(30000, 60000);
            byte[] password = NewName(0x5A, 16);
            // one station belongs to an account of the client, the other to the client itself
            int user = Insert("insert into accounts (loginName, pwdHash, clientId) values (@p0, '', @p1)", "station" + Unique(), client);
            Sql("insert into systempasswords (clientId, systemPassword) values (@p0, @p1)", client, password);
            Sql("insert into settings (clientId, name, value) values (@p0, 'Language', 'Deutsch')", client);
            Sql("insert into stations (hostName, macAddress, userId) values (@p0, @p1, @p2)", host, mac, user);
            Sql("insert into stations (cpuId, hddId, clientId) values (@p0, @p1, @p2)", cpu, hdd, client);

            Assert.Equal(password, cm.GetSystemPassword("", host, mac, false));
            Assert.Equal(password, cm.GetSystemPassword("", cpu, hdd, true));
            Dictionary<string, string> settings = cm.GetSystemSettings("", cpu, hdd, true);
            Assert.Equal("Deutsch", settings["Language"]);
            Assert.Equal(settings, cm.GetSystemSettings("", host, mac, false));

            // another PC, or the same one changed, is not registered
            foreach (Func<object> call in new Func<object>[] {
                () => cm.GetSystemPassword("", host, "other", false), () => cm.GetSystemPassword("", cpu, "other", true),
                () => cm.GetSystemSettings("", "other", mac, false), () => cm.GetSystemSettings("", "other", hdd, true) })
                Assert.Contains("not registered", Assert.Throws<Exception>(call).Message);
        }

        [Fact]
        public void UserAndTransferKeysWaitingAreListedReadAndMade()
        {
            byte[] name = NewName(0x0A, 5), firstName = NewName(0x0B, 5), secondName = NewName(0x0B, 5);
            int dept = new Random().Next(100000, 900000);
            int keyId = Insert("insert into `keys` (name, nameLang2, serialNumber, systemName, systemCode, processType, operationStatus, deptId) " +
                "values ('Key one', 'Schluessel', 'SN-1', @p0, @p1, 'Userkey_Init', 'Pending', @p2)", name, Code, dept);
            int first = Insert("insert into transkeys (name, nameLang2, serialNumber, systemName, processType, operationStatus) " +
                "values ('TK one', 'TK eins', 'TSN-1', @p0, 'Transferkey_Init', 'Pending')", firstName);
            int second = Insert("insert into transkeys (name, systemName, processType, operationStatus) values ('TK two', @p0, 'Transferkey_Init', 'init_start')", secondName);

            UserKey listed = cm.GetNewKeysToCreate("", dept).Single(k => k.UserKeyID == keyId);
            Assert.Empty(cm.GetNewKeysToCreate("", dept + 1).Where(k => k.UserKeyID == keyId));
            UserKey read = cm.GetNewKeyToCreate("", keyId);
            foreach (UserKey k in new[] { listed, read })
                Assert.Equal(new object[] { "Key one", "Schluessel", "SN-1", Hex(name), Hex(Code) },
                    new object[] { k.NameLang1, k.NameLang2, k.UserKeySerialNumber, Hex(k.SystemName), Hex(k.SystemCode) });
            Assert.Equal(new[] { "TK one:TK eins:TSN-1", "TK two::" },
                cm.GetNewTransKeysToCreate("", 0).Where(t => t.ID == first || t.ID == second).Select(t => t.NameLang1 + ":" + t.NameLang2 + ":" + t.SerialNumber));
            Assert.Equal("TK eins", cm.GetNewTransKeyToCreate("", first).NameLang2);

            // the encoder made them: the user key by its system name, a transfer key by its id, the
            // other by its system name as 008's engine reports it
            cm.InitializeNewUserKey("", name, 1, 1);
            cm.InitializeNewTransferKey("", first, 1, 1);
            new CommandDBEnginee().UpdateTransferKeyAfterInitSent(secondName);
            Assert.DoesNotContain(cm.GetNewKeysToCreate("", 0), k => k.UserKeyID == keyId);
            Assert.DoesNotContain(cm.GetNewTransKeysToCreate("", 0), t => t.ID == first || t.ID == second);
            Assert.Null(cm.GetNewKeyToCreate("", keyId).SystemName);
            Assert.Null(cm.GetNewTransKeyToCreate("", second).NameLang1);
            Assert.Equal("init_Completed,init_Completed,init_Completed", Sql("select group_concat(operationStatus) from (select operationStatus from `keys` where id = @p0 " +
                "union all select operationStatus from transkeys where id in (@p1, @p2)) s", keyId, first, second));
        }

        [Fact]
        public void KeysWaitingToBeErasedAreListedUntilErased()
        {
            byte[] name = NewName(0x0A, 5), transName = NewName(0x0B, 5);
            int keyId = Insert("insert into `keys` (name, serialNumber, systemName, systemCode, keyStatus) values ('Gone', 'SN-2', @p0, @p1, 'PendingDelete')", name, Code);
            int transId = Insert("insert into transkeys (name, serialNumber, systemName, keyStatus) values ('TK gone', 'TSN-2', @p0, 'PendingDelete')", transName);

            UserKey key = cm.GetPendingDeleteKeys("").Single(k => k.ID == keyId);
            Assert.Equal(new object[] { "Gone", "SN-2", Hex(name) }, new object[] { key.NameLang1, key.UserKeySerialNumber, Hex(key.SystemName) });
            Assert.Equal("TSN-2", cm.GetPendingDeleteTransKeys("").Single(t => t.ID == transId).SerialNumber);
            cm.UpdateKeysStatusAfterDelete("", "UKEY", name, 1, 1);
            cm.UpdateKeysStatusAfterDelete("", "PKEY", transName, 1, 1);
            Assert.DoesNotContain(cm.GetPendingDeleteKeys(""), k => k.ID == keyId);
            Assert.DoesNotContain(cm.GetPendingDeleteTransKeys(""), t => t.ID == transId);
        }

        [Fact]
        public void LocksWaitingAreListedMadeAndWaitAgainWhenTheirInitFailed()
        {
            int user = new Random().Next(100000, 900000);
            int dept = user + 1;
            byte[] groupName = NewName(0x0D, 3), lockName = NewName(0x0C, 3);
            int group = Insert("insert into lockgroups (name, systemName, systemCode, deptId) values ('g', @p0, @p1, @p2)", groupName, Code, dept);
            int lockId = Insert("insert into locks (name, nameLang2, serialNumber, systemName, systemCode, lockGroupId, userId, processType, operationStatus) " +
                "values ('Door', 'Tuer', 'LSN-1', @p0, @p1, @p2, @p3, 'Lock_Init', 'Pending')", lockName, Code, group, user);

            Lock blank = cm.GetBlankLocks("", dept).Single(l => l.ID == lockId);
            Assert.Empty(cm.GetBlankLocks("", dept + 1).Where(l => l.ID == lockId));
            Lock read = cm.GetNewLockToCreate("", lockId);
            foreach (Lock l in new[] { blank, read })
                Assert.Equal(new[] { Hex(lockName), Hex(Code), Hex(groupName), Hex(Code) },
                    new[] { Hex(l.SystemName), Hex(l.SystemCode), Hex(l.LockGroupSystemName), Hex(l.LockGroupSystemCode) });
            Assert.Equal(new object[] { group, "Door", "Tuer", "LSN-1", dept }, new object[] { read.LockGroupID, read.NameLang1, read.NameLang2, read.SerialNumber, read.DepartID });

            // the lock went onto a transfer key: it is the latest made, and no longer waits
            cm.UpdateLockStatusAfterNewLockSendToTranskey("", lockName, 1, 1);
            Lock latest = cm.GetLatestInitializedLock("");
            Assert.Equal(new[] { "Door", Hex(lockName) }, new[] { latest.NameLang1, Hex(latest.SystemName) });
            Assert.DoesNotContain(cm.GetBlankLocks("", 0), l => l.ID == lockId);
            Assert.Null(cm.GetNewLockToCreate("", lockId).SystemName);

            // its init failed at the user's station: another user's report leaves it, the user's makes it wait again
            Login.LoggedInUserId = user + 1;
            new EncoderManager().SetLockInitFailed(Hex(lockName));
            Assert.DoesNotContain(cm.GetBlankLocks("", 0), l => l.ID == lockId);
            Login.LoggedInUserId = user;
            new EncoderManager().SetLockInitFailed(Hex(lockName));
            Assert.Contains(cm.GetBlankLocks("", 0), l => l.ID == lockId);
        }

        [Fact]
        public void PresentedUserKeysRightsAndStatusAreReadAndWritten()
        {
            byte[] name = NewName(0x0A, 5), plainName = NewName(0x0A, 5);
            int keyId = Insert("insert into `keys` (name, systemName, systemCode, keyStatus) values ('k', @p0, @p1, 'PendingDelete')", name, Code);
            Insert("insert into `keys` (name, systemName, systemCode) values ('plain', @p0, @p1)", plainName, Code);
            int lockId = Insert("insert into locks (name, systemName, systemCode) values ('l', @p0, @p1)", NewName(0x0C, 3), Code);
            Func<int, int, string, int> right = (statusId, onKey, renewable) => Insert("insert into accessrights (keyId, lockId, scheduleType, startDateTime, endDateTime, statusId, onKey, renewableType) " +
                "values (@p0, @p1, 'temporary', '2024-03-01 08:00', '2030-03-01 08:00', @p2, @p3, @p4)", keyId, lockId, statusId, onKey, (object)renewable ?? DBNull.Value);
            int added = right(1, 0, null), deleted = right(2, 0, null), sent = right(1, 0, null), renewed = right(1, 1, "Weekly");

            // what the encoder has to do with each key
            bool isDelete = false, isRenew = false, isUpdate = false;
            DateTime serverTime = DateTime.MinValue;
            cm.GetUserKeyStatusInfo("", "UKEY", name, ref isDelete, ref isRenew, ref isUpdate, ref serverTime);
            Assert.Equal(new[] { true, true, true }, new[] { isDelete, isRenew, isUpdate });
            Assert.InRange((serverTime - DateTime.UtcNow).TotalMinutes, -2, 2);
            new EncoderManager().GetUserKeyStatusInfo("UKEY", plainName, ref isDelete, ref isRenew, ref isUpdate, ref serverTime);
            Assert.Equal(new[] { false, false, false }, new[] { isDelete, isRenew, isUpdate });

            // the rights to write or take off, and the renewable one an IP encoder renews
            Dictionary<int, AccessRight> changed = cm.GetKeyAccessRights("", name, "usp_ACGetUpdatedKeyAccessRights");
            Assert.Equal(new[] { added, deleted, sent }, changed.Keys);
            Assert.Equal(new[] { EnumEntityStatus.Added, EnumEntityStatus.Deleted }, new[] { changed[added].EntityStatus, changed[deleted].EntityStatus });
            Assert.Equal(EnumRenewableType.Weekly, cm.GetKeyRenewAccessRightsForIP("", name).Single().Value.RenewableSchedule.RenewableType);
            cm.UpdateNormalUserKeyAfterAccessRightSent("", sent);
            Assert.Equal(new[] { added, deleted }, cm.GetKeyAccessRights("", name, "usp_ACGetUpdatedKeyAccessRights").Keys);
            cm.UpdateEditedAccessRights("", changed.Values.Where(r => r.ID != sent).ToList());
            Assert.Empty(cm.GetKeyAccessRights("", name, "usp_ACGetUpdatedKeyAccessRights"));

            // the key's battery, version and logs read at the station
            cm.DownloadUserKeyStatusInfoToDB("", "UKEY", name, 1, "UK0105", 1, 1,
                "<ArrayOfUserKeyLog><UserKeyLog LogDate=\"2024/03/15 09:30:00\" LockSysName=\"0C0001\" AccessResult=\"0\" LeftCount=\"5\" /></ArrayOfUserKeyLog>");
            KeyInformation info = cm.GetKeyDetailInfo("", "UKEY", name);
            Assert.Equal(new object[] { 1, "UK0105" }, new object[] { info.KeyBatteryStatus, info.KeyFirmVersion });
            Assert.Equal("0C0001", Sql("select lockSystemName from userkeylogs where keySystemName = @p0", name));
        }

        [Fact]
        public void EncoderStatusIsRecordedAtItsStation()
        {
            string host = "pc-" + Unique(), mac = Unique(), ipMac = Unique();
            string pendingIp = "10.23." + new Random().Next(256) + "." + new Random().Next(256), offlineIp = pendingIp + "9";
            int usb = Insert("insert into stations (hostName, macAddress) values (@p0, @p1)", host, mac);
            int online = Insert("insert into stations (IPv4, macAddress) values ('10.23.0.1', @p0)", ipMac);
            int pending = Insert("insert into stations (IPv4) values (@p0)", pendingIp);
            int offline = Insert("insert into stations (IPv4) values (@p0)", offlineIp);
            Func<int, object> status = id => Sql("select encoderStatus from stations where id = @p0", id);

            new EncoderManager().UpdateUsbEncoderStatus(host, true, mac);
            Assert.Equal("Online", status(usb));
            cm.UpdateUsbEncoderStatus("", host, false, mac);
            Assert.Equal("Offline", status(usb));
            cm.UpdateIPEncoderStatus("", pendingIp, "10.0.0.0," + offlineIp, "x," + ipMac);
            Assert.Equal(new object[] { "Online", "Pending", "Offline" }, new[] { status(online), status(pending), status(offline) });

            // the connect client could not write its log file
            Login.LoggedInUserId = usb;
            Login.ClientId = 23;
            new EncoderManager().WriteLogfileException();
            Assert.Equal(23, Sql("select clientId from connectlogfailures where userId = @p0", usb));
        }
    }
}
