using System;
using System.Data;
using System.Data.SqlClient;
using System.ServiceModel;
using GarvaRix;
using Xunit;
using static BackEnd.Tests.Db;

namespace BackEnd.Tests
{
    public class GarvaRixTests
    {
        // Every test works on its own user ids and key ids, so the tests share one database.
        static readonly int User = new Random().Next(1000, 100000) * 100;

        static T Client<T>(string svc)
        {
            var binding = new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue };
            return new ChannelFactory<T>(binding, new EndpointAddress(Hosts.GarvaRixBase + svc)).CreateChannel();
        }

        static ITransferkey Service()
        {
            return Client<ITransferkey>("/Transferkey.svc");
        }

        [Fact]
        public void SampleServiceAnswers()
        {
            var service = Client<IService1>("/Service1.svc");
            Assert.Equal("You entered: 5", service.GetData(5));
            var composite = service.GetDataUsingDataContract(new CompositeType { BoolValue = true, StringValue = "Hello " });
            Assert.Equal("Hello Suffix", composite.StringValue);
        }

        [Fact]
        public void CheckSystemIPWantsAStationWithAnAddress()
        {
            int user = User + 1;
            Assert.Equal("Please update station details", Service().CheckSystemIP(user));
            Sql("insert into stations (hostName, IPv4, macAddress, userId) values (@p0, @p1, @p2, @p3)", "desk-1", "10.0.0.7", "00-11-22-33-44-55", user);
            Assert.Equal("true", Service().CheckSystemIP(user));
        }

        [Fact]
        public void TransferkeyInitIsAssignedTakenAndCompleted()
        {
            var service = Service();
            int user = User + 2, id = User + 2;
            byte[] name = { 1, 2, 3, 4, 5 }, code = { 9, 8, 7, 6, 5 };
            Assert.Equal("true", service.CheckTransferkeyExist("Transferkey_Init", "10.0.0.8", user));
            Assert.Equal(id.ToString(), service.AssignTransferkeyValues(id, "TK", name, code, "secret", user, "10.0.0.8", "Transferkey_Init"));
            Assert.Equal("Transferkey Initialization/Deletion already in progress.", service.CheckTransferkeyExist("Transferkey_Init", "10.0.0.8", user));

            // What 008's transfer-key workflow reads: 0 id, 2 system name, 3 system code, 4 password, 6 address.
            var row = service.GetTransferkeyValues("GETCONNECTTRANSFERKEYVALUES", "Transferkey_Init", user.ToString(), null).Rows[0];
            Assert.Equal(id, Convert.ToInt32(row[0]));
            Assert.Equal(name, (byte[])row[2]);
            Assert.Equal(code, (byte[])row[3]);
            Assert.Equal("secret", row[4]);
            Assert.Equal("10.0.0.8", row[6]);

            Assert.Equal("1", service.updateTransferkeyStatus("UPDATETRANSFERKEYSTATUS", id, user.ToString(), "Transferkey_Init", "init_Completed"));
            Assert.Empty(service.GetTransferkeyValues("GETCONNECTTRANSFERKEYVALUES", "Transferkey_Init", user.ToString(), null).Rows);
            Assert.Equal("true", service.CheckTransferkeyExist("Transferkey_Init", "10.0.0.8", user));
        }

        [Fact]
        public void UserkeyInitRowCarriesItsKeyTypeAndDeleteIsFoundBySystemName()
        {
            var service = Service();
            int user = User + 3, type = User + 3, key = User + 3, gone = User + 4;
            byte[] name = { 3, 3, 3, 3, 3 }, goneName = { 4, 4, 4, 4, 4 };
            Sql("insert into keytypes (id, name, firmwareVersions) values (@p0, @p1, @p2)", type, "Card", "A1|B2");
            Sql("insert into `keys` (id, systemName, systemCode, systemPassword, userId, systemIp, processType, operationStatus, keyTypeId) " +
                   "values (@p0, @p1, @p2, @p3, @p4, @p5, 'Userkey_Init', 'Pending', @p6)", key, name, new byte[] { 7 }, "pw", user, "00-AA", type);
            Sql("insert into `keys` (id, systemName, processType, operationStatus) values (@p0, @p1, 'Userkey_Delete', 'Pending')", gone, goneName);

            // What 008's user-key workflow reads: 0 id, 2 name, 3 code, 4 password, 6 address, 11 type id, 12 key type, 13 firmware list.
            var row = service.GetTransferkeyValues("GETCONNECTUSERKEYVALUES", "Userkey_Init", user.ToString(), null).Rows[0];
            Assert.Equal(new object[] { key, "pw", "00-AA", type, "Card", "A1|B2" }, new[] { row[0], row[4], row[6], row[11], row[12], row[13] });
            Assert.Equal(name, (byte[])row[2]);
            Assert.Equal("1", service.updateTransferkeyStatus("UPDATEUSERKEYSTATUS", key, user.ToString(), "Userkey_Init", "Wrong_Key_Type"));
            Assert.Empty(service.GetTransferkeyValues("GETCONNECTUSERKEYVALUES", "Userkey_Init", user.ToString(), null).Rows);

            Assert.Equal(gone, Convert.ToInt32(service.GetTransferkeyValues("GETFLASHUSERKEYDET", "Userkey_Delete", "", goneName).Rows[0][0]));
            service.updateTransferkeyStatus("FLASHUSERKEY", gone, "", "Userkey_Delete", "Deleted");
            Assert.Empty(service.GetTransferkeyValues("GETFLASHUSERKEYDET", "Userkey_Delete", "", goneName).Rows);
        }

        [Fact]
        public void LockInitGoesPendingOnTheTransferkeyAndRevertBringsItBack()
        {
            var service = Service();
            int user = User + 5, group = User + 5, lockId = User + 5;
            byte[] name = { 5, 5, 5, 5, 5 };
            Sql("insert into lockgroups (id, systemName, systemCode) values (@p0, @p1, @p2)", group, new byte[] { 0x61 }, new byte[] { 0x62 });
            Sql("insert into locks (id, systemName, systemCode, lockGroupId, userId, processType, operationStatus) " +
                   "values (@p0, @p1, @p2, @p3, @p4, 'Lock_Init', 'Pending')", lockId, name, new byte[] { 6 }, group, user);

            // 0 lock id, 1 system name, 2 system code, 4 group system name, 5 group system code.
            var row = service.GetTransferkeyValues("GETCONNECTLOCKVALUES", "Lock_Init", user.ToString(), null).Rows[0];
            Assert.Equal(lockId, Convert.ToInt32(row[0]));
            Assert.Equal(new byte[] { 0x61 }, (byte[])row[4]);
            Assert.Equal(new byte[] { 0x62 }, (byte[])row[5]);

            // As 008 sends them: the user id as the key id, the lock list, the new process and status.
            Assert.Equal("1", service.updateTransferkeyStatus("UPDATELOCKPROCESSTYPE", user, lockId.ToString(), "Lock_InitPending", ""));
            Assert.Equal("1", service.updateTransferkeyStatus("UPDATELOCKSTATUS", user, lockId.ToString(), "Lock_InitPending", "init_start"));
            Assert.Empty(service.GetTransferkeyValues("GETCONNECTLOCKVALUES", "Lock_Init", user.ToString(), null).Rows);

            Assert.Equal("1", service.RevertLockInitializeStatus("REVERTLOCKINITIALIZESTATUS", lockId, name, user));
            Assert.Single(service.GetTransferkeyValues("GETCONNECTLOCKVALUES", "Lock_Init", user.ToString(), null).Rows);
        }

        [Fact]
        public void KeyValuesByIdAndBulkReturnTheKeysAsked()
        {
            var service = Service();
            int user = User + 6, first = User + 6, second = User + 7;
            service.AssignTransferkeyValues(first, "TK1", new byte[] { 1 }, new byte[] { 1 }, "", user, "10.0.0.9", "Transferkey_Delete");
            service.AssignTransferkeyValues(second, "TK2", new byte[] { 2 }, new byte[] { 2 }, "", user, "10.0.0.9", "Transferkey_Delete");

            var one = service.GetKeyValuesByID("GETKEYVALUESBYID", second, "Transferkey_Delete", user.ToString());
            Assert.Single(one.Rows);
            Assert.Equal("TK2", one.Rows[0][1]);
            var both = service.GetBulkKeyValuesByID("GETBULKKEYVALUESBYID", first + "," + second, "Transferkey_Delete", user.ToString());
            Assert.Equal(2, both.Rows.Count);
        }

        // A mode the procedure does not know fails in the service, which returns its empty table.
        [Fact]
        public void UnknownModeGivesAnEmptyTable()
        {
            var service = Service();
            Assert.Equal(0, service.GetTransferkeyValues("GETALLOFIT", "Transferkey_Init", "1", null).Rows.Count);
            Assert.Equal(0, service.GetKeyValuesByID("GETALLOFIT", 1, "Transferkey_Delete", "1").Rows.Count);
            Assert.Equal(0, service.GetBulkKeyValuesByID("GETALLOFIT", "1,2", "Transferkey_Delete", "1").Rows.Count);
        }

        [Fact]
        public void RelayRunsAProcedureWithItsErrorIndex()
        {
            var service = Service();
            int user = User + 8, id = User + 8;
            byte[] name = { 8, 8, 8, 8, 8 };
            service.AssignTransferkeyValues(id, "TK", name, new byte[] { 1 }, "", user, "10.0.0.10", "Transferkey_Delete");
            const string proc = "ACSYSXSERVICE_KEY_INSUPDLOAD", errorIndex = "*$*@errorIndex*|*Null*|*ReturnValue*|*";
            string find = "@Mode*|*GETFLASHTRANSFERKEYDET*|*Input*|**$*@processtype*|*Transferkey_Delete*|*Input*|**$*@systemname*|*" + Hex(name) + "*|*Input*|*byte";

            var table = service.ExecuteDataReader("", proc, CommandType.StoredProcedure, find + errorIndex);
            Assert.Equal(id, Convert.ToInt32(table.Rows[0]["id"]));
            Assert.Equal("0", table.Rows[0]["errorindex"]);
            Assert.Equal(id, Convert.ToInt32(service.ExecuteScalar("", proc, CommandType.StoredProcedure, find + errorIndex)));
            Assert.Equal("TK", service.GetDataSet("", proc, find + errorIndex, true).Tables[0].Rows[0]["name"]);

            string flash = "@Mode*|*FLASHTRANSFERKEY*|*Input*|**$*@transferkeyid*|*" + id + "*|*Input*|**$*@processtype*|*Transferkey_Delete*|*Input*|**$*@transferkeyOperationStatus*|*Deleted*|*Input*|*";
            Assert.Equal("0", service.ExecuteCommand("", proc, CommandType.StoredProcedure, flash + errorIndex));
            Assert.Empty(service.ExecuteDataReader("", proc, CommandType.StoredProcedure, find + errorIndex).Rows);
        }

        [Fact]
        public void RelayRunsATextCommand()
        {
            var service = Service();
            int user = User + 9, id = User + 9;
            byte[] name = { 9, (byte)(id >> 24), (byte)(id >> 16), (byte)(id >> 8), (byte)id };
            service.AssignTransferkeyValues(id, "TK", name, new byte[] { 1 }, "", user, "10.0.0.11", "Transferkey_Init");
            string byId = "@id*|*" + id + "*|*Input*|*";

            Assert.Equal("", service.ExecuteCommand("", "update transkeys set name = @name where id = @id", CommandType.Text, "@name*|*renamed*|*Input*|**$*" + byId));
            Assert.Equal("renamed", service.ExecuteScalar("", "select name from transkeys where id = @id", CommandType.Text, byId));
            Assert.Equal(id, Convert.ToInt32(service.ExecuteDataReader("", "select id from transkeys where systemName = @sn", CommandType.Text, "@sn*|*" + Hex(name) + "*|*Input*|*byte").Rows[0][0]));
            Assert.Equal("renamed", service.GetDataSet("", "select name from transkeys where id = @id", byId, false).Tables[0].Rows[0][0]);
        }

        [Fact]
        public void DatabaseErrorReachesTheCallerAsSqlException()
        {
            string result = Service().updateTransferkeyStatus("NOSUCHMODE", User, "", "Transferkey_Init", "");
            Assert.StartsWith("System.Data.SqlClient.SqlException", result);
            Assert.Contains("ACSYSXSERVICE_KEY_INSUPDLOAD: unknown mode NOSUCHMODE", result);
        }
    }
}
