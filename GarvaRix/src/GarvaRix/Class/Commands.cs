/*
 * Holds the names of database routines as string constants in one class, so callers refer to a
 * routine through a descriptive member instead of repeating the literal text. The values have the
 * shape of SQL Server object names. Most use a usp_ prefix, a later block uses DormeniaX_ or
 * DormeniaXConnect_, and some are written schema-qualified as [dbo].[name]. No logic runs here:
 * every member but one is a const, and the class keeps no state beyond that one static field.
 * Editing a value changes which server object every caller invokes, while renaming a member only
 * touches the C# side.
 */
namespace GarvaRix.Class
{
    /// <summary>
    /// Plain public class with no instance members; everything is reached through the type name, as
    /// in Commands.LoginCommand. Const values are copied into each compiled caller. Any other
    /// assembly that uses these constants must therefore be rebuilt after a value changes, or it
    /// keeps sending the old name.
    /// </summary>
    public class Commands
    {
        /// <summary>
        /// Written in bracketed form and qualified with the dbo schema. Names such as the next one
        /// are bare and leave schema lookup to the server's normal rules for the calling login.
        /// Both forms are plain strings, so they can be mixed without any code change.
        /// </summary>
        public const string CheckCPUHardDiskCommand = "[dbo].[usp_CheckCPUHardDisk]";
        public const string LoginCommand = "usp_login";
        public const string GetKeyGroupCommand = "usp_getKeygroups";
        public const string GetKeyGroupInDepartmentCommand = "usp_getKeygroupsInDept";
        public const string CreateNewKeyCommand = "usp_createkey";
        public const string ModifyKeyCommand = "usp_updateKey";
        public const string DeleteKeyCommand = "usp_deletekey";
        public const string LogoutCommand = "usp_logout";
        public const string GetAllKeysCommand = "usp_getAllKeys";
        public const string GetKeyInfoCommand = "usp_getUserKeyInfo";
        public const string GetKeyHolderCommand = "usp_getFreeKeyUsers";
        /// <summary>
        /// Points at a different routine from GetDepartCommand on the next line (usp_getDepts) and
        /// from GetDepartmentsByAccountID. The three names are close but not interchangeable. Like
        /// several members here, it lacks the Command suffix, so searching for that suffix will not
        /// find every entry.
        /// </summary>
        public const string GetDepartments = "usp_getDepartments";
        public const string GetDepartCommand= "usp_getDepts";
        public const string GetDepartmentsByAccountID = "usp_getDepartmentsByAccountID";
        public const string CreateDepartCommand = "usp_createDept";
        public const string ModifyDepartCommand = "usp_updateDept";
        /// <summary>
        /// The member name speaks of children while the value names a lookup by department ID. The
        /// string value is what is sent, so it alone decides which routine runs.
        /// </summary>
        public const string GetChildByDepartIDCommand = "usp_getDeptsByDeptID";
        public const string CreateKeyUserCommand = "usp_createKeyUser";
        public const string GetFreeKeysCommand = "usp_getFreeKeys";
        public const string CreateKeyGroupCommand = "usp_createKeygroup";
        public const string ModifyKeyGroupCommand = "usp_updateKeygroup";
        public const string GetDepartDetailCommand = "usp_getDeptInfo";
        public const string GetKeyGroupInfoCommand = "usp_getKeygroupInfo";
        public const string DeleteKeyGroupCommand = "usp_deleteKeygroup";
        public const string DeleteDepartmentCommand = "usp_deleteDept";
        public const string GetLockGroupCommand = "usp_getLockgroups";
        public const string GetLockGroupsWithoutRightCommand = "usp_getLockgroupsNoRights";
        public const string GetLockGroupInDepartmentCommand = "usp_getLockgroupsInDept";
        public const string CreateLockGroupCommand = "usp_createLockgroups";
        /// <summary>
        /// The member says Identity while the value says Info. Keep the value in step with the
        /// server-side name, not with the member name.
        /// </summary>
        public const string ResetLockgroupIdentityCommand = "usp_resetLockgroupsInfo";
        public const string ModifyLockGroupCommand = "usp_updateLockgroup";
        public const string GetLockGroupInfoCommand = "usp_getLockgroupInfo";
        public const string DeleteLockGroupCommand = "usp_deleteLockgroup";
        public const string GetTimezonesCommand = "usp_getTimezones";
        public const string GetLocksInLockGroupCommand = "usp_getLocksInLockgroup";
        public const string GetKeysInKeyGroupCommand= "usp_getKeysInKeygroup";
        /// <summary>
        /// This is the first of three access-right profile entries, for create, update and delete.
        /// Matching name and existence checks appear further down.
        /// </summary>
        public const string CreateNewAccessRightProfilesCommand = "usp_CreateARProfile";
        public const string UpdateAccessRightProfileCommand = "usp_UpdateARProfile";
        public const string DeleteAccessRightProfileCommand = "usp_DeleteARProfile";
        public const string GetProgrammers = "usp_getProgrammers";
        public const string GetLocksCommand = "usp_getLocksByKeyword";
        public const string GetLocksWithoutRightsCommand = "usp_getAvailableLocksByKeyword";
        public const string CreateLockCommand = "usp_createLocks";
        public const string ResetLockIdentityCommand= "usp_resetLocksInfo";
        /// <summary>
        /// This routine differs from ResetLockIdentityCommand on the line above, although both
        /// member names contain the word Identity.
        /// </summary>
        public const string GetNewLockIdentityCommand = "usp_GenerateCGSPlusLockIds";
        public const string ModifyLockCommand = "usp_updateLock";
        public const string DeleteLockCommand = "usp_deletelock";
        public const string GetTransKeyCommand = "usp_getTransKeys";
        public const string ModifyTransKeyCommand = "usp_updateTranskey";
        public const string DeleteTransKeyCommand = "usp_deleteTranskey";
        public const string CheckTransKeyNameExistCommand = "usp_CheckTransKeyNameExist";
        public const string GetTransKeyByKeywordCommand = "usp_getTransKeysByKeyword";
        /// <summary>
        /// Declared static rather than const, so unlike its neighbours it is read from this field
        /// at run time and is not baked into compiled callers. Any code that can see it can
        /// reassign it, which changes the routine used by every later reader. It also cannot appear
        /// where C# demands a constant, such as an attribute argument or a case label. Its value
        /// has the same routine suffix as GetBlacklistedLocksKeysCommand but carries the DormeniaX_
        /// prefix instead of usp_.
        /// </summary>
        public static string GetBlackListLocksCommand= "DormeniaX_ACGetBlacklistedLocksKeys";

        public const string GetStations = "usp_getStations";
        public const string CreateStationCommand = "usp_createStations";
        public const string ModifyStationCommand = "usp_updateStation";
        public const string DeleteStationCommand = "usp_deleteStation";
       
        public const string CheckProgrammerNameExistCommand = "usp_CheckProgrammerNameExist";
        public const string CreateProgrammerCommand = "usp_createProgrammers";

        public const string CreateAccessRightCommand = "usp_CreateAccessRights";
        public const string ModifyAccessRightCommand = "usp_UpdateAccessRights";
        /// <summary>
        /// Bracketed, schema-qualified form inside an access-right group whose other members use
        /// bare names.
        /// </summary>
        public const string UpdateAccessRightStatusCommand = "[dbo].[usp_UpdateCgsPlusUserKeyAccessRights]";
        public const string DeleteAccessRightCommand = "usp_deleteAccessRight";

        public const string ModifyProgrammerCommand = "usp_updateProgrammer";
        public const string DeleteProgrammerCommand = "usp_deleteProgrammer";

        /// <summary>
        /// GetKeyUsers, GetInactiveKeyUsers and GetInactiveKeyUsersByKeyword name three separate
        /// routines. An inactive search by keyword needs the third one, not a filter on the first.
        /// </summary>
        public const string GetKeyUsers = "usp_getKeyUsers";
        public const string GetInactiveKeyUsers = "usp_getInactiveKeyUsers";
        public const string GetInactiveKeyUsersByKeyword = "usp_getInactiveKeyUsersByKeyword";
        public const string ModifyKeyUserCommand = "usp_updateKeyuser";
        public const string DeleteKeyUserCommand = "usp_deleteKeyuser";

        public const string GetNewKeyInfoInDepartCommand = "usp_ACGetnewkeys";
        public const string GetNewKeyInfoCommand = "usp_ACGetNewKeyInfo";
        public const string GetNewTransferKeysInfoInDepartCommand = "usp_ACGetNewTransKeys";
        public const string GetNewTransferKeyInfoCommand = "usp_ACGetNewTransKeyInfo";
       
        public const string GetBlankLocksCommand = "usp_ACGetNewLocks";
        public const string GetNewLockInfoCommand= "usp_ACGetNewLockInfo";
        /// <summary>
        /// Same value as UpdateKeyStatusCommand further down, so both members call one routine.
        /// They are separate constants, and changing one leaves the other pointing at the old name.
        /// </summary>
        public const string InitializeUserKeyCommand = "usp_ACUpdateKeyAfterInit";
        public const string CheckKeySerialNumberExistCommand = "usp_CheckKeySerialNumberExist";
        /// <summary>
        /// Same value as GetPendingDeletedKeysCommand in the later block. The next two lines
        /// likewise match GetPendingDeletedTransferKeysCommand and GetPendingDeletedLocksCommand.
        /// Callers may use either member of each pair, so a rename on the server means updating
        /// both.
        /// </summary>
        public const string GetPendingDeleteKeysCommand = "usp_ACGetPendingDeleteKeys";
        public const string GetPendingDeleteTransKeysCommand = "usp_ACGetPendingDeleteTransKeys";
        public const string GetPendingDeleteLocksCommand = "usp_ACGetPendingDeleteLocks";

        public const string GetUserKeyStatusCommand = "usp_GetUserKeyStatus";
        public const string GetTransKeyStatusCommand = "usp_GetTransKeyStatus";

        public const string GetKeysByKeywordCommand = "usp_getKeysByKeyword";
        public const string GetToBeActivatedUserKeysCommand = "[dbo].[usp_GetToBeActivatedUserKeys]";

        public const string GetAccountTypeCommand = "usp_getAccountTypes";
        public const string CheckAccountUserNameExistCommand = "usp_CheckAccountUserNameExist";
        public const string CheckAccountFirstLastNameExistCommand = "usp_CheckAccountFirstLastNameExist";
        public const string CreateAccountCommand = "usp_createAccount";
        public const string GetAccounts = "usp_getAccounts";

        public const string GetLatestInitializedLockCommand = "usp_getLatestInitializedLock";
        /// <summary>
        /// GetSystemPasswordCommandNew on the next line names a routine with the same suffix under
        /// the DormeniaX_ prefix. Whichever member a caller picks decides which of the two routines
        /// runs.
        /// </summary>
        public const string GetSystemPasswordCommand = "usp_ACConnectDB";
        public const string GetSystemPasswordCommandNew = "DormeniaX_ACConnectDB";
        public const string ModifyAccountCommand = "usp_updateAccount";
        public const string DeleteAccountCommand = "usp_deleteAccount";
        public const string ResetBackupSettingsAndJobCommand = "usp_ResetBackupSettingsAndJob";
        public const string GetBackupDBSettingsCommand = "usp_GetBackupSettings";

        public const string GetLockGroupByKeywordCommand = "usp_getLockGroupsByKeyword";
      
        /// <summary>
        /// Host name, IP address and MAC address each have their own existence-check routine. A
        /// caller that needs all three checked must issue three separate calls.
        /// </summary>
        public const string CheckStationHostNameExistCommand = "usp_CheckStationHostNameExist";
        public const string CheckStationIPAddressExistCommand = "usp_CheckStationIPAddressExist";
        public const string CheckStationMacAddressExistCommand = "usp_CheckStationMACAddressExist";

        public const string GetAccessRightsByKeyIDCommand = "usp_getAccessRightsByKeyID";
        public const string GetAccessRightDetailsByIDCommand = "usp_getAccessRightDetailsByID";
        public const string CheckKeyAccessRightExistCommand = "usp_CheckKeyAccessRightExist";
        public const string GetLocksByLockGroupIDListCommand = "usp_getLocksByLockGroupIDList";

        /// <summary>
        /// This check is separate from CheckAccessRightProfileExistCommand on the next line. One
        /// routine is named for the profile name and the other for the profile itself.
        /// </summary>
        public const string CheckARProfileNameExistCommand = "usp_CheckARProfileNameExist";
        public const string CheckAccessRightProfileExistCommand = "usp_CheckAccessRightProfileExist";
        public const string GetAccessRightsByProfileIDCommand = "usp_getAccessRightsByProfileID";
        public const string GetAccessRightDetailsByProfileIDCommand = "usp_getAccessRightDetailsByProfileID";
        public const string GetAccessRightProfilesByKeywordCommand = "usp_getAccessRightProfilesByKeyword";

        /// <summary>
        /// The routine named by the value speaks of a system code. The member name is only the C#
        /// label.
        /// </summary>
        public const string GetTransferKeyPasswordCommand = "usp_ACGetTransferKeySystemCode";
        public const string GetUserKeyWithAccessRightCommand = "usp_getAccessRightsByKeySysName";
        /// <summary>
        /// Same value as InitializeUserKeyCommand, which is described there.
        /// </summary>
        public const string UpdateKeyStatusCommand = "usp_ACUpdateKeyAfterInit";
        public const string CheckKeyNameExistCommand = "usp_CheckKeyNameExist";


        public const string GetPendingDeletedKeysCommand = "usp_ACGetPendingDeleteKeys";
        /// <summary>
        /// This is the only entry in its block with no earlier twin holding the same value.
        /// </summary>
        public const string GetPendingEditedKeysCommand = "usp_ACGetPendingEditKeys";
        public const string GetPendingDeletedLocksCommand = "usp_ACGetPendingDeleteLocks";
        public const string GetPendingDeletedTransferKeysCommand = "usp_ACGetPendingDeleteTransKeys";
        ////////////////Pending renew key
        public const string GetPendingRenewKeysCommand = "usp_ACGetPendingRenewKeys";
        /// <summary>
        /// Paired with the DormeniaX_ variant on the next line, as are the get and update
        /// renew-access-right entries below. Each pair differs only in prefix, and the member a
        /// caller uses picks the routine. The IP entry has no such variant.
        /// </summary>
        public const string IsPendingRenewableKeyCommand = "usp_ACIsKeyPendingRenew";
        public const string DormeniaXIsPendingRenewableKeyCommand = "DormeniaX_ACIsKeyPendingRenew";
        public const string GetKeyRenewableAccessRightCommand = "usp_ACGetRenewAccessRights";
        public const string DormeniaXGetKeyRenewableAccessRightCommand = "DormeniaX_ACGetRenewAccessRights";
        //for IP Models
        public const string GetKeyRenewableAccessRightForIPCommand = "usp_ACGetRenewAccessRightsForIP";
        public const string UpdateKeyRenewableAccessRightCommand = "usp_ACUpdateRenewAccessRights";
        public const string DormeniaXUpdateKeyRenewableAccessRightCommand = "DormeniaX_ACUpdateRenewAccessRights";

        public const string CheckKeyGroupNameExistCommand = "usp_CheckKeyGroupNameExist";
        public const string CheckDepartmentNameExistCommand = "usp_CheckDepartmentNameExist";
        /// <summary>
        /// The member name speaks of lock status, while the value names the event of a transfer key
        /// being back in the encoder.
        /// </summary>
        public const string UpdateLocksStatusCommand = "usp_ACUpdateLocksAfterTransKeyBackInEncoder";
        public const string CheckLockNameExistCommand = "usp_CheckLockNameExist";
        public const string UpdateAccessRightAfterUpdatedCommand = "usp_UpdateAccessRightAfterUpdated";

        //Reporting function
        public const string GetListOfUsersCommand = "usp_getListOfUsers";
        public const string GetListOfLocksCommand = "usp_getListOfLocks";
        public const string GetListOfDeletedUserKeysCommand = "usp_getListOfDeletedUserkeys";
        public const string GetListOfDeletedLocksCommand = "usp_getListOfDeletedLocks";
        public const string GetListOfAccessLogsOfLocksCommand = "usp_getListOfAccessLogsOfLocks";
        public const string GetListOfAccessLogsOfUsersCommand = "usp_getListOfAccessLogsOfUsers";
        public const string GetListOfProgrammersCommand = "usp_getListOfProgrammers";
        public const string GetListOfUserActionsCommand = "usp_getListOfUserActions";
        /// <summary>
        /// The member speaks of operations while the value speaks of events. Only the value reaches
        /// the server.
        /// </summary>
        public const string GetTransferKeyOperationsCommand = "usp_GetTransKeyEvents";
        public const string GetAccountOperationsCommand = "usp_GetAccountOperations";

        /// <summary>
        /// Shares its routine suffix with GetBlackListLocksCommand near the top, which uses the
        /// DormeniaX_ prefix and is a static field rather than a const.
        /// </summary>
        public const string GetBlacklistedLocksKeysCommand = "usp_ACGetBlacklistedLocksKeys";
        public const string GetKeyUpdatedAccessRightCommand = "usp_ACGetUpdatedKeyAccessRights";
        /// <summary>
        /// Sits beside GetKeyUpdatedAccessRightCommand but names a routine with a different suffix,
        /// so the two do not form a simple prefix pair.
        /// </summary>
        public const string GetKeyUpdatedAccessRightCommandForNormalKey = "DormeniaX_AccessRightsForNormalKey";
        public const string GetListOfAccessRightsOfUserKeyCommand = "usp_GetUserKeyAccessRights";
        public const string UpdateUserKeyAfterAccessRightSentCommand = "usp_ACUpdateUserKeyAfterAccessRightSent";
        /// <summary>
        /// Differs from the line above only in its DormeniaX_ prefix.
        /// </summary>
        public const string UpdateNormalUserKeyAfterAccessRightSentCommand = "DormeniaX_ACUpdateUserKeyAfterAccessRightSent";
        public const string UpdateUKeyAfterDeletedAR = "usp_ACUpdateUKeyAfterDeletedAR";
        public const string UpdateBlackListAfterSendToTransKey = "DormeniaX_ACUpdateBlackListAfterSendToTransKey";

        public const string GetLockInfoCommand = "usp_getLockInfo";
        public const string GetSerialNumberByKeySystemNameCommand = "usp_getSerialNumberByKeySystemName";
        public const string UpdateFailedLocksStatusCommand = "usp_ACUpdateFailedLocksStatus";
        public const string ValidateDatabaseCommand = "usp_worker67A9";

        public const string SetTrustworthyValueCommand = "usp_setTrustworthyValue";

        /// <summary>
        /// Not the same routine as GetSysSettings further down, which uses the bracketed [dbo] form
        /// and a shorter name despite the similar member name.
        /// </summary>
        public const string GetSystemSettings = "usp_GetSystemSettings";
        public const string RemoveKeyUserAfterKeyFailed2InitCommand = "[dbo].[usp_RemoveKeyUserAfterKeyFailed2Init]";
        public const string GetBlacklistStatusAfterCreateLocks = "usp_GetBlacklistStatusAfterCreateLocks";
        public const string GetAccountPasswordByIdCommand = "usp_getAccountPasswordById";
        public const string GetSystemPassword = "usp_getSystemPassword";

        /// <summary>
        /// From here many entries use the bracketed [dbo] form, while others in the same block stay
        /// bare.
        /// </summary>
        public const string GetAssetTypes = "[dbo].[usp_GetAssetTypes]";
        public const string UpdateAssetTypes = "[dbo].[usp_UpdateAssetTypes]";
        public const string CheckIsLockExistedCommand = "[dbo].[usp_CheckIsLockExisted]";
        public const string IsAllowChangeLockAssetTypeCommand = "[dbo].[usp_IsAllowChangeLockAssetType]"; 
        public const string IsAllowDeleteLocksCommand = "[dbo].[usp_IsAllowDeleteLocks]"; 
        public const string CheckIsSiteLatLongExistedCommand = "[dbo].[usp_CheckIsSiteLatLongExisted]";
        public const string CheckIsSiteExistedCommand = "[dbo].[usp_CheckIsSiteExisted]";
        public const string CheckIsKeyUserExistedCommand = "[dbo].[usp_CheckIsKeyUserExisted]";
        public const string CheckIsIMEIExistedCommand = "[dbo].[usp_CheckIsIMEIExisted]";
        public const string UpdateEmailSettingsCommand = "usp_UpdateEmailSettings";
        public const string GetEmailSettingsCommand = "usp_GetEmailSettings";
        public const string GetUserGroupReportsCommand = "usp_GetGroupUserReports";
        public const string CheckAssetType2LocksKeysCommand = "[dbo].[usp_CheckAssetType2LocksKeys]";
        public const string CheckReportGroupNameExistCommand = "usp_CheckReportGroupNameExist";
        /// <summary>
        /// The report and email group entries that follow mix Email and Report in their names. For
        /// example, GetEmailGroupsByKeywordCommand holds usp_getReportGroups, so look up routines
        /// by value, not by member name.
        /// </summary>
        public const string CreateEmailGroupsCommand = "usp_createEmailgroups";
        public const string GetEmailGroupsByKeywordCommand = "usp_getReportGroups";
        public const string GetEmailGroupsByUserIdCommand = "usp_getReportGroupsByUserId";
        public const string GetReportIdsByGroupIdCommand = "usp_getReportIdsByGroupId";
        public const string UpdateEmailGroupCommand = "usp_UpdateEmailGroup";
        public const string CheckEmailUsersByGroupIdCommand = "usp_getGroupUsers";
        public const string DeleteEmailGroupsCommand = "usp_deleteReportGroups";
        public const string CheckEmailUserAndEmailExistCommand = "usp_CheckEmailUserNameAndEmailExist";
        public const string CreateEmailUsersCommand = "usp_createEmailUsers";
        public const string DeleteEmailUserCommand = "usp_deleteEmailUsers";
        public const string GetGroupIdsByUserIdCommand = "usp_getGroupIdsByUserId";
        public const string UpdateEmailUserCommand = "usp_UpdateEmailUser";
        public const string GetEmailUsersCommand = "usp_getEmailUsers";
        public const string UpdateIPEncoderStatusCommand = "usp_UpdateIPEncoderStatus";
        public const string GetLowBatteryKeyCommand = "usp_GetLowerBatteryKeys";
        /// <summary>
        /// Has neither the usp_ nor the DormeniaX_ prefix, and the value is used exactly as
        /// written.
        /// </summary>
        public const string SetLockInitializedFailed = "SetLockInitFailed";
        
        /// <summary>
        /// UpdateSysSettings on the next line is the write counterpart of this read.
        /// </summary>
        public const string GetSysSettings = "[dbo].[usp_GetSysSettings]";
        public const string UpdateSysSettings = "[dbo].[usp_UpdateSysSettings]";
        public const string GetExpiredUserKeysCommand = "usp_GetListOfExpiredUserKeys";
        public const string GetUnusedUserKeysCommand = "usp_GetListOfUnusedUserKeys";
        public const string GetUnauthorizedAccessLogsCommand = "usp_GetListOfUnauthorizedAccessLogs";
        public const string GetUnlockedPadLocksCommand = "usp_GetUnlockedPadlocks";

        public const string GetListOfSiteAccessLogsCommand = "[dbo].[usp_GetListOfSiteAccessLogs]";
        public const string GetListOfDetailedUserAccessLogsCommand = "[dbo].[usp_GetListOfDetailedUserAccessLogs]";
        public const string GetVendors = "[dbo].[usp_GetVendors]";
        public const string GetListOfLockDeploymentInSitesCommand = "[dbo].[usp_GetListOfLockDeploymentInSites]";

        /// <summary>
        /// The insert and update pair here differs from the access-right create and modify entries
        /// higher up; each member points at its own routine.
        /// </summary>
        public const string InsertKeyUserAccessRightCommand = "usp_InsertUserAccessRight";
        public const string UpdateKeyUserAccessRightCommand = "usp_UpdateUserAccessRight";
        public const string GetAccountUserStatusCommand = "[dbo].[usp_GetAccountUserStatus]";
        public const string CheckPasswordByAccountUserIdCommand = "[dbo].[usp_CheckPasswordByAccountUserId]";
        public const string ChangeLoginPasswordByIdCommand = "usp_ChangeLoginPasswordById";
        public const string CheckSessionCommand = "[dbo].[usp_verifySession]";
        public const string GetRowsOfExpiredUserKeysCommand = "[dbo].[usp_GetRowsOfExpiredUserKeys]";
        public const string GetRowsOfUnusedUserKeysCommand = "[dbo].[usp_GetRowsOfUnusedUserKeys]";
        public const string GetUserKeyStatusInfoCommand = "usp_GetUserKeyStatusInfo";
        public const string UpdateUserKeyInfoToDBCommand = "usp_DownloadUserKeyInfoToDB";
        public const string UpdateEditedAccessRightCommand = "usp_ACUpdateEditedARStatus";

        /// <summary>
        /// The role and menu entries from here on all use the bracketed, schema-qualified form.
        /// </summary>
        public const string GetSysRolesCommand = "[dbo].[usp_GetSysRoles]";
        public const string GetSysRolePermissionsCommand = "[dbo].[usp_GetSysRolePermissions]";
        public const string GetSysMenusCommand = "[dbo].[usp_GetSysMenus]";

        public const string CreateSysRolesCommand = "[dbo].[usp_CreateSysRoles]";
        public const string UpdateSysRolesCommand = "[dbo].[usp_UpdateSysRoles]";
        public const string DeleteSysRolesCommand = "[dbo].[usp_DeleteSysRoles]";
        public const string CheckIsSysRoleNameExistedCommand = "[dbo].[usp_CheckIsSysRoleNameExisted]";
        public const string CheckRole2AccountsCommand = "[dbo].[usp_CheckRole2Accounts]";
        
        public const string GetOperationalAreasCommand = "[dbo].[usp_GetOperationalAreas]";
        public const string CheckKeyUserPhonesCommand = "[dbo].[usp_CheckKeyUserPhones]";

        public const string CheckIsFullLocksInDbCommand = "[dbo].[usp_CheckIsFullLocksInDb]";
        public const string BlacklistKeyBySmsGatewayCommand = "usp_BlacklistKeyBySmsGateway";
        /// <summary>
        /// This block mixes members with and without the Command suffix, and some member names
        /// begin in lower case. Members are read as written, and the value alone determines the
        /// routine.
        /// </summary>
        public const string UpdateDeviceOnlineStatusCommand = "DormeniaX_UpdateDeviceOnlineStatus";
        public const string InsertProgID = "DormeniaX_tempProgInfo";
        public const string logfileExcep = "iams_connectLogFailMsg";
        public const string CheckProgID = "DormeniaX_CheckProgIdExistence";
        public const string UpdateDeviceOfflineStatusCommand = "DormeniaX_UpdateDeviceOfflineStatus";
        public const string GetUserKeyAssetTypesCommand = "[dbo].[usp_GetUserKeyAssetTypes]";

        /// <summary>
        /// From here the values use the DormeniaX_ prefix, except for a group of five further down
        /// that uses DormeniaXConnect_.
        /// </summary>
        public const string CreateTransKeyCommand = "DormeniaX_createTransKeys";
        public const string InitializeTransferKeyCommand = "DormeniaX_ACInitNewTransKey";
        public const string GetKeyDetailInfoCommand = "DormeniaX_GetKeyDetailInfo";
        public const string UpdateKeyBatteryAndVersionCommand = "DormeniaX_ACUpdateBatteryAndVersion";
        public const string UpdateTransferKeyStatusCommand = "DormeniaX_UpdateTransKeyAfterInit";
        public const string UpdateUsbEncoderStatusCommand = "DormeniaX_UpdateUsbEncoderStatus";
        public const string InsertNewIpCommad = "DormeniaX_NewIpEntry";
        public const string IsPendingDeleteKeyCommand = "DormeniaX_IsPendingDeleteKey";
        public const string UpdateKeyStatusAfterDeleteCommand = "DormeniaX_ACUpdateKeyAfterDelete";
        public const string UpdateKeyStatusAfterInitCommand = "DormeniaX_ACUpdateUserKeyAfterInitSent";
        public const string UpdateTransKeyStatusAfterInitCommand = "DormeniaX_ACUpdateTransferKeyAfterInitSent";
        public const string UpdateLockAfterNewLockSendToTransKeyCommand = "DormeniaX_ACUpdateLockAfterNewSendToTransKey";
        /// <summary>
        /// ById variant of the line above. Both members stay available, so each caller chooses
        /// between the two routines through the member it names.
        /// </summary>
        public const string UpdateLockAfterNewLockSendToTransKeyCommandById = "DormeniaX_ACUpdateLockAfterNewSendToTransKeyById";
        public const string UpdateTransferKeyEventsCommand = "DormeniaX_ACDownloadTransKeyEvents";
        public const string UpdateLockAfterDeleteSendToTransKeyCommand = "DormeniaX_ACUpdateLockAfterDeleteSendToTransKey";
        public const string GetUTCDateTimeCommand = "DormeniaX_GetUTCDateTime";
        public const string UpdateUserKeyAccessLogsCommand = "DormeniaX_ACDownloadUserKeyAccessLogs";
        public const string UpdateTransferKeyLogsCommand = "DormeniaX_ACDownloadTransKeyAccessLogs";
        /// <summary>
        /// Member names in this group begin in lower case, unlike most of the class.
        /// </summary>
        public const string getValidUserStatus = "DormeniaXConnect_IsValidLogin";
        public const string getUserId= "DormeniaXConnect_GetUserID";
        public const string LoginTrans = "DormeniaXConnect_LoginTransactions";
        public const string getFullName = "DormeniaXConnect_GetFNameLName";
        public const string getClientIdByUserId = "DormeniaXConnect_GetClientIdbyUserId";
        public const string getLangByClient = "DormeniaX_GetLanuageByClient";
        public const string getLangOnLogin = "DormeniaX_GetLangOnLogin";
        /// <summary>
        /// Last entry. Nothing in the class depends on member order, so new names can be added
        /// anywhere.
        /// </summary>
        public const string UpdateProgrammerVersion = "DormeniaX_UpdateUsbProgrammerVersion";
        
    }
}
