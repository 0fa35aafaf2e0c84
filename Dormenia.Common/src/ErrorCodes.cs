namespace Dormenia.Common
{
    /// <summary>
    /// The error ids the data access layer throws in a BusinessException. Each id is the MessageKeys
    /// id of the matching message, so Messages.GetMessageByKey finds its text.
    /// </summary>
    public class CommandException
    {
        public const int GetAllAccountsError = MessageKeys.Get_Account_Fail;
        public const int CreateAccountError = MessageKeys.Create_Account_Fail;
        public const int UpdateAccountError = MessageKeys.Modify_Account_Fail;
        public const int DeleteAccountError = MessageKeys.Delete_Account_Fail;
        public const int GetBackupDBSettingsError = MessageKeys.Get_Settings_Fail;
        public const int ResetBackupSettingsAndJobError = MessageKeys.Update_Settings_Fail;
        public const int GetAssetTypesError = MessageKeys.Get_AssetType_Fail;
        public const int UpdateAssetTypesError = MessageKeys.Update_AssetType_Fail;
        public const int GetSysRolesError = MessageKeys.Get_Role_Fail;
        public const int GetSysRolePermissionssError = MessageKeys.Get_Permission_Fail;
    }

    public enum GenericReturnCode
    {
        InsertNewAccessRightFailure = MessageKeys.Create_AccessRights_Fail,
        ModififyAccessRightFailure = MessageKeys.Modify_AccessRight_Fail,
        DeleteAccessRightFailure = MessageKeys.Delete_AccessRight_Fail,
        GetSingleAccessrightFailure = MessageKeys.Get_AccessRight_Fail,
        SaveServerARProfileFailure = MessageKeys.Create_AccessRightsProfile_Fail,
        ModifyServerARProfileFailure = MessageKeys.Modify_AccessRightsProfile_Fail,
        DeleteServerARProfileFailure = MessageKeys.Delete_AccessRightsProfile_Fail,
        CheckProfileIsExistFailure = MessageKeys.Get_AccessRightProfile_Fail
    }

    public enum ErrorType
    {
        getListOfAccessLogsOfLocks = MessageKeys.Get_ListOfAccessLogsOfLocks_Fail,
        getListOfAccessLogsOfUserKeys = MessageKeys.Get_ListOfAccessLogsOfUserKeys_Fail,
        getListOfAccessRightsOfUserKeys = MessageKeys.Get_AccessRightsOfUserKeyReport_Fail,
        getListOfProgrammers = MessageKeys.Get_ListOfProgrammers_Fail,
        getListOfTransferKeyOperations = MessageKeys.Get_TransferKeyOperations_Fail
    }

    public enum BusinessExceptionType
    {
        KeyNotFound = MessageKeys.Get_UserKey_Fail
    }

    public enum RenewKeyExceptionType
    {
        RenewAccessRightFaild = MessageKeys.Update_RenewAccessRight_Fail,
        GetUTCDatetimeFaild = MessageKeys.Get_UTCDateTime_Fail
    }

    public enum UserKeyCMDExceptionType
    {
        DownloadUserKeyInfoToDBFaild = MessageKeys.Update_UserKeyAccessLogs_Fail,
        UpdateEditedAccessRightsFaild = MessageKeys.Update_KeyUser_AccessRight_Fail
    }

    public enum DeviceExceptionType
    {
        UpdateDeviceOnlineStatusFaild = MessageKeys.Update_Device_Status_Fail,
        SetLockInitFailedFaild = MessageKeys.SetLockInitFailed_Fail
    }

    /// <summary>
    /// Thrown with a fixed English text, not looked up through Messages.
    /// </summary>
    public enum EncoderExceptionType
    {
        FailedToUpdateIPEncoderStatus = MessageKeys.Update_Device_Status_Fail,
        FailedToUpdateUsbEncoderStatus = MessageKeys.Update_Device_Status_Fail
    }

    public enum DepartmentExceptionType
    {
        GetKeyGroupFailed = MessageKeys.Get_KeyGroup_Fail
    }

    public enum LockExceptionType
    {
        GetLockGroupFailed = MessageKeys.Get_LockGroup_Fail
    }
}
