using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Dormenia.Common.Entities;
using Dormenia.Common.Enums;
using MineRia;
using Xunit;
using static BackEnd.Tests.Db;

namespace BackEnd.Tests
{
    /// <summary>
    /// MineRia (007) as scripts/mineria.sh runs it, with the stand-in encoder, called over net.tcp
    /// the way the desktop program calls it.
    /// </summary>
    public class MineRiaTests
    {
        static readonly Random Random = new Random();
        static readonly byte[] Code = { 0xC0, 0xDE, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0x07 };

        class Callback : IOperationCallback, IAcsysconnectAgentCallback
        {
            public void OnCallbackReturn(CreateLocksResult createLocksResult) { }
            public void OnCallbackReturn(string message) { }
        }

        /// <summary>
        /// Calls the service through a channel of its own and closes it again, so no session is left
        /// open on the service.
        /// </summary>
        static R Call<T, R>(string address, Func<T, R> call)
        {
            var factory = new DuplexChannelFactory<T>(new InstanceContext(new Callback()), new NetTcpBinding(SecurityMode.None), new EndpointAddress(address));
            try
            {
                return call(factory.CreateChannel());
            }
            finally
            {
                factory.Abort();
            }
        }

        /// <summary>Asks until the engine has handshaken with the key in the slot, or 30 s pass.</summary>
        static KeyInformation KeyInfoWhen(Func<KeyInformation, bool> seen)
        {
            KeyInformation info = Call<IMineRia, KeyInformation>(Hosts.MineRia, m => m.QueryKeyInfo());
            for (int i = 0; i < 60 && !seen(info); i++)
            {
                Thread.Sleep(500);
                info = Call<IMineRia, KeyInformation>(Hosts.MineRia, m => m.QueryKeyInfo());
            }
            return info;
        }

        /// <summary>A system name of 5 bytes no other test run uses.</summary>
        static byte[] NewName(byte kind)
        {
            var name = new byte[5];
            Random.NextBytes(name);
            name[0] = kind;
            return name;
        }

        /// <summary>Asks the database until it gives the value wanted, or 30 s pass.</summary>
        static object SqlWhen(object wanted, string sql, params object[] values)
        {
            object value = Sql(sql, values);
            for (int i = 0; i < 60 && !Equals(value, wanted); i++)
            {
                Thread.Sleep(500);
                value = Sql(sql, values);
            }
            return value;
        }

        /// <summary>An initialized key of this system in the slot (client 0's system password).</summary>
        static void Present(string kind, byte[] name, string content)
        {
            File.WriteAllText(Hosts.EncoderKeyFile, string.Format("<Key Kind=\"{0}\" Hardware=\"{0}\" SysName=\"{1}\" SysCode=\"{2}\" SysPassword=\"4D696E65526961205379734B65793037\">{3}</Key>",
                kind, Hex(name), Hex(Code), content));
        }

        static int Insert(string sql, params object[] values)
        {
            return Convert.ToInt32(Sql(sql + "; select last_insert_id()", values));
        }

        static string SlotText()
        {
            return File.ReadAllText(Hosts.EncoderKeyFile);
        }

        [Fact]
        public void QueryStatusAnswersReady()
        {
            Assert.True(Call<IMineRia, bool>(Hosts.MineRia, m => m.QueryStatus()));
        }

        [Fact]
        public void QueryKeyInfoShowsThePresentedKey()
        {
            File.WriteAllText(Hosts.EncoderKeyFile, "blank");
            try
            {
                Assert.True(KeyInfoWhen(k => k.IsBlankKey).IsBlankKey);
            }
            finally
            {
                File.Delete(Hosts.EncoderKeyFile);
            }
        }

        [Fact]
        public void ControlServiceOperationsAnswerTrue()
        {
            Assert.True(Call<IAcsysconnectControlService, bool>(Hosts.MineRiaControl, control =>
            {
                control.GetDisplayMessage();
                return control.Start() && control.Stop() && control.Pause() && control.Resume()
                    && control.ReattachEncoder() && control.DetachEncoder() && control.FindAndAttachEncoder();
            }));
        }

        [Fact]
        public void CreateUserKeyWritesTheKeyWithItsRights()
        {
            byte[] name = NewName(0x0A);
            int keyId = Convert.ToInt32(Sql("insert into `keys` (name, systemName, systemCode, operationStatus) values ('k', @p0, @p1, 'Pending'); select last_insert_id()", name, Code));
            var key = new UserKey { SystemName = name, SystemCode = Code };
            foreach (var type in new[] { EnumScheduleType.Temporary, EnumScheduleType.Permanent, EnumScheduleType.Weekly })
            {
                var right = new AccessRight { LockID = 1, LockSystemName = new byte[] { 0x0C, 0x00, (byte)type }, LockSystemCode = Code, ScheduleType = type, EntityStatus = EnumEntityStatus.Added, StartDate = "2024-03-01 08:00", EndDate = "0" };
                right.ID = Convert.ToInt32(Sql("insert into accessrights (keyId, lockId, scheduleType, startDateTime) values (@p0, 1, @p1, '2024-03-01 08:00'); select last_insert_id()", keyId, type.ToString()));
                right.DailySlots.Everyday.Add(new Slot { StartTime = "08:00", EndTime = "17:00" });
                key.AccessRightList.Add(right);
            }
            // refused while the engine is paused, the key is not left for the encoder to write
            var paused = new global::MineRia.MineRia { IsReady = false };
            Assert.Equal(EnumCreateUserKeyResult.Failed, paused.CreateUserKey(key));
            Assert.Null(paused.Key);

            File.WriteAllText(Hosts.EncoderKeyFile, "blank");
            try
            {
                Assert.Equal(EnumCreateUserKeyResult.Succeed, Call<IMineRia, EnumCreateUserKeyResult>(Hosts.MineRia, m => m.CreateUserKey(key)));
                string slot = SlotText();
                Assert.Contains("Kind=\"UserKey\"", slot);
                Assert.Contains("Type=\"Temporary\"", slot);
                Assert.Contains("Type=\"Permanent\"", slot);
                Assert.Contains("Type=\"Weekly\"", slot);
                Assert.Equal("init_Completed", Sql("select operationStatus from `keys` where id = @p0", keyId));
                Assert.Equal(3L, Convert.ToInt64(Sql("select count(*) from accessrights where keyId = @p0 and onKey = 1", keyId)));
                Assert.Equal("UK 1.02", SqlWhen("UK 1.02", "select firmwareVersion from `keys` where id = @p0", keyId));
            }
            finally
            {
                File.Delete(Hosts.EncoderKeyFile);
            }
        }

        [Fact]
        public void CreateTranskeyInitializesTheTransferKey()
        {
            byte[] name = NewName(0x0B);
            int keyId = Convert.ToInt32(Sql("insert into transkeys (name, systemName, systemCode, operationStatus) values ('t', @p0, @p1, 'Pending'); select last_insert_id()", name, Code));
            File.WriteAllText(Hosts.EncoderKeyFile, "blank transfer");
            try
            {
                Assert.True(Call<IMineRia, bool>(Hosts.MineRia, m => m.CreateTranskey(new TransKey { SystemName = name, SystemCode = Code })));
                Assert.Contains("Kind=\"TransferKey\"", SlotText());
                Assert.Equal("TK 1.04", SqlWhen("TK 1.04", "select firmwareVersion from transkeys where id = @p0", keyId));
            }
            finally
            {
                File.Delete(Hosts.EncoderKeyFile);
            }
        }

        [Fact]
        public void PresentedUserKeyGetsItsRightsChangedAndGivesItsLogs()
        {
            byte[] name = NewName(0x0A), added = NewName(0x0C), deleted = NewName(0x0C), renewed = NewName(0x0C);
            int keyId = Insert("insert into `keys` (name, systemName, systemCode) values ('k', @p0, @p1)", name, Code);
            int[] rights = new int[3];
            int i = 0;
            foreach (byte[] lockName in new[] { added, deleted, renewed })
            {
                int lockId = Insert("insert into locks (name, systemName, systemCode) values ('l', @p0, @p1)", lockName.Take(3).ToArray(), Code);
                rights[i++] = Insert("insert into accessrights (keyId, lockId, scheduleType, startDateTime, statusId, onKey) values (@p0, @p1, 'permenent', '2024-03-01', @p2, @p3)",
                    keyId, lockId, i == 2 ? 2 : 1, i == 3 ? 1 : 0);
            }
            Sql("update accessrights set scheduleType = 'temporary', renewableType = 'Daily', numberInterval = 1, renewTime = '00:00' where id = @p0", rights[2]);
            Present("UserKey", name, string.Format("<Right Type=\"Permanent\" Lock=\"{0}\" Code=\"{1}\" Dst=\"0\" /><Log Time=\"2024-03-15 09:30\" Lock=\"0C0001\" Result=\"0\" Counter=\"5\" />",
                Hex(deleted.Take(3).ToArray()), Hex(Code)));
            try
            {
                Assert.Equal(1L, SqlWhen(1L, "select count(*) from accessrights where id = @p0 and renewedUntil is not null", rights[2]));
                Assert.Equal(2L, Convert.ToInt64(Sql("select count(*) from accessrights where id in (@p0, @p1) and onKey = 1", rights[0], rights[1])));
                Assert.Equal("0C0001", Sql("select lockSystemName from userkeylogs where keySystemName = @p0", name));
                string slot = SlotText();
                Assert.Contains("Lock=\"" + Hex(added.Take(3).ToArray()) + "\"", slot);
                Assert.DoesNotContain("Lock=\"" + Hex(deleted.Take(3).ToArray()) + "\"", slot);
                Assert.Contains("Type=\"Temporary\" Lock=\"" + Hex(renewed.Take(3).ToArray()) + "\"", slot);
                Assert.DoesNotContain("<Log ", slot);
            }
            finally
            {
                File.Delete(Hosts.EncoderKeyFile);
            }
        }

        [Fact]
        public void PresentedTransferKeyTakesDeletedLocksAndBlacklistAndGivesItsLogs()
        {
            byte[] name = NewName(0x0B), deleted = NewName(0x0C), barred = NewName(0x0C), user = NewName(0x0A);
            Insert("insert into transkeys (name, systemName, systemCode) values ('t', @p0, @p1)", name, Code);
            int groupId = Insert("insert into lockgroups (name, systemName, systemCode) values ('g', @p0, @p1)", NewName(0x0D).Take(3).ToArray(), Code);
            int deletedId = Insert("insert into locks (name, systemName, systemCode, lockGroupId, processType, operationStatus) values ('d', @p0, @p1, @p2, 'Lock_Delete', 'Pending')",
                deleted.Take(3).ToArray(), Code, groupId);
            int barredId = Insert("insert into locks (name, systemName, systemCode, lockGroupId) values ('b', @p0, @p1, @p2)", barred.Take(3).ToArray(), Code, groupId);
            int userId = Insert("insert into `keys` (name, systemName, systemCode) values ('u', @p0, @p1)", user, Code);
            Sql("insert into blacklists (keyId, lockId) values (@p0, @p1)", userId, barredId);
            Present("TransferKey", name, "<LockLogs Lock=\"0C0001\"><Log Time=\"2024-03-15 09:30\" Key=\"" + Hex(user) + "\" Result=\"0\" /></LockLogs>"
                + "<Event Type=\"2\" Time=\"2024-03-15 09:31\" Lock=\"0C0001\" />");
            try
            {
                Assert.Equal(1L, SqlWhen(1L, "select count(*) from blacklists where keyId = @p0 and sent = 1 and transKeySystemName = @p1", userId, name));
                Assert.Equal("Deleted", Sql("select operationStatus from locks where id = @p0", deletedId));
                Assert.Equal(Hex(user), Sql("select userKeySystemName from transkeylogs where transKeySystemName = @p0", name));
                Assert.Equal("0C0001", Sql("select lockSystemName from transkeyevents where transKeySystemName = @p0", name));
                string slot = SlotText();
                Assert.Contains("<DeleteLock Name=\"" + Hex(deleted.Take(3).ToArray()) + "\"", slot);
                Assert.Contains("<BlackList Lock=\"" + Hex(barred.Take(3).ToArray()) + "\"", slot);
            }
            finally
            {
                File.Delete(Hosts.EncoderKeyFile);
            }
        }

        /// <summary>
        /// UpdateUserKey waits for the key; the encoder answers it when the key is presented and its
        /// rights changed in the database have been written.
        /// </summary>
        [Fact]
        public void UpdateUserKeyAnswersWhenThePresentedKeyHasItsNewRights()
        {
            byte[] name = NewName(0x0A), added = NewName(0x0C);
            int keyId = Insert("insert into `keys` (name, systemName, systemCode) values ('k', @p0, @p1)", name, Code);
            int lockId = Insert("insert into locks (name, systemName, systemCode) values ('l', @p0, @p1)", added.Take(3).ToArray(), Code);
            int rightId = Insert("insert into accessrights (keyId, lockId, scheduleType, startDateTime) values (@p0, @p1, 'permenent', '2024-03-01')", keyId, lockId);
            var update = Task.Run(() => Call<IMineRia, bool>(Hosts.MineRia, m => m.UpdateUserKey(new UserKey { SystemName = name, SystemCode = Code })));
            Thread.Sleep(2000);
            Present("UserKey", name, "");
            try
            {
                Assert.True(update.Result);
                Assert.Equal(1, Convert.ToInt32(Sql("select onKey from accessrights where id = @p0", rightId)));
                Assert.Contains("Lock=\"" + Hex(added.Take(3).ToArray()) + "\"", SlotText());
            }
            finally
            {
                File.Delete(Hosts.EncoderKeyFile);
            }
        }

        class LocksCallback : IOperationCallback
        {
            public readonly List<EnumCreateLockStatus> Statuses = new List<EnumCreateLockStatus>();
            public List<byte[]> CreatedLocks;
            public void OnCallbackReturn(CreateLocksResult result)
            {
                lock (Statuses)
                {
                    Statuses.Add(result.Status);
                    CreatedLocks = result.CreatedLocks;
                }
            }
            public bool Has(EnumCreateLockStatus status)
            {
                for (int i = 0; i < 120; i++, Thread.Sleep(500))
                    lock (Statuses)
                        if (Statuses.Contains(status))
                            return true;
                return false;
            }
        }

        /// <summary>
        /// New locks go onto the presented transfer key; the key is taken out and presented again, and
        /// the callback brings the locks the key's events show were created.
        /// </summary>
        [Fact]
        public void CreateLocksPutsNewLocksOnTheTransferKeyInTwoSteps()
        {
            byte[] name = NewName(0x0B);
            Insert("insert into transkeys (name, systemName, systemCode) values ('t', @p0, @p1)", name, Code);
            byte[] group = NewName(0x0D).Take(3).ToArray();
            int groupId = Insert("insert into lockgroups (name, systemName, systemCode) values ('g', @p0, @p1)", group, Code);
            var locks = new List<Lock>();
            var ids = new List<int>();
            for (int i = 0; i < 2; i++)
            {
                byte[] lockName = NewName(0x0C).Take(3).ToArray();
                ids.Add(Insert("insert into locks (name, systemName, systemCode, lockGroupId, processType, operationStatus) values ('n', @p0, @p1, @p2, 'Lock_Init', 'Pending')", lockName, Code, groupId));
                locks.Add(new Lock { SystemName = lockName, SystemCode = Code, LockGroupSystemName = group, LockGroupSystemCode = Code });
            }
            Present("TransferKey", name, "");
            var callback = new LocksCallback();
            var factory = new DuplexChannelFactory<IMineRia>(new InstanceContext(callback), new NetTcpBinding(SecurityMode.None), new EndpointAddress(Hosts.MineRia));
            string away = Hosts.EncoderKeyFile + ".out";
            try
            {
                Assert.True(KeyInfoWhen(k => k.IsTransferKey && Hex(k.KeySysName ?? new byte[0]) == Hex(name)).IsTransferKey);
                // Mono connects a net.tcp channel when it is created and sends its preamble when it is
                // opened; the service reads one preamble at a time, so the channel is made when used.
                IMineRia mineRia = factory.CreateChannel();
                Assert.Equal(name, mineRia.QueryKeyInfoForNewLocks().KeySysName);
                mineRia.CreateLocksStep1(locks);
                Assert.True(callback.Has(EnumCreateLockStatus.CommandsTransferedToTkey));
                File.Move(Hosts.EncoderKeyFile, away);
                Assert.True(callback.Has(EnumCreateLockStatus.TKeyPullOut));
                File.Move(away, Hosts.EncoderKeyFile);
                Assert.True(callback.Has(EnumCreateLockStatus.InitializeSuccessfully));
                Assert.Equal(2, callback.CreatedLocks.Count);
                Assert.Equal(2L, Convert.ToInt64(Sql("select count(*) from locks where id in (@p0, @p1) and operationStatus = 'init_Completed'", ids[0], ids[1])));
            }
            finally
            {
                factory.Abort();
                File.Delete(away);
                File.Delete(Hosts.EncoderKeyFile);
            }
        }
    }
}
