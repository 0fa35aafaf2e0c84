using System.Text;
using System.ServiceModel;
using Dormenia.Common;
using Dormenia.Common.IServices;
using Dormenia.Common.Entities;

namespace Dormenia.DataAccess
{
    /// <summary>
    /// Each constant is the exact stored-procedure name sent to the database, so a value must match
    /// the procedure name on the server letter for letter. Members declared const are copied into
    /// calling assemblies when they compile, so changing a value here only reaches a caller after
    /// that caller is rebuilt. Some names are schema-qualified as [dbo].[...] and others are bare.
    /// A bare name is resolved against the connecting login's default schema, so the two forms are
    /// not interchangeable if that default is not dbo.
    /// </summary>
    public static class Commands
    {
        #region setup commands
        /// <summary>
        /// Login Commands
        /// </summary>
        public const string CheckCPUHardDiskCommand = "[dbo].[usp_CheckCPUHardDisk]";
        /// <summary>
        /// The login procedure name is bare, while the hardware check above it is qualified with
        /// [dbo]. Keep each form as it stands unless the procedure's schema on the server is known.
        /// </summary>
        public const string LoginCommand = "usp_login";
        #endregion

        #region Key Group Commands
        /// <summary>
        /// usp_getKeygroups Commands
        /// </summary>
        public const string GetKeyGroupCommand = "usp_getKeygroups";

        /// <summary>
        /// usp_getKeygroupsInDept Commands
        /// </summary>
        public const string GetKeyGroupInDepartmentCommand = "usp_getKeygroupsInDept";

        /// <summary>
        /// usp_createkey Commands
        /// </summary>
        public const string CreateNewKeyCommand = "usp_createkey";

        /// <summary>
        /// usp_updateKey Commands
        /// </summary>
        public const string ModifyKeyCommand = "usp_updateKey";

        /// <summary>
        /// usp_deletekey Commands
        /// </summary>
        public const string DeleteKeyCommand = "usp_deletekey";

        /// <summary>
        /// usp_logout Commands
        /// </summary>
        public const string LogoutCommand = "usp_logout";

        /// <summary>
        /// usp_getAllKeys Commands
        /// </summary>
        public const string GetAllKeysCommand = "usp_getAllKeys";

        /// <summary>
        /// usp_getUserKeyInfo Commands
        /// </summary>
        public const string GetKeyInfoCommand = "usp_getUserKeyInfo";

        /// <summary>
        /// usp_getFreeKeyUsers Commands
        /// </summary>
        public const string GetKeyHolderCommand = "usp_getFreeKeyUsers";
        #endregion

        #region Department Commands

        /// <summary>
        /// usp_getDepartments Command
        /// </summary>
        public const string GetDepartments = "usp_getDepartments";

        /// <summary>
        /// usp_getDepts Commands
        /// </summary>
        public const string GetDepartCommand = "usp_getDepts";


        /// <summary>
        /// usp_getDepartmentsByAccountID Command 
        /// </summary>
        public const string GetDepartmentsByAccountID = "usp_getDepartmentsByAccountID";


        /// <summary>
        /// usp_createDept Command
        /// </summary>
        public const string CreateDepartCommand = "usp_createDept";

        /// <summary>
        /// usp_updateDept Commands
        /// </summary>
        public const string ModifyDepartCommand = "usp_updateDept";

        /// <summary>
        /// usp_getDeptsByDeptID Commands
        /// </summary>
        public const string GetChildByDepartIDCommand = "usp_getDeptsByDeptID";

        /// <summary>
        /// usp_createKeyUser Commands
        /// </summary>
        public const string CreateKeyUserCommand = "usp_createKeyUser";

        /// <summary>
        /// usp_getFreeKeys Commands
        /// </summary>
        public const string GetFreeKeysCommand = "usp_getFreeKeys";

        /// <summary>
        /// usp_createKeygroup Commands
        /// </summary>
        public const string CreateKeyGroupCommand = "usp_createKeygroup";

        /// <summary>
        /// usp_updateKeygroup Commands
        /// </summary>
        public const string ModifyKeyGroupCommand = "usp_updateKeygroup";

        /// <summary>
        /// usp_getDeptInfo Commands
        /// </summary>
        public const string GetDepartDetailCommand = "usp_getDeptInfo";

        /// <summary>
        /// usp_getKeygroupInfo Commands
        /// </summary>
        public const string GetKeyGroupInfoCommand = "usp_getKeygroupInfo";

        /// <summary>
        /// usp_deleteKeygroup Commands
        /// </summary>
        public const string DeleteKeyGroupCommand = "usp_deleteKeygroup";

        /// <summary>
        /// usp_deleteDept Commands
        /// </summary>
        public const string DeleteDepartmentCommand = "usp_deleteDept";
        #endregion

        #region Lock Group
        /// <summary>
        /// usp_getLockgroups Commands
        /// </summary>
        public const string GetLockGroupCommand = "usp_getLockgroups";

        /// <summary>
        /// usp_getLockgroupsNoRights Commands
        /// </summary>
        public const string GetLockGroupsWithoutRightCommand = "usp_getLockgroupsNoRights";

        /// <summary>
        /// usp_getLockgroupsInDept Commands
        /// </summary>
        public const string GetLockGroupInDepartmentCommand = "usp_getLockgroupsInDept";

        /// <summary>
        /// usp_createLockgroups Command
        /// </summary>
        public const string CreateLockGroupCommand = "usp_createLockgroups";

        /// <summary>
        /// usp_resetLockgroupsInfo Command
        /// </summary>
        public const string ResetLockgroupIdentityCommand = "usp_resetLockgroupsInfo";

        /// <summary>
        /// usp_updateLockgroup Commands
        /// </summary>
        public const string ModifyLockGroupCommand = "usp_updateLockgroup";

        /// <summary>
        /// usp_getLockgroupInfo Commands
        /// </summary>
        public const string GetLockGroupInfoCommand = "usp_getLockgroupInfo";

        /// <summary>
        /// usp_deleteLockgroup Commands
        /// </summary>
        public const string DeleteLockGroupCommand = "usp_deleteLockgroup";

        /// <summary>
        /// usp_getTimezones Commands
        /// </summary>
        public const string GetTimezonesCommand = "usp_getTimezones";

        /// <summary>
        /// usp_getLocksInLockgroup Commands
        /// </summary>
        public const string GetLocksInLockGroupCommand = "usp_getLocksInLockgroup";

        /// <summary>
        /// usp_getKeysInKeygroup Commands
        /// </summary>
        public const string GetKeysInKeyGroupCommand = "usp_getKeysInKeygroup";


        /// <summary>
        /// usp_CreateARProfile Commands
        /// </summary> 
        public const string CreateNewAccessRightProfilesCommand = "usp_CreateARProfile";


        /// <summary>
        /// usp_UpdateARProfile
        /// </summary> 
        public const string UpdateAccessRightProfileCommand = "usp_UpdateARProfile";


        /// <summary>
        /// usp_DeleteARProfile
        /// </summary> 
        public const string DeleteAccessRightProfileCommand = "usp_DeleteARProfile";
        #endregion

        #region Program In Key
        /// <summary>
        /// usp_getProgrammers Commands
        /// </summary>
        public const string GetProgrammers = "usp_getProgrammers";
        #endregion

        #region lock
        /// <summary>
        /// usp_getLocksByKeyword Commands
        /// </summary>
        public const string GetLocksCommand = "usp_getLocksByKeyword";

        /// <summary>
        /// usp_getAvailableLocksByKeyword Commands
        /// </summary>
        public const string GetLocksWithoutRightsCommand = "usp_getAvailableLocksByKeyword";

        /// <summary>
        /// usp_createLocks Command
        /// </summary>
        public const string CreateLockCommand = "usp_createLocks";

        /// <summary>
        /// usp_resetLocksInfo Command
        /// </summary>
        public const string ResetLockIdentityCommand = "usp_resetLocksInfo";

        /// <summary>
        /// usp_GenerateCGSPlusLockIds Command
        /// </summary>
        public const string GetNewLockIdentityCommand = "usp_GenerateCGSPlusLockIds";

        /// <summary>
        /// usp_updateLocksCommand Commands
        /// </summary>
        public const string ModifyLockCommand = "usp_updateLock";

        /// <summary>
        /// usp_deleteLockCommand Commands
        /// </summary>
        public const string DeleteLockCommand = "usp_deletelock";

        #endregion
        #region Transfer Key

        /// <summary>
        /// usp_getTransKeysCommand Commands
        /// </summary>
        public const string GetTransKeyCommand = "usp_getTransKeys";

        /// <summary>
        /// usp_updateTranskeyCommand Commands
        /// </summary>
        public const string ModifyTransKeyCommand = "usp_updateTranskey";

        /// <summary>
        /// usp_deleteTranskeyCommand Commands
        /// </summary>
        public const string DeleteTransKeyCommand = "usp_deleteTranskey";

        /// <summary>
        /// usp_CheckTransKeyNameExistCommand
        /// </summary>
        public const string CheckTransKeyNameExistCommand = "usp_CheckTransKeyNameExist";

        /// <summary>
        /// usp_getTransKeysByKeyword
        /// </summary>
        public const string GetTransKeyByKeywordCommand = "usp_getTransKeysByKeyword";


        #endregion

        #region Station

        /// <summary>
        /// usp_getStations Commands
        /// </summary>
        public const string GetStations = "usp_getStations";

        /// <summary>
        /// usp_createStations Command
        /// </summary>
        public const string CreateStationCommand = "usp_createStations";

        /// <summary>
        /// usp_updateStationCommand Commands
        /// </summary>
        public const string ModifyStationCommand = "usp_updateStation";

        /// <summary>
        /// usp_deleteStationCommand Commands
        /// </summary>
        public const string DeleteStationCommand = "usp_deleteStation";

        #endregion

        #region Program

        /// <summary>
        /// usp_CheckProgrammerNameExistCommand
        /// </summary>
        public const string CheckProgrammerNameExistCommand = "usp_CheckProgrammerNameExist";

        /// <summary>
        /// usp_createProgrammers Command
        /// </summary>
        public const string CreateProgrammerCommand = "usp_createProgrammers";

        /// <summary>
        /// usp_CreateAccessRights Command
        /// </summary>
        public const string CreateAccessRightCommand = "usp_CreateAccessRights";

        /// <summary>
        /// usp_UpdateAccessRights Command
        /// </summary>
        public const string ModifyAccessRightCommand = "usp_UpdateAccessRights";

        /// <summary>
        /// [usp_UpdateCgsPlusUserKeyAccessRights] Command
        /// </summary>
        public const string UpdateAccessRightStatusCommand = "[dbo].[usp_UpdateCgsPlusUserKeyAccessRights]";

        /// <summary>
        /// usp_deleteAccessRight Command
        /// </summary>
        public const string DeleteAccessRightCommand = "usp_deleteAccessRight";

        /// <summary>
        /// usp_updateProgrammerCommand Commands
        /// </summary>
        public const string ModifyProgrammerCommand = "usp_updateProgrammer";

        /// <summary>
        /// usp_deleteProgrammerCommand Commands
        /// </summary>
        public const string DeleteProgrammerCommand = "usp_deleteProgrammer";

        #endregion
        #region Key User

        /// <summary>
        /// usp_getKeyUsers Commands
        /// </summary>
        public const string GetKeyUsers = "usp_getKeyUsers";

        /// <summary>
        /// usp_getInactiveKeyUsers Commands
        /// </summary>
        public const string GetInactiveKeyUsers = "usp_getInactiveKeyUsers";

        /// <summary>
        /// usp_getInactiveKeyUsersByKeyword
        /// </summary>
        public const string GetInactiveKeyUsersByKeyword = "usp_getInactiveKeyUsersByKeyword";

        /// <summary>
        /// usp_updateKeyuserCommand Commands
        /// </summary>
        public const string ModifyKeyUserCommand = "usp_updateKeyuser";
        
        /// <summary>
        /// usp_deleteKeyuserCommand Commands
        /// </summary>
        public const string DeleteKeyUserCommand = "usp_deleteKeyuser";

        /// <summary>
        /// usp_ACGetnewkeys command
        /// </summary>
        public const string GetNewKeyInfoInDepartCommand = "usp_ACGetnewkeys";

        /// <summary>
        /// usp_ACGetNewKeyInfo command
        /// </summary>
        public const string GetNewKeyInfoCommand = "usp_ACGetNewKeyInfo";

        /// <summary>
        /// usp_ACGetNewTransKeys command
        /// </summary>
        public const string GetNewTransferKeysInfoInDepartCommand = "usp_ACGetNewTransKeys";

        /// <summary>
        /// usp_ACGetNewTransKeyInfo command
        /// </summary>
        public const string GetNewTransferKeyInfoCommand = "usp_ACGetNewTransKeyInfo";

        /// <summary>
        /// usp_ACGetNewLocks command
        /// </summary>
        public const string GetBlankLocksCommand = "usp_ACGetNewLocks";

        /// <summary>
        /// usp_ACGetNewLockInfo command
        /// </summary>
        public const string GetNewLockInfoCommand = "usp_ACGetNewLockInfo";

        /// <summary>
        /// usp_ACUpdateKeyAfterInit command
        /// </summary>
        public const string InitializeUserKeyCommand = "usp_ACUpdateKeyAfterInit";

        /// <summary>
        /// usp_CheckKeySerialNumberExist Command
        /// </summary>
        public const string CheckKeySerialNumberExistCommand = "usp_CheckKeySerialNumberExist";
        #endregion

        #region System Status
        /// <summary>
        /// usp_ACGetPendingDeleteKeys Command
        /// </summary>
        public const string GetPendingDeleteKeysCommand = "usp_ACGetPendingDeleteKeys";
        
        
        /// <summary>
        /// usp_ACGetPendingDeleteTransKeys Command
        /// </summary>
        public const string GetPendingDeleteTransKeysCommand = "usp_ACGetPendingDeleteTransKeys";
        
        
        /// <summary>
        /// usp_ACGetPendingDeleteLocks Command
        /// </summary>
        public const string GetPendingDeleteLocksCommand = "usp_ACGetPendingDeleteLocks";


        /// <summary> 
        /// usp_GetUserKeyStatus
        /// </summary>
        public const string GetUserKeyStatusCommand = "usp_GetUserKeyStatus";

        /// <summary> 
        /// usp_GetTransKeyStatus
        /// </summary>
        public const string GetTransKeyStatusCommand = "usp_GetTransKeyStatus";

        #endregion

        #region account
        /// <summary>
        /// This constant has no summary, unlike its neighbours. It is the keyword search for keys,
        /// alongside the keyword searches for locks, lock groups and transfer keys.
        /// </summary>
        public const string GetKeysByKeywordCommand = "usp_getKeysByKeyword";

        /// <summary>
        /// [dbo].[usp_GetToBeActivatedUserKeys] Command
        /// </summary>
        public const string GetToBeActivatedUserKeysCommand = "[dbo].[usp_GetToBeActivatedUserKeys]";

        /// <summary>
        /// usp_getAccountTypes Commands
        /// </summary>
        public const string GetAccountTypeCommand = "usp_getAccountTypes";


        /// <summary>
        /// usp_CheckAccountUserNameExist
        /// </summary>
        public const string CheckAccountUserNameExistCommand = "usp_CheckAccountUserNameExist";


        /// <summary>
        /// usp_CheckAccountFirstLastNameExist
        /// </summary>
        public const string CheckAccountFirstLastNameExistCommand = "usp_CheckAccountFirstLastNameExist";


        /// <summary>
        /// usp_createAccount
        /// </summary>
        public const string CreateAccountCommand = "usp_createAccount";

        /// <summary>
        /// usp_getAccounts Commands
        /// </summary>
        public const string GetAccounts = "usp_getAccounts";


        /// <summary>
        /// usp_getLatestInitializedLock Commands
        /// </summary>
        public const string GetLatestInitializedLockCommand = "usp_getLatestInitializedLock";

        /// <summary>
        ///  usp_ACConnectDB
        /// </summary>
        public const string GetSystemPasswordCommand = "usp_ACConnectDB";
        /// <summary>
        /// This is a second connect procedure beside usp_ACConnectDB, using the DormeniaX_ prefix.
        /// Both constants are kept, so callers choose between them by which constant they
        /// reference. Renaming or removing either one changes which procedure those callers run.
        /// </summary>
        public const string GetSystemPasswordCommandNew = "DormeniaX_ACConnectDB";

        /// <summary>
        /// usp_updateAccountCommand 
        /// </summary>
        public const string ModifyAccountCommand = "usp_updateAccount";

        /// <summary>
        /// usp_deleteAccountCommand Commands
        /// </summary>
        public const string DeleteAccountCommand = "usp_deleteAccount";

        /// <summary>
        /// usp_ResetBackupSettingsAndJob Commands
        /// </summary>
        public const string ResetBackupSettingsAndJobCommand = "usp_ResetBackupSettingsAndJob";

        /// <summary>
        ///  usp_GetBackupSettings
        /// </summary>
        public const string GetBackupDBSettingsCommand = "usp_GetBackupSettings";

        /// <summary>
        /// usp_getLockGroupsByKeyword Commands
        /// </summary>
        public const string GetLockGroupByKeywordCommand = "usp_getLockGroupsByKeyword";

        /// <summary>
        /// usp_CheckStationHostNameExist
        /// </summary>
        public const string CheckStationHostNameExistCommand = "usp_CheckStationHostNameExist";

        /// <summary>
        /// usp_CheckStationIPAddressExist
        /// </summary>
        public const string CheckStationIPAddressExistCommand = "usp_CheckStationIPAddressExist";

        /// <summary>
        /// usp_CheckStationMacAddressExist
        /// </summary>
        public const string CheckStationMacAddressExistCommand = "usp_CheckStationMACAddressExist";

        /// <summary>
        /// usp_getAccessRightsByKeyID
        /// </summary>
        public const string GetAccessRightsByKeyIDCommand = "usp_getAccessRightsByKeyID";

        /// <summary>
        /// usp_getAccessRightDetailsByID
        /// </summary>
        public const string GetAccessRightDetailsByIDCommand = "usp_getAccessRightDetailsByID";

        /// <summary>
        /// usp_CheckKeyAccessRightExist
        /// </summary>
        public const string CheckKeyAccessRightExistCommand = "usp_CheckKeyAccessRightExist";

        /// <summary>
        /// usp_getLocksByLockGroupIDList
        /// </summary>
        public const string GetLocksByLockGroupIDListCommand = "usp_getLocksByLockGroupIDList";

        /// <summary>
        /// usp_CheckARProfileNameExist
        /// </summary>
        public const string CheckARProfileNameExistCommand = "usp_CheckARProfileNameExist";

        /// <summary>
        /// usp_CheckAccessRightProfileExist
        /// </summary>
        public const string CheckAccessRightProfileExistCommand = "usp_CheckAccessRightProfileExist";

        /// <summary>
        /// usp_getAccessRightsByProfileID
        /// </summary>
        public const string GetAccessRightsByProfileIDCommand = "usp_getAccessRightsByProfileID";

        /// <summary>
        /// usp_getAccessRightDetailsByProfileID
        /// </summary>
        public const string GetAccessRightDetailsByProfileIDCommand = "usp_getAccessRightDetailsByProfileID";

        /// <summary>
        /// usp_getAccessRightProfilesByKeyword
        /// </summary>
        public const string GetAccessRightProfilesByKeywordCommand = "usp_getAccessRightProfilesByKeyword";

        /// <summary>
        /// usp_ACGetTransferKeySystemCode
        /// </summary>
        public const string GetTransferKeyPasswordCommand = "usp_ACGetTransferKeySystemCode";

        /// <summary>
        /// usp_getAccessRightsByKeySysName
        /// </summary>
        public const string GetUserKeyWithAccessRightCommand = "usp_getAccessRightsByKeySysName";

        /// <summary>
        /// usp_ACUpdateKeyAfterInit
        /// </summary>
        public const string UpdateKeyStatusCommand = "usp_ACUpdateKeyAfterInit";

        /// <summary>
        /// usp_CheckKeyNameExist
        /// </summary>
        public const string CheckKeyNameExistCommand = "usp_CheckKeyNameExist";

        /// <summary>
        /// usp_ACGetPendingDeleteKeys Command
        /// </summary>
        public const string GetPendingDeletedKeysCommand = "usp_ACGetPendingDeleteKeys";

        /// <summary>
        /// usp_ACGetPendingEditKeys Command
        /// </summary>
        public const string GetPendingEditedKeysCommand = "usp_ACGetPendingEditKeys";

        /// <summary>
        /// usp_ACGetPendingDeleteLocks Command
        /// </summary>
        public const string GetPendingDeletedLocksCommand = "usp_ACGetPendingDeleteLocks";

        /// <summary>
        /// usp_ACGetPendingDeleteTransKeys Command
        /// </summary>
        public const string GetPendingDeletedTransferKeysCommand = "usp_ACGetPendingDeleteTransKeys";

        /// <summary>
        /// usp_ACGetPendingRenewKeys Command
        /// </summary>
        public const string GetPendingRenewKeysCommand = "usp_ACGetPendingRenewKeys";


        /// <summary>
        /// usp_ACIsKeyPendingRenew Command
        /// </summary>
        public const string IsPendingRenewableKeyCommand = "usp_ACIsKeyPendingRenew";


        /// <summary>
        /// DormeniaX_ACIsKeyPendingRenew Command
        /// </summary>
        public const string DormeniaXIsPendingRenewableKeyCommand = "DormeniaX_ACIsKeyPendingRenew";

        /// <summary>
        /// usp_ACGetRenewAccessRights Command
        /// </summary>
        public const string GetKeyRenewableAccessRightCommand = "usp_ACGetRenewAccessRights";

        /// <summary>
        /// DormeniaX_ACGetRenewAccessRights Command
        /// </summary>
        public const string DormeniaXGetKeyRenewableAccessRightCommand = "DormeniaX_ACGetRenewAccessRights";

        /// <summary>
        /// usp_ACGetRenewAccessRightsForIP Command
        /// </summary>
        public const string GetKeyRenewableAccessRightForIPCommand = "usp_ACGetRenewAccessRightsForIP";

        /// <summary>
        /// usp_ACUpdateRenewAccessRights Command
        /// </summary>
        public const string UpdateKeyRenewableAccessRightCommand = "usp_ACUpdateRenewAccessRights";
        
        
        /// <summary>
        /// DormeniaX_ACUpdateRenewAccessRights Command
        /// </summary>
        public const string DormeniaXUpdateKeyRenewableAccessRightCommand = "DormeniaX_ACUpdateRenewAccessRights";
        #endregion

        #region AccountCheck
        /// <summary>
        /// usp_CheckKeyGroupNameExist
        /// </summary>
        public const string CheckKeyGroupNameExistCommand = "usp_CheckKeyGroupNameExist";

        /// <summary>
        /// usp_CheckDepartmentNameExistCommand
        /// </summary>
        public const string CheckDepartmentNameExistCommand = "usp_CheckDepartmentNameExist";

        /// <summary>
        /// usp_ACUpdateLocksAfterTransKeyBackInEncoder
        /// </summary>
        public const string UpdateLocksStatusCommand = "usp_ACUpdateLocksAfterTransKeyBackInEncoder";

        /// <summary>
        /// usp_CheckLockNameExist
        /// </summary>
        public const string CheckLockNameExistCommand = "usp_CheckLockNameExist";

        /// <summary>
        /// usp_UpdateAccessRightAfterUpdated
        /// </summary>
        public const string UpdateAccessRightAfterUpdatedCommand = "usp_UpdateAccessRightAfterUpdated";

        #endregion

        #region Report

        /// <summary>
        /// usp_getListOfUsers Command
        /// </summary>
        public const string GetListOfUsersCommand = "usp_getListOfUsers";

        /// <summary>
        /// usp_getListOfLocks Command
        /// </summary>
        public const string GetListOfLocksCommand = "usp_getListOfLocks";

        /// <summary>
        /// usp_getListOfDeletedUserkeys Command
        /// </summary>
        public const string GetListOfDeletedUserKeysCommand = "usp_getListOfDeletedUserkeys";

        /// <summary>
        /// usp_getListOfDeletedLocks Command
        /// </summary>
        public const string GetListOfDeletedLocksCommand = "usp_getListOfDeletedLocks";

        /// <summary>
        /// usp_getListOfAccessLogsOfLocks Command
        /// </summary>
        public const string GetListOfAccessLogsOfLocksCommand = "usp_getListOfAccessLogsOfLocks";

        /// <summary>
        /// usp_getListOfAccessLogsOfUsers Command
        /// </summary>
        public const string GetListOfAccessLogsOfUsersCommand = "usp_getListOfAccessLogsOfUsers";

        /// <summary>
        /// usp_getListOfProgrammers Command
        /// </summary>
        public const string GetListOfProgrammersCommand = "usp_getListOfProgrammers";

        /// <summary>
        /// usp_getListOfUserActions Command
        /// </summary>
        public const string GetListOfUserActionsCommand = "usp_getListOfUserActions";

        /// <summary>
        /// usp_GetTransKeyEvents
        /// </summary>
        public const string GetTransferKeyOperationsCommand = "usp_GetTransKeyEvents";

        /// <summary>
        /// usp_GetAccountOperations
        /// </summary>
        public const string GetAccountOperationsCommand = "usp_GetAccountOperations";

        
        #endregion

        #region TransferKey Connect IAMS/IPus

        /// <summary>
        /// DormeniaX_ACGetBlacklistedLocksKeys
        /// </summary>
        public const string GetBlacklistedLocksKeysCommand = "usp_ACGetBlacklistedLocksKeys";
        /// <summary>
        /// Unlike its neighbours, this is a static field and not a const. Its value is read at run
        /// time from this assembly, and any code in the process can reassign it. The summary just
        /// above names the DormeniaX_ procedure, but that summary belongs to
        /// GetBlacklistedLocksKeysCommand, which holds the usp_ name. This field is the one that
        /// actually carries the DormeniaX_ name.
        /// </summary>
        public static string GetBlackListLocksCommand = "DormeniaX_ACGetBlacklistedLocksKeys";


        /// <summary>
        /// usp_ACGetUpdatedKeyAccessRights
        /// </summary>
        public const string GetKeyUpdatedAccessRightCommand = "usp_ACGetUpdatedKeyAccessRights";
        /// <summary>
        /// This is the DormeniaX_ counterpart used for normal keys. GetKeyUpdatedAccessRightCommand
        /// above keeps the usp_ procedure, so the two return access rights for different kinds of
        /// key and should not be swapped.
        /// </summary>
        public const string GetKeyUpdatedAccessRightCommandForNormalKey = "DormeniaX_AccessRightsForNormalKey";

        /// <summary>
        /// usp_GetUserKeyAccessRights
        /// </summary>
        public const string GetListOfAccessRightsOfUserKeyCommand = "usp_GetUserKeyAccessRights";


        /// <summary>
        /// usp_ACUpdateUserKeyAfterAccessRightSent
        /// </summary>
        public const string UpdateUserKeyAfterAccessRightSentCommand = "usp_ACUpdateUserKeyAfterAccessRightSent";
        /// <summary>
        /// This is the DormeniaX_ variant for normal user keys of the post-send update above it. It
        /// is a separate procedure from usp_ACUpdateUserKeyAfterAccessRightSent, so the caller's
        /// key kind decides which one runs.
        /// </summary>
        public const string UpdateNormalUserKeyAfterAccessRightSentCommand = "DormeniaX_ACUpdateUserKeyAfterAccessRightSent";

        /// <summary>
        /// usp_ACUpdateUKeyAfterDeletedAR
        /// </summary>
        public const string UpdateUKeyAfterDeletedAR = "usp_ACUpdateUKeyAfterDeletedAR";

        /// <summary>
        /// DormeniaX_ACUpdateBlackListAfterSendToTransKey
        /// </summary>
        public const string UpdateBlackListAfterSendToTransKey = "DormeniaX_ACUpdateBlackListAfterSendToTransKey";
        #endregion

        #region Lock Info

        /// <summary>
        /// usp_getLockInfo
        /// </summary>
        public const string GetLockInfoCommand = "usp_getLockInfo";

        /// <summary>
        /// usp_getSerialNumberByKeySystemName
        /// </summary>
        public const string GetSerialNumberByKeySystemNameCommand = "usp_getSerialNumberByKeySystemName";


        /// <summary>
        /// usp_ACUpdateFailedLocksStatus
        /// </summary>
        public const string UpdateFailedLocksStatusCommand = "usp_ACUpdateFailedLocksStatus";

        #endregion

        #region Database Valdiattion

        /// <summary>
        /// usp_worker67A9
        /// </summary>
        public const string ValidateDatabaseCommand = "usp_worker67A9";

        /// <summary>
        /// usp_setTrustworthyValue
        /// </summary>
        public const string SetTrustworthyValueCommand = "usp_setTrustworthyValue";

        /// <summary>
        /// usp_GetSystemSettings
        /// </summary>
        public const string GetSystemSettings = "usp_GetSystemSettings";
        #endregion

        #region Account User
        /// <summary>
        /// usp_GetBlacklistStatusAfterCreateLocks
        /// </summary>
        public const string GetBlacklistStatusAfterCreateLocks = "usp_GetBlacklistStatusAfterCreateLocks";
        #endregion

        /// <summary>
        /// usp_getAccountPasswordById
        /// </summary>
        public const string GetAccountPasswordByIdCommand = "usp_getAccountPasswordById";

        /// <summary>
        /// usp_getSystemPassword
        /// </summary>
        public const string GetSystemPassword = "usp_getSystemPassword";

        /// <summary>
        /// usp_GetAssetTypes command
        /// </summary>
        public const string GetAssetTypes = "[dbo].[usp_GetAssetTypes]";

        /// <summary>
        /// usp_UpdateAssetTypes command
        /// </summary>
        public const string UpdateAssetTypes = "[dbo].[usp_UpdateAssetTypes]";

        /// <summary>
        /// usp_CheckIsLockExisted
        /// </summary>
        public const string CheckIsLockExistedCommand = "[dbo].[usp_CheckIsLockExisted]";

        /// <summary>
        /// usp_IsAllowChangeLockAssetType
        /// </summary>
        public const string IsAllowChangeLockAssetTypeCommand = "[dbo].[usp_IsAllowChangeLockAssetType]";

        /// <summary>
        /// usp_IsAllowDeleteLocks
        /// </summary>
        public const string IsAllowDeleteLocksCommand = "[dbo].[usp_IsAllowDeleteLocks]";

        /// <summary>
        /// usp_CheckIsSiteLatLongExisted
        /// </summary>
        public const string CheckIsSiteLatLongExistedCommand = "[dbo].[usp_CheckIsSiteLatLongExisted]";

        /// <summary>
        /// usp_CheckIsSiteExisted
        /// </summary>
        public const string CheckIsSiteExistedCommand = "[dbo].[usp_CheckIsSiteExisted]";

        /// <summary>
        /// usp_CheckIsKeyUserExisted
        /// </summary>
        public const string CheckIsKeyUserExistedCommand = "[dbo].[usp_CheckIsKeyUserExisted]";

        /// <summary>
        /// usp_CheckIsIMEIExisted
        /// </summary>
        public const string CheckIsIMEIExistedCommand = "[dbo].[usp_CheckIsIMEIExisted]";

        /// <summary>
        /// usp_UpdateEmailSettings
        /// </summary>
        public const string UpdateEmailSettingsCommand = "usp_UpdateEmailSettings";

        /// <summary>
        /// usp_GetEmailSettings
        /// </summary>
        public const string GetEmailSettingsCommand = "usp_GetEmailSettings";

        /// <summary>
        /// usp_GetGroupUserReports
        /// </summary>
        public const string GetUserGroupReportsCommand = "usp_GetGroupUserReports";

        /// <summary>
        /// usp_CheckAssetType2LocksKeys
        /// </summary>
        public const string CheckAssetType2LocksKeysCommand = "[dbo].[usp_CheckAssetType2LocksKeys]";

        /// <summary>
        /// usp_CheckReportGroupNameExist
        /// </summary>
        public const string CheckReportGroupNameExistCommand = "usp_CheckReportGroupNameExist";

        /// <summary>
        /// usp_createEmailgroups
        /// </summary>
        public const string CreateEmailGroupsCommand = "usp_createEmailgroups";

        /// <summary>
        /// usp_getReportGroups
        /// </summary>
        public const string GetEmailGroupsByKeywordCommand = "usp_getReportGroups";

        /// <summary>
        /// usp_getReportGroupsByUserId
        /// </summary>
        public const string GetEmailGroupsByUserIdCommand = "usp_getReportGroupsByUserId";

        /// <summary>
        /// usp_getReportIdsByGroupId
        /// </summary>
        public const string GetReportIdsByGroupIdCommand = "usp_getReportIdsByGroupId";

        /// <summary>
        /// usp_UpdateEmailGroup
        /// </summary>
        public const string UpdateEmailGroupCommand = "usp_UpdateEmailGroup";

        /// <summary>
        /// usp_getGroupUsers
        /// </summary>
        public const string CheckEmailUsersByGroupIdCommand = "usp_getGroupUsers";

        /// <summary>
        /// usp_deleteReportGroups
        /// </summary>
        public const string DeleteEmailGroupsCommand = "usp_deleteReportGroups";

        /// <summary>
        /// usp_CheckEmailUserNameAndEmailExist
        /// </summary>
        public const string CheckEmailUserAndEmailExistCommand = "usp_CheckEmailUserNameAndEmailExist";

        /// <summary>
        /// usp_createEmailUsers
        /// </summary>
        public const string CreateEmailUsersCommand = "usp_createEmailUsers";

        /// <summary>
        /// usp_deleteEmailUsers
        /// </summary>
        public const string DeleteEmailUserCommand = "usp_deleteEmailUsers";

        /// <summary>
        /// usp_getGroupIdsByUserId
        /// </summary>
        public const string GetGroupIdsByUserIdCommand = "usp_getGroupIdsByUserId";

        /// <summary>
        /// usp_UpdateEmailUser
        /// </summary>
        public const string UpdateEmailUserCommand = "usp_UpdateEmailUser";

        /// <summary>
        /// usp_getEmailUsers
        /// </summary>
        public const string GetEmailUsersCommand = "usp_getEmailUsers";

        /// <summary>
        /// usp_UpdateIPEncoderStatus
        /// </summary>
        public const string UpdateIPEncoderStatusCommand = "usp_UpdateIPEncoderStatus";

        /// <summary>
        /// usp_GetLowerBatteryKeys
        /// </summary>
        public const string GetLowBatteryKeyCommand = "usp_GetLowerBatteryKeys";

        /// <summary>
        /// [usp_GetSysSettings] command
        /// </summary>
        public const string GetSysSettings = "[dbo].[usp_GetSysSettings]";

        /// <summary>
        /// [usp_UpdateSysSettings] command
        /// </summary>
        public const string UpdateSysSettings = "[dbo].[usp_UpdateSysSettings]";

        /// <summary>
        /// usp_GetListOfExpiredUserKeys command
        /// </summary>
        public const string GetExpiredUserKeysCommand = "usp_GetListOfExpiredUserKeys";

        /// <summary>
        /// usp_GetListOfUnusedUserKeys command
        /// </summary>
        public const string GetUnusedUserKeysCommand = "usp_GetListOfUnusedUserKeys";

        /// <summary>
        /// usp_GetListOfUnauthorizedAccessLogs command
        /// </summary>
        public const string GetUnauthorizedAccessLogsCommand = "usp_GetListOfUnauthorizedAccessLogs";

        /// <summary>
        /// usp_GetUnlockedPadlocks command
        /// </summary>
        public const string GetUnlockedPadLocksCommand = "usp_GetUnlockedPadlocks";

        /// <summary>
        /// usp_GetListOfSiteAccessLogs command
        /// </summary>
        public const string GetListOfSiteAccessLogsCommand = "[dbo].[usp_GetListOfSiteAccessLogs]";

        /// <summary>
        /// usp_GetListOfDetailedUserAccessLogs command
        /// </summary>
        public const string GetListOfDetailedUserAccessLogsCommand = "[dbo].[usp_GetListOfDetailedUserAccessLogs]";

        /// <summary>
        /// usp_GetVendors command
        /// </summary>
        public const string GetVendors = "[dbo].[usp_GetVendors]";

        /// <summary>
        /// usp_GetListOfLockDeploymentInSites command
        /// </summary>
        public const string GetListOfLockDeploymentInSitesCommand = "[dbo].[usp_GetListOfLockDeploymentInSites]";

        /// <summary>
        /// usp_InsertUserAccessRight command
        /// </summary>
        public const string InsertKeyUserAccessRightCommand = "usp_InsertUserAccessRight";

        /// <summary>
        /// usp_UpdateUserAccessRight command
        /// </summary>
        public const string UpdateKeyUserAccessRightCommand = "usp_UpdateUserAccessRight";

        /// <summary>
        /// usp_GetAccountUserStatus command
        /// </summary>
        public const string GetAccountUserStatusCommand = "[dbo].[usp_GetAccountUserStatus]";

        /// <summary>
        /// usp_CheckPasswordByAccountUserId command
        /// </summary>
        public const string CheckPasswordByAccountUserIdCommand = "[dbo].[usp_CheckPasswordByAccountUserId]";

        /// <summary>
        /// usp_ChangeLoginPasswordById command
        /// </summary>
        public const string ChangeLoginPasswordByIdCommand = "usp_ChangeLoginPasswordById";

        /// <summary>
        /// usp_verifySession command
        /// </summary>
        public const string CheckSessionCommand = "[dbo].[usp_verifySession]";

        /// <summary>
        /// usp_GetRowsOfExpiredUserKeys command
        /// </summary>
        public const string GetRowsOfExpiredUserKeysCommand = "[dbo].[usp_GetRowsOfExpiredUserKeys]";

        /// <summary>
        /// usp_GetRowsOfUnusedUserKeys command
        /// </summary>
        public const string GetRowsOfUnusedUserKeysCommand = "[dbo].[usp_GetRowsOfUnusedUserKeys]";

        /// <summary>
        /// usp_GetUserKeyStatusInfo command
        /// </summary>
        public const string GetUserKeyStatusInfoCommand = "usp_GetUserKeyStatusInfo";

        /// <summary>
        /// usp_DownloadUserKeyInfoToDB command
        /// </summary>
        public const string UpdateUserKeyInfoToDBCommand = "usp_DownloadUserKeyInfoToDB";

        /// <summary>
        /// usp_ACUpdateEditedARStatus
        /// </summary>
        public const string UpdateEditedAccessRightCommand = "usp_ACUpdateEditedARStatus";

        /// <summary>
        /// usp_GetSysRoles
        /// </summary>
        public const string GetSysRolesCommand = "[dbo].[usp_GetSysRoles]";

        /// <summary>
        /// usp_GetSysRolePermissions
        /// </summary>
        public const string GetSysRolePermissionsCommand = "[dbo].[usp_GetSysRolePermissions]";

        /// <summary>
        /// usp_GetSysMenus
        /// </summary>
        public const string GetSysMenusCommand = "[dbo].[usp_GetSysMenus]";

        /// <summary>
        /// usp_CreateSysRoles
        /// </summary>
        public const string CreateSysRolesCommand = "[dbo].[usp_CreateSysRoles]";

        /// <summary>
        /// usp_UpdateSysRoles
        /// </summary>
        public const string UpdateSysRolesCommand = "[dbo].[usp_UpdateSysRoles]";

        /// <summary>
        /// usp_DeleteSysRoles
        /// </summary>
        public const string DeleteSysRolesCommand = "[dbo].[usp_DeleteSysRoles]";

        /// <summary>
        /// usp_CheckIsSysRoleNameExisted
        /// </summary>
        public const string CheckIsSysRoleNameExistedCommand = "[dbo].[usp_CheckIsSysRoleNameExisted]";

        /// <summary>
        /// usp_CheckRole2Accounts
        /// </summary>
        public const string CheckRole2AccountsCommand = "[dbo].[usp_CheckRole2Accounts]";

        /// <summary>
        /// usp_GetOperationalAreas
        /// </summary>
        public const string GetOperationalAreasCommand = "[dbo].[usp_GetOperationalAreas]";

        /// <summary>
        /// usp_CheckKeyUserPhones
        /// </summary>
        public const string CheckKeyUserPhonesCommand = "[dbo].[usp_CheckKeyUserPhones]";

        /// <summary>
        /// usp_CheckIsFullLocksInDb
        /// </summary>
        public const string CheckIsFullLocksInDbCommand = "[dbo].[usp_CheckIsFullLocksInDb]";

        /// <summary>
        /// usp_BlacklistKeyBySmsGateway
        /// </summary>
        public const string BlacklistKeyBySmsGatewayCommand = "usp_BlacklistKeyBySmsGateway";

        /// <summary>
        /// DormeniaX_UpdateDeviceOnlineStatus
        /// </summary>
        public const string UpdateDeviceOnlineStatusCommand = "DormeniaX_UpdateDeviceOnlineStatus";

        /// <summary>
        /// This constant has no summary and a name that does not end in Command. Its value is the
        /// procedure DormeniaX_tempProgInfo, which the name InsertProgID refers to.
        /// </summary>
        public const string InsertProgID = "DormeniaX_tempProgInfo";
        
        /// <summary>
        /// The lowercase name and the iams_ prefix differ from every other entry here. Callers must
        /// reference this exact member name, and the database must have a procedure with this exact
        /// value.
        /// </summary>
        public const string logfileExcep = "iams_connectLogFailMsg";

        /// <summary>
        /// This pairs with InsertProgID above. Callers can check whether a programmer id exists
        /// before inserting it, which avoids duplicate rows when the procedures themselves do not
        /// enforce uniqueness.
        /// </summary>
        public const string CheckProgID = "DormeniaX_CheckProgIdExistence";

        /// <summary>
        /// This is the offline counterpart of UpdateDeviceOnlineStatusCommand. The two are separate
        /// procedures, so a status change must call whichever one matches the new state.
        /// </summary>
        public const string UpdateDeviceOfflineStatusCommand = "DormeniaX_UpdateDeviceOfflineStatus";

        /// <summary>
        /// usp_GetUserKeyAssetTypes
        /// </summary>
        public const string GetUserKeyAssetTypesCommand = "[dbo].[usp_GetUserKeyAssetTypes]";

        /// <summary>
        /// usp_RemoveKeyUserAfterKeyFailed2Init
        /// </summary>
        public const string RemoveKeyUserAfterKeyFailed2InitCommand = "[dbo].[usp_RemoveKeyUserAfterKeyFailed2Init]";

        #region Initialize New Transfer key in Encoder x2

        /// <summary>
        /// DormeniaX_createTransKeys
        /// </summary>
        public const string CreateTransKeyCommand = "DormeniaX_createTransKeys";

        /// <summary>
        /// DormeniaX_ACInitNewTransKey
        /// </summary>
        public const string InitializeTransferKeyCommand = "DormeniaX_ACInitNewTransKey";

        #endregion

        #region DormeniaX_GetKeyDetailInfo
        
        /// <summary>
        /// DormeniaX_GetKeyDetailInfo
        /// </summary>
        public const string GetKeyDetailInfoCommand = "DormeniaX_GetKeyDetailInfo";
        #endregion

        #region DormeniaX_ACUpdateBatteryAndVersion

        /// <summary>
        /// DormeniaX_ACUpdateBatteryAndVersion
        /// </summary>
        public const string UpdateKeyBatteryAndVersionCommand = "DormeniaX_ACUpdateBatteryAndVersion";
        #endregion

        #region DormeniaX_UpdateTransKeyAfterInit
        /// <summary>
        /// DormeniaX_UpdateTransKeyAfterInit
        /// </summary>
        public const string UpdateTransferKeyStatusCommand = "DormeniaX_UpdateTransKeyAfterInit";
        #endregion
        
        #region DormeniaX_UpdateUsbEncoderStatus
        /// <summary>
        /// This constant has no summary. The region name repeats the procedure name, which updates
        /// the USB encoder status, while UpdateIPEncoderStatusCommand covers the IP encoder.
        /// </summary>
        public const string UpdateUsbEncoderStatusCommand = "DormeniaX_UpdateUsbEncoderStatus";
        #endregion
        #region DormeniaXInset_NewIpEntry
        /// <summary>
        /// The member name is spelled InsertNewIpCommad, and callers reference it by that exact
        /// spelling. Renaming it breaks every caller that uses it.
        /// </summary>
        public const string InsertNewIpCommad = "DormeniaX_NewIpEntry";
        #endregion

        
        /// <summary>
        /// DormeniaX_IsPendingDeleteKey Command
        /// </summary>
        public const string IsPendingDeleteKeyCommand = "DormeniaX_IsPendingDeleteKey";

        /// <summary>
        /// DormeniaX_ACUpdateKeyAfterDelete Command
        /// </summary>
        public const string UpdateKeyStatusAfterDeleteCommand = "DormeniaX_ACUpdateKeyAfterDelete";

        /// <summary>
        /// DormeniaX_ACUpdateUserKeyAfterInitSent Command
        /// </summary>
        public const string UpdateKeyStatusAfterInitCommand = "DormeniaX_ACUpdateUserKeyAfterInitSent";
        

        /// <summary>
        /// DormeniaX_ACUpdateTransferKeyAfterInitSent Command
        /// </summary>
        public const string UpdateTransKeyStatusAfterInitCommand = "DormeniaX_ACUpdateTransferKeyAfterInitSent";
        
     
        /// <summary>
        /// DormeniaX_ACUpdateLockAfterNewSendToTransKey Command
        /// </summary>
        public const string UpdateLockAfterNewLockSendToTransKeyCommand = "DormeniaX_ACUpdateLockAfterNewSendToTransKey";
        /// <summary>
        /// This is the ById variant of the procedure above. The name indicates it updates one lock
        /// identified by id rather than the set the plain version handles, so callers must pass the
        /// parameters that variant expects.
        /// </summary>
        public const string UpdateLockAfterNewLockSendToTransKeyCommandById = "DormeniaX_ACUpdateLockAfterNewSendToTransKeyById";
        /// <summary>
        /// This constant writes transfer-key events downloaded from a device into the database. It
        /// is separate from UpdateTransferKeyLogsCommand, which handles transfer-key access logs.
        /// </summary>
        public const string UpdateTransferKeyEventsCommand = "DormeniaX_ACDownloadTransKeyEvents";
        /// <summary>
        /// DormeniaX_ACUpdateLockAfterDeleteSendToTransKey Command
        /// </summary>
        public const string UpdateLockAfterDeleteSendToTransKeyCommand = "DormeniaX_ACUpdateLockAfterDeleteSendToTransKey";

        /// <summary>
        /// DormeniaX_GetUTCDateTime Command
        /// </summary>
        public const string GetUTCDateTimeCommand = "DormeniaX_GetUTCDateTime";

        /// <summary>
        /// DormeniaX_ACDownloadUserKeyAccessLogs Command
        /// </summary>
        public const string UpdateUserKeyAccessLogsCommand = "DormeniaX_ACDownloadUserKeyAccessLogs";

        /// <summary>
        /// DormeniaX_ACDownloadTransKeyAccessLogs Command
        /// </summary>
        public const string UpdateTransferKeyLogsCommand = "DormeniaX_ACDownloadTransKeyAccessLogs";


        #region MoveToDataSourceProvider 

        /// <summary>
        ///  DormeniaXConnect_IsValidLogin
        /// </summary>
        public const string getValidUserStatus = "DormeniaXConnect_IsValidLogin";

        /// <summary>
        ///  DormeniaXConnect_GetUserID
        /// </summary>
        public const string getUserId = "DormeniaXConnect_GetUserID";


        /// <summary>
        ///  DormeniaXConnect_LoginTransactions
        /// </summary>
        public const string LoginTrans = "DormeniaXConnect_LoginTransactions";

        /// <summary>
        /// DormeniaXConnect_GetFNameLName
        /// </summary>
        public const string getFullName = "DormeniaXConnect_GetFNameLName";

        /// <summary>
        /// DormeniaXConnect_GetClientIdbyUserId
        /// </summary>
        public const string getClientIdByUserId = "DormeniaXConnect_GetClientIdbyUserId";

        /// <summary>
        ///  DormeniaX_GetLanuageByClient
        /// </summary>
        public const string getLangByClient = "DormeniaX_GetLanuageByClient";

        /// <summary>
        ///  DormeniaX_GetLangOnLogin
        /// </summary>
        public const string getLangOnLogin = "DormeniaX_GetLangOnLogin";

        /// <summary>
        /// DormeniaX_UpdateUsbProgrammerVersion Command
        /// </summary>
        public const string UpdateProgrammerVersion = "DormeniaX_UpdateUsbProgrammerVersion";

        /// <summary>
        /// SetLockInitFailed Command
        /// </summary>
        public const string SetLockInitializedFailed = "SetLockInitFailed";

        /// <summary>
        /// UpdateTransferAndUserkeyLastSeen Command
        /// </summary>
        public const string UpdateTransferandUserkeyLastSeen = "UpdateTransferAndUserkeyLastSeen";


        #endregion

    }
}
