-- 104 CyvaNex.DataAccess (005): what only 005's own helpers need, those 004 does not call
-- (CgsMobileHelper, FootPrintTicketHelper, part of CgsUserKeyHelper), each procedure written from
-- its caller. Parameter names as the C# sends them (without @); a ReturnValue parameter is OUT
-- return_value; result columns as the C# reads them, or, where a helper hands back a DataTable or
-- DataSet nobody reads, named like the sibling procedures' (Result and Description for an answer
-- of the app). Table columns are always qualified (a parameter of the same name would win).
-- The tables are the ones database/ holds (keys, locks, lockgroups = sites, accessrights, KeyUsers,
-- Keyuser_Keys, assettypes, keyassettypes, settings) and the CyvaNex tables of 104_cyvanex.sql,
-- 104_cyvanex_app.sql and 104_cyvanex_enterprise.sql; the tables below that are only 005's are
-- this file's.

-- the tables of the other groups this file reads are made by the files before it (103_*.sql,
-- 104_cyvanex.sql, 104_cyvanex_app.sql) and by 104_cyvanex_enterprise.sql (the push notifications,
-- DormeniaX_PushNotifications). A code request's Description reads OPEN or CLOSE when it passed,
-- OPENED or CLOSED once the lock has done it (usp_updateRefStatus); a manager approval that got no
-- answer in time is NoResponse (DormeniaX_UpdateManagerNotRespondCodeRequest).

-- this file's tables and columns ------------------------------------------------------------------

-- a site's client, which its settings (CHECKGPS) and way points belong to (0: the system's own)
ALTER TABLE lockgroups ADD COLUMN IF NOT EXISTS clientId INT NOT NULL DEFAULT 0;

-- the sites as CgsUserKeyHelper's inline SQL names them (GetLockGroupRadAcc): the lock groups
-- themselves, SiteRefId being the lock group's id
CREATE OR REPLACE VIEW Acsysx_sites AS
    SELECT g.id AS SiteRefId, g.siteId AS SiteId, g.name AS SiteName, g.latitude, g.longitude, g.clientId AS ClientId
    FROM lockgroups g;
CREATE OR REPLACE VIEW DormeniaX_Sites AS
    SELECT g.id AS SiteRefId, g.siteId AS SiteId, g.name AS SiteName, g.latitude, g.longitude, g.clientId AS ClientId
    FROM lockgroups g;

-- a client's named way points, where a GPS check may be made instead of at the site
CREATE TABLE IF NOT EXISTS iAMS_Waypoints (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    ClientId INT NOT NULL DEFAULT 0,
    WaypointName NVARCHAR(100) NOT NULL,
    latitude VARCHAR(30) NULL,
    longitude VARCHAR(30) NULL
);

-- where the phone was when it asked (app requests, check-ins, BLE operations)
ALTER TABLE cgscoderequestlogs ADD COLUMN IF NOT EXISTS Longitude DOUBLE NULL, ADD COLUMN IF NOT EXISTS Latitude DOUBLE NULL;

-- a BLE lock's battery as the phone last read it
ALTER TABLE locks ADD COLUMN IF NOT EXISTS powerStatus NVARCHAR(20) NULL, ADD COLUMN IF NOT EXISTS powerTime DATETIME NULL;

-- the asset types a ticket's job is at (a code asked for with the ticket opens the site's locks of
-- these types)
CREATE TABLE IF NOT EXISTS DormeniaX_TicketAssetTypes (
    TicketId INT NOT NULL,
    AssetTypeId INT NOT NULL,
    PRIMARY KEY (TicketId, AssetTypeId)
);

-- each registration of the app on a phone (WriteAppRegisterLog): its EnumRegisterResult
CREATE TABLE IF NOT EXISTS cgsappregisterlogs (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    IMEI NVARCHAR(50) NULL,
    KeyUserId INT NULL,
    ErrorIndex INT NOT NULL,
    LogTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- what the app on a phone says of itself (AppInformation)
CREATE TABLE IF NOT EXISTS DormeniaX_AppInformation (
    IMEI NVARCHAR(50) PRIMARY KEY,
    KeyUserId INT NULL,
    App NVARCHAR(100) NULL,
    Build NVARCHAR(50) NULL,
    Brand NVARCHAR(100) NULL,
    Platform NVARCHAR(50) NULL,
    PlatformVersion NVARCHAR(50) NULL,
    ServerId NVARCHAR(100) NULL,
    KeyId NVARCHAR(50) NULL,
    Cloud NVARCHAR(100) NULL,
    CloudId NVARCHAR(100) NULL,
    DeviceToken NVARCHAR(500) NULL,
    UpdatedTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- the one-time passwords sent to a phone's user by e-mail when the SME app registers (the sender
-- is not in the project: a row per password sent), used once
CREATE TABLE IF NOT EXISTS iams_MobileAppOtps (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    IMEI NVARCHAR(50) NOT NULL,
    EmailId NVARCHAR(100) NOT NULL,
    Otp NVARCHAR(20) NOT NULL,
    CreatedTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    ValidatedTime DATETIME NULL
);

-- a site a key has open (FromKeyId) handed over to another key (ToKeyId), whose holder's phone is
-- asked by a push notification: Pending until the holder accepts (Accepted: the site is then open
-- for the receiver) or declines (Declined), or it is Canceled when nobody answers in time; the
-- giver is then told (AcknowledgedTime)
CREATE TABLE IF NOT EXISTS DormeniaX_SiteHandOver (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    LockGroupId INT NOT NULL,
    FromKeyId INT NOT NULL,
    ToKeyId INT NOT NULL,
    Status NVARCHAR(20) NOT NULL DEFAULT 'Pending',
    RequestTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    ResponseTime DATETIME NULL,
    AcknowledgedTime DATETIME NULL
);

-- the photos the SME app takes at a site's asset (lock) for an action (open, close, ...): first
-- announced (PreImageProcessing), then sent (PostImageProcessing); referenceId/refDateTime name
-- the code request the action belongs to
CREATE TABLE IF NOT EXISTS iAMSSME_ImageDetails (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    UserId NVARCHAR(50) NULL,
    SiteId NVARCHAR(50) NULL,
    AssetId NVARCHAR(50) NULL,
    LockId NVARCHAR(50) NULL,
    Action NVARCHAR(50) NULL,
    Operation NVARCHAR(50) NULL,
    CaptureDateTime NVARCHAR(30) NULL,
    ReferenceId INT NOT NULL DEFAULT 0,
    RefDateTime NVARCHAR(30) NULL,
    Photo LONGBLOB NULL,
    CreatedTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    UploadedTime DATETIME NULL
);

-- a client's checklists, their items (a list the app reads) and the answers its users give
CREATE TABLE IF NOT EXISTS iAMS_Checklists (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    ClientId INT NOT NULL DEFAULT 0,
    ChecklistName NVARCHAR(100) NOT NULL
);
CREATE TABLE IF NOT EXISTS iAMS_ChecklistItems (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    ChecklistId INT NOT NULL,
    ItemText NVARCHAR(200) NOT NULL,
    ItemOrder INT NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS iAMS_ChecklistAnswers (
    ChecklistItemId INT NOT NULL,
    UserId INT NOT NULL,
    IMEI NVARCHAR(50) NULL,
    Answer NVARCHAR(500) NULL,
    AnswerTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    PRIMARY KEY (ChecklistItemId, UserId)
);

DELIMITER //

-- the active key user one of whose phones (AreaCode + Telephone, several separated by ';') ends
-- with the same eight characters as the number, as 104_cyvanex.sql matches phones
CREATE OR REPLACE FUNCTION ufn_KeyUserByMobile(mobileNumber NVARCHAR(50)) RETURNS INT READS SQL DATA
    RETURN (SELECT MIN(u.ID) FROM KeyUsers u
            WHERE u.StatusID = 2 AND IFNULL(TRIM(mobileNumber), '') <> ''
              AND LOCATE(CONCAT(RIGHT(TRIM(mobileNumber), 8), ';'),
                         CONCAT(REPLACE(CONCAT(IFNULL(u.AreaCode, ''), IFNULL(u.Telephone, '')), ' ', ''), ';')) > 0) //

-- FootPrintTicketHelper -------------------------------------------------------------------------
-- @TickeAccessInfo: the helpdesk's tickets, one element per ticket, its values as attributes:
--   <Tickets><Ticket TicketNumber="FP-1" MobileNumber="5550001" SiteId="S1" AssetTypes="Cabinet,Generator"
--     Title="..." Description="..." StartTime="2024-03-07 08:00:00" EndTime="2024-03-07 18:00:00" /></Tickets>
-- A ticket's error index (EnumRequestResult): 134 WrongTicketNumber (none, or one the tickets
-- already hold), 135 InvalidMobileNumber (no active key user has the phone), 116 SiteNotExist (no
-- site in use has the SiteId), 133 CannotFindAssetTypeInSpecificSite (an asset type the site's
-- locks do not have), 117 DateIsOutofRange (no start or end, or the end not after the start).

CREATE OR REPLACE FUNCTION ufn_FootprintsTicketError(x LONGTEXT, n INT) RETURNS INT READS SQL DATA
BEGIN
    DECLARE ticketNumber NVARCHAR(50) DEFAULT TRIM(ufn_XmlRowValue(x, n, 'TicketNumber'));
    DECLARE siteGroupId INT DEFAULT (SELECT MIN(g.id) FROM lockgroups g WHERE g.siteId = ufn_XmlRowValue(x, n, 'SiteId') AND g.statusId = 2);
    DECLARE assetTypes NVARCHAR(4000) DEFAULT ufn_XmlRowValue(x, n, 'AssetTypes');
    DECLARE startTime DATETIME DEFAULT STR_TO_DATE(ufn_XmlRowValue(x, n, 'StartTime'), '%Y-%m-%d %H:%i:%s');
    DECLARE endTime DATETIME DEFAULT STR_TO_DATE(ufn_XmlRowValue(x, n, 'EndTime'), '%Y-%m-%d %H:%i:%s');
    IF ticketNumber = '' OR EXISTS (SELECT 1 FROM DormeniaX_Tickets t WHERE t.TicketNumber = ticketNumber) THEN
        RETURN 134;
    ELSEIF ufn_KeyUserByMobile(ufn_XmlRowValue(x, n, 'MobileNumber')) IS NULL THEN
        RETURN 135;
    ELSEIF siteGroupId IS NULL THEN
        RETURN 116;
    ELSEIF (SELECT COUNT(*) FROM assettypes a WHERE FIND_IN_SET(a.TypeName, assetTypes) > 0
              AND EXISTS (SELECT 1 FROM locks l WHERE l.lockGroupId = siteGroupId AND l.assetTypeId = a.ID))
           < LENGTH(assetTypes) - LENGTH(REPLACE(assetTypes, ',', '')) + (assetTypes <> '') THEN
        RETURN 133;
    ELSEIF startTime IS NULL OR endTime IS NULL OR endTime <= startTime THEN
        RETURN 117;
    END IF;
    RETURN 0;
END //

-- each ticket's number and error index (0: it can be imported); the error index of the call is
-- the first ticket's that has one (0: none has)
CREATE OR REPLACE PROCEDURE usp_CheckTicketAccessInfo(IN AccountId INT, IN TickeAccessInfo LONGTEXT, OUT return_value BIGINT)
BEGIN
    DECLARE n INT DEFAULT 1;
    DECLARE e INT;
    SET return_value = 0;
    CREATE OR REPLACE TEMPORARY TABLE ticketErrors (TicketNumber NVARCHAR(50), ErrorIndex INT);
    WHILE n <= ExtractValue(TickeAccessInfo, 'count(/*/*)') DO
        SET e = ufn_FootprintsTicketError(TickeAccessInfo, n);
        INSERT INTO ticketErrors VALUES (ufn_XmlRowValue(TickeAccessInfo, n, 'TicketNumber'), e);
        IF return_value = 0 THEN SET return_value = e; END IF;
        SET n = n + 1;
    END WHILE;
    SELECT t.TicketNumber, t.ErrorIndex FROM ticketErrors t;
    DROP TEMPORARY TABLE ticketErrors;
END //

-- the tickets without an error index become tickets (Created, to be sent to the key user's
-- phone) with their asset types; return_value: how many were imported
CREATE OR REPLACE PROCEDURE usp_ImportTicketAccessInfo(IN AccountId INT, IN TickeAccessInfo LONGTEXT, OUT return_value BIGINT)
BEGIN
    DECLARE n INT DEFAULT 1;
    DECLARE ticketId INT;
    SET return_value = 0;
    WHILE n <= ExtractValue(TickeAccessInfo, 'count(/*/*)') DO
        IF ufn_FootprintsTicketError(TickeAccessInfo, n) = 0 THEN
            INSERT INTO DormeniaX_Tickets (TicketNumber, Title, MissionDescr, KeyUserId, LockGroupId, StatusId, StartTime, EndTime, CreatedBy)
            SELECT TRIM(ufn_XmlRowValue(TickeAccessInfo, n, 'TicketNumber')), ufn_XmlRowValue(TickeAccessInfo, n, 'Title'),
                   ufn_XmlRowValue(TickeAccessInfo, n, 'Description'), ufn_KeyUserByMobile(ufn_XmlRowValue(TickeAccessInfo, n, 'MobileNumber')),
                   (SELECT MIN(g.id) FROM lockgroups g WHERE g.siteId = ufn_XmlRowValue(TickeAccessInfo, n, 'SiteId') AND g.statusId = 2), 6,
                   STR_TO_DATE(ufn_XmlRowValue(TickeAccessInfo, n, 'StartTime'), '%Y-%m-%d %H:%i:%s'),
                   STR_TO_DATE(ufn_XmlRowValue(TickeAccessInfo, n, 'EndTime'), '%Y-%m-%d %H:%i:%s'), AccountId;
            SET ticketId = LAST_INSERT_ID();
            INSERT INTO DormeniaX_TicketAssetTypes (TicketId, AssetTypeId)
            SELECT ticketId, a.ID FROM assettypes a WHERE FIND_IN_SET(a.TypeName, ufn_XmlRowValue(TickeAccessInfo, n, 'AssetTypes')) > 0;
            SET return_value = return_value + 1;
        END IF;
        SET n = n + 1;
    END WHILE;
END //

-- the helpdesk's own id of the ticket with this number
CREATE OR REPLACE PROCEDURE usp_UpdateFootprintsTicketSyncInfo(IN ticketNumber NVARCHAR(50), IN footPrintsTicketId INT,
    OUT return_value BIGINT)
BEGIN
    UPDATE DormeniaX_Tickets t SET t.FootPrintsTicketId = footPrintsTicketId, t.ModifiedTime = NOW()
    WHERE t.TicketNumber = ticketNumber;
    SET return_value = ROW_COUNT();
END //

-- a routine ticket made here (dormeniaTicketID) gets the helpdesk's number and id
CREATE OR REPLACE PROCEDURE usp_UpdateRoutineTicketSyncInfo(IN ticketNumber NVARCHAR(50), IN footPrintsTicketID INT,
    IN dormeniaTicketID INT, OUT return_value BIGINT)
BEGIN
    UPDATE DormeniaX_Tickets t SET t.TicketNumber = ticketNumber, t.FootPrintsTicketId = footPrintsTicketID, t.ModifiedTime = NOW()
    WHERE t.ID = dormeniaTicketID;
    SET return_value = ROW_COUNT();
END //


-- tickets and the locks they open ---------------------------------------------------------------

-- a ticket as GetTicketInfoBySms's callers get it: the ticket, its key user and site, its asset
-- types (comma-separated)
CREATE OR REPLACE PROCEDURE usp_GetTicketInfoByNumber(IN ticketNo NVARCHAR(50))
BEGIN
    SELECT t.ID, t.TicketNumber, t.Title, t.MissionDescr, t.KeyUserId, u.fnameLang1 AS FirstName, u.lnameLang1 AS LastName,
           t.LockGroupId, g.siteId AS SiteId, g.name AS SiteName, t.StatusId, t.StartTime, t.EndTime, t.FootPrintsTicketId,
           (SELECT GROUP_CONCAT(a.TypeName ORDER BY a.ID) FROM DormeniaX_TicketAssetTypes ta JOIN assettypes a ON a.ID = ta.AssetTypeId
            WHERE ta.TicketId = t.ID) AS AssetTypeNames
    FROM DormeniaX_Tickets t LEFT JOIN KeyUsers u ON u.ID = t.KeyUserId LEFT JOIN lockgroups g ON g.id = t.LockGroupId
    WHERE t.TicketNumber = ticketNo;
END //

-- the ticket in force now (not declined, canceled or completed) for the key user with the phone at
-- the site, at the asset type named (its name or short name; any when none is named); the columns
-- of usp_GetTicketInfoByNumber
CREATE OR REPLACE PROCEDURE usp_GetTicketInfoByTicketSMS(IN mobileNumber NVARCHAR(50), IN siteId NVARCHAR(50), IN assetTypeName NVARCHAR(100))
BEGIN
    DECLARE ticketNo NVARCHAR(50) DEFAULT (SELECT t.TicketNumber FROM DormeniaX_Tickets t JOIN lockgroups g ON g.id = t.LockGroupId
        WHERE t.KeyUserId = ufn_KeyUserByMobile(mobileNumber) AND g.siteId = siteId AND t.StatusId NOT IN (8, 9, 11)
          AND NOW() BETWEEN t.StartTime AND t.EndTime
          AND (IFNULL(assetTypeName, '') = '' OR EXISTS (SELECT 1 FROM DormeniaX_TicketAssetTypes ta JOIN assettypes a ON a.ID = ta.AssetTypeId
                 WHERE ta.TicketId = t.ID AND (a.TypeName = assetTypeName OR a.ShortName = assetTypeName)))
        ORDER BY t.StartTime DESC, t.ID DESC LIMIT 1);
    CALL usp_GetTicketInfoByNumber(IFNULL(ticketNo, ''));
END //

-- the site's CGS+ locks as 004's code engine reads them (CgsCodeMgr.ReadLocks), front gate first
CREATE OR REPLACE PROCEDURE usp_GetSiteLocks(IN lockGroupId INT, IN keyId INT, IN ticketId INT)
BEGIN
    SELECT l.id AS lockId, l.lockGroupId, l.lockNumber, a.TypeName AS assetTypeName, a.ShortName AS assetTypeShortName,
           l.systemName, l.systemCode
    FROM locks l JOIN assettypes a ON a.ID = l.assetTypeId
    WHERE l.lockGroupId = lockGroupId AND IFNULL(l.statusId, 2) <> 3
      AND (keyId IS NULL OR EXISTS (SELECT 1 FROM keyassettypes ka WHERE ka.KeyId = keyId AND ka.AssetTypeId = a.ID))
      AND (ticketId IS NULL OR a.ParentId = 0
           OR EXISTS (SELECT 1 FROM DormeniaX_TicketAssetTypes ta WHERE ta.TicketId = ticketId AND ta.AssetTypeId = a.ID))
    ORDER BY a.ParentId <> 0, l.id;
END //

-- GetSitePlusLocksByAssets: at the next site, the locks of the asset types the key opens
CREATE OR REPLACE PROCEDURE usp_GetSiteLocksByAssets(IN keyId INT, IN lockGroupId INT)
BEGIN
    CALL usp_GetSiteLocks(lockGroupId, IFNULL(keyId, 0), NULL);
END //

-- GetSitePlusLocksByTicketAssets: the locks of the ticket's site at its asset types, and the front
-- gate
CREATE OR REPLACE PROCEDURE usp_GetSiteLocksByTicketAssets(IN ticketNumber NVARCHAR(50))
BEGIN
    DECLARE ticketId INT;
    DECLARE siteGroupId INT;
    SELECT t.ID, t.LockGroupId INTO ticketId, siteGroupId FROM DormeniaX_Tickets t WHERE t.TicketNumber = ticketNumber
    ORDER BY t.ID DESC LIMIT 1;
    CALL usp_GetSiteLocks(IFNULL(siteGroupId, 0), NULL, IFNULL(ticketId, 0));
END //

-- the phone's app and its key -------------------------------------------------------------------
-- A phone is its key user's (KeyUsers.IMEI); its key the one its app was registered with
-- (DormeniaX_AppUsers.KeyId), else the user's newest. Answers are EnumRequestResult values (1
-- RequestSuccess, 100 IncorrectPin, 101 IncorrectIMEI, 103 BlacklistedKey, 104 DeletedKey, 105
-- IntializeFailedKey, 150 NoKeyIssuedForUser, ...) with the text Messages.en-US.txt gives them.

CREATE OR REPLACE FUNCTION ufn_DataMessage(code INT) RETURNS NVARCHAR(200) DETERMINISTIC
    RETURN CASE code
        WHEN 1 THEN 'Done.'
        WHEN 100 THEN 'The PIN is not correct.'
        WHEN 101 THEN 'This phone is not registered for the key.'
        WHEN 103 THEN 'Your key is blacklisted.'
        WHEN 104 THEN 'Your key has been deleted.'
        WHEN 105 THEN 'Your key has not been initialized.'
        WHEN 116 THEN 'The site does not exist.'
        WHEN 128 THEN 'The lock has been deleted.'
        WHEN 133 THEN 'The asset type was not found.'
        WHEN 150 THEN 'No key is issued to you.'
        ELSE '' END //

-- the active key user whose phone this is
CREATE OR REPLACE FUNCTION ufn_DataImeiUser(imei NVARCHAR(50)) RETURNS INT READS SQL DATA
    RETURN (SELECT MAX(u.ID) FROM KeyUsers u WHERE u.IMEI = imei AND IFNULL(imei, '') <> '' AND u.StatusID = 2) //

-- the key of the user's app, else the user's newest
CREATE OR REPLACE FUNCTION ufn_DataUserKey(userId INT) RETURNS INT READS SQL DATA
    RETURN IFNULL((SELECT a.KeyId FROM DormeniaX_AppUsers a JOIN Keyuser_Keys kk ON kk.KeyId = a.KeyId AND kk.KeyUserId = a.KeyUserId
                   WHERE a.KeyUserId = userId),
                  (SELECT MAX(kk.KeyId) FROM Keyuser_Keys kk WHERE kk.KeyUserId = userId)) //

-- 1 when the key may be used with this PIN (a key without one takes 0000, as usp_Cgs2CheckUserPin),
-- else what stops it
CREATE OR REPLACE FUNCTION ufn_DataKeyCheck(keyId INT, pin NVARCHAR(100)) RETURNS INT READS SQL DATA
    RETURN IFNULL((SELECT CASE WHEN EXISTS (SELECT 1 FROM blacklistedKeys b WHERE b.keyid = k.id) THEN 103
                               WHEN k.StatusID = 3 THEN 104 WHEN k.StatusID <> 2 THEN 105
                               WHEN IFNULL(k.PIN, '0000') <> IFNULL(pin, '') THEN 100 ELSE 1 END
                   FROM `keys` k WHERE k.id = keyId), 150) //

-- the phone's check: 1, 101 (no user has the phone) or the key's
CREATE OR REPLACE FUNCTION ufn_DataPhoneCheck(imei NVARCHAR(50), pin NVARCHAR(100)) RETURNS INT READS SQL DATA
    RETURN IF(ufn_DataImeiUser(imei) IS NULL, 101, ufn_DataKeyCheck(ufn_DataUserKey(ufn_DataImeiUser(imei)), pin)) //

-- 1 when the phone is within 50 metres plus its accuracy (at least 100) of the site, as 005's
-- CheckRadianceAccuracy allows; a site without a position is anywhere
CREATE OR REPLACE FUNCTION ufn_DataNearSite(groupId INT, lng DOUBLE, lat DOUBLE, accuracy DOUBLE) RETURNS BOOLEAN READS SQL DATA
    RETURN IFNULL((SELECT 6366197.7 * 2 * ASIN(SQRT(POW(SIN(RADIANS(lat - CAST(g.latitude AS DOUBLE)) / 2), 2) +
                   COS(RADIANS(CAST(g.latitude AS DOUBLE))) * COS(RADIANS(lat)) * POW(SIN(RADIANS(lng - CAST(g.longitude AS DOUBLE)) / 2), 2)))
                   <= 50 + GREATEST(IFNULL(accuracy, 0), 100)
                   FROM lockgroups g WHERE g.id = groupId AND IFNULL(g.latitude, '') <> '' AND IFNULL(g.longitude, '') <> ''), TRUE) //

-- RegisterMobile: the phone registers with the key of this serial number and its PIN, as
-- usp_RegisterUserMobileAndKey (104_cyvanex_app.sql) does for TelecomMgr: ReturnCode as
-- EnumRegisterResult (1 RegisterSuccess, 107 Registered already, 108 WrongKeySerial, 103, 104, 101
-- WrongIMEI: not the holder's phone, 105 BlankKey, 100 IncorrectPin), with the key's system name
CREATE OR REPLACE PROCEDURE DormeniaX_CgsRegisterUserMobileDevice(IN KeySerialNumber NVARCHAR(50), IN IMEI NVARCHAR(50), IN PinCode NVARCHAR(100))
BEGIN
    DECLARE keyId INT DEFAULT (SELECT k.id FROM `keys` k WHERE k.serialNumber = KeySerialNumber ORDER BY k.StatusID = 3, k.id DESC LIMIT 1);
    DECLARE holder INT DEFAULT (SELECT kk.KeyUserId FROM Keyuser_Keys kk JOIN KeyUsers u ON u.ID = kk.KeyUserId
                                WHERE kk.KeyId = keyId AND u.StatusID = 2);
    DECLARE rc INT DEFAULT ufn_DataKeyCheck(keyId, PinCode);
    SET rc = CASE WHEN keyId IS NULL THEN 108 WHEN rc IN (103, 104) THEN rc
                  WHEN holder IS NULL OR IFNULL(IMEI, '') = '' OR (SELECT IFNULL(u.IMEI, '') NOT IN ('', IMEI) FROM KeyUsers u WHERE u.ID = holder)
                       OR EXISTS (SELECT 1 FROM KeyUsers o WHERE o.IMEI = IMEI AND o.ID <> holder AND o.StatusID = 2) THEN 101
                  WHEN rc <> 1 THEN rc
                  WHEN EXISTS (SELECT 1 FROM DormeniaX_AppUsers a WHERE a.KeyUserId = holder AND a.KeyId = keyId) THEN 107
                  ELSE 1 END;
    IF rc = 1 THEN
        UPDATE KeyUsers u SET u.IMEI = IMEI WHERE u.ID = holder;
        INSERT INTO DormeniaX_AppUsers (KeyUserId, KeyId) VALUES (holder, keyId) ON DUPLICATE KEY UPDATE KeyId = keyId, RegisteredTime = NOW();
    END IF;
    SELECT rc AS ReturnCode, IF(rc IN (1, 107), k.id, NULL) AS KeyId, IF(rc IN (1, 107), k.systemName, NULL) AS KeySysName
    FROM (SELECT 1) one LEFT JOIN `keys` k ON k.id = keyId;
END //

-- RequestCGSCode by the app: the phone's key (a CGS key, its PIN), when the phone is at one of the
-- sites the key has rights at (no position, 0/0, is not checked): ResultCode 1 and the key's system
-- name and code with the code's window (it ends at the next five-minute mark, as
-- usp_Cgs2GetUserKeyByMobile's); else ResultCode the refusal (101, 150, 103, 104, 105, 110
-- IncorrectKeyType, 100, 107 IncorrectLocation) and no row
CREATE OR REPLACE PROCEDURE DormeniaX_GetMobileCgsCode(IN PIN NVARCHAR(100), IN IMEI NVARCHAR(50), IN Longitude DOUBLE, IN Latitude DOUBLE,
    IN Accuracy DOUBLE, OUT ResultCode INT)
BEGIN
    DECLARE keyId INT DEFAULT ufn_DataUserKey(ufn_DataImeiUser(IMEI));
    DECLARE mnt INT DEFAULT MINUTE(NOW()) % 10;
    SET ResultCode = ufn_DataPhoneCheck(IMEI, PIN);
    IF ResultCode = 1 AND (SELECT IFNULL(k.firmwareVersion, '') NOT LIKE 'CG%' FROM `keys` k WHERE k.id = keyId) THEN
        SET ResultCode = 110;
    END IF;
    IF ResultCode = 1 AND NOT (IFNULL(Longitude, 0) = 0 AND IFNULL(Latitude, 0) = 0)
       AND NOT EXISTS (SELECT 1 FROM accessrights r LEFT JOIN locks l ON l.id = r.lockId
                       WHERE r.keyId = keyId AND r.statusId = 1
                         AND ufn_DataNearSite(IF(r.lockId <> 0, l.lockGroupId, r.lockGroupId), Longitude, Latitude, Accuracy)) THEN
        SET ResultCode = 107;
    END IF;
    IF ResultCode = 1 THEN
        SET mnt = IF(mnt < 5, 5 - mnt, 10 - mnt);
        SELECT k.id, NOW() AS serverTime, CAST(DATE_FORMAT(NOW(), '%Y-%m-%d %H:%i:00') AS DATETIME) + INTERVAL mnt MINUTE AS endTime,
               k.systemName AS keyId, k.systemCode AS keyPassword, k.firmwareVersion AS keyFirm
        FROM `keys` k WHERE k.id = keyId;
    END IF;
END //

-- GetCGSPlusKeyIdByImei: the CGS key of the phone's user, an initialized one first, then the newest
CREATE OR REPLACE PROCEDURE usp_GetCGSPlusKeyIdByImei(IN imei NVARCHAR(50))
BEGIN
    SELECT k.id AS KeyId FROM KeyUsers u JOIN Keyuser_Keys kk ON kk.KeyUserId = u.ID JOIN `keys` k ON k.id = kk.KeyId
    WHERE u.ID = ufn_DataImeiUser(imei) AND k.firmwareVersion LIKE 'CG%'
    ORDER BY k.StatusID = 2 DESC, k.id DESC LIMIT 1;
END //

-- a code request of the app (WriteRequestCGSLog), logged for the phone's key (0: none)
CREATE OR REPLACE PROCEDURE usp_WriteAppRequestCGSCodeLog(IN IMEI NVARCHAR(50), IN CodeType INT, IN ErrorIndex INT, IN CGSCode NVARCHAR(2000))
BEGIN
    INSERT INTO cgscoderequestlogs (KeyId, CodeType, CgsCode, ServiceType, ErrorIndex, MobileNumber)
    VALUES (IFNULL(ufn_DataUserKey(ufn_DataImeiUser(IMEI)), 0), CodeType, CGSCode, 3, ErrorIndex, IMEI);
END //

-- the same with the operation (CI, CO, O, C), the service and the phone's position
-- (WriteRequestCGSLogCheckIn), at the site the phone last asked for
CREATE OR REPLACE PROCEDURE usp_WriteAppRequestCGSCodeLogCheckIn(IN IMEI NVARCHAR(50), IN CodeType INT, IN ErrorIndex INT,
    IN CGSCode NVARCHAR(2000), IN OperationType VARCHAR(10), IN ServiceType NVARCHAR(10), IN `long` DOUBLE, IN lat DOUBLE)
BEGIN
    INSERT INTO cgscoderequestlogs (KeyId, LockGroupId, OperationType, CodeType, CgsCode, ServiceType, ErrorIndex, MobileNumber,
                                    Longitude, Latitude)
    VALUES (IFNULL(ufn_DataUserKey(ufn_DataImeiUser(IMEI)), 0),
            (SELECT c.LockGroupId FROM cgscoderequestlogs c WHERE c.MobileNumber = IMEI AND c.LockGroupId > 0 ORDER BY c.LogId DESC LIMIT 1),
            UPPER(TRIM(OperationType)), CodeType, CGSCode, CAST(NULLIF(ServiceType, '') AS INT), ErrorIndex, IMEI, `long`, lat);
END //

-- AppInformation: the app on a registered phone (its user's key keyid and PIN) says what it is
-- and where its push notifications go (devicetoken: its RegisterId); 1, or the check's code
CREATE OR REPLACE PROCEDURE DormeniaX_CgsAppInformation(IN app NVARCHAR(100), IN build NVARCHAR(50), IN brand NVARCHAR(100),
    IN platform NVARCHAR(50), IN platformv NVARCHAR(50), IN serverid NVARCHAR(100), IN imei NVARCHAR(50), IN keyid NVARCHAR(50),
    IN pin NVARCHAR(100), IN cloud NVARCHAR(100), IN cloudid NVARCHAR(100), IN devicetoken NVARCHAR(500))
BEGIN
    DECLARE userId INT DEFAULT ufn_DataImeiUser(imei);
    DECLARE rc INT DEFAULT IF(userId IS NULL, 101, IF(IFNULL(keyid, '') = '', ufn_DataKeyCheck(ufn_DataUserKey(userId), pin),
        IF(EXISTS (SELECT 1 FROM Keyuser_Keys kk WHERE kk.KeyUserId = userId AND kk.KeyId = keyid), ufn_DataKeyCheck(keyid, pin), 101)));
    IF rc = 1 THEN
        INSERT INTO DormeniaX_AppInformation (IMEI, KeyUserId, App, Build, Brand, Platform, PlatformVersion, ServerId, KeyId, Cloud, CloudId, DeviceToken)
        VALUES (imei, userId, app, build, brand, platform, platformv, serverid, keyid, cloud, cloudid, devicetoken)
        ON DUPLICATE KEY UPDATE KeyUserId = userId, App = app, Build = build, Brand = brand, Platform = platform, PlatformVersion = platformv,
            ServerId = serverid, KeyId = keyid, Cloud = cloud, CloudId = cloudid, DeviceToken = devicetoken, UpdatedTime = NOW();
        INSERT INTO DormeniaX_AppUsers (KeyUserId, RegisterId) VALUES (userId, devicetoken) ON DUPLICATE KEY UPDATE RegisterId = devicetoken;
    END IF;
    SELECT rc AS Result;
END //

-- the users whose app may work (an active user, a registered phone, enabled by the manager), with
-- what their app said of itself: those to tell of a service update
CREATE OR REPLACE PROCEDURE DormeniaX_GetActiveUserListServiceUpdation()
BEGIN
    SELECT u.ID AS KeyUserId, CONCAT_WS(' ', u.fnameLang1, u.lnameLang1) AS FullName, u.IMEI, a.RegisterId AS DeviceToken,
           i.App, i.Build, i.Platform, i.PlatformVersion, i.ServerId
    FROM DormeniaX_AppUsers a JOIN KeyUsers u ON u.ID = a.KeyUserId LEFT JOIN DormeniaX_AppInformation i ON i.IMEI = u.IMEI
    WHERE u.StatusID = 2 AND IFNULL(u.IMEI, '') <> '' AND a.IsAppUserEnabled = 1
    ORDER BY u.ID;
END //

-- ValidateOTP: the last password sent to the phone's user at this address, within 15 minutes and
-- not used yet, is the one given: Result 1 (it is used now), else 0
CREATE OR REPLACE PROCEDURE iams_validatemobileappotp(IN IMEI NVARCHAR(50), IN emailid NVARCHAR(100), IN otp NVARCHAR(20))
BEGIN
    DECLARE otpId INT DEFAULT (SELECT MAX(o.ID) FROM iams_MobileAppOtps o WHERE o.IMEI = IMEI AND o.EmailId = emailid);
    DECLARE rc INT DEFAULT IFNULL((SELECT o.Otp = otp AND o.ValidatedTime IS NULL AND o.CreatedTime >= NOW() - INTERVAL 15 MINUTE
                                   FROM iams_MobileAppOtps o WHERE o.ID = otpId), 0);
    IF rc = 1 THEN
        UPDATE iams_MobileAppOtps o SET o.ValidatedTime = NOW() WHERE o.ID = otpId;
    END IF;
    SELECT rc AS Result, IF(rc = 1, 'The one-time password is correct.', 'The one-time password is not correct.') AS Description;
END //

-- sites, check-in and check-out -----------------------------------------------------------------
-- A site is open for a key from its site request O that passed (ErrorIndex 1; a site request has no
-- asset type, or a front gate's) until its site request C, as 104_cyvanex.sql reads the requests. A
-- key is checked in at a site from its check-in there (OperationType CI, ErrorIndex 502
-- SuccessfullyCheckedIn or 503 CheckInByOpenedUser) until its check-out (CO, 513
-- CheckOutSuccessful).

-- 1 when the key's last site request at the lock group that passed is an open
CREATE OR REPLACE FUNCTION ufn_DataKeyOpenedSite(keyId INT, groupId INT) RETURNS BOOLEAN READS SQL DATA
    RETURN IFNULL((SELECT c.OperationType = 'O' FROM cgscoderequestlogs c
                   WHERE c.KeyId = keyId AND c.LockGroupId = groupId AND c.ErrorIndex = 1 AND c.OperationType IN ('O', 'C')
                     AND (IFNULL(c.AssetTypeName, '') = '' OR EXISTS (SELECT 1 FROM assettypes t
                          WHERE (t.TypeName = c.AssetTypeName OR t.ShortName = c.AssetTypeName) AND t.ParentId = 0))
                   ORDER BY c.LogId DESC LIMIT 1), FALSE) //

-- the key that has the site open (the last to open it), NULL when none has
CREATE OR REPLACE FUNCTION ufn_DataSiteOpener(groupId INT) RETURNS INT READS SQL DATA
    RETURN (SELECT c.KeyId FROM cgscoderequestlogs c WHERE c.LockGroupId = groupId AND c.ErrorIndex = 1 AND c.OperationType = 'O'
              AND ufn_DataKeyOpenedSite(c.KeyId, groupId) ORDER BY c.LogId DESC LIMIT 1) //

-- the LogId of the key's check-in at the site when it is checked in there, else NULL
CREATE OR REPLACE FUNCTION ufn_DataCheckIn(keyId INT, groupId INT) RETURNS INT READS SQL DATA
    RETURN (SELECT IF(c.OperationType = 'CI', c.LogId, NULL) FROM cgscoderequestlogs c
            WHERE c.KeyId = keyId AND c.LockGroupId = groupId AND c.ErrorIndex IN (502, 503, 513) AND c.OperationType IN ('CI', 'CO')
            ORDER BY c.LogId DESC LIMIT 1) //

-- GetSiteDetailBySiteID: the site (lockgroups.siteId, in use), whether it is open and who opened
-- it, how many are checked in there, and whether the phone's key opened it or is checked in
CREATE OR REPLACE PROCEDURE DormeniaX_GetSiteDetailBySiteId(IN siteId NVARCHAR(50), IN IMEI NVARCHAR(50))
BEGIN
    DECLARE keyId INT DEFAULT ufn_DataUserKey(ufn_DataImeiUser(IMEI));
    SELECT g.id AS LockGroupId, g.siteId AS SiteId, g.name AS SiteName, g.latitude AS Latitude, g.longitude AS Longitude,
           ufn_DataSiteOpener(g.id) IS NOT NULL AS IsOpen, CONCAT_WS(' ', u.fnameLang1, u.lnameLang1) AS OpenedBy,
           (SELECT COUNT(DISTINCT c.KeyId) FROM cgscoderequestlogs c WHERE c.LockGroupId = g.id AND c.OperationType = 'CI'
              AND ufn_DataCheckIn(c.KeyId, g.id) IS NOT NULL) AS CheckedInCount,
           IFNULL(ufn_DataKeyOpenedSite(keyId, g.id), FALSE) AS IsOpenedByMe, ufn_DataCheckIn(keyId, g.id) IS NOT NULL AS IsCheckedIn
    FROM lockgroups g LEFT JOIN Keyuser_Keys kk ON kk.KeyId = ufn_DataSiteOpener(g.id) LEFT JOIN KeyUsers u ON u.ID = kk.KeyUserId
    WHERE g.siteId = siteId AND IFNULL(g.statusId, 2) = 2;
END //

-- CheckInSiteDetails: who is checked in at the site now (IsMe: the phone's user)
CREATE OR REPLACE PROCEDURE DormeniaX_CheckSiteCheckInDetails(IN siteId NVARCHAR(50), IN IMEI NVARCHAR(50))
BEGIN
    DECLARE keyId INT DEFAULT ufn_DataUserKey(ufn_DataImeiUser(IMEI));
    SELECT c.KeyId, u.ID AS KeyUserId, u.fnameLang1 AS FirstName, u.lnameLang1 AS LastName, u.IMEI, c.EventTime AS CheckInTime,
           c.KeyId = IFNULL(keyId, 0) AS IsMe
    FROM lockgroups g JOIN cgscoderequestlogs c ON c.LockGroupId = g.id AND c.LogId = ufn_DataCheckIn(c.KeyId, g.id)
         LEFT JOIN Keyuser_Keys kk ON kk.KeyId = c.KeyId LEFT JOIN KeyUsers u ON u.ID = kk.KeyUserId
    WHERE g.siteId = siteId AND IFNULL(g.statusId, 2) = 2
    ORDER BY c.LogId;
END //

-- a check-out logged for the key at the site
CREATE OR REPLACE PROCEDURE usp_DataLogCheckOut(IN keyId INT, IN groupId INT, IN imei NVARCHAR(50), IN lockId INT)
BEGIN
    INSERT INTO cgscoderequestlogs (KeyId, LockGroupId, LockId, OperationType, ErrorIndex, ServiceType, MobileNumber)
    VALUES (keyId, groupId, lockId, 'CO', 513, 3, imei);
END //

-- AutoCheckOut: a key whose open request at a site was valid has left the sites it was checked in
-- at elsewhere: it is checked out of them
CREATE OR REPLACE PROCEDURE DormeniaX_AutoCheckOutOnValidOpenRequest(IN KeyId INT, IN LockgroupId INT, IN OperationType VARCHAR(10), IN IMEI NVARCHAR(50))
BEGIN
    DECLARE done INT DEFAULT 0;
    DECLARE groupId INT;
    DECLARE others CURSOR FOR SELECT DISTINCT c.LockGroupId FROM cgscoderequestlogs c
        WHERE c.KeyId = KeyId AND c.OperationType = 'CI' AND c.LockGroupId <> LockgroupId AND ufn_DataCheckIn(KeyId, c.LockGroupId) IS NOT NULL;
    DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = 1;
    IF UPPER(TRIM(OperationType)) = 'O' THEN
        OPEN others;
        l: LOOP
            FETCH others INTO groupId;
            IF done THEN LEAVE l; END IF;
            CALL usp_DataLogCheckOut(KeyId, groupId, IMEI, NULL);
        END LOOP;
        CLOSE others;
    END IF;
END //

-- CheckCGSPlusRequestValidBLE's check-in (CI) or check-out (CO) at a BLE lock of the site
-- (LockSerialNumber: its name or number); it checks the key in or out and answers (OUT
-- return_value) with the text's EnumRequestResult: 104 deleted key, 111 inactive user, 103
-- blacklisted, 125 (NotFindAssetLockInSite) no such lock at the site; CI: 501 SiteIsNotOpenTOCheckIn
-- (nobody has it open), 503 CheckInByOpenedUser (the key opened it), 502 SuccessfullyCheckedIn; CO:
-- 512 UserRequestOpenCanRequestClose (the key opened it: it closes it instead), 113 InvalidRequest
-- (not checked in there, or referenceId not its check-in), 511 LastUserCannotCheckOut (nobody else
-- is there), 513 CheckOutSuccessful.
CREATE OR REPLACE PROCEDURE DormeniaX_CheckCheckInRequestValidBLE(IN KeyId INT, IN LockgroupId INT, IN OperationType VARCHAR(10),
    IN IMEI NVARCHAR(50), IN LockSerialNumber NVARCHAR(100), IN referenceId INT, OUT LastRequestSiteID NVARCHAR(50), OUT return_value INT)
BEGIN
    DECLARE op VARCHAR(10) DEFAULT UPPER(TRIM(OperationType));
    DECLARE lockId INT DEFAULT (SELECT MAX(l.id) FROM locks l WHERE l.lockGroupId = LockgroupId AND IFNULL(l.statusId, 2) <> 3
                                  AND (l.name = LockSerialNumber OR l.lockNumber = LockSerialNumber));
    DECLARE checkIn INT DEFAULT ufn_DataCheckIn(KeyId, LockgroupId);
    DECLARE opener INT DEFAULT ufn_DataSiteOpener(LockgroupId);
    SET return_value = CASE
        WHEN IFNULL((SELECT k.StatusID FROM `keys` k WHERE k.id = KeyId), 3) = 3 THEN 104
        WHEN NOT EXISTS (SELECT 1 FROM Keyuser_Keys kk JOIN KeyUsers u ON u.ID = kk.KeyUserId WHERE kk.KeyId = KeyId AND u.StatusID = 2) THEN 111
        WHEN EXISTS (SELECT 1 FROM blacklistedKeys b WHERE b.keyid = KeyId) THEN 103
        WHEN lockId IS NULL THEN 125
        WHEN op = 'CI' THEN IF(opener IS NULL, 501, IF(opener = KeyId, 503, 502))
        WHEN op = 'CO' THEN CASE WHEN opener = KeyId THEN 512
                                 WHEN checkIn IS NULL OR IFNULL(referenceId, 0) NOT IN (0, checkIn) THEN 113
                                 WHEN opener IS NULL AND NOT EXISTS (SELECT 1 FROM cgscoderequestlogs c WHERE c.LockGroupId = LockgroupId
                                      AND c.KeyId <> KeyId AND c.OperationType = 'CI' AND ufn_DataCheckIn(c.KeyId, LockgroupId) IS NOT NULL) THEN 511
                                 ELSE 513 END
        ELSE 113 END;
    IF return_value IN (502, 503) THEN
        INSERT INTO cgscoderequestlogs (KeyId, LockGroupId, LockId, OperationType, ErrorIndex, ServiceType, MobileNumber)
        VALUES (KeyId, LockgroupId, lockId, 'CI', return_value, 3, IMEI);
    ELSEIF return_value = 513 THEN
        CALL usp_DataLogCheckOut(KeyId, LockgroupId, IMEI, lockId);
    END IF;
END //

-- site hand-over and its push notifications -----------------------------------------------------

-- InsertPushNotificationDetails: a push notification sent (to the device PushNotificationTo, of
-- PushNotificationType Android or iOS) with what the service answered, for the site hand-over
-- siteHandOverId (0: none); its ID comes back
CREATE OR REPLACE PROCEDURE DormeniaX_InsertPushNotificationDetails(IN siteHandOverId INT, IN pushNotificationType NVARCHAR(20),
    IN pushNotificationMessageCode NVARCHAR(2000), IN pushNotificationTo NVARCHAR(500), IN pushNotificationResponse NVARCHAR(2000))
BEGIN
    INSERT INTO DormeniaX_PushNotifications (KeyUserId, PushNotificationType, PushNotificationTo, PushNotificationMessageCode,
                                             PushNotificationResponse, SiteHandOverId, Status, SentTime)
    VALUES ((SELECT MAX(a.KeyUserId) FROM DormeniaX_AppUsers a WHERE a.RegisterId = pushNotificationTo), pushNotificationType,
            pushNotificationTo, pushNotificationMessageCode, pushNotificationResponse, IFNULL(siteHandOverId, 0), 'Sent', NOW());
    SELECT LAST_INSERT_ID() AS ID;
END //

-- SitehandOverUpdate: the holder of the key with this serial number answers the oldest hand-over
-- waiting for it: acceptFlg Y (also 1, A, Yes, Accept) accepts, and the site is then open for the
-- receiver's key, no longer for the giver's (their site requests logged, ErrorIndex 1, as done);
-- anything else declines. The hand-over's new status comes back (empty when none waits).
CREATE OR REPLACE PROCEDURE DormeniaX_UpdateSiteHandOverInfo(IN keySerialNumber NVARCHAR(50), IN acceptFlg NVARCHAR(20))
BEGIN
    DECLARE handOverId INT DEFAULT (SELECT MIN(h.ID) FROM DormeniaX_SiteHandOver h JOIN `keys` k ON k.id = h.ToKeyId
                                    WHERE k.serialNumber = keySerialNumber AND h.Status = 'Pending');
    DECLARE answer NVARCHAR(20) DEFAULT IF(UPPER(TRIM(acceptFlg)) IN ('Y', '1', 'A', 'YES', 'ACCEPT', 'ACCEPTED'), 'Accepted', 'Declined');
    IF handOverId IS NOT NULL THEN
        UPDATE DormeniaX_SiteHandOver h SET h.Status = answer, h.ResponseTime = NOW() WHERE h.ID = handOverId;
        IF answer = 'Accepted' THEN
            INSERT INTO cgscoderequestlogs (KeyId, LockGroupId, OperationType, Description, ErrorIndex, ServiceType)
            SELECT h.FromKeyId, h.LockGroupId, 'C', 'CLOSED', 1, 3 FROM DormeniaX_SiteHandOver h WHERE h.ID = handOverId
            UNION ALL
            SELECT h.ToKeyId, h.LockGroupId, 'O', 'OPENED', 1, 3 FROM DormeniaX_SiteHandOver h WHERE h.ID = handOverId;
        END IF;
    END IF;
    SELECT IF(handOverId IS NULL, '', answer) AS Status;
END //

-- AcknowledgeSiteHandOver: the hand-overs answered or canceled that the giver has not been told
-- of, with the giver's device and the receiver's name; they count as told now
CREATE OR REPLACE PROCEDURE DormeniaX_AcknowledgeSiteHandOver()
BEGIN
    DROP TEMPORARY TABLE IF EXISTS tmp_handovers;
    CREATE TEMPORARY TABLE tmp_handovers AS
        SELECT h.ID AS SiteHandOverId, g.siteId AS SiteId, g.name AS SiteName, h.Status, h.FromKeyId,
               CONCAT_WS(' ', fu.fnameLang1, fu.lnameLang1) AS FromUserName, a.RegisterId AS FromDeviceToken, h.ToKeyId,
               CONCAT_WS(' ', tu.fnameLang1, tu.lnameLang1) AS ToUserName, h.ResponseTime
        FROM DormeniaX_SiteHandOver h LEFT JOIN lockgroups g ON g.id = h.LockGroupId
             LEFT JOIN Keyuser_Keys fk ON fk.KeyId = h.FromKeyId LEFT JOIN KeyUsers fu ON fu.ID = fk.KeyUserId
             LEFT JOIN DormeniaX_AppUsers a ON a.KeyUserId = fu.ID
             LEFT JOIN Keyuser_Keys tk ON tk.KeyId = h.ToKeyId LEFT JOIN KeyUsers tu ON tu.ID = tk.KeyUserId
        WHERE h.Status <> 'Pending' AND h.AcknowledgedTime IS NULL;
    UPDATE DormeniaX_SiteHandOver h JOIN tmp_handovers t ON t.SiteHandOverId = h.ID SET h.AcknowledgedTime = NOW();
    SELECT * FROM tmp_handovers ORDER BY SiteHandOverId;
    DROP TEMPORARY TABLE tmp_handovers;
END //

-- AutoCancelPushNotification: hand-overs nobody answered within pushNotificationElapsedTime minutes
-- are canceled, with their push notifications; how many
CREATE OR REPLACE PROCEDURE DormeniaX_AutoCancelPushNotification(IN pushNotificationElapsedTime INT)
BEGIN
    DECLARE canceled INT;
    UPDATE DormeniaX_SiteHandOver h SET h.Status = 'Canceled', h.ResponseTime = NOW()
    WHERE h.Status = 'Pending' AND h.RequestTime < NOW() - INTERVAL pushNotificationElapsedTime MINUTE;
    SET canceled = ROW_COUNT();
    UPDATE DormeniaX_PushNotifications n JOIN DormeniaX_SiteHandOver h ON h.ID = n.SiteHandOverId
    SET n.Status = 'Canceled'
    WHERE h.Status = 'Canceled' AND n.Status <> 'Canceled';
    SELECT canceled AS Canceled;
END //

-- manager authorization of the app's code requests ----------------------------------------------

-- GetCodeAuthorizationManagerInfo: the phone's user asks the manager (the key user with the user's
-- MgrPhone) to authorize a code for the BLE lock LockId (its name or number), or,
-- without one, an unblock code: the request waits (codeapprovalmessages, Pending) and comes back
-- with what the manager's phone is told. Result 1, 101 an unknown phone, 128 no such lock.
CREATE OR REPLACE PROCEDURE DormeniaX_CodeAuthorizationManagerInfo(IN IMEI NVARCHAR(50), IN LockId NVARCHAR(100))
BEGIN
    DECLARE userId INT DEFAULT ufn_DataImeiUser(IMEI);
    DECLARE lid INT DEFAULT (SELECT MAX(l.id) FROM locks l WHERE IFNULL(l.statusId, 2) <> 3 AND (l.name = LockId OR l.lockNumber = LockId));
    DECLARE rc INT DEFAULT IF(userId IS NULL, 101, IF(IFNULL(LockId, '') <> '' AND lid IS NULL, 128, 1));
    DECLARE authId INT;
    IF rc = 1 THEN
        INSERT INTO codeapprovalmessages (KeyUser, KeyId, SiteId, AssetName, OprType, UserPhone, MgrPhone, ServiceType, AsstIds)
        SELECT CONCAT_WS(' ', u.fnameLang1, u.lnameLang1), IFNULL(ufn_DataUserKey(u.ID), 0), g.siteId, t.TypeName,
               IF(lid IS NULL, 'U', 'O'), CONCAT(IFNULL(u.AreaCode, ''), IFNULL(u.Telephone, '')), u.MgrPhone, '3', lid
        FROM KeyUsers u LEFT JOIN locks l ON l.id = lid LEFT JOIN lockgroups g ON g.id = l.lockGroupId LEFT JOIN assettypes t ON t.ID = l.assetTypeId
        WHERE u.ID = userId;
        SET authId = LAST_INSERT_ID();
    END IF;
    SELECT rc AS Result, IF(rc = 1, '', ufn_DataMessage(rc)) AS Description, authId AS AuthId, m.KeyUser AS UserName,
           m.UserPhone, m.SiteId, m.AssetName, m.OprType, u.MgrName, m.MgrPhone, mg.ID AS MgrUserId, mg.IMEI AS MgrIMEI,
           a.RegisterId AS MgrDeviceToken
    FROM (SELECT 1) one LEFT JOIN codeapprovalmessages m ON m.ID = authId LEFT JOIN KeyUsers u ON u.ID = userId
         LEFT JOIN KeyUsers mg ON mg.ID = ufn_KeyUserByMobile(u.MgrPhone)
         LEFT JOIN DormeniaX_AppUsers a ON a.KeyUserId = mg.ID;
END //

-- UpdateCodeAuthManagerRes: the manager answers the request authId: acceptFlg Y (also 1, A, Yes,
-- Accept) approves, anything else rejects, while it waits; the request's status comes back (empty
-- for no such request)
CREATE OR REPLACE PROCEDURE DormeniaX_CodeAuthorizationManagerResponse(IN authId INT, IN acceptFlg NVARCHAR(20))
BEGIN
    UPDATE codeapprovalmessages m SET m.MgrResponse = acceptFlg, m.ResponseTime = NOW(),
        m.Status = IF(UPPER(TRIM(acceptFlg)) IN ('Y', '1', 'A', 'YES', 'ACCEPT', 'ACCEPTED', 'APPROVED'), 'Approved', 'Rejected')
    WHERE m.ID = authId AND m.Status = 'Pending';
    SELECT m.Status FROM codeapprovalmessages m WHERE m.ID = authId;
END //

-- UpdateManagerNotRespondCodeRequest: the requests of the service type a manager left waiting 10
-- minutes get no answer (NoResponse), which usp_GetMgrResp then hands on; how many
CREATE OR REPLACE PROCEDURE DormeniaX_UpdateManagerNotRespondCodeRequest(IN serviceType NVARCHAR(10))
BEGIN
    UPDATE codeapprovalmessages m SET m.Status = 'NoResponse', m.ResponseTime = NOW()
    WHERE m.ServiceType = serviceType AND m.Status = 'Pending' AND m.RequestTime < NOW() - INTERVAL 10 MINUTE;
    SELECT ROW_COUNT() AS Updated;
END //

-- BLE locks of the SME app ----------------------------------------------------------------------

-- BLELockKeysINSUPDLoad (obj.LockGroupID as SiteId, obj.WayPointId as WayPointName): the phone's
-- user (PinCode: the PIN of the user's key) with Mode 1 loads the keys of the site's locks the key
-- may open now (of LockId, of AssetTypeName when given), to keep on the phone; with Mode 2 reports
-- what it did at LockId (operation O or C: the request is logged as done, OPENED or CLOSED, with the
-- ticket TicketId and the phone's position; Power is the lock's battery). First table: Result (1,
-- the check's code, 128 no such lock at the site, 99 WrongRequestFormat another Mode) and
-- Description; Mode 1 adds the locks.
CREATE OR REPLACE PROCEDURE DormeniaX_BLELockKeysINSUPDLoad(IN IMEI NVARCHAR(50), IN SiteId INT, IN operation NVARCHAR(10), IN LockId INT,
    IN AssetTypeName NVARCHAR(100), IN PinCode NVARCHAR(100), IN Latitude NVARCHAR(30), IN Longitude NVARCHAR(30), IN emailid NVARCHAR(100),
    IN Mode INT, IN TicketId INT, IN Power NVARCHAR(20), IN WayPointName INT)
BEGIN
    DECLARE keyId INT DEFAULT ufn_DataUserKey(ufn_DataImeiUser(IMEI));
    DECLARE rc INT DEFAULT ufn_DataPhoneCheck(IMEI, PinCode);
    IF rc = 1 AND Mode = 2 AND NOT EXISTS (SELECT 1 FROM locks l WHERE l.id = LockId AND l.lockGroupId = SiteId AND IFNULL(l.statusId, 2) <> 3) THEN
        SET rc = 128;
    ELSEIF rc = 1 AND Mode NOT IN (1, 2) THEN
        SET rc = 99;
    END IF;
    IF rc = 1 AND Mode = 2 THEN
        INSERT INTO cgscoderequestlogs (KeyId, LockGroupId, LockId, LockIds, OperationType, Description, ErrorIndex, ServiceType, MobileNumber,
                                        AssetTypeName, TicketNumber, Longitude, Latitude)
        SELECT keyId, SiteId, LockId, LockId, UPPER(TRIM(operation)), IF(UPPER(TRIM(operation)) = 'C', 'CLOSED', 'OPENED'), 1, 3, IMEI,
               IFNULL(NULLIF(AssetTypeName, ''), t.TypeName), (SELECT tk.TicketNumber FROM DormeniaX_Tickets tk WHERE tk.ID = TicketId),
               CAST(NULLIF(Longitude, '') AS DOUBLE), CAST(NULLIF(Latitude, '') AS DOUBLE)
        FROM locks l LEFT JOIN assettypes t ON t.ID = l.assetTypeId WHERE l.id = LockId;
        UPDATE locks l SET l.powerStatus = Power, l.powerTime = NOW() WHERE l.id = LockId AND IFNULL(Power, '') <> '';
    END IF;
    SELECT rc AS Result, ufn_DataMessage(rc) AS Description;
    IF rc = 1 AND Mode = 1 THEN
        SELECT DISTINCT l.id AS LockId, l.name AS LockName, l.lockNumber AS LockNumber, l.lockGroupId AS SiteId, t.TypeName AS AssetTypeName,
               l.systemName AS SystemName, l.systemCode AS SystemCode
        FROM accessrights r JOIN locks l ON (r.lockId <> 0 AND l.id = r.lockId) OR (r.lockId = 0 AND l.lockGroupId = r.lockGroupId)
             LEFT JOIN assettypes t ON t.ID = l.assetTypeId
        WHERE r.keyId = keyId AND r.statusId = 1 AND NOW() >= r.startDateTime AND (r.endDateTime IS NULL OR NOW() <= r.endDateTime)
          AND l.lockGroupId = SiteId AND IFNULL(l.statusId, 2) <> 3 AND (IFNULL(LockId, 0) = 0 OR l.id = LockId)
          AND (IFNULL(AssetTypeName, '') = '' OR t.TypeName = AssetTypeName OR t.ShortName = AssetTypeName)
        ORDER BY l.id;
    END IF;
END //

-- a free lock (at no site, not deleted) with this name or number
CREATE OR REPLACE FUNCTION ufn_DataFreeLock(lockName NVARCHAR(100)) RETURNS INT READS SQL DATA
    RETURN (SELECT MAX(l.id) FROM locks l WHERE IFNULL(l.lockGroupId, 0) = 0 AND IFNULL(l.statusId, 2) <> 3
              AND (l.name = lockName OR l.lockNumber = lockName)) //

-- LockAssigndal: the phone's user (the PIN of the user's key) puts the free lock LockId on the
-- site's asset AssetName; LockUnassigndal takes it off again (it is free). Result 1, the check's
-- code, 116 no such site, 133 no such asset type, 128 no such lock (free, or at that asset).
CREATE OR REPLACE PROCEDURE iams_LockAssign(IN imei NVARCHAR(50), IN siteID NVARCHAR(50), IN AssetName NVARCHAR(100),
    IN LockId NVARCHAR(100), IN pin NVARCHAR(100))
BEGIN
    DECLARE groupId INT DEFAULT (SELECT MAX(g.id) FROM lockgroups g WHERE g.siteId = siteID AND IFNULL(g.statusId, 2) = 2);
    DECLARE typeId INT DEFAULT (SELECT MIN(t.ID) FROM assettypes t WHERE t.TypeName = AssetName OR t.ShortName = AssetName);
    DECLARE lid INT DEFAULT ufn_DataFreeLock(LockId);
    DECLARE rc INT DEFAULT ufn_DataPhoneCheck(imei, pin);
    SET rc = CASE WHEN rc <> 1 THEN rc WHEN groupId IS NULL THEN 116 WHEN typeId IS NULL THEN 133 WHEN lid IS NULL THEN 128 ELSE 1 END;
    IF rc = 1 THEN
        UPDATE locks l SET l.lockGroupId = groupId, l.assetTypeId = typeId WHERE l.id = lid;
    END IF;
    SELECT rc AS Result, ufn_DataMessage(rc) AS Description;
END //

CREATE OR REPLACE PROCEDURE iams_LockUnassign(IN imei NVARCHAR(50), IN siteID NVARCHAR(50), IN AssetName NVARCHAR(100),
    IN LockId NVARCHAR(100), IN pin NVARCHAR(100))
BEGIN
    DECLARE groupId INT DEFAULT (SELECT MAX(g.id) FROM lockgroups g WHERE g.siteId = siteID AND IFNULL(g.statusId, 2) = 2);
    DECLARE lid INT DEFAULT (SELECT MAX(l.id) FROM locks l LEFT JOIN assettypes t ON t.ID = l.assetTypeId
        WHERE l.lockGroupId = groupId AND IFNULL(l.statusId, 2) <> 3 AND (l.name = LockId OR l.lockNumber = LockId)
          AND (IFNULL(AssetName, '') = '' OR t.TypeName = AssetName OR t.ShortName = AssetName));
    DECLARE rc INT DEFAULT ufn_DataPhoneCheck(imei, pin);
    SET rc = CASE WHEN rc <> 1 THEN rc WHEN groupId IS NULL THEN 116 WHEN lid IS NULL THEN 128 ELSE 1 END;
    IF rc = 1 THEN
        UPDATE locks l SET l.lockGroupId = 0, l.assetTypeId = NULL WHERE l.id = lid;
    END IF;
    SELECT rc AS Result, ufn_DataMessage(rc) AS Description;
END //

-- FreeLockList: Result (1, or 101 an unknown phone), then the free locks
CREATE OR REPLACE PROCEDURE iams_FreeLockListByClient(IN imei NVARCHAR(50))
BEGIN
    DECLARE rc INT DEFAULT IF(ufn_DataImeiUser(imei) IS NULL, 101, 1);
    SELECT rc AS Result, ufn_DataMessage(rc) AS Description;
    IF rc = 1 THEN
        SELECT l.id AS LockId, l.name AS LockName, l.lockNumber AS LockNumber, l.powerStatus AS Power
        FROM locks l WHERE IFNULL(l.lockGroupId, 0) = 0 AND IFNULL(l.statusId, 2) <> 3 ORDER BY l.id;
    END IF;
END //

-- WriteLogiAMS: the SME app's request at the site, logged with its error code (EnumRequestResult)
-- for the phone's key; its LogId comes back
CREATE OR REPLACE PROCEDURE iams_WriteLogiAMS(IN imei NVARCHAR(50), IN siteID NVARCHAR(50), IN ErrorCode INT, IN ServiceType INT)
BEGIN
    INSERT INTO cgscoderequestlogs (KeyId, LockGroupId, ErrorIndex, ServiceType, MobileNumber)
    VALUES (IFNULL(ufn_DataUserKey(ufn_DataImeiUser(imei)), 0),
            (SELECT MAX(g.id) FROM lockgroups g WHERE g.siteId = siteID AND IFNULL(g.statusId, 2) = 2), ErrorCode, ServiceType, imei);
    SELECT LAST_INSERT_ID() AS LogId;
END //

-- a key's locks and done requests, guards -------------------------------------------------------

-- the locks a key's rights in force open now (a lock right its lock, a lock group right the
-- group's locks), when the PIN is the key's (a key without one takes 0000, as usp_Cgs2CheckUserPin)
CREATE OR REPLACE PROCEDURE usp_getRelatedLocksOfMobile(IN KeyId INT, IN Pin NVARCHAR(100))
BEGIN
    SELECT DISTINCT l.id AS lockId, l.name AS lockName, l.lockNumber, l.lockGroupId, g.siteId, g.name AS siteName,
           a.TypeName AS assetTypeName, a.ShortName AS assetTypeShortName, l.systemName, l.systemCode
    FROM `keys` k JOIN accessrights r ON r.keyId = k.id
         JOIN locks l ON (r.lockId <> 0 AND l.id = r.lockId) OR (r.lockId = 0 AND l.lockGroupId = r.lockGroupId)
         LEFT JOIN lockgroups g ON g.id = l.lockGroupId LEFT JOIN assettypes a ON a.ID = l.assetTypeId
    WHERE k.id = KeyId AND IFNULL(k.PIN, '0000') = Pin AND r.statusId = 1 AND IFNULL(l.statusId, 2) <> 3
      AND NOW() >= r.startDateTime AND (r.endDateTime IS NULL OR NOW() <= r.endDateTime)
    ORDER BY l.lockGroupId, l.id;
END //

-- RefIds: code requests (their LogId, comma-separated) the locks have done: OPEN becomes OPENED,
-- CLOSE CLOSED
CREATE OR REPLACE PROCEDURE usp_updateRefStatus(IN RefIds VARCHAR(4000))
BEGIN
    UPDATE cgscoderequestlogs c SET c.Description = IF(c.Description = 'OPEN', 'OPENED', 'CLOSED')
    WHERE FIND_IN_SET(c.LogId, REPLACE(RefIds, ' ', '')) > 0 AND c.Description IN ('OPEN', 'CLOSE');
END //

-- IsGuardKey: a guard's key is one that opens the asset type Guard (103_keyusers.sql)
CREATE OR REPLACE FUNCTION ufn_CheckIsGuardUser(keyId INT) RETURNS BOOLEAN READS SQL DATA
    RETURN EXISTS (SELECT 1 FROM keyassettypes ka JOIN assettypes a ON a.ID = ka.AssetTypeId
                   WHERE ka.KeyId = keyId AND a.TypeName = 'Guard') //

-- logs, rights on the key, photos, checklists ---------------------------------------------------

-- the registration of the app on the phone, with the key user whose phone it is
CREATE OR REPLACE PROCEDURE Cgs2AccountUserLog(IN IMEI NVARCHAR(50), IN ErrorIndex INT)
BEGIN
    INSERT INTO cgsappregisterlogs (IMEI, KeyUserId, ErrorIndex)
    VALUES (IMEI, (SELECT MIN(u.ID) FROM KeyUsers u WHERE u.IMEI = IMEI AND u.StatusID = 2), ErrorIndex);
END //

-- rightIds "3-17-42": the rights now on the key (in force) or gone from it (deleted), as the
-- encoder's own procedures mark one right at a time (007_mineria.sql)
CREATE OR REPLACE PROCEDURE usp_ACUpdateSetAccessRights(IN rightIds VARCHAR(4000))
BEGIN
    UPDATE accessrights a SET a.onKey = 1
    WHERE FIND_IN_SET(a.id, REPLACE(rightIds, '-', ',')) > 0 AND a.statusId = 1;
END //

CREATE OR REPLACE PROCEDURE usp_ACUpdateDeleteAccessRights(IN rightIds VARCHAR(4000))
BEGIN
    UPDATE accessrights a SET a.onKey = 1
    WHERE FIND_IN_SET(a.id, REPLACE(rightIds, '-', ',')) > 0 AND a.statusId = 2;
END //

-- the photo of an action is announced before it is taken: its row, whose ID comes back
CREATE OR REPLACE PROCEDURE iAMSSME_PreImageDetailsForMobile(IN userId NVARCHAR(50), IN siteId NVARCHAR(50),
    IN assetId NVARCHAR(50), IN lockId NVARCHAR(50), IN action NVARCHAR(50), IN operation NVARCHAR(50),
    IN captureDateTime NVARCHAR(30), IN referenceId INT, IN refDateTime NVARCHAR(30))
BEGIN
    INSERT INTO iAMSSME_ImageDetails (UserId, SiteId, AssetId, LockId, Action, Operation, CaptureDateTime, ReferenceId, RefDateTime)
    VALUES (userId, siteId, assetId, lockId, action, operation, captureDateTime, IFNULL(referenceId, 0), refDateTime);
    SELECT LAST_INSERT_ID() AS ID;
END //

-- the photo itself, stored on the row announced for the same user, action and capture time (a new
-- row when none was); its ID comes back
CREATE OR REPLACE PROCEDURE iAMSSME_PostImageDetailsForMobile(IN userId NVARCHAR(50), IN siteId NVARCHAR(50),
    IN assetId NVARCHAR(50), IN lockId NVARCHAR(50), IN action NVARCHAR(50), IN operation NVARCHAR(50),
    IN captureDateTime NVARCHAR(30), IN photoString LONGBLOB, IN referenceId INT, IN refDateTime NVARCHAR(30))
BEGIN
    DECLARE imageId INT DEFAULT (SELECT MAX(i.ID) FROM iAMSSME_ImageDetails i
        WHERE i.UserId = userId AND i.Action <=> action AND i.Operation <=> operation
          AND i.CaptureDateTime <=> captureDateTime AND i.ReferenceId = IFNULL(referenceId, 0) AND i.Photo IS NULL);
    IF imageId IS NULL THEN
        INSERT INTO iAMSSME_ImageDetails (UserId, SiteId, AssetId, LockId, Action, Operation, CaptureDateTime, ReferenceId, RefDateTime)
        VALUES (userId, siteId, assetId, lockId, action, operation, captureDateTime, IFNULL(referenceId, 0), refDateTime);
        SET imageId = LAST_INSERT_ID();
    END IF;
    UPDATE iAMSSME_ImageDetails i SET i.Photo = photoString, i.UploadedTime = NOW() WHERE i.ID = imageId;
    SELECT imageId AS ID;
END //

-- Mode 1: the client's checklists, one row per item with the user's answer (NULL: none yet);
-- Mode 2: the user's answer to an item, stored (a second answer replaces the first), then Result 1,
-- or Result 0 when the item is not one of the client's checklist
CREATE OR REPLACE PROCEDURE iAMS_CheckListINSUPDLoad(IN ClientId INT, IN UserId INT, IN IMEI NVARCHAR(50),
    IN ChecklistId INT, IN ChecklistItemId INT, IN Answer NVARCHAR(500), IN Mode INT)
BEGIN
    IF Mode = 2 THEN
        IF EXISTS (SELECT 1 FROM iAMS_ChecklistItems i JOIN iAMS_Checklists c ON c.ID = i.ChecklistId
                   WHERE i.ID = ChecklistItemId AND c.ID = ChecklistId AND c.ClientId = ClientId) THEN
            INSERT INTO iAMS_ChecklistAnswers (ChecklistItemId, UserId, IMEI, Answer) VALUES (ChecklistItemId, UserId, IMEI, Answer)
            ON DUPLICATE KEY UPDATE IMEI = VALUES(IMEI), Answer = VALUES(Answer), AnswerTime = NOW();
            SELECT 1 AS Result, 'Saved' AS Description;
        ELSE
            SELECT 0 AS Result, 'Unknown checklist item' AS Description;
        END IF;
    ELSE
        SELECT c.ID AS ChecklistId, c.ChecklistName, i.ID AS ChecklistItemId, i.ItemText, i.ItemOrder, a.Answer, a.AnswerTime
        FROM iAMS_Checklists c JOIN iAMS_ChecklistItems i ON i.ChecklistId = c.ID
             LEFT JOIN iAMS_ChecklistAnswers a ON a.ChecklistItemId = i.ID AND a.UserId = UserId
        WHERE c.ClientId = ClientId AND (IFNULL(ChecklistId, 0) = 0 OR c.ID = ChecklistId)
        ORDER BY c.ID, i.ItemOrder, i.ID;
    END IF;
END //

DELIMITER ;
