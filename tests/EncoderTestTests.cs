extern alias EncoderTestExe;
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using Dormenia.Common.Entities;
using Dormenia.Common.Enums;
using Dormenia.Communication;
using usbGenericHidCommunications;
using Xunit;
using PullEngine = EncoderTestExe::Dormenia.Communication.EncoderEngine;
using static BackEnd.Tests.Db;

namespace BackEnd.Tests
{
    /// <summary>
    /// 008's EncoderEngine (EncoderTest) as its start runs it, with the simulated encoder behind the
    /// HID stand-in: it pulls its jobs from the database through GarvaRix. Its windows need WPF and
    /// are not run here.
    /// </summary>
    [Collection("simulated encoder")]
    public class EncoderTestTests : IDisposable
    {
        static readonly int User = new Random().Next(1000, 100000) * 100 + 8;
        static readonly string KeyFile = Path.Combine(Path.GetTempPath(), "encoder-key-" + User + ".xml");
        static readonly byte[] Password = { 0x5A, 0x08, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88, 0x99, 0xAA, 0xBB, 0xCC, 0xDD, 0xEE, 0x08 };
        static readonly byte[] Code = { 0xC0, 0xDE, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0x08 };

        public EncoderTestTests()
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

        [Fact]
        public void PendingLocksGoOntoTheTransferKeyAndMoveOn()
        {
            // two locks waiting for the logged-in user's encoder, and a transfer key in the slot
            int group = User, first = User, second = User + 1;
            byte[] firstName = { 0x0C, 0x08, 0x01 }, secondName = { 0x0C, 0x08, 0x02 };
            Sql("insert into lockgroups (id, systemName, systemCode) values (@p0, @p1, @p2)", group, new byte[] { 0x0D, 0x08, 0x01 }, Code);
            foreach (var l in new[] { Tuple.Create(first, firstName), Tuple.Create(second, secondName) })
                Sql("insert into locks (id, systemName, systemCode, lockGroupId, userId, processType, operationStatus) " +
                    "values (@p0, @p1, @p2, @p3, @p4, 'Lock_Init', 'Pending')", l.Item1, l.Item2, Code, group, User);
            File.WriteAllText(KeyFile, string.Format("<Key Kind=\"TransferKey\" Hardware=\"TransferKey\" SysName=\"0A0B0C0D08\" SysCode=\"{0}\" SysPassword=\"{1}\" />",
                Hex(Code), Hex(Password)));

            // the start: the login gives the engine its user, the device is attached, the engine runs
            new PullEngine(User);
            var engine = new PullEngine(new usbReferenceDevice(0x0483, 0x5750));
            // the lock-creating pass sets Idle after the upload and again at its end
            int idle = 0;
            engine.statusEvent += (o, status) => { if (status == EnumEncoderStatus.Idle) Interlocked.Increment(ref idle); };
            engine.Start();
            engine.ResumeEngine();
            try
            {
                for (int i = 0; i < 120 && idle < 2; i++)
                    Thread.Sleep(500);
            }
            finally
            {
                engine.OnExiting = true;
                engine.ResumeEngine();
            }

            // both locks are on the key, each with its lock group's 3-byte system name and its code
            Assert.Equal(new[] { "0C0801:0D0801:" + Hex(Code), "0C0802:0D0801:" + Hex(Code) },
                KeySlot.Load().InitLocks.Select(l => l.Name + ":" + l.Group + ":" + l.GroupCode).ToArray());
            // both locks read were passed on to wait on the transfer key
            Assert.Equal("Lock_InitPending:init_start,Lock_InitPending:init_start",
                Sql("select group_concat(concat(processType, ':', operationStatus) order by id) from locks where userId = @p0", User));
        }
    }
}
