using System;
using System.Linq;
using Dormenia.Common;
using Dormenia.Common.Entities;
using Dormenia.DataAccess;
using Xunit;
using static BackEnd.Tests.Db;

namespace BackEnd.Tests
{
    // Accounts and sign-in, roles and menus, system settings on the direct path. A refused call's
    // business error needs WPF (Messages) under Mono, so the tests check that it throws and what
    // the database kept.
    public class AccountsTests
    {
        const string cs = Hosts.ConnectString;
        readonly CommandsManager cm = new CommandsManager();
        readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 8);

        // a role of the test's own (type 1, the super administrator, reads its name from WPF resources)
        int NewRole(string name, params int[] menuIds)
        {
            cm.InsertSysRole(cs, 0, "", SerializationHelper.Serialize(new SysRole { RoleName = name, Descriptions = "d" + name, Permissions = menuIds.ToList() }));
            return cm.GetSysRoles(cs, 0, "", name).Single().ID;
        }

        int NewAccount(int role, string login, string password)
        {
            cm.InsertNewAccount(cs, 0, "", new Account { AccountTypeID = role, Login = login, Password = password, FnameLang1 = "F" + tag, LnameLang1 = "L" + tag, JobTitleLang1 = "Guard", Email = "a@b.c", Picture = new byte[] { 1, 2, 3 } });
            return cm.GetAllAccounts(cs, 0, "").Single(a => a.Login == login).ID;
        }

        [Fact]
        public void SignInOnRegisteredMachine()
        {
            string cpu = "CPU" + tag, hdd = "HDD" + tag, login = "acc" + tag;
            int id = NewAccount(NewRole("R" + tag), login, "secret");
            var first = new Account();
            Assert.ThrowsAny<Exception>(() => cm.Login(cs, cpu, hdd, login, "secret", false, 0, "+08:00", ref first));
            Assert.False(cm.CheckCPUHardDisk(cs, cpu, hdd));
            Sql("INSERT INTO stations (hostName, cpuId, hddId) VALUES (@p0, @p1, @p2)", "host" + tag, cpu, hdd);
            Assert.True(cm.CheckCPUHardDisk(cs, cpu, hdd));
            Assert.ThrowsAny<Exception>(() => cm.Login(cs, cpu, hdd, login, "wrong", false, 0, "+08:00", ref first));
            Assert.Equal(0, Convert.ToInt32(Sql("SELECT COUNT(*) FROM sessions WHERE accountId = @p0", id)));

            Assert.True(cm.Login(cs, cpu, hdd, login, "secret", false, 0, "+08:00", ref first));
            Assert.Equal(id, first.AccountID);
            Assert.Equal("R" + tag, first.AccountTypeName);
            Assert.Equal("F" + tag, first.FName);
            Assert.Equal(new DateTime(1900, 1, 1), first.LastLogin);
            Assert.Equal("English", first.Language);
            Assert.Equal(0, cm.GetSessionStatus(cs, id, first.SessionID));

            // signed in already: refused, unless the new sign-in kicks the first session off
            var second = new Account();
            Assert.ThrowsAny<Exception>(() => cm.Login(cs, cpu, hdd, login, "secret", false, 0, "+08:00", ref second));
            Assert.Equal(0, cm.GetSessionStatus(cs, id, first.SessionID));
            Assert.True(cm.Login(cs, cpu, hdd, login, "secret", true, 0, "+08:00", ref second));
            Assert.NotEqual(new DateTime(1900, 1, 1), second.LastLogin);
            Assert.Equal(101, cm.GetSessionStatus(cs, id, first.SessionID));
            Assert.Equal(0, cm.GetSessionStatus(cs, id, second.SessionID));

            cm.Logout(cs, id, second.SessionID, 0);
            Assert.Equal(101, cm.GetSessionStatus(cs, id, second.SessionID));
            cm.DeleteAccount(cs, 0, "", id);
        }

        [Fact]
        public void AccountsInsertReadModifyDelete()
        {
            string login = "acc" + tag;
            int role = NewRole("R" + tag);
            int id = NewAccount(role, login, "pw1");
            Account a = cm.GetAllAccounts(cs, 0, "").Single(x => x.ID == id);
            Assert.Equal(role, a.AccountTypeID);
            Assert.Equal("R" + tag, a.AccountTypeName);
            Assert.Equal(FunctionFactory.GetMD5_32("pw1", "ASCII"), a.Password);
            Assert.Equal(new byte[] { 1, 2, 3 }, a.Picture);
            Assert.Equal(a.Password, cm.GetAccountPassword(cs, 0, "", id));
            Assert.Equal(1, cm.CheckAccountUserNameIsExist(cs, 0, "", login, 0));
            Assert.Equal(0, cm.CheckAccountUserNameIsExist(cs, 0, "", login, id));
            Assert.Equal(1, cm.CheckAccountFirstLastNameIsExist(cs, 0, "", "F" + tag, "", "L" + tag, "", 0));
            Assert.Equal(0, cm.CheckAccountFirstLastNameIsExist(cs, 0, "", "F" + tag, "", "L" + tag, "", id));

            // the hash read back stays the password; a new password is hashed
            a.JobTitleLang1 = "Chief";
            cm.ModifyAccount(cs, a);
            Assert.Equal("Chief", cm.GetAllAccounts(cs, 0, "").Single(x => x.ID == id).JobTitleLang1);
            Assert.Equal(FunctionFactory.GetMD5_32("pw1", "ASCII"), cm.GetAccountPassword(cs, 0, "", id));
            a.Password = "pw2";
            cm.ModifyAccount(cs, a);
            Assert.Equal(FunctionFactory.GetMD5_32("pw2", "ASCII"), cm.GetAccountPassword(cs, 0, "", id));

            // a login name in use is refused
            Assert.ThrowsAny<Exception>(() => cm.InsertNewAccount(cs, 0, "", new Account { Login = login, Password = "x", FnameLang1 = "Other" }));
            Assert.Single(cm.GetAllAccounts(cs, 0, ""), x => x.Login == login);

            cm.DeleteAccount(cs, 0, "", id);
            Assert.DoesNotContain(cm.GetAllAccounts(cs, 0, ""), x => x.ID == id);
        }

        [Fact]
        public void PasswordsExpireAfterTheSystemSetting()
        {
            SysSettings saved = cm.GetSysSettings(cs, 0, "");
            cm.UpdateSysSettings(cs, 0, "", new SysSettings { BlacklistUskTimes = 3, UserKeyExpiredDays = 4, UserKeyUnusedDays = 5, UnlockHours = 6, PasswordExpiredDays = 30, ResendNoticeMinutes = 7 });
            try
            {
                SysSettings s = cm.GetSysSettings(cs, 0, "");
                Assert.Equal(new[] { 3, 4, 5, 6, 30, 7 }, new[] { s.BlacklistUskTimes, s.UserKeyExpiredDays, s.UserKeyUnusedDays, s.UnlockHours, s.PasswordExpiredDays, s.ResendNoticeMinutes });

                int id = NewAccount(NewRole("R" + tag), "acc" + tag, "pw1");
                Account status = cm.GetAccountUserStatus(cs, 0, "", id);
                Assert.Equal(new[] { 0, 0, 30, 30 }, new[] { status.IsLocked, status.IsExpired, status.ExpiredDays, status.DaysLeftBeforeExpiredDate });
                Assert.Equal(DateTime.Today.AddDays(30), status.ExpiredDate.Date);
                Assert.Equal(1, cm.CheckPasswordByAccountUserId(cs, 0, "", id, "pw1"));
                Assert.Equal(0, cm.CheckPasswordByAccountUserId(cs, 0, "", id, "pw2"));

                // a password set 31 days ago has expired; a new one starts again
                Sql("UPDATE accounts SET pwdChangedDate = NOW() - INTERVAL 31 DAY WHERE ID = @p0", id);
                status = cm.GetAccountUserStatus(cs, 0, "", id);
                Assert.Equal(new[] { 1, 0 }, new[] { status.IsExpired, status.DaysLeftBeforeExpiredDate });
                Assert.Equal(1, cm.ChangeLoginPasswordById(cs, 0, "", id, "pw2"));
                Assert.Equal(1, cm.CheckPasswordByAccountUserId(cs, 0, "", id, "pw2"));
                Assert.Equal(0, cm.GetAccountUserStatus(cs, 0, "", id).IsExpired);
                cm.DeleteAccount(cs, 0, "", id);
            }
            finally
            {
                cm.UpdateSysSettings(cs, 0, "", saved);
            }
        }

        [Fact]
        public void RolesAndTheirMenus()
        {
            var menus = cm.GetSysMenus(cs, 0, "");
            Assert.Equal(Enum.GetNames(typeof(EnumMainMenuOption)).Where(n => n != "NoMatch"), menus.Where(m => m.LevelID == 1).Select(m => m.MenuKey));
            int accounts = menus.Single(m => m.MenuKey == "ManageAccounts").ID, departments = menus.Single(m => m.MenuKey == "ManageDepartments").ID;
            int settings = menus.Single(m => m.MenuKey == "SettingsEditGeneralInformation").ID;

            string name = "R" + tag;
            Assert.False(cm.CheckSysRoleNameExisted(cs, 0, "", name));
            int role = NewRole(name, accounts, settings);
            Assert.True(cm.CheckSysRoleNameExisted(cs, 0, "", name));
            Assert.Equal(new[] { accounts, settings }, cm.GetSysRolePermissions(cs, 0, "", role).Select(p => p.MenuID));
            AccountType type = cm.GetAccountTypes(cs, 0, "").Single(t => t.ID == role);
            Assert.Equal(new[] { true, true, false }, new[] { type.AccountManagement, type.SystemSettings, type.DepartmentManagement });
            Assert.ThrowsAny<Exception>(() => NewRole(name));

            cm.UpdateSysRole(cs, 0, "", role, name + "b", "new", departments + "," + accounts);
            Assert.Equal("new", cm.GetSysRoles(cs, 0, "", name + "b").Single().Descriptions);

            // in use: an account has the role, whose menus it reads (role 0: the account's own)
            int id = NewAccount(role, "acc" + tag, "pw");
            Assert.True(cm.CheckSysRoleInUse(cs, 0, "", role));
            Assert.Equal(new[] { departments, accounts }, cm.GetSysRolePermissions(cs, id, "").Select(p => p.MenuID));
            Assert.ThrowsAny<Exception>(() => cm.DeleteSysRole(cs, 0, "", role));
            Assert.Single(cm.GetSysRoles(cs, 0, "", name + "b"));

            cm.DeleteAccount(cs, 0, "", id);
            Assert.False(cm.CheckSysRoleInUse(cs, 0, "", role));
            cm.DeleteSysRole(cs, 0, "", role);
            Assert.Empty(cm.GetSysRoles(cs, 0, "", name));
            Assert.Empty(cm.GetSysRolePermissions(cs, 0, "", role));
        }

        [Fact]
        public void DatabaseBackupSettingsAndTimezones()
        {
            Assert.True(cm.IsValidDatabase(cs));
            Assert.False(cm.IsValidDatabase(cs.Replace("dormenia_db", "mysql")));

            string path = "", freq = "";
            byte days = 0;
            int time = 0;
            cm.GetBackupDBSettings(cs, ref path, ref freq, ref days, ref time);
            cm.ResetBackupSettingsAndJob(cs, "/backup/" + tag, "Weekly", 5, 130);
            try
            {
                string path2 = "", freq2 = "";
                byte days2 = 0;
                int time2 = 0;
                cm.GetBackupDBSettings(cs, ref path2, ref freq2, ref days2, ref time2);
                Assert.Equal(("/backup/" + tag, "Weekly", (byte)5, 130), (path2, freq2, days2, time2));
            }
            finally
            {
                cm.ResetBackupSettingsAndJob(cs, path, freq, days, time);
            }

            var zones = cm.GetTimezones(cs);
            Assert.Equal(8, zones.Single(z => z.Name == "+08:00").Offset);
            Assert.Equal(5.5, zones.Single(z => z.Name == "+05:30").Offset);
        }
    }
}
