using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Dormenia.Common;
using Dormenia.Common.Entities;
using Dormenia.Common.Enums;
using netDumbster.smtp;
using Xunit;

namespace BackEnd.Tests
{
    public class CommonTests
    {
        [Fact]
        public void ValueConversionMd5AndHex()
        {
            Assert.Equal("", FunctionFactory.NullToEmpty(null));
            Assert.Equal(0, FunctionFactory.NullToZero(DBNull.Value));
            Assert.Equal(12, FunctionFactory.NullToZero(" 12"));
            Assert.True(FunctionFactory.NullToFalse("True"));
            Assert.Equal(DateTime.MinValue, FunctionFactory.NullToNow(DBNull.Value));
            Assert.Equal(EnumScheduleType.Weekly, FunctionFactory.StringToEnum<EnumScheduleType>("weekly"));
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", FunctionFactory.GetMD5_32("abc", "utf-8"));
            Assert.Equal("0A FF ", FunctionFactory.ToHexString(new byte[] { 0x0A, 0xFF }));
        }

        // The tray notice (WinForms, under Xvfb) loads its icon from resources\images\ under the current
        // directory: the build copies the placeholder there beside the tests, and MONO_IOMAP maps the path.
        [Fact]
        public void TrayNoticeLoadsItsIcon()
        {
            string current = Environment.CurrentDirectory;
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            try
            {
                Logger.showBalloon("Encoder", "Key written");
            }
            finally
            {
                Environment.CurrentDirectory = current;
            }
        }

        [Fact]
        public void LoggerWritesBusinessExceptionWithDatabaseErrorText()
        {
            int errorId;
            string message = "duplicate key " + Guid.NewGuid();
            using (var conn = new SqlConnection(Hosts.ConnectString))
            {
                conn.Open();
                var cmd = new SqlCommand("INSERT INTO DBErrorLog (ErrorNumber, ErrorProcedure, ErrorMessage) VALUES (@number, @procedure, @message); SELECT LAST_INSERT_ID()", conn);
                cmd.Parameters.AddWithValue("@number", 2627);
                cmd.Parameters.AddWithValue("@procedure", "usp_test");
                cmd.Parameters.AddWithValue("@message", message);
                errorId = Convert.ToInt32(cmd.ExecuteScalar());
            }

            var bex = new BusinessException(1046, "get departments failed", new InvalidOperationException("inner"), errorId);
            Logger.Write(bex);

            string log = File.ReadAllText(Logger.GetLogFileName());
            Assert.Contains("ErrorProcedure:usp_test" + Environment.NewLine + "ErrorMessage:" + message, log);
        }

        [Fact]
        public void MailReachesSmtpServer()
        {
            var server = SimpleSmtpServer.Start(Hosts.SmtpPort);
            try
            {
                new EmailManager("127.0.0.1", Hosts.SmtpPort, "sender", "secret", false)
                    .SendEmail("sender@example.org", "to@example.org", "report", "body");
                new EmailManagerExt("127.0.0.1", Hosts.SmtpPort, "sender", "secret", false)
                    .Send("sender@example.org", "to@example.org", "cc@example.org", "report ext", "body",
                          new List<KeyValuePair<string, string>>());

                Assert.Equal(new[] { "report", "report ext" }, server.ReceivedEmail.Select(m => m.Subject).OrderBy(m => m));
                Assert.Equal("cc@example.org", server.ReceivedEmail.Single(m => m.Subject == "report ext").CcAddresses[0].Address);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void CommandReachesPipeServer()
        {
            using (var server = new NamedPipeServerStream("dormenia-np-server", PipeDirection.In))
            {
                Task<string> received = Task.Run(() => { server.WaitForConnection(); return new StreamReader(server).ReadToEnd(); });
                FunctionFactory.SendCommandToConnect("RefreshUserKeys");
                Assert.Equal("RefreshUserKeys", received.Result);
            }
        }

        [Fact]
        public void HardwareIdsFromWmi()
        {
            Assert.Matches("^[0-9A-F]{16}$", CpuHelper.GetCupID());
            Assert.NotEqual("", DiskDriveHelper.GetHddSerialNumber());
            string mac = NetworkHelper.getLocalMac();
            Assert.Matches("^([0-9A-F]{2}-){5}[0-9A-F]{2}$", mac);
            Assert.Equal(6, NetworkHelper.getLocalMac1().Length);
        }

        [Fact]
        public void CycleEndTimeOfRenewableRight()
        {
            var right = new AccessRight
            {
                StartDate = "2024-03-01 08:00",
                EndDate = "0",
                Renewable = true,
                RenewableSchedule = new RenewableSchedule { RenewableType = EnumRenewableType.Daily, NumberInterval = 3, RenewTime = "06:00" }
            };
            DateTime now = new DateTime(2024, 3, 11, 10, 0, 0);
            Assert.Equal("2024-03-13 06:00", AccessRightHelper.CalcCurrentCycleEndTime(right, now));

            right.EndDate = "2024-03-12 00:00";
            Assert.Equal("2024-03-12 00:00", AccessRightHelper.CalcCurrentCycleEndTime(right, now));
        }

        public class Item
        {
            [XmlElement]
            public string Name { get; set; }
            [XmlElement]
            public byte[] Code { get; set; }
            public int Hidden { get; set; }
        }

        [Fact]
        public void XmlJsonTimezoneAndConfigHelpers()
        {
            var doc = XMLHelper.ListToXmlDocument(new List<Item> { new Item { Name = "a", Code = new byte[] { 0x0A, 0xFF }, Hidden = 1 } });
            Assert.Equal("<Items><Item Name=\"a\" Code=\"0AFF\" /></Items>", doc.DocumentElement.OuterXml);
            // a value not set adds no attribute
            Assert.Equal("<Items><Item /></Items>", XMLHelper.ListToXmlDocument(new List<Item> { new Item() }).DocumentElement.OuterXml);

            Assert.Equal("\"path\":\"C:\\\\x\\/y \\\"z\\\"\"", JSONHelper.GetKeyPairs("path", "C:\\x/y \"z\"\n"));
            Assert.Equal("\"rate\":1.5", JSONHelper.GetKeyPairs("rate", "1,5", true));

            TimeSpan offset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
            Assert.Equal((offset < TimeSpan.Zero ? "-" : "+") + offset.ToString("hh\\:mm"), TimezoneHelper.GetLocalTimezone());

            Assert.True(SystemConfigHelper.IsNeed2ActivateKeyUsers());
            Assert.False(SystemConfigHelper.IsNeed2CheckPassword());
            Assert.True(SystemConfigHelper.IsLorviVel());
        }
    }
}
