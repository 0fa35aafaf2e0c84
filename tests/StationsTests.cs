using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.ServiceModel;
using System.Xml;
using Dormenia.Common;
using Dormenia.Common.Entities;
using Dormenia.Common.Enums;
using Dormenia.Communication;
using Dormenia.DataAccess;
using GarvaRix;
using Xunit;
using static BackEnd.Tests.Db;

namespace BackEnd.Tests
{
    /// <summary>Stations, programmers, email settings, report groups and email users on the direct path.</summary>
    public class StationsTests
    {
        const string Cs = Hosts.ConnectString;
        readonly CommandsManager cm = new CommandsManager();
        readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
        readonly int account = new Random().Next(100000, 1000000);

        static SqlXml Xml(string text)
        {
            return new SqlXml(new XmlTextReader(new System.IO.StringReader(text)));
        }

        // A station made here is the account's: GarvaRix's CheckSystemIP finds it.
        [Fact]
        public void StationsInsertReadModifyDelete()
        {
            var station = new Station { HostName = "pc" + tag, IPv4 = "10.9." + tag.Substring(0, 2), MacAddress = "M-" + tag, descLang1 = "desk" };
            cm.InsertNewStations(Cs, account, "s", station);
            Station made = cm.GetAllStations(Cs, account, "s").Single(s => s.HostName == "pc" + tag);
            Assert.Equal(new[] { station.IPv4, station.MacAddress, "desk" }, new[] { made.IPv4, made.MacAddress, made.descLang1 });
            var garvaRix = new ChannelFactory<ITransferkey>(new BasicHttpBinding(), new EndpointAddress(Hosts.GarvaRixBase + "/Transferkey.svc")).CreateChannel();
            Assert.Equal("true", garvaRix.CheckSystemIP(account));

            made.HostName = "pc2" + tag;
            made.descLang2 = "Schreibtisch";
            cm.ModifyStationInfo(Cs, made, account, "s");
            Station modified = cm.GetAllStations(Cs, account, "s").Single(s => s.ID == made.ID);
            Assert.Equal(new[] { "pc2" + tag, "Schreibtisch" }, new[] { modified.HostName, modified.descLang2 });

            cm.DeleteStation(Cs, account, "s", made.ID);
            Assert.DoesNotContain(cm.GetAllStations(Cs, account, "s"), s => s.ID == made.ID);
            Assert.Equal("Please update station details", garvaRix.CheckSystemIP(account));
        }

        // The checks count the other stations with the host name, address or MAC, not the one edited.
        [Fact]
        public void StationChecksLeaveOutTheStationEdited()
        {
            cm.InsertNewStations(Cs, account, "s", new Station { HostName = "pc" + tag, IPv4 = "ip" + tag, MacAddress = "M-" + tag });
            int id = cm.GetAllStations(Cs, account, "s").Single(s => s.HostName == "pc" + tag).ID;
            Assert.Equal(new[] { 1, 1, 1 }, new[] { cm.CheckStationHostNameIsExist(Cs, account, "s", "pc" + tag, 0),
                cm.CheckStationIPIsExist(Cs, account, "s", "ip" + tag, 0), cm.CheckStationMACIsExist(Cs, account, "s", "M-" + tag, 0) });
            Assert.Equal(new[] { 0, 0, 0 }, new[] { cm.CheckStationHostNameIsExist(Cs, account, "s", "pc" + tag, id),
                cm.CheckStationIPIsExist(Cs, account, "s", "ip" + tag, id), cm.CheckStationMACIsExist(Cs, account, "s", "M-" + tag, id) });
            Assert.Equal(0, cm.CheckStationHostNameIsExist(Cs, account, "s", "other" + tag, 0));
            cm.DeleteStation(Cs, account, "s", id);
        }

        // 002's InsertNewIP records the address as a station of client 1, once.
        [Fact]
        public void InsertNewIPAddsTheAddressOnce()
        {
            string ip = "192.0." + tag;
            new StationManagerAlter().InsertNewIP(ip);
            new StationManagerAlter().InsertNewIP(ip);
            Assert.Single(cm.GetAllStations(Cs, account, "s"), s => s.IPv4 == ip);
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT clientId FROM stations WHERE IPv4 = @p0", ip)));
        }

        static string ProgrammersXml(params Programmer[] programmers)
        {
            return SerializationHelper.Serialize(programmers.ToList());
        }

        [Fact]
        public void ProgrammersInsertReadModifyDelete()
        {
            cm.InsertNewStations(Cs, account, "s", new Station { HostName = "pc" + tag, IPv4 = "ip" + tag });
            int station = cm.GetAllStations(Cs, account, "s").Single(s => s.HostName == "pc" + tag).ID;
            int output = -1;
            cm.InsertNewProgrammers(Cs, account, "s", Xml(ProgrammersXml(new Programmer { ID = account, NameLang1 = "enc" + tag, DescLang1 = "d", StationId = station })), ref output);
            Assert.Equal(0, output);
            Programmer made = cm.GetAllProgrammers(Cs, account, "s").Single(p => p.ID == account);
            Assert.Equal(new[] { "enc" + tag, "d", "pc" + tag }, new[] { made.NameLang1, made.DescLang1, made.StationName });
            Assert.Equal(account, cm.CheckProgrammerNameIsExist(Cs, account, "s", "enc" + tag, "", 0));
            Assert.Equal(0, cm.CheckProgrammerNameIsExist(Cs, account, "s", "enc" + tag, "", account));

            made.NameLang2 = "enc2" + tag;
            made.StationId = 0;
            made.CUserID = account;
            cm.ModifyProgrammer(Cs, made);
            Programmer modified = cm.GetAllProgrammers(Cs, account, "s").Single(p => p.ID == account);
            Assert.Equal(new object[] { "enc2" + tag, 0, "" }, new object[] { modified.NameLang2, modified.StationId, modified.StationName });

            cm.DeleteProgrammer(Cs, account, "s", account);
            Assert.DoesNotContain(cm.GetAllProgrammers(Cs, account, "s"), p => p.ID == account);
            cm.DeleteStation(Cs, account, "s", station);
        }

        // An encoder that connected before it was registered gets its name; a taken id or name is
        // refused with the programmer's id, and then none of the list is made. The refusal's index
        // (3056) reaches Messages, which needs WPF: the call throws after the id was handed back.
        [Fact]
        public void InsertNewProgrammersRefusesATakenIdOrName()
        {
            Sql("INSERT INTO usbprogrammers (programmerId, programmerType, programmerVersion) VALUES (@p0, 1, 'V1')", account);
            int output = -1;
            cm.InsertNewProgrammers(Cs, account, "s", Xml(ProgrammersXml(new Programmer { ID = account, NameLang1 = "enc" + tag })), ref output);
            Assert.Equal("V1", Sql("SELECT programmerVersion FROM usbprogrammers WHERE programmerId = @p0 AND nameLang1 = @p1", account, "enc" + tag));

            foreach (var taken in new[] { new Programmer { ID = account, NameLang1 = "x" + tag }, new Programmer { ID = account + 1, NameLang1 = "enc" + tag } })
            {
                output = -1;
                Assert.ThrowsAny<Exception>(() => cm.InsertNewProgrammers(Cs, account, "s",
                    Xml(ProgrammersXml(new Programmer { ID = account + 2, NameLang1 = "new" + tag }, taken)), ref output));
                Assert.Equal(taken.ID, output);
                Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM usbprogrammers WHERE programmerId BETWEEN @p0 AND @p1", account, account + 2)));
            }
            cm.DeleteProgrammer(Cs, account, "s", account);
        }

        [Fact]
        public void EmailSettingsResetAndRead()
        {
            cm.ResetEmailSettings(Cs, "smtp" + tag, 2525, "acc", "pw", true, "from@" + tag, "reply " + new string('x', 300), "127.0.0.1", false, true);
            EmailSettings settings = cm.GetEmailSettings(Cs);
            Assert.Equal(new object[] { "smtp" + tag, 2525, "acc", "pw", true, "from@" + tag, 306, "127.0.0.1", false, true },
                new object[] { settings.ServerName, settings.ServerPort, settings.ServerAccount, settings.ServerPassword, settings.IsEnableSsl,
                    settings.From, settings.Content.Length, settings.SmsGatewayIP, settings.IsEnableEmailServer, settings.IsEnableSMSGateway });
        }

        // Report groups with their reports (the program's list: an id outside it is dropped) and the
        // email users who receive them.
        [Fact]
        public void ReportGroupsAndEmailUsers()
        {
            cm.InsertNewEmailGroups(Cs, Xml("<EmailGroups><EmailGroup><GroupName>g" + tag + "</GroupName><GroupEmailAddress>g@x</GroupEmailAddress>" +
                "<Description>weekly " + tag + "</Description><ScheduleType>Weekly</ScheduleType><ReportIds>1,5,99</ReportIds></EmailGroup></EmailGroups>"), account, "s");
            EmailGroup group = cm.GetEmailGroupsByKeyword(Cs, account, "s", "g" + tag).Single();
            Assert.Equal(new object[] { "g@x", "weekly " + tag, EnumEmailScheduleType.Weekly }, new object[] { group.GroupEmailAddress, group.Description, group.ScheduleType });
            Assert.Equal(new[] { 1, 5 }, cm.GetReportsByGroupId(Cs, account, "s", group.GroupId));
            Assert.Equal(1, cm.CheckReportGroupNameIsExist(Cs, account, "s", "g" + tag));
            Assert.Equal(0, cm.CheckReportGroupNameIsExist(Cs, account, "s", "h" + tag));

            group.GroupName = "h" + tag;
            group.ScheduleType = EnumEmailScheduleType.Monthly;
            group.Reports.Add(new EmailReport(23, "AuthorizedAccessLog", "", "", ""));
            cm.ModifyEmailGroup(Cs, account, "s", group);
            Assert.Equal(EnumEmailScheduleType.Monthly, cm.GetEmailGroupsByKeyword(Cs, account, "s", "h" + tag).Single().ScheduleType);
            Assert.Equal(new[] { 23 }, cm.GetReportsByGroupId(Cs, account, "s", group.GroupId));
            Assert.False(cm.CheckEmailUsersByGroupId(Cs, account, "s", group.GroupId));

            var user = new EmailUser { FirstName = "Ann" + tag, LastName = "Lee", EmailAddress = tag + "@x", GroupIds = group.GroupId.ToString() };
            cm.InsertNewEmailUsers(Cs, Xml(SerializationHelper.Serialize(new List<EmailUser> { user })), account, "s");
            EmailUser made = cm.GetEmailUsers(Cs, account, "s", tag).Single();
            Assert.Equal(new[] { "Ann" + tag, "Lee", tag + "@x" }, new[] { made.FirstName, made.LastName, made.EmailAddress });
            Assert.Equal(new[] { group.GroupId }, cm.GetGroupsByUserId(Cs, account, "s", made.UserId));
            Assert.Equal(group.GroupId, cm.GetEmailGroupsByUserId(Cs, account, "s", made.UserId).Single().GroupId);
            Assert.True(cm.CheckEmailUsersByGroupId(Cs, account, "s", group.GroupId));
            Assert.Equal(new[] { 1, 1, 0 }, new[] { cm.CheckEmailUserNameAndEmailIsExist(Cs, account, "s", "Ann" + tag, "Lee", "", true),
                cm.CheckEmailUserNameAndEmailIsExist(Cs, account, "s", "", "", tag + "@x", false),
                cm.CheckEmailUserNameAndEmailIsExist(Cs, account, "s", "Ann" + tag, "Lee", "other@x", false) });

            made.EmailAddress = "new" + tag + "@x";
            made.GroupIds = "";
            cm.ModifyEmailUser(Cs, account, "s", made);
            Assert.Equal("new" + tag + "@x", cm.GetEmailUsers(Cs, account, "s", tag).Single().EmailAddress);
            Assert.Empty(cm.GetGroupsByUserId(Cs, account, "s", made.UserId));

            cm.DeleteEmailUsers(Cs, account, "s", new List<EmailUser> { made });
            cm.DeleteEmailGroups(Cs, account, "s", new List<EmailGroup> { group });
            Assert.Empty(cm.GetEmailUsers(Cs, account, "s", tag));
            Assert.Empty(cm.GetEmailGroupsByKeyword(Cs, account, "s", tag));
            Assert.Empty(cm.GetReportsByGroupId(Cs, account, "s", group.GroupId));
        }
    }
}
