using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CyvaNex.BusinessHandlers.Common;
using CyvaNex.BusinessHandlers.Entities;
using CyvaNex.BusinessHandlers.Enumerators;
using CyvaNex.BusinessHandlers.Managers;
using Xunit;
using static BackEnd.Tests.Db;

namespace BackEnd.Tests
{
    // CyvaNex's mobile app: registration and tickets (TelecomMgr), app users and their keys, BLE
    // locks and the outside sync (CyvaNexManager), on the stand-in through the ConnectString setting.
    public class CyvaNexAppTests
    {
        readonly TelecomMgr telecom = new TelecomMgr();
        readonly CyvaNexManager manager = new CyvaNexManager();
        readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 8);

        static int NewRow(string sql, params object[] values)
        {
            return Convert.ToInt32(Sql(sql + "; SELECT LAST_INSERT_ID()", values));
        }

        // an active key user with this phone, holding an initialized key of serial number "S" + name
        // and PIN 1234 (stored as the desktop stores it, AES-encrypted)
        int Holder(string name, string imei, string telephone = "", string mgrPhone = "")
        {
            int user = NewRow("INSERT INTO KeyUsers (fnameLang1, lnameLang1, IMEI, Telephone, MgrPhone, email, UserType) " +
                              "VALUES (@p0, 'Lee', @p1, @p2, @p3, @p4, 'Field')", name, imei, telephone, mgrPhone, name + "@example.org");
            int key = NewRow("INSERT INTO `keys` (name, systemName, systemCode, operationStatus, serialNumber, PIN) " +
                             "VALUES (@p0, @p1, @p2, 'init_Completed', @p3, @p4)", name, Guid.NewGuid().ToByteArray().Take(5).ToArray(),
                             Guid.NewGuid().ToByteArray(), "S" + name, AesHelper.AesEncrypt("1234"));
            Sql("INSERT INTO Keyuser_Keys (KeyId, KeyUserId) VALUES (@p0, @p1)", key, user);
            return user;
        }

        [Fact]
        public void AppRegistersThePhoneLoadsTheKeyAndUnregisters()
        {
            Sql("INSERT IGNORE INTO systempasswords (clientId, systemPassword) VALUES (0, @p0)", new byte[16]);
            Holder("Ann" + tag, "I" + tag);

            RegisterUserKeyResult result = telecom.RegisterUserMobileAndKey("I" + tag, "1234", "SAnn" + tag, 5, "English");
            Assert.Equal(EnumRegisterResult.RegisterSuccess, result.RegisterResult);
            Assert.Equal("Your phone has been registered.", result.Description);
            Assert.Equal(Sql("SELECT systemName FROM `keys` WHERE serialNumber = @p0", "SAnn" + tag), result.KeySysName);
            Assert.Equal(Sql("SELECT systemPassword FROM systempasswords WHERE clientId = 0"), result.SystemPassword);
            Assert.True(result.IsCheckGPS);
            Assert.Equal(EnumRegisterResult.Registered, telecom.RegisterUserMobileAndKey("I" + tag, "1234", "SAnn" + tag, 5, "English").RegisterResult);

            TelecomAppLoadSystemInfo info = telecom.LoadSystemInfo("I" + tag, "1234", "English");
            Assert.True(info.IsSuccessful);
            Assert.Equal(Sql("SELECT systemCode FROM `keys` WHERE serialNumber = @p0", "SAnn" + tag), info.KeySysCode);
            Assert.Equal(100, telecom.LoadSystemInfo("I" + tag, "4321", "English").ReturnCode);

            Assert.True(telecom.UnRegisterUserKey("I" + tag));
            Assert.False(telecom.UnRegisterUserKey("I" + tag));
            info = telecom.LoadSystemInfo("I" + tag, "1234", "English");
            Assert.Equal(new object[] { 101, false, "This phone is not registered for the key." }, new object[] { info.ReturnCode, info.IsSuccessful, info.Description });
        }

        [Fact]
        public void RegistrationRefusesAnotherPhoneAWrongPinOrSerialAndABlacklistedKey()
        {
            Holder("Bob" + tag, "I" + tag);
            Holder("Cid" + tag, "");
            Func<string, string, string, RegisterUserKeyResult> register = (imei, pin, sno) => telecom.RegisterUserMobileAndKey(imei, pin, sno, 1, "English");

            Assert.Equal("This phone is not registered for the key.", register("X" + tag, "1234", "SBob" + tag).Description);
            Assert.Equal("The PIN is not correct.", register("I" + tag, "9999", "SBob" + tag).Description);
            Assert.Equal("The key serial number is not correct.", register("I" + tag, "1234", "SNone" + tag).Description);
            // a phone that is another user's already, and a holder without a phone who takes a new one
            Assert.Equal(EnumRegisterResult.WrongIMEI, register("I" + tag, "1234", "SCid" + tag).RegisterResult);
            Assert.Equal(EnumRegisterResult.RegisterSuccess, register("N" + tag, "1234", "SCid" + tag).RegisterResult);
            Assert.Equal("N" + tag, Sql("SELECT IMEI FROM KeyUsers WHERE fnameLang1 = @p0", "Cid" + tag));

            Sql("INSERT INTO blacklistedKeys (keyid) SELECT id FROM `keys` WHERE serialNumber = @p0", "SBob" + tag);
            Assert.Equal("Your key is blacklisted.", register("I" + tag, "1234", "SBob" + tag).Description);
        }

        [Fact]
        public void TheRegisteredPhoneUploadsItsRegistrationPositionProfilePhotoAndMessages()
        {
            int user = Holder("Dee" + tag, "I" + tag);
            telecom.RegisterUserMobileAndKey("I" + tag, "1234", "SDee" + tag, 1, "English");
            NewRow("INSERT INTO DormeniaX_Tickets (TicketNumber, KeyUserId) VALUES (@p0, @p1)", "T" + tag, user);

            Assert.True(telecom.UpdateAppRegisterInfo("I" + tag, "token-" + tag));
            Assert.True(telecom.UpdateUserGPSInfo("I" + tag, 103.5, 1.25));
            Assert.True(telecom.UploadUserProfile("{\"lang\":\"en\"}", DateTime.Now, "I" + tag));
            Assert.Equal(new object[] { "token-" + tag, 103.5, 1.25, "{\"lang\":\"en\"}" }, new object[] {
                Sql("SELECT RegisterId FROM DormeniaX_AppUsers WHERE KeyUserId = @p0", user), Sql("SELECT Longitude FROM DormeniaX_AppUsers WHERE KeyUserId = @p0", user),
                Sql("SELECT Latitude FROM DormeniaX_AppUsers WHERE KeyUserId = @p0", user), Sql("SELECT UserProfile FROM DormeniaX_AppUsers WHERE KeyUserId = @p0", user) });

            Assert.True(telecom.UploadKeyUserPhoto("I" + tag, new byte[] { 7, 8 }));
            Assert.False(telecom.UploadKeyUserPhoto("I" + tag, new byte[] { 9 }));
            Assert.Equal(new byte[] { 7, 8 }, Sql("SELECT photo FROM KeyUsers WHERE ID = @p0", user));

            Assert.True(telecom.UploadInstanceMessage("T" + tag, "on my way", DateTime.Now, "I" + tag));
            Assert.True(telecom.UploadInstanceMessage("", "no ticket", DateTime.Now, "I" + tag));
            Assert.False(telecom.UploadInstanceMessage("None" + tag, "lost", DateTime.Now, "I" + tag));
            Assert.Equal(2L, Sql("SELECT COUNT(*) FROM DormeniaX_InstantMessages WHERE KeyUserId = @p0", user));

            // a phone that is not registered
            Assert.False(telecom.UpdateAppRegisterInfo("X" + tag, "t"));
            Assert.False(telecom.UpdateUserGPSInfo("X" + tag, 1, 1));
            Assert.False(telecom.UploadUserProfile("p", DateTime.Now, "X" + tag));
            Assert.False(telecom.UploadKeyUserPhoto("X" + tag, new byte[] { 1 }));
            Assert.False(telecom.UploadInstanceMessage("", "m", DateTime.Now, "X" + tag));
        }

        [Fact]
        public void TicketsAreSentToThePhoneWhichReportsOnThemWithPhotos()
        {
            int user = Holder("Eve" + tag, "I" + tag);
            telecom.RegisterUserMobileAndKey("I" + tag, "1234", "SEve" + tag, 1, "English");
            int region = NewRow("INSERT INTO departments (nameLang1) VALUES (@p0)", "R" + tag);
            int cluster = NewRow("INSERT INTO departments (nameLang1, parentId) VALUES (@p0, @p1)", "C" + tag, region);
            int site = NewRow("INSERT INTO lockgroups (name, deptId, latitude, longitude, statusId, systemName, systemCode) VALUES (@p0, @p1, '1.5', '', 2, RANDOM_BYTES(3), RANDOM_BYTES(16))", "Site" + tag, cluster);
            int sent = NewRow("INSERT INTO DormeniaX_Tickets (TicketNumber, Title, MissionDescr, KeyUserId, LockGroupId) VALUES (@p0, 'Fix', 'Door', @p1, @p2)", "T" + tag, user, site);
            int failed = NewRow("INSERT INTO DormeniaX_Tickets (TicketNumber, Title, KeyUserId) VALUES (@p0, 'Look', @p1)", "U" + tag, user);

            TelecomTicketInfo ticket = telecom.GetPendingToSendTickets().Single(t => t.TicketId == sent.ToString());
            Assert.Equal(new object[] { "Fix", "Door", user, "Eve" + tag, "I" + tag, "Site" + tag, 1.5f, 0f, "R" + tag, "C" + tag, EnumTicketStatus.Created },
                new object[] { ticket.TicketTitle, ticket.Description, ticket.UserInfo.UserId, ticket.UserInfo.UserName.FirstName, ticket.UserInfo.IMEI,
                    ticket.SiteInfo.SiteName, ticket.SiteInfo.Latitude, ticket.SiteInfo.Longitude, ticket.RegionName, ticket.ClusterName, ticket.Status });

            telecom.UpdateTicketsStatus(sent.ToString(), failed.ToString());
            List<TelecomTicketInfo> pending = telecom.GetPendingToSendTickets();
            Assert.DoesNotContain(pending, t => t.TicketId == sent.ToString());
            Assert.Contains(pending, t => t.TicketId == failed.ToString());

            int logId = telecom.UpdateTicketStatus("T" + tag, "Accepted", true, "on it", "I" + tag);
            Assert.True(logId > 0);
            Assert.Equal(7, Sql("SELECT StatusId FROM DormeniaX_Tickets WHERE ID = @p0", sent));
            telecom.UploadTicketPhoto(sent.ToString(), logId, new byte[] { 1, 2, 3 }, "door");
            Assert.Equal(logId, Sql("SELECT TicketLogId FROM DormeniaX_TicketPhotos WHERE TicketId = @p0", sent));
            Assert.Equal(0, telecom.UpdateTicketStatus("T" + tag, "Completed", true, "", "X" + tag));
            Assert.Equal(0, telecom.UpdateTicketStatus("None" + tag, "Completed", true, "", "I" + tag));
        }

        [Fact]
        public void AppUserRegistersTheKeyAndBlocksIt()
        {
            Holder("Fay" + tag, "");
            List<string> reply = manager.registerUser("I" + tag, "Fay" + tag + "@example.org", "English");
            Assert.Equal(new[] { "1", "Your phone has been registered." }, reply);
            Assert.Equal(new[] { "0", "The e-mail address is not registered." }, manager.registerUser("I" + tag, "no" + tag + "@example.org", "English"));

            Assert.Equal(new List<string> { "1", "The key is registered with your phone." }, manager.RegisterUserKey("I" + tag, "SFay" + tag, "1234"));
            DataTable key = manager.ResgiterKey("I" + tag, "SFay" + tag, "1234");
            Assert.Equal(new object[] { 1, "SFay" + tag, "Fay" + tag + " Lee" }, new[] { key.Rows[0]["Result"], key.Rows[0]["KeySerialNumber"], key.Rows[0]["FullName"] });
            Assert.Equal("This phone is not registered for the key.", manager.RegisterUserKey("X" + tag, "SFay" + tag, "1234")[1]);
            Assert.Equal("The PIN is not correct.", manager.ResgiterKey("I" + tag, "SFay" + tag, "0000").Rows[0]["Description"]);
            Assert.Equal("The key serial number is not correct.", manager.RegisterUserKey("I" + tag, "SNone" + tag, "1234")[1]);

            Assert.Equal(new List<string> { "1", "Your key has been blocked." }, manager.FWBlockUserKey("I" + tag, "SFay" + tag, "1234"));
            Assert.Equal(1L, Sql("SELECT COUNT(*) FROM blacklistedKeys b JOIN `keys` k ON k.id = b.keyid WHERE k.serialNumber = @p0", "SFay" + tag));
            Assert.Equal(new List<string> { "103", "Your key is blacklisted." }, manager.BlockBlacklistKey("I" + tag, "SFay" + tag, "1234"));
            Assert.Equal("Your key is blacklisted.", manager.RegisterUserKey("I" + tag, "SFay" + tag, "1234")[1]);
        }

        [Fact]
        public void AppUserChangesThePinGetsUnblockDetailsAndReturnsTheKey()
        {
            int user = Holder("Gus" + tag, "I" + tag);
            manager.RegisterUserKey("I" + tag, "SGus" + tag, "1234");
            Assert.Equal(100, manager.ChangeUserKeyPin("I" + tag, "SGus" + tag, "1111", "5678"));
            Assert.Equal(1, Sql("SELECT UnAuthCount FROM DormeniaX_AppUsers WHERE KeyUserId = @p0", user));
            Assert.Equal(1, manager.ResetUnAuthCount("I" + tag).Tables[0].Rows[0]["Result"]);
            Assert.Equal(0, Sql("SELECT UnAuthCount FROM DormeniaX_AppUsers WHERE KeyUserId = @p0", user));
            Assert.Equal(101, manager.ResetUnAuthCount("X" + tag).Tables[0].Rows[0]["Result"]);

            Assert.Equal(1, manager.ChangeUserKeyPin("I" + tag, "SGus" + tag, "1234", "5678"));
            DataTable unblock = manager.getUnblockcode("I" + tag, "SGus" + tag, "5678", 9);
            Assert.Equal(new object[] { 1, Sql("SELECT id FROM `keys` WHERE serialNumber = @p0", "SGus" + tag), 9 },
                new[] { unblock.Rows[0]["Result"], unblock.Rows[0]["KeyId"], unblock.Rows[0]["ReferenceId"] });
            Assert.Equal("The PIN is not correct.", manager.getUnblockcode("I" + tag, "SGus" + tag, "1234", 0).Rows[0]["Description"]);

            Assert.Equal(new List<string> { "1", "The key has been returned." }, manager.ReturnKeyApp("I" + tag, "SGus" + tag, "5678"));
            Assert.Null(Sql("SELECT KeyUserId FROM Keyuser_Keys k JOIN `keys` s ON s.id = k.KeyId WHERE s.serialNumber = @p0", "SGus" + tag));
            Assert.Equal("This phone is not registered for the key.", manager.ReturnKeyApp("I" + tag, "SGus" + tag, "5678")[1]);
        }

        [Fact]
        public void ManagerListsEnablesAndDisablesTheAppUsers()
        {
            Holder("Hal" + tag, "M" + tag, "65" + tag.Substring(0, 8));
            int user = Holder("Ivy" + tag, "I" + tag, "", "+" + tag.Substring(0, 8));
            manager.RegisterUserKey("I" + tag, "SIvy" + tag, "1234");

            Dictionary<string, List<Dormenia.Common.Entities.AppUser>> list = manager.GetAppUserList("M" + tag);
            Dormenia.Common.Entities.AppUser appUser = list["1"].Single();
            Assert.Equal(new object[] { (short)user, "Ivy" + tag + " Lee", (short)1, "I" + tag, "SIvy" + tag },
                new object[] { appUser.UserId, appUser.UserName, appUser.UserStatus, appUser.UserIMEI, appUser.KeySerialNumber });
            Assert.Empty(manager.GetAppUserList("M" + tag, "Guard")["1"]);
            Assert.Empty(manager.GetAppUserList("X" + tag)["101"]);

            Assert.Equal(1, manager.isUserEnabled("I" + tag).Tables[0].Rows[0]["Result"]);
            Assert.Equal("1", manager.EnableDisableAppUser("M" + tag, user, 0, "1234"));
            Assert.Equal(0, manager.isUserEnabled("", "", user).Tables[0].Rows[0]["Result"]);
            Assert.Equal("100", manager.EnableDisableAppUser("M" + tag, user, 1, "9999"));
            Assert.Equal("113", manager.EnableDisableAppUser("I" + tag, user, 1, "1234"));
            Assert.Equal(101, manager.isUserEnabled("X" + tag).Tables[0].Rows[0]["Result"]);

            // the phones told about a manager approval: the requester's, and the manager's when it ran out
            Sql("UPDATE DormeniaX_AppUsers SET RegisterId = @p0 WHERE KeyUserId = @p1", "ivy-" + tag, user);
            manager.RegisterUserKey("M" + tag, "SHal" + tag, "1234");
            Sql("UPDATE DormeniaX_AppUsers a JOIN KeyUsers u ON u.ID = a.KeyUserId SET a.RegisterId = @p0 WHERE u.IMEI = @p1", "hal-" + tag, "M" + tag);
            int msg = NewRow("INSERT INTO codeapprovalmessages (KeyUser, KeyId, SiteId, MgrPhone) SELECT 'Ivy', id, 'S1', @p0 FROM `keys` WHERE serialNumber = @p1",
                tag.Substring(0, 8), "SIvy" + tag);
            Assert.Equal("ivy-" + tag, manager.GetDevicetoken(msg.ToString(), "User").Rows[0]["DeviceToken"]);
            Assert.Equal("hal-" + tag, manager.GetDevicetoken(msg.ToString(), "Manager").Rows[0]["DeviceToken"]);
        }

        [Fact]
        public void BleLockSwapIsApprovedByTheManagerThenDone()
        {
            Holder("Jo" + tag, "M" + tag, "65" + tag.Substring(0, 8));
            int user = Holder("Kim" + tag, "I" + tag, "", tag.Substring(0, 8));
            int gate = Convert.ToInt32(Sql("SELECT ID FROM assettypes WHERE TypeName = 'Front Gate'"));
            int siteA = NewRow("INSERT INTO lockgroups (name, siteId, statusId, systemName, systemCode) VALUES (@p0, @p0, 2, RANDOM_BYTES(3), RANDOM_BYTES(16))", "A" + tag);
            int siteB = NewRow("INSERT INTO lockgroups (name, siteId, statusId, systemName, systemCode) VALUES (@p0, @p0, 2, RANDOM_BYTES(3), RANDOM_BYTES(16))", "B" + tag);
            int lockA = NewRow("INSERT INTO locks (name, lockGroupId, assetTypeId, statusId, systemName, systemCode) VALUES (@p0, @p1, @p2, 2, RANDOM_BYTES(3), RANDOM_BYTES(16))", "LA" + tag, siteA, gate);
            int lockB = NewRow("INSERT INTO locks (name, lockGroupId, assetTypeId, statusId, systemName, systemCode) VALUES (@p0, @p1, @p2, 2, RANDOM_BYTES(3), RANDOM_BYTES(16))", "LB" + tag, siteB, gate);
            Func<string, string, int, List<string>> swap = (imei, pin, refId) =>
                manager.swapLocks(imei, "A" + tag, "Front Gate", "LA" + tag, "B" + tag, "Front Gate", "LB" + tag, pin, refId);

            DataRow asked = manager.SwapLockAuthtoMgr("I" + tag, "A" + tag, "Front Gate", "LA" + tag, "B" + tag, "Front Gate", "LB" + tag, "1234").Tables[0].Rows[0];
            Assert.Equal(new object[] { 1, "Kim" + tag + " Lee", "LA" + tag }, new[] { asked["Result"], asked["User"], asked["Lck"] });
            string reference = asked["ReferenceId"].ToString();
            Assert.Equal(new List<string> { "113", "The request is not valid." }, swap("I" + tag, "1234", int.Parse(reference)));
            Assert.Equal(113, manager.SwapLockAuthoriseResponse("I" + tag, reference, "Approved").Tables[0].Rows[0]["Result"]);
            Assert.Equal("Approved", manager.SwapLockAuthoriseResponse("M" + tag, reference, "Approved").Tables[0].Rows[0]["Status"]);

            Assert.Equal(new List<string> { "1", "The locks have been swapped." }, swap("I" + tag, "1234", int.Parse(reference)));
            Assert.Equal(new object[] { siteB, siteA }, new[] { Sql("SELECT lockGroupId FROM locks WHERE id = @p0", lockA), Sql("SELECT lockGroupId FROM locks WHERE id = @p0", lockB) });
            Assert.Equal("Swapped", Sql("SELECT Status FROM DormeniaX_BleLockSwaps WHERE ID = @p0", reference));

            // the locks have changed places, so the same swap finds them no more
            Assert.Equal(new List<string> { "125", "No Front Gate was found at site A" + tag + "." }, swap("I" + tag, "1234", 0));
            Assert.Equal("The site does not exist.", manager.swapLocks("I" + tag, "None" + tag, "", "LA" + tag, "B" + tag, "", "", "1234")[1]);
            Assert.Equal("The PIN is not correct.", swap("I" + tag, "0000", 0)[1]);
            Assert.Equal(new List<string> { "1", "The locks have been swapped." },
                manager.swapLocks("I" + tag, "B" + tag, "Front Gate", "LA" + tag, "B" + tag, "Guard", "", "1234", 0));
            Assert.Equal(2, Sql("SELECT assetTypeId FROM locks WHERE id = @p0", lockA));
        }

        [Fact]
        public void BleLockIsDeletedFromThePhone()
        {
            Holder("Lu" + tag, "I" + tag);
            int lockId = NewRow("INSERT INTO locks (name, statusId, operationStatus, systemName, systemCode) VALUES (@p0, 2, 'init_Completed', RANDOM_BYTES(3), RANDOM_BYTES(16))", "L" + tag);
            Assert.Equal("100", manager.deleteLock("I" + tag, "L" + tag, "0000", 1));
            Assert.Equal("128", manager.deleteLock("I" + tag, "None" + tag, "1234", 1));
            Assert.Equal("1", manager.deleteLock("I" + tag, "L" + tag, "1234", 1));
            Assert.Equal(3, Sql("SELECT statusId FROM locks WHERE id = @p0", lockId));
            Assert.Equal("1", manager.deleteLock("I" + tag, "L" + tag, "1234", 0));
            Assert.Equal(2, Sql("SELECT statusId FROM locks WHERE id = @p0", lockId));
        }

        [Fact]
        public void OutsideSystemSyncsOrganizationsSitesAndKeys()
        {
            int org = new Random().Next(100000, 900000);
            List<SyncResult> orgs = manager.UpdateOrganizations(new List<OrganizationInfo> {
                new OrganizationInfo { ID = org, Name = "North & " + tag, ParentID = 0, OperateType = 0 },
                new OrganizationInfo { ID = org + 1, Name = "Hill " + tag, ParentID = org, OperateType = 0 },
                new OrganizationInfo { ID = org + 2, Name = "Lost " + tag, ParentID = org + 9, OperateType = 0 },
                new OrganizationInfo { ID = org + 3, Name = "Hill " + tag, ParentID = 0, OperateType = 0 },
                new OrganizationInfo { ID = org, Name = "North " + tag, ParentID = 0, OperateType = 2 } });
            Assert.Equal(new[] { EnumSyncErrorCode.Succeed, EnumSyncErrorCode.Succeed, EnumSyncErrorCode.ParentOrgIsNotSyncYet,
                EnumSyncErrorCode.DuplicateOrgnizationName, EnumSyncErrorCode.CurrentOrgHasChild }, orgs.Select(r => r.ErrorCode).ToArray());
            Assert.Equal(new[] { 1, 1, 0, 0, 0 }, orgs.Select(r => r.Status));
            Assert.Equal(org + 1, orgs[1].SyncEntityID);
            Assert.Equal("The parent organization has not been synced yet.", orgs[2].Description);
            Assert.Equal("North & " + tag, Sql("SELECT nameLang1 FROM departments WHERE syncOrgId = @p0", org));

            List<SyncResult> sites = manager.UpdateSites(new List<TelecomSiteInfo> {
                new TelecomSiteInfo { SiteID = org, SiteName = "Site " + tag, OrganizationID = org + 1, Latitude = 1.5f, OperateType = 0 },
                new TelecomSiteInfo { SiteID = org + 1, SiteName = "Site " + tag, OrganizationID = org + 1, OperateType = 0 },
                new TelecomSiteInfo { SiteID = org + 2, SiteName = "Far " + tag, OrganizationID = org + 5, OperateType = 0 },
                new TelecomSiteInfo { SiteID = org + 3, SiteName = "Gone " + tag, OrganizationID = org + 1, OperateType = 2 } });
            Assert.Equal(new[] { EnumSyncErrorCode.Succeed, EnumSyncErrorCode.DuplicateSite, EnumSyncErrorCode.ClusterIsNotExist,
                EnumSyncErrorCode.SiteIsNotExist }, sites.Select(r => r.ErrorCode).ToArray());
            Assert.Equal("1.5", Sql("SELECT latitude FROM lockgroups WHERE iTocSiteId = @p0 AND siteId = @p1", org, org.ToString()));

            NewRow("INSERT INTO `keys` (name, serialNumber, systemName, systemCode) VALUES (@p0, @p0, RANDOM_BYTES(5), RANDOM_BYTES(16))", "K" + tag);
            List<SyncResult> keys = manager.UpdateSyncKeys(new List<SyncKey> {
                new SyncKey { EmployeeID = "E" + tag, FirstName = "Mo", LastName = tag, OrganizationID = org + 1, KeySerialNumber = "K" + tag, OperateType = 0 },
                new SyncKey { EmployeeID = "F" + tag, FirstName = "No", OrganizationID = org + 1, KeySerialNumber = "K" + tag, OperateType = 0 },
                new SyncKey { EmployeeID = "G" + tag, FirstName = "Ox", OrganizationID = org + 1, KeySerialNumber = "None" + tag, OperateType = 0 },
                new SyncKey { EmployeeID = "E" + tag, FirstName = "Mo", OrganizationID = org + 1, KeySerialNumber = "", OperateType = 2 },
                new SyncKey { EmployeeID = "H" + tag, OperateType = 1 } });
            Assert.Equal(new[] { EnumSyncErrorCode.Succeed, EnumSyncErrorCode.DuplicateKeySerialNumber, EnumSyncErrorCode.KeyIsNotExist,
                EnumSyncErrorCode.EmployeeHasAssignedKey, EnumSyncErrorCode.EmployeeIsNotExist }, keys.Select(r => r.ErrorCode).ToArray());
            Assert.Equal(keys[0].SyncEntityID, Sql("SELECT kk.KeyUserId FROM Keyuser_Keys kk JOIN `keys` k ON k.id = kk.KeyId WHERE k.serialNumber = @p0", "K" + tag));
            Assert.Null(manager.UpdateSyncKeys(new List<SyncKey>()));
        }

        [Fact]
        public void OutsideSystemTakesTheLockChangesAndAnswersForThem()
        {
            DateTime start = DateTime.Now.AddSeconds(-2);
            int site = NewRow("INSERT INTO lockgroups (name, iTocSiteId, statusId, systemName, systemCode) VALUES (@p0, 77, 2, RANDOM_BYTES(3), RANDOM_BYTES(16))", "S" + tag);
            int lockId = NewRow("INSERT INTO locks (name, lockNumber, lockGroupId, assetTypeId, statusId, systemName, systemCode) VALUES (@p0, @p1, @p2, 1, 1, RANDOM_BYTES(3), RANDOM_BYTES(16))", "L" + tag, "N" + tag, site);
            Sql("UPDATE locks SET statusId = 2, operationStatus = 'init_Completed' WHERE id = @p0", lockId);
            Sql("UPDATE locks SET descLang1 = 'back door' WHERE id = @p0", lockId);
            Sql("UPDATE locks SET statusId = 3 WHERE id = @p0", lockId);

            List<SyncLock> changes = manager.GetSyncLocks(start, DateTime.Now.AddSeconds(2)).Where(l => l.DormeniaLockID == lockId).ToList();
            Assert.Equal(new[] { 0, 1, 2 }, changes.Select(l => l.OperateType));
            Assert.Equal(new object[] { "N" + tag, "L" + tag, "back door", 1, "Front Gate", 0, 77 }, new object[] { changes[1].LockID, changes[1].LockName,
                changes[1].LockDescription, changes[1].AssetType.AssetTypeID, changes[1].AssetType.AssetTypeName, changes[1].AssetType.AssetParent, changes[1].iTOCSiteID });
            Assert.Empty(manager.GetSyncLocks(start.AddDays(-2), start.AddDays(-1)).Where(l => l.DormeniaLockID == lockId));

            manager.UpdateSyncLockResult(new List<SyncResult> { new SyncResult { SyncEntityID = lockId, Status = 1, ErrorCode = EnumSyncErrorCode.SiteIsNotExist } });
            Assert.Equal(3L, Sql("SELECT COUNT(*) FROM DormeniaX_SyncLocks WHERE LockId = @p0 AND SyncStatusId = 1 AND ErrorCode = 104", lockId));
        }
    }
}
