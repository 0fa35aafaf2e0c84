/*
 * Maps readable constant names to the stored procedure names that callers pass as command text.
 * Only the string value reaches SQL Server, so a constant name and its procedure name may differ
 * in wording. Some values are qualified with [dbo], while bare ones resolve through the caller's
 * default schema and then dbo. All members are const, so their values are compiled into the
 * calling assemblies, and changing one requires recompiling those callers. Several names here also
 * appear as literals in TelecomHelper, so editing a constant does not change those calls.
 */
namespace CyvaNex.DataAccess
{

    public static class SqlProcedures
    {
        #region CGS
        /// <summary>
        /// Each plain name is paired with a DormeniaX_ variant. Callers choose the procedure by
        /// choosing the constant, and nothing here routes between the two.
        /// </summary>
        public const string RegisterUserMobileDevice = "[dbo].[usp_CgsRegisterUserMobileDevice]";
        public const string DormeniaXRegisterUserMobileDevice = "[dbo].[DormeniaX_CgsRegisterUserMobileDevice]";

        public const string GetCgsCodeByIMEI = "[dbo].[usp_GetMobileCgsCode]";
        public const string GetDormeniaXCgsCodeByIMEI = "[dbo].[DormeniaX_GetMobileCgsCode]";

        /// <summary>
        /// Unlike its neighbours this value has no [dbo] qualifier, so it relies on default schema
        /// resolution.
        /// </summary>
        public const string GetCgsCodeBySerialNumber = "usp_GetCgsCodeBySerialNumber";

        public const string OperateCloudServer = "[dbo].[usp_AmmOperateCloudServer]";

        /// <summary>
        /// This value matches the procedure that the GetUserKeyByMobile script creates, so a rename
        /// must change both strings.
        /// </summary>
        public const string GetUserKeyByMobile = "[dbo].[usp_Cgs2GetUserKeyByMobile]";

        /// <summary>
        /// This value matches the procedure created by the CheckUserPin script, which returns a
        /// PinCount for a key id and PIN.
        /// </summary>
        public const string CheckUserPin = "[dbo].[usp_Cgs2CheckUserPin]";

        public const string WriteCgsLogToDb = "[dbo].[usp_WriteAppRequestCGSCodeLog]";

        public const string WriteCgsLogToDbCheckIn = "[dbo].[usp_WriteAppRequestCGSCodeLogCheckIn]";

        /// <summary>
        /// Unlike most entries, this value has no usp_ prefix, so it must be copied exactly as
        /// written rather than derived from the pattern.
        /// </summary>
        public const string WriteAppRegisterLogToDb = "[dbo].[Cgs2AccountUserLog]";

        public const string WriteRemedyRequestLog = "[dbo].[usp_WriteRemedyRequestCGSCodeLog]";

        public const string GetAllActivedCGSKeyUsers = "[dbo].[usp_GetAllActivedCGSKeyUsers]";

        public const string GetAllActivedKeyUsers = "[dbo].[usp_GetAllActivedKeyUsers]";

        public const string GetUserAccessLogs = "[dbo].[usp_getUserAccessLogs]";

        public const string GetRelatedLocksOfMobile = "[dbo].[usp_getRelatedLocksOfMobile]";

        public const string WriteCGSRequestLog = "[dbo].[usp_Cgs2WriteUserReqCodeLog]";

        public const string UpdateRefStatus = "[dbo].[usp_updateRefStatus]";

        public const string UpdateDeletedRightStatus = "[dbo].[usp_ACUpdateDeleteAccessRights]";

        public const string UpdateSetRightStatus = "[dbo].[usp_ACUpdateSetAccessRights]";

        public const string GetSpecifyPlusLockInfo = "[dbo].[usp_getSpecifyPlusLockInfo]";

        /// <summary>
        /// TelecomHelper uses this same string and the next six as literals rather than reading
        /// these constants.
        /// </summary>
        public const string RegisterUserMobileAndKey = "[dbo].[usp_RegisterUserMobileAndKey]";

        public const string LoadSystemInfo = "[dbo].[DormeniaX_LoadSystemInfo]";

        public const string UpdateTicketsStatus = "[dbo].[usp_updateTicketsStatus]";

        public const string UpdateTicketStatus = "[dbo].[usp_updateTicketStatus]";

        public const string GetPendingToSendTickets = "[dbo].[usp_getPendingToSendTickets]";

        /// <summary>
        /// The value's spelling, not the constant name's, is what must match the procedure in the
        /// database.
        /// </summary>
        public const string UploadTicketPhotos = "[dbo].[usp_uploadTicketPhotoes]";

        public const string UnRegisterUserKey = "[dbo].[usp_UnregisterUserKey]";

        public const string UploadKeyUserPhoto = "[dbo].[usp_uploadKeyUserPhoto]";

        /// <summary>
        /// From here down to the end of the region the values are unqualified.
        /// </summary>
        public const string GetPlusLockBySiteId = "usp_GetParentAssertLocks";

        public const string GetSitePlusLocksByAssets = "usp_GetSiteLocksByAssets";

        public const string GetSiteDetailBySiteId = "DormeniaX_GetSiteDetailBySiteId";

        public const string GetLastRequestSiteByImei = "usp_GetLastRequestSiteByImei";

        public const string DormeniaXGetLastRequestSiteByImei = "DormeniaX_GetLastRequestSiteByImei";

        public const string WriteCGSPlusRequestLog = "usp_CgsPlusWriteUserReqCodeLog";

        public const string WriteCgsPlusAssetReqCodeLog = "usp_CgsPlusWriteAssetReqCodeLog";

        public const string WriteDeclinedRequestLog = "usp_CgsPlusWriteDeclinedReqLog";

        /// <summary>
        /// These three checks differ only in procedure; any parameters they need are set by their
        /// callers, not here.
        /// </summary>
        public const string CheckCGSPlusRequestValid = "usp_CheckRequestValid";

        public const string AutoCheckOut = "DormeniaX_AutoCheckOutOnValidOpenRequest";

        public const string CheckCGSPlusRequestValidCheckIn = "DormeniaX_CheckCheckInRequestValid";

        public const string CheckCGSPlusRequestValidCheckInBLE = "DormeniaX_CheckCheckInRequestValidBLE";

        public const string UploadInstanceMessage = "usp_InsertInstantMessage";

        public const string UploadUserProfile = "usp_UploadUserProfile";

        public const string UpdateUserGPSInfo = "usp_UpdateUserGPSInfo";

        public const string GetCgsCodeRequestLogs = "usp_GetCgsCodeRequestLogs";

        public const string GetCgsCodeRequestLogsInIDs = "usp_GetCgsCodeRequestLogsInIDs";

        public const string GetCGSPlusKeyByMobile = "usp_GetCGSPlusKeyInfoByMobile";

        public const string GetSiteRequestLogs = "usp_GetSiteRequestLogs";

        public const string GetUserAccessLogsInIds = "usp_GetUserAccessLogsInIDs";

        public const string UpdateOrganizations = "usp_UpdateOrganizations";

        public const string UpdateSites = "usp_UpdateSites";

        public const string GetSyncLocks = "usp_GetSyncLocks";

        public const string UpdateSyncLockCommand = "usp_UpdateSyncLocksStatus";

        public const string UpdateSyncKeys = "usp_UpdateSyncKeys";

        public const string UpdateAppRegisterInfo = "usp_UpdateAppRegisterInfo";

        public const string GetCurrentRequestSteps = "usp_GetCurrentRequestSteps";

        public const string GetAccessRightsByKeySiteID = "usp_getAccessRightsByKeySiteID";

        /// <summary>
        /// This closing entry of the region is the only one after a long unqualified run to use
        /// [dbo].
        /// </summary>
        public const string GetCGSPlusKeyIdByImei = "[dbo].[usp_GetCGSPlusKeyIdByImei]";
        #endregion

        #region FootprintsTickets
        /// <summary>
        /// This region's values are all unqualified usp_ names.
        /// </summary>
        public const string GetTicketInfoByNumber = "usp_GetTicketInfoByNumber";

        public const string GetTicketInfoByTicketSMS = "usp_GetTicketInfoByTicketSMS";

        public const string GetSiteLocksByTicketAssets = "usp_GetSiteLocksByTicketAssets";

        public const string CheckFootprintsTickets = "usp_CheckTicketAccessInfo";

        public const string ImportFootprintsTickets = "usp_ImportTicketAccessInfo";

        public const string UpdateFootprintsTicketsSyncInfo = "usp_UpdateFootprintsTicketSyncInfo";

        public const string UpdateRoutineTicketSyncInfo = "usp_UpdateRoutineTicketSyncInfo";
        #endregion

        #region BLE Siteless

        /// <summary>
        /// This region's values all carry [dbo] and the DormeniaX_ prefix.
        /// </summary>
        public const string InsertAppInformation = "[dbo].[DormeniaX_CgsAppInformation]";
        public const string GetSiteCheckInDetails = "[dbo].[DormeniaX_CheckSiteCheckInDetails]";
        public const string InsertPushNotificationDetails = "[dbo].[DormeniaX_InsertPushNotificationDetails]";
        public const string SiteHandOverUpdate = "[dbo].[DormeniaX_UpdateSiteHandOverInfo]";
        public const string AutoCancelPushNotification = "[dbo].[DormeniaX_AutoCancelPushNotification]";
        public const string AcknowledgeSiteHandOver = "[dbo].[DormeniaX_AcknowledgeSiteHandOver]";
        public const string GetActiveUserListServiceUpdation = "[dbo].[DormeniaX_GetActiveUserListServiceUpdation]";
        #endregion

        #region JIRA:CAXPROD-2
        /// <summary>
        /// This region follows the same [dbo] DormeniaX_ pattern.
        /// </summary>
        public const string CodeAuthorizationManagerInfo = "[dbo].[DormeniaX_CodeAuthorizationManagerInfo]";
        public const string GetCodeAuthParams = "[dbo].[DormeniaX_getCodeAuthParams]";
        public const string UpdateManagerNotRespondCodeRequest = "[dbo].[DormeniaX_UpdateManagerNotRespondCodeRequest]";
        public const string UpdateCodeAuthManagerRes = "[dbo].[DormeniaX_CodeAuthorizationManagerResponse]";
        #endregion

        /// <summary>
        /// These ungrouped entries mix several prefixes (DormeniaX_, Dormenia_, iAMS_, iams_,
        /// Acsysx_), so each value has to be kept exactly as written.
        /// </summary>
        public const string userkeyreg = "DormeniaX_IsKeyIssued";
        public const string BlockUserKey = "iAMS_BlockUserKey";
        public const string AppUserList = "DormeniaX_GetListOfEnableDisableUsers";
        public const string enableOrDisableUser = "DormeniaX_EnableOrDisableuser";
        public const string swaplock = "DormeniaX_SwapLock";
        public const string deleteLockSync = "Dormenia_deleteBleLock";
        public const string isUserEnabled = "Acsysx_isAppUserEnabledByImei";
        public const string BLELockKeysINSUPDLoad = "DormeniaX_BLELockKeysINSUPDLoad";
        public const string validateotpformobileapp = "iams_validatemobileappotp";
        public const string CheckListINSUPDLoad = "iAMS_CheckListINSUPDLoad";

        #region SME
        /// <summary>
        /// Names in this region use several casings of one prefix. SQL Server matches them under
        /// the database's collation, and a case-sensitive collation would need the exact case.
        /// </summary>
        public const string iamssemeregUser = "iAMSSME_registerUser";
        public const string iamssemeblockBlacklistKey = "iAMSSME_BlockKey";
        public const string iamssemereturnKeyApp = "iAMSSME_ReturnKey_App";
        public const string iamssemeregisteruserkey = "iAMSSME_registerUserKey";
        public const string iamssmeDeviceToken = "iamsSme_GetDeviceTokenForCodeAuth";
        public const string iamssmeMgrDeviceToken = "iamsSme_GetDeviceTokenForAuthExpired";
        /// <summary>
        /// Two of the SME entries carry [dbo]; the rest are bare.
        /// </summary>
        public const string PreImageDetailsForMobile = "[dbo].[iAMSSME_PreImageDetailsForMobile]";
        public const string PostImageDetailsForMobile = "[dbo].[iAMSSME_PostImageDetailsForMobile]";
        public const string lockAssign = "iams_LockAssign";
        public const string WriteLogiAMS = "iams_WriteLogiAMS";
        public const string lockUnassign = "iams_LockUnassign";
        public const string FreeLockList = "iams_FreeLockListByClient";
        public const string updatewatchlist = "iams_updatewatchlist";
        public const string getwatchlist = "iams_getWatchListStatus";
        public const string allSiteListEnterprise = "iams_getSiteList";
        public const string getUnblockKeyDetails = "iams_getUnblockKeyDetails";
        public const string getfieldactivity = "iams_getFieldActivity";
        public const string getTicketList = "iams_getticketList";
        public const string getMaintenanceList = "iams_getMaintenanceList";
        public const string AssignTicket = "iams_AssignTicket";
        public const string usersToNotify = "iams_getSitesNearby";
        public const string getticketstatus = "iams_getTicketStatus";
        public const string getticketEffort = "iams_GetTicketEffort";
        public const string getUserListDash = "iams_GetUserAccessActivity";
        public const string GetAccessActivity = "iams_GetAccessActivity";
        public const string SiteLeftOpen = "iams_checkSiteLeftOpen";
        public const string WacthListMgr = "iams_getMangerNotifyWatch";
        public const string GetUserIdsDetails = "iams_GetUserIdsDetails";
        /// <summary>
        /// This final value has no prefix at all and matches its constant name exactly.
        /// </summary>
        public const string GetAccessPolicyInfoForUserId = "GetAccessPolicyInfoForUserId";
        #endregion
    }
}
