-- 104 CyvaNex (004 CyvaNex.BusinessHandlers over 005 CyvaNex.DataAccess): one-time code requests by
-- phone, SMS and app, the code engine's lookups, manager approval of code requests, the request and
-- access logs and the cloud server registration. Parameter names as the C# sends them (without @);
-- RETURN values (@return, @returnValue) are OUT return_value; table columns always qualified (a
-- parameter of the same name would win). The two given scripts (005 StoredProcedures/CGS) are
-- usp_Cgs2CheckUserPin and usp_Cgs2GetUserKeyByMobile below, in MariaDB's dialect.
--
-- A site is a lock group (lockgroups.siteId, statusId 2 in use); a code asked for a site is for the
-- locks of that lock group the key has a right on (accessrights in force for the lock group or the
-- lock). A lock's asset type is locks.assetTypeId (assettypes: ParentId 0 a front gate, a site's
-- way in; other types are assets behind it).
-- A key holder's phones are KeyUsers.AreaCode + Telephone, several separated by ';' (the C# picks
-- the one that matches); the phone an app registered is KeyUsers.IMEI. A phone matches a request's
-- number on their last eight characters, as the given script does.
-- User keys are 006's `keys`: a key's PIN (keys.PIN) is stored AES-encrypted as 004's AesHelper
-- writes it (the host's AesKey); its firmware version is keys.firmwareVersion (a CGS key's starts
-- with CG: CG4, CGN4, CG6, CGL4, CGL6, CGP is CGS+); its status keys.StatusID (103_keys.sql: 2
-- initialized, 3 deleted); a blacklisted key is in blacklistedKeys.
--
-- Every code request, given or refused, is a row of cgscoderequestlogs (103_keys.sql made it; the
-- columns below are added): ErrorIndex is the EnumRequestResult the C# logs (1 RequestSuccess, else
-- the refusal), CgsCode the reply text, ServiceType EnumServiceType (1 software management / key
-- serial number, 2 SMS, 3 app, 4 Invendis, 5 MoPro, 7 Calnorio), CodeType EnumCodeType,
-- MobileNumber the phone number or IMEI the request came from, LockIds the locks coded
-- (comma-separated), AssetTypeName the asset asked for, OperationType O open / C close (CI, CO check
-- in and out), Description OPEN or CLOSE for a request that passed (another writer may confirm it as
-- OPENED or CLOSED: 004's CheckSiteStatus). A site request is one with no asset type or a front gate:
-- a site is open for a key from its site request O that passed until its site request C.

-- tables of the other groups this file reads, as they make them (103_keys.sql, 103_locks.sql)
ALTER TABLE `keys` ADD COLUMN IF NOT EXISTS serialNumber NVARCHAR(50) NULL,
    ADD COLUMN IF NOT EXISTS StatusID INT AS (CASE WHEN keyStatus IN ('PendingDelete', 'Deleted') OR operationStatus = 'Deleted' THEN 3
        WHEN keyStatus = 'AccessRightsFailed' THEN 5 WHEN operationStatus = 'init_Completed' THEN 2
        WHEN operationStatus = 'Wrong_Key_Type' THEN 4 ELSE 1 END) VIRTUAL;
ALTER TABLE `keys` ADD COLUMN IF NOT EXISTS PIN NVARCHAR(100) NULL;
CREATE TABLE IF NOT EXISTS blacklistedKeys (
    keyid INT PRIMARY KEY,
    syncStatusId INT NOT NULL DEFAULT 1
);
ALTER TABLE accessrights ADD COLUMN IF NOT EXISTS profileId INT NOT NULL DEFAULT 0;
ALTER TABLE accessrightslots ADD COLUMN IF NOT EXISTS id INT AUTO_INCREMENT PRIMARY KEY FIRST;
ALTER TABLE locks ADD COLUMN IF NOT EXISTS nameLang2 NVARCHAR(100) NULL,
    ADD COLUMN IF NOT EXISTS descLang1 NVARCHAR(200) NULL, ADD COLUMN IF NOT EXISTS descLang2 NVARCHAR(200) NULL,
    ADD COLUMN IF NOT EXISTS lockNumber NVARCHAR(50) NULL, ADD COLUMN IF NOT EXISTS assetTypeId INT NULL,
    ADD COLUMN IF NOT EXISTS serialNumber NVARCHAR(50) NULL, ADD COLUMN IF NOT EXISTS statusId INT NULL;
ALTER TABLE lockgroups ADD COLUMN IF NOT EXISTS nameLang2 NVARCHAR(100) NULL,
    ADD COLUMN IF NOT EXISTS siteId NVARCHAR(50) NULL, ADD COLUMN IF NOT EXISTS latitude VARCHAR(30) NULL,
    ADD COLUMN IF NOT EXISTS longitude VARCHAR(30) NULL, ADD COLUMN IF NOT EXISTS statusId INT NULL;

CREATE TABLE IF NOT EXISTS cgscoderequestlogs (
    LogId INT AUTO_INCREMENT PRIMARY KEY,
    KeyId INT NOT NULL,
    LockGroupId INT NULL,
    OperationType VARCHAR(10) NULL,
    Description NVARCHAR(50) NULL,
    ErrorIndex INT NOT NULL DEFAULT 0,
    EventTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);
ALTER TABLE cgscoderequestlogs ADD COLUMN IF NOT EXISTS AccountId INT NULL,
    ADD COLUMN IF NOT EXISTS LockId INT NULL, ADD COLUMN IF NOT EXISTS LockIds VARCHAR(1000) NULL,
    ADD COLUMN IF NOT EXISTS CodeType INT NULL, ADD COLUMN IF NOT EXISTS CgsCode NVARCHAR(2000) NULL,
    ADD COLUMN IF NOT EXISTS ServiceType INT NULL, ADD COLUMN IF NOT EXISTS MobileNumber NVARCHAR(50) NULL,
    ADD COLUMN IF NOT EXISTS AssetTypeName NVARCHAR(100) NULL, ADD COLUMN IF NOT EXISTS TicketNumber NVARCHAR(50) NULL,
    ADD COLUMN IF NOT EXISTS Workflow VARCHAR(5) NULL, ADD COLUMN IF NOT EXISTS KeySerialNumber NVARCHAR(50) NULL;

-- a user key's accesses as the encoder downloads them (007_mineria.sql), numbered for the readers
-- that fetch the ones after a given id
ALTER TABLE userkeylogs ADD COLUMN IF NOT EXISTS id INT AUTO_INCREMENT PRIMARY KEY FIRST;

-- a code request that waits for the key holder's manager (ApprovalMsgToMgr): Status Pending until
-- the manager's reply (MgrResponse) makes it Approved (Y or YES) or Rejected; IsSent 1 once the
-- answer has been handed to the service that tells the requester (usp_GetMgrResp). Msg is the text
-- to the manager in the host's language, OrgMsg the same in English.
CREATE TABLE IF NOT EXISTS codeapprovalmessages (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    KeyUser NVARCHAR(100) NULL,
    KeyId INT NOT NULL,
    SiteId NVARCHAR(50) NULL,
    AssetName NVARCHAR(100) NULL,
    OprType NVARCHAR(10) NULL,
    UserPhone NVARCHAR(50) NULL,
    MgrPhone NVARCHAR(50) NULL,
    ServiceType NVARCHAR(10) NULL,
    Workflow NVARCHAR(10) NULL,
    AsstIds NVARCHAR(200) NULL,
    Msg NVARCHAR(1000) NULL,
    OrgMsg NVARCHAR(1000) NULL,
    MgrResponse NVARCHAR(200) NULL,
    Status NVARCHAR(10) NOT NULL DEFAULT 'Pending',
    IsSent INT NOT NULL DEFAULT 0,
    RequestTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    ResponseTime DATETIME NULL
);

-- the cloud servers this installation is registered with, one per ServerType (CgsCloudSettingMgr
-- uses type 1), as CgsCloudHelper's inline SQL names them
CREATE TABLE IF NOT EXISTS RegisteredServers (
    ServerId NVARCHAR(100) NOT NULL,
    ServerToken NVARCHAR(500) NULL,
    ServerType INT NOT NULL,
    RegisteredDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    PRIMARY KEY (ServerType, ServerId)
);
