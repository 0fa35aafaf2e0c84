using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Dormenia.Common.Entities;
using Dormenia.Common.Enums;
using Dormenia.Communication;
using Dormenia.Communication.Protocol;
using usbGenericHidCommunications;
using Xunit;
using static BackEnd.Tests.Db;

namespace BackEnd.Tests
{
    /// <summary>
    /// The encoder jobs through ACEncoderBridge against the simulated encoder behind the HID stand-in
    /// (stubs/usbGenericHidCommunications); a key is presented by writing the key file (README). The
    /// database side goes through GarvaRix.
    /// </summary>
    [Collection("simulated encoder")]
    public class EncoderTests : IDisposable
    {
        static readonly int User = new Random().Next(1000, 100000) * 100 + 7;
        static readonly string KeyFile = Path.Combine(Path.GetTempPath(), "encoder-key-" + User + ".xml");
        static readonly byte[] Password = { 0x5A, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88, 0x99, 0xAA, 0xBB, 0xCC, 0xDD, 0xEE, 0x01 };
        static readonly byte[] Code = { 0xC0, 0xDE, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0x01 };

        public EncoderTests()
        {
            servicesettings.WCFServiceIP = Hosts.GarvaRixBase;
            Environment.SetEnvironmentVariable("ENCODER_KEY_FILE", KeyFile);
            Login.LoggedInUserId = User;
            Login.ClientId = User;
            Sql("insert ignore into systempasswords (clientId, systemPassword) values (@p0, @p1)", User, Password);
        }

        public void Dispose()
        {
            File.Delete(KeyFile);
        }

        static ACEncoderBridge Connect()
        {
            var bridge = new ACEncoderBridge { ReferenceUsbDevice = new usbReferenceDevice(0x0483, 0x5750) };
            Assert.True(bridge.ConnectToEncoder());
            return bridge;
        }

        static void Present(string key)
        {
            File.WriteAllText(KeyFile, key);
        }

        static string InitializedKey(string kind, string name)
        {
            return string.Format("<Key Kind=\"{0}\" Hardware=\"{0}\" SysName=\"{1}\" SysCode=\"{2}\" SysPassword=\"{3}\" />",
                kind, name, BitConverter.ToString(Code).Replace("-", ""), BitConverter.ToString(Password).Replace("-", ""));
        }

        static byte[] Now()
        {
            return ProtocolHelper.GetDateTimeBytes(DateTime.UtcNow);
        }

        [Fact]
        public void EncoderConnectsWithTheFactoryKeyAndRegistersItsProgramId()
        {
            // a new encoder: handshake steps 1, 2, 3 (it still has the factory key), 5 and 6
            var bridge = Connect();
            long progId = Login.ProgId;
            Assert.Equal("01000205", Sql("select programmerVersion from usbprogrammers where programmerId = @p0", progId));
            Assert.Equal(progId, Sql("select progId from tempproginfo where userId = @p0", User));
            Assert.Equal(1L, Convert.ToInt64(Sql("select offlineTime is null from devicestatuslog where programmerId = @p0 order by ID desc limit 1", progId)));
            Assert.True(bridge.SetEncoderLedStatus(EnumEncoderLedStatus.ON));
            // it now holds the new key and the program id: steps 1, 2, 5, 6, the id known and kept
            Assert.True(bridge.ConnectToEncoder());
            Assert.Equal(progId, Login.ProgId);
            Assert.True(bridge.SetEncoderLedStatus(EnumEncoderLedStatus.Ready, false));
        }

        [Fact]
        public void KeyHandshakeTellsEachKindOfKey()
        {
            var bridge = Connect();
            Assert.False(bridge.HandShakeWithKey());                    // no key
            Present("blank");
            Assert.True(bridge.HandShakeWithKey());
            Assert.True(bridge.CurrentKeyInfo.IsBlankKey && bridge.CurrentKeyInfo.IsUserKey);
            Present("blank transfer");
            Assert.True(bridge.HandShakeWithKey());
            Assert.True(bridge.CurrentKeyInfo.IsBlankKey && bridge.CurrentKeyInfo.IsTransferKey);
            Present(InitializedKey("UserKey", "0A0B0C0D01"));
            Assert.True(bridge.HandShakeWithKey());
            Assert.True(bridge.CurrentKeyInfo.IsUserKey && !bridge.CurrentKeyInfo.IsBlankKey);
            Assert.Equal(new byte[] { 0x0A, 0x0B, 0x0C, 0x0D, 0x01 }, bridge.CurrentKeyInfo.KeySysName);
            Present(InitializedKey("TransferKey", "0A0B0C0D02"));
            Assert.True(bridge.HandShakeWithKey());
            Assert.True(bridge.CurrentKeyInfo.IsTransferKey && !bridge.CurrentKeyInfo.IsBlankKey);
            Present("blocked");
            Assert.False(bridge.HandShakeWithKey());
            Assert.Equal(EnumKeyType.WRONGKEY, bridge.CurrentKeyInfo.KeyType);
        }

        [Fact]
        public void UserKeyIsCreatedReadAndErased()
        {
            var bridge = Connect();
            Present("blank");
            Assert.True(bridge.HandShakeWithKey());
            byte[] name = { 0x0A, 0x0B, 0x0C, 0x0D, 0x03 };
            Assert.True(bridge.InitializeUserKey(new KeyStructure(name, Code)));
            DateTime now = DateTime.UtcNow;
            Assert.True(bridge.SetTimeToUserKey(ProtocolHelper.GetDateTimeWBytesForUserKey(now, now.DayOfWeek)));
            var temporary = new TemporaryAccessRightContentStructure();
            temporary.Initialize(new byte[] { 0x0C, 0x00, 0x01 }, Code, Now(), new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, 0);
            var permanent = new PermanentAccessRightContentStructure();
            permanent.Initialize(new byte[] { 0x0C, 0x00, 0x02 }, Code);
            var weekly = new WeeklyAccessRightContentStructure();
            weekly.Initialize(new byte[] { 0x0C, 0x00, 0x03 }, Code, Now(), new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, new WeeklyDaySliceStructure(), 0xFF);
            Assert.True(bridge.SetTemporaryAccessRight(temporary));
            Assert.True(bridge.SetPermanentAccessRight(permanent));
            Assert.True(bridge.SetWeeklyAccessRight(weekly));
            Assert.True(bridge.DeleteAccessRight(new byte[] { 0x0C, 0x00, 0x02 }));
            Assert.Equal(new[] { "0C0001", "0C0003" }, KeySlot.Load().Rights.Select(r => r.Lock).ToArray());

            // the key was used at a lock: its log comes back through the 9-byte log records
            File.WriteAllText(KeyFile, File.ReadAllText(KeyFile).Replace("</Key>", "<Log Time=\"2024-03-15 09:30\" Lock=\"0C0001\" Result=\"0\" Counter=\"5\" /></Key>"));
            var logs = new List<UserKeyLogStructure>();
            Assert.True(bridge.GetUserKeyLogs(ref logs));
            UserKeyLog log = LogEventUtil.GetValidUserKeyLogs(logs).Single();
            Assert.Equal("2024/03/15 09:30:00", log.AccessDateTime);
            Assert.Equal("0C0001", log.LockSystemName);
            Assert.Equal(5, log.Counter);
            var battery = new KeyBatteryStatusStructure();
            Assert.True(bridge.GetUserKeyBatteryStatus(ref battery));
            Assert.Equal(EnumKeyBatteryStatus.BAT_FULL, battery.BatteryStatus);
            var version = new KeyVersionStructure();
            Assert.True(bridge.GetUserKeyVersion(ref version));
            Assert.StartsWith("UK", System.Text.Encoding.ASCII.GetString(version.Version));
            string keyTime = string.Empty;
            Assert.True(bridge.GetKeyCurrentTime(EnumKeyType.UKEY, ref keyTime));
            Assert.InRange((DateTime.ParseExact(keyTime, "yyyyMMddHHmm", null) - now).TotalSeconds, -120, 120);

            Assert.True(bridge.EraseUserKey());
            Assert.True(bridge.HandShakeWithKey());
            Assert.True(bridge.CurrentKeyInfo.IsBlankKey);
        }

        [Fact]
        public void TransferKeyIsCreatedReadAndErased()
        {
            var bridge = Connect();
            Present("blank transfer");
            Assert.True(bridge.HandShakeWithKey());
            byte[] name = { 0x0A, 0x0B, 0x0C, 0x0D, 0x04 };
            Assert.True(bridge.InitializeTransferKey(name, Code, 0));
            DateTime now = DateTime.UtcNow;
            Assert.True(bridge.SetTimeToTransferKey(ProtocolHelper.GetDateTimeWBytes(now, now.DayOfWeek)));
            byte[] group = { 0x0D, 0x00, 0x01 };
            Assert.True(bridge.WriteBlankLockInfoToTransferKey(new byte[] { 0x0C, 0x00, 0x05 }, Code, group, Code));
            Assert.True(bridge.WriteBlankLockInfoToTransferKey(new byte[] { 0x0C, 0x00, 0x06 }, Code, group, Code));
            var blackList = new BlackListStructure();
            blackList.Initialize(new byte[] { 0x0C, 0x00, 0x05 }, new byte[] { 0x0A, 0x0B, 0x0C, 0x0D, 0x03 });
            Assert.True(bridge.WriteLockBlackListToTransferKey(blackList));
            Assert.True(bridge.DeleteLock(new byte[] { 0x0C, 0x00, 0x07 }, Code));
            var status = new TransferKeyStatusStructrue();
            Assert.True(bridge.GetTransferKeyStatus(ref status));
            Assert.Equal(new[] { 2, 1, 1, 0, 2 }, new[] { status.InitLocksNumber, status.DelLocksNumber, status.BlackListNumber, status.LogNumber, status.EventNumber }.Select(n => (int)n));

            // the key brought back a lock's log
            File.WriteAllText(KeyFile, File.ReadAllText(KeyFile).Replace("</Key>",
                "<LockLogs Lock=\"0C0005\"><Log Time=\"2024-03-15 09:30\" Key=\"0A0B0C0D03\" Result=\"1\" /></LockLogs></Key>"));
            var lockLogs = new Dictionary<byte[], List<LockLogStructure>>();
            Assert.True(bridge.GetLockLogs(1, ref lockLogs));
            TransferKeyLog lockLog = LogEventUtil.GetValidLockLogs(lockLogs).Single();
            Assert.Equal(new[] { "0C0005", "0A0B0C0D03", "2" }, new[] { lockLog.LockSysName, lockLog.KeySysName, lockLog.Result.ToString() });
            var events = new List<LockEventStructure>();
            Assert.True(bridge.GetLockEvents(ref events));
            Assert.Equal(new[] { "0C0005", "0C0006" }, LogEventUtil.GetValidTransferKeyEvents(events).Select(e => e.LockSysName).ToArray());
            var battery = new KeyBatteryStatusStructure();
            Assert.True(bridge.GetTransferKeyBatteryStatus(ref battery));
            var version = new KeyVersionStructure();
            Assert.True(bridge.GetTransferKeyVersion(ref version));
            Assert.StartsWith("TK", System.Text.Encoding.ASCII.GetString(version.Version));

            Assert.True(bridge.EraseTransferKey());
            Assert.True(bridge.HandShakeWithKey());
            Assert.True(bridge.CurrentKeyInfo.IsBlankKey && bridge.CurrentKeyInfo.IsTransferKey);
        }

        [Fact]
        public void EncoderWorkflowMarksTheLockByIdRecordsTheLoginAndTheKeysLastSeen()
        {
            // 008's workflow: a new lock put on a transfer key (by its id), the login, a key in the encoder
            var db = new CommandDBEnginee();
            byte[] name = BitConverter.GetBytes(User);
            int lockId = Convert.ToInt32(Sql("insert into locks (name, processType, operationStatus, systemName, systemCode) values ('l', 'Lock_Init', 'Pending', RANDOM_BYTES(3), RANDOM_BYTES(16)); select last_insert_id()"));
            Sql("insert into transkeys (name, systemName) values ('t', @p0)", name);
            db.UpdateLockStatusAfterInitilizedById(lockId, 1, 1);
            db.UpdateLoginStatus(User, true, false);
            db.UpdateKeyLastSeen(EnumKeyType.PKEY, name);
            Assert.Equal("init_Completed", Sql("select operationStatus from locks where id = @p0", lockId));
            Assert.Equal(1L, Convert.ToInt64(Sql("select count(*) from logintransactions where userId = @p0 and isLogIn = 1 and isOnlineTime = 0", User)));
            Assert.Equal(1L, Convert.ToInt64(Sql("select count(lastSeen) from transkeys where systemName = @p0", name)));
        }
    }
}
