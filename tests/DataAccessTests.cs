using System;
using System.Data.SqlClient;
using System.Linq;
using Dormenia.Common;
using Dormenia.Common.Entities;
using Dormenia.DataAccess;
using Xunit;
using static BackEnd.Tests.Db;

namespace BackEnd.Tests
{
    public class DataAccessTests
    {
        // The connect client's login helpers, relayed through GarvaRix the way DBHelper calls it.
        [Fact]
        public void LoginHelpersThroughGarvaRix()
        {
            servicesettings.WCFServiceIP = Hosts.GarvaRixBase;
            string login = "user" + Guid.NewGuid().ToString("N").Substring(0, 8);
            int clientId = new Random().Next(1000, 30000);
            Sql("INSERT INTO accounts (loginName, pwdHash, fnameLang1, lnameLang1, clientId) VALUES (@p0, @p1, 'Ann', 'Lee', @p2)",
                login, FunctionFactory.GetMD5_32("secret", "ASCII"), clientId);
            Sql("INSERT INTO settings (clientId, name, value) VALUES (@p0, 'Language', 'Chinese')", clientId);

            var cm = new CommandsManager();
            Assert.Equal("Valid User", cm.IsValidLogin("", login, "secret").Rows[0]["Status"]);
            Assert.Equal("Invalid User", cm.IsValidLogin("", login, "wrong").Rows[0]["Status"]);
            int userId = cm.UserId("", login, "secret");
            Assert.True(userId > 0);
            Assert.Equal("Ann Lee", cm.UserFullName("", userId));
            Assert.Equal(clientId, cm.UserClientId("", userId));
            Assert.Equal("Chinese", cm.GetLanguage("", clientId));
            // a call whose only parameter is @errorIndex
            Assert.Equal("English", cm.GetLangOnLogin(""));
        }

        // Departments on the direct path: insert, read, modify, the tree look-ups, delete.
        [Fact]
        public void DepartmentsDirect()
        {
            var cm = new CommandsManager();
            string cs = Hosts.ConnectString, tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            cm.InsertNewDepart(cs, new Department { NameLang1 = "HQ" + tag, NameLang2 = "HQ2", DescLang1 = "d1", DirectionName = "North", SMS_IP = "127.0.0.1" });
            Department root = cm.GetAllDepartments(cs, 1, "s").Single(d => d.NameLang1 == "HQ" + tag);
            Assert.Equal("North", root.DirectionName);
            cm.InsertNewDepart(cs, new Department { ParentID = root.ID, NameLang1 = "Sales" + tag, NameLang2 = "S2" });
            Department child = cm.GetChildByDepartmentID(cs, root.ID).Single();
            Assert.Equal(2, child.DepartmentLevel);
            Assert.Equal("HQ" + tag, child.ParentNameLang1);

            child.NameLang1 = "Ops" + tag;
            cm.ModifyDepartment(cs, child, 1, "s");
            Assert.Equal("Ops" + tag, cm.GetDepartmentDetail(cs, 1, "s", child.ID).NameLang1);
            Assert.Equal(1, cm.CheckDepartmentNameIsExist(cs, 1, "s", "Ops" + tag, "", 0, root.ID));
            Assert.Equal(new[] { child.ID, root.ID }, cm.GetParentDeptsByChildDeptID(cs, child.ID, true).Select(d => d.ID).OrderByDescending(i => i));
            Assert.Equal(root.ID, cm.GetParentDeptsByChildDeptID(cs, child.ID, false).Single().ID);

            cm.DeleteDepartment(cs, new Department { ID = child.ID });
            cm.DeleteDepartment(cs, new Department { ID = root.ID });
            Assert.DoesNotContain(cm.GetAllDepartments(cs, 1, "s"), d => d.ID == root.ID || d.ID == child.ID);
        }
    }
}
