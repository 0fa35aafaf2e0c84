-- 004/005 CyvaNex: the mobile app's registration and tickets (TelecomMgr over TelecomHelper), app
-- users and their keys (CyvaNexManager's IVMS-iAMS region over CgsUserKeyHelper, SMEiAMSHelper and
-- EnterpriseHelper), BLE locks (BleLockHelper, EnterpriseHelper) and the sync with an outside
-- system (the "CGS BH sync" region). Parameter names as the C# sends them; RETURN values are OUT
-- return_value; table columns are always qualified (a parameter of the same name wins).
--
-- A phone is its key user's: KeyUsers.IMEI (103_keyusers.sql), set by the desktop or by the first
-- registration. A key user's key is Keyuser_Keys; the key's serial number, PIN and state are on
-- `keys`: serialNumber and StatusID as 103_keys.sql has them (repeated below so this file loads
-- alone), PIN the AES text 004's AesHelper makes of the PIN with the AesKey app setting (Base64),
-- so a PIN is compared as the C# sends it. A key is blacklisted (blocked) while blacklistedKeys
-- holds it. A key user's manager is the key user whose Telephone is the user's MgrPhone.
--
-- The app's answers: Result is an EnumRequestResult value (1 RequestSuccess, 100 IncorrectPin,
-- 101 IncorrectIMEI, 102 PendingToDeleteKey, 103 BlacklistedKey, 104 DeletedKey, 105
-- IntializeFailedKey, 108 IncorrectKeySerialNumber, ...), its text the one 004's
-- Messages.en-US.txt gives that value (ufn_AppMessage). Registration answers EnumRegisterResult,
-- whose codes 100-105 and 108 are the same.

ALTER TABLE `keys` ADD COLUMN IF NOT EXISTS serialNumber NVARCHAR(50) NULL,
    ADD COLUMN IF NOT EXISTS StatusID INT AS (CASE WHEN keyStatus IN ('PendingDelete', 'Deleted') OR operationStatus = 'Deleted' THEN 3
        WHEN keyStatus = 'AccessRightsFailed' THEN 5 WHEN operationStatus = 'init_Completed' THEN 2
        WHEN operationStatus = 'Wrong_Key_Type' THEN 4 ELSE 1 END) VIRTUAL;
ALTER TABLE `keys` ADD COLUMN IF NOT EXISTS PIN NVARCHAR(100) NULL;
CREATE TABLE IF NOT EXISTS blacklistedKeys (
    keyid INT PRIMARY KEY,
    syncStatusId INT NOT NULL DEFAULT 1
);

-- The app registered on a key user's phone (KeyUsers.IMEI): the key it was registered with, the
-- app's push registration id (RegisterId: the device token the push notifications go to), whether
-- the user's manager lets the app work (IsAppUserEnabled) and watches it (IsWatchable), the wrong
-- PINs sent since the last reset (UnAuthCount), the phone's last position and the profile it sent.
-- Unregistering the phone deletes the row.
CREATE TABLE IF NOT EXISTS DormeniaX_AppUsers (
    KeyUserId INT PRIMARY KEY,
    KeyId INT NULL,
    RegisterId NVARCHAR(500) NULL,
    Email NVARCHAR(100) NULL,
    Language NVARCHAR(20) NULL,
    IsAppUserEnabled INT NOT NULL DEFAULT 1,
    IsWatchable INT NOT NULL DEFAULT 0,
    UnAuthCount INT NOT NULL DEFAULT 0,
    Longitude DOUBLE NULL,
    Latitude DOUBLE NULL,
    GPSTime DATETIME NULL,
    UserProfile LONGTEXT NULL,
    ProfileTime DATETIME NULL,
    RegisteredTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- THE tickets (TelecomMgr's, the enterprise tickets, the footprint tickets): a job at a site
-- (LockGroupId) for a key user (KeyUserId). TicketNumber is the number the app sends as TicketNo
-- (and an outside helpdesk's number); TicketTypeId a DormeniaX_TicketType row; StatusId the
-- EnumTicketStatus value + 6 (6 Created, 7 Accepted, 8 Declined, 9 Canceled, 10 Incompleted,
-- 11 Completed, 12 Sent); a Created ticket waits to be sent to the user's phone, and a failed
-- send counts up SendFailCount. FootPrintsTicketId: the outside helpdesk's own id.
CREATE TABLE IF NOT EXISTS DormeniaX_Tickets (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    TicketNumber NVARCHAR(50) NULL,
    TicketTypeId INT NULL,
    Title NVARCHAR(200) NULL,
    MissionDescr NVARCHAR(2000) NULL,
    KeyUserId INT NULL,
    LockGroupId INT NULL,
    StatusId INT NOT NULL DEFAULT 6,
    StartTime DATETIME NULL,
    EndTime DATETIME NULL,
    CreatedBy INT NULL,
    CreatedTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    ModifiedTime DATETIME NULL,
    SentTime DATETIME NULL,
    SendFailCount INT NOT NULL DEFAULT 0,
    FootPrintsTicketId INT NULL,
    KEY (TicketNumber),
    KEY (KeyUserId)
);

-- what the phone reported on a ticket (Operation as the app names it, its result and text)
CREATE TABLE IF NOT EXISTS DormeniaX_TicketLogs (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    TicketId INT NOT NULL,
    KeyUserId INT NULL,
    IMEI NVARCHAR(50) NULL,
    Operation NVARCHAR(50) NULL,
    OperateResult BOOLEAN NULL,
    Description NVARCHAR(2000) NULL,
    LogTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    KEY (TicketId)
);

-- photos the phone took for a ticket, each linked to the log entry it belongs to
CREATE TABLE IF NOT EXISTS DormeniaX_TicketPhotos (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    TicketId INT NOT NULL,
    TicketLogId INT NULL,
    Image LONGBLOB NULL,
    Description NVARCHAR(2000) NULL,
    UploadTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    KEY (TicketId)
);

-- the instant messages a phone sends (on a ticket, or none)
CREATE TABLE IF NOT EXISTS DormeniaX_InstantMessages (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    TicketId INT NULL,
    KeyUserId INT NOT NULL,
    IMEI NVARCHAR(50) NULL,
    Message NVARCHAR(4000) NULL,
    SendTime DATETIME NULL,
    ReceivedTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- A BLE lock swap a field user asked for: the lock named SourceLockId (of the asset type
-- SourceAssetName at site SourceSiteId, lockgroups.siteId) changes places with the lock DestLockId
-- (or, without one, moves to DestSiteId's DestAssetName). Asked of the user's manager first
-- (SwapLockAuthtoMgr: Status Pending; the manager answers Approved or Rejected), its ID is the
-- ReferenceId the swap then names; a swap done is Swapped.
CREATE TABLE IF NOT EXISTS DormeniaX_BleLockSwaps (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    KeyUserId INT NOT NULL,
    SourceSiteId NVARCHAR(50) NULL,
    SourceAssetName NVARCHAR(100) NULL,
    SourceLockId NVARCHAR(100) NULL,
    DestSiteId NVARCHAR(50) NULL,
    DestAssetName NVARCHAR(100) NULL,
    DestLockId NVARCHAR(100) NULL,
    Status NVARCHAR(20) NOT NULL DEFAULT 'Pending',
    MgrKeyUserId INT NULL,
    RequestTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    ResponseTime DATETIME NULL,
    SwapTime DATETIME NULL
);

-- The outside system's ids of the organizations (departments) and sites (lock groups) it synced.
ALTER TABLE departments ADD COLUMN IF NOT EXISTS syncOrgId INT NULL;
ALTER TABLE lockgroups ADD COLUMN IF NOT EXISTS iTocSiteId INT NULL;

-- Each change of a lock, for the outside system (usp_GetSyncLocks): Operation as EnumOperationType
-- (0 Add, 1 Edit, 2 Delete), what the lock was then, and what the outside system answered for it
-- (usp_UpdateSyncLocksStatus: SyncStatusId, ErrorCode as EnumSyncErrorCode). The triggers on
-- locks below write it.
CREATE TABLE IF NOT EXISTS DormeniaX_SyncLocks (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    LockId INT NOT NULL,
    Operation INT NOT NULL,
    LockCode NVARCHAR(100) NULL,
    LockName NVARCHAR(100) NULL,
    LockDesc NVARCHAR(200) NULL,
    AssetTypeId INT NULL,
    LockGroupId INT NULL,
    ChangeTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    SyncStatusId INT NULL,
    ErrorCode INT NULL,
    SyncTime DATETIME NULL,
    KEY (ChangeTime)
);
