-- 004/005 CyvaNex: the mobile app's registration and tickets (TelecomMgr over TelecomHelper), app
-- users and their keys (CyvaNexManager's IVMS-iAMS region over CgsUserKeyHelper, SMEiAMSHelper and
-- EnterpriseHelper), BLE locks (BleLockHelper, EnterpriseHelper) and the sync with an outside
-- system (the "CGS BH sync" region). Parameter names as the C# sends them; RETURN values are OUT
-- return_value; table columns are always qualified (a parameter of the same name wins).
--
-- A phone is its key user's: KeyUsers.IMEI (103_keyusers.sql), set by the desktop or by the first
-- registration. A key user's key is Keyuser_Keys; the key's serial number, PIN and state are on
-- `keys`: serialNumber and StatusID as 103_userkeys.sql has them, PIN the AES text 004's AesHelper
-- makes of the PIN with the AesKey app setting (Base64), so a PIN is compared as the C# sends it. A
-- key is blacklisted (blocked) while blacklistedKeys holds it. A key user's manager is the key user
-- one of whose phones (AreaCode + Telephone, several separated by ';') is the user's MgrPhone,
-- matched on the last eight characters as 104_cyvanex.sql matches phones.
--
-- The app's answers: Result is an EnumRequestResult value (1 RequestSuccess, 100 IncorrectPin,
-- 101 IncorrectIMEI, 102 PendingToDeleteKey, 103 BlacklistedKey, 104 DeletedKey, 105
-- IntializeFailedKey, 108 IncorrectKeySerialNumber, ...), its text the one 004's
-- Messages.en-US.txt gives that value (ufn_AppMessage). Registration answers EnumRegisterResult,
-- whose codes 100-105 and 108 are the same.

-- the tables of the other groups this file reads (keys, locks, lockgroups, blacklistedKeys, the
-- manager approval messages codeapprovalmessages) are made by the files before it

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

DELIMITER //

-- helpers (103_locks.sql's ufn_XmlRowValue and 104_cyvanex.sql's ufn_CgsPhoneMatches are used too) --

-- 1 when the active key user usr is one the key user mgr manages
CREATE OR REPLACE FUNCTION ufn_AppManages(mgr INT, usr INT) RETURNS BOOLEAN READS SQL DATA
BEGIN
    RETURN EXISTS (SELECT 1 FROM KeyUsers m JOIN KeyUsers u ON u.ID = usr
                   WHERE m.ID = mgr AND u.ID <> m.ID AND u.StatusID = 2
                     AND ufn_CgsPhoneMatches(CONCAT(IFNULL(m.AreaCode, ''), IFNULL(m.Telephone, '')), u.MgrPhone));
END //

-- the text 004's Messages.en-US.txt gives an EnumRequestResult value (the key of its name)
CREATE OR REPLACE FUNCTION ufn_AppMessage(code INT) RETURNS NVARCHAR(200) DETERMINISTIC
BEGIN
    RETURN CASE code
        WHEN 95 THEN 'The PIN is empty.'
        WHEN 100 THEN 'The PIN is not correct.'
        WHEN 101 THEN 'This phone is not registered for the key.'
        WHEN 102 THEN 'Your key is about to be deleted.'
        WHEN 103 THEN 'Your key is blacklisted.'
        WHEN 104 THEN 'Your key has been deleted.'
        WHEN 105 THEN 'Your key has not been initialized.'
        WHEN 108 THEN 'The key serial number is not correct.'
        WHEN 113 THEN 'The request is not valid.'
        WHEN 116 THEN 'The site does not exist.'
        WHEN 128 THEN 'The lock has been deleted.'
        WHEN 150 THEN 'No key is issued to you.'
        ELSE '' END;
END //

-- the system password of the client whose account made the key (systempasswords; client 0 when
-- the account has none)
CREATE OR REPLACE FUNCTION ufn_KeySystemPassword(keyId INT) RETURNS VARBINARY(16) READS SQL DATA
BEGIN
    RETURN (SELECT s.systemPassword FROM systempasswords s
            WHERE s.clientId = IFNULL((SELECT a.clientId FROM `keys` k JOIN accounts a ON a.ID = k.userId WHERE k.id = keyId), 0));
END //

-- The checks every app request on a key goes through. The key user is the active one whose phone
-- is imei; the key the one of serial number keySno, or without one the key registered with the app
-- (else the user's last key). code: 1 when the key is the user's, usable and pin is its PIN; else
-- the EnumRequestResult value of the first check that fails (101 unknown phone, 150 no key, 108
-- unknown serial, 103 blacklisted, 102/104 (being) deleted, 101 another's key, 105 not
-- initialized, 100 wrong PIN, which counts up the app user's UnAuthCount).
CREATE OR REPLACE PROCEDURE usp_AppCheckKey(IN imei NVARCHAR(50), IN keySno NVARCHAR(50), IN pin NVARCHAR(100),
    OUT code INT, OUT userId INT, OUT keyId INT)
chk: BEGIN
    SET userId = (SELECT u.ID FROM KeyUsers u WHERE u.IMEI = imei AND IFNULL(imei, '') <> '' AND u.StatusID = 2
                  ORDER BY u.ID DESC LIMIT 1);
    SET keyId = NULL;
    IF userId IS NULL THEN SET code = 101; LEAVE chk; END IF;
    IF IFNULL(keySno, '') = '' THEN
        SET keyId = IFNULL((SELECT a.KeyId FROM DormeniaX_AppUsers a JOIN Keyuser_Keys kk ON kk.KeyId = a.KeyId AND kk.KeyUserId = a.KeyUserId
                            WHERE a.KeyUserId = userId),
                           (SELECT MAX(kk.KeyId) FROM Keyuser_Keys kk WHERE kk.KeyUserId = userId));
        IF keyId IS NULL THEN SET code = 150; LEAVE chk; END IF;
    ELSE
        SET keyId = (SELECT k.id FROM `keys` k WHERE k.serialNumber = keySno ORDER BY k.StatusID = 3, k.id DESC LIMIT 1);
        IF keyId IS NULL THEN SET code = 108; LEAVE chk; END IF;
    END IF;
    SET code = (SELECT CASE WHEN EXISTS (SELECT 1 FROM blacklistedKeys b WHERE b.keyid = k.id) THEN 103
                            WHEN k.StatusID = 3 THEN IF(k.keyStatus = 'PendingDelete', 102, 104)
                            WHEN NOT EXISTS (SELECT 1 FROM Keyuser_Keys kk WHERE kk.KeyId = k.id AND kk.KeyUserId = userId) THEN 101
                            WHEN k.StatusID <> 2 THEN 105
                            WHEN k.PIN IS NULL OR k.PIN <> IFNULL(pin, '') THEN 100
                            ELSE 1 END
                FROM `keys` k WHERE k.id = keyId);
    IF code = 100 THEN
        UPDATE DormeniaX_AppUsers a SET a.UnAuthCount = a.UnAuthCount + 1 WHERE a.KeyUserId = userId;
    END IF;
END //

-- registration and system data (TelecomMgr) --------------------------------------------------------

-- The phone asks to be registered with the key of serial number KeySerialNumber, with the key's
-- PIN (UserPassword): it must be the holder's phone (or the holder has none yet and no other user
-- has this one). ReturnCode as EnumRegisterResult: 1 RegisterSuccess, 107 Registered (it was
-- already), 108 WrongKeySerial, 103 BlacklistedKey, 102 PendingToDeleteKey, 104 DeletedKey, 101
-- WrongIMEI, 105 BlankKey (not initialized), 100 IncorrectPin; with the key's system name and
-- system password.
CREATE OR REPLACE PROCEDURE usp_RegisterUserMobileAndKey(IN KeySerialNumber NVARCHAR(50), IN IMEI NVARCHAR(50),
    IN UserPassword NVARCHAR(100))
BEGIN
    DECLARE rc INT;
    DECLARE keyId INT DEFAULT (SELECT k.id FROM `keys` k WHERE k.serialNumber = KeySerialNumber
                               ORDER BY k.StatusID = 3, k.id DESC LIMIT 1);
    DECLARE holder INT DEFAULT (SELECT kk.KeyUserId FROM Keyuser_Keys kk JOIN KeyUsers u ON u.ID = kk.KeyUserId
                                WHERE kk.KeyId = keyId AND u.StatusID = 2);
    IF keyId IS NULL THEN
        SET rc = 108;
    ELSE
        SET rc = (SELECT CASE WHEN EXISTS (SELECT 1 FROM blacklistedKeys b WHERE b.keyid = k.id) THEN 103
                              WHEN k.StatusID = 3 THEN IF(k.keyStatus = 'PendingDelete', 102, 104)
                              WHEN holder IS NULL OR IFNULL(IMEI, '') = ''
                                   OR (SELECT IFNULL(u.IMEI, '') NOT IN ('', IMEI) FROM KeyUsers u WHERE u.ID = holder)
                                   OR EXISTS (SELECT 1 FROM KeyUsers o WHERE o.IMEI = IMEI AND o.ID <> holder AND o.StatusID = 2) THEN 101
                              WHEN k.StatusID <> 2 THEN 105
                              WHEN k.PIN IS NULL OR k.PIN <> IFNULL(UserPassword, '') THEN 100
                              WHEN EXISTS (SELECT 1 FROM DormeniaX_AppUsers a WHERE a.KeyUserId = holder AND a.KeyId = k.id) THEN 107
                              ELSE 1 END
                  FROM `keys` k WHERE k.id = keyId);
    END IF;
    IF rc = 1 THEN
        UPDATE KeyUsers u SET u.IMEI = IMEI WHERE u.ID = holder;
        INSERT INTO DormeniaX_AppUsers (KeyUserId, KeyId) VALUES (holder, keyId)
        ON DUPLICATE KEY UPDATE KeyId = keyId, RegisteredTime = NOW();
    ELSEIF rc = 100 THEN
        UPDATE DormeniaX_AppUsers a SET a.UnAuthCount = a.UnAuthCount + 1 WHERE a.KeyUserId = holder;
    END IF;
    SELECT rc AS ReturnCode, k.systemName AS KeySysName, ufn_KeySystemPassword(k.id) AS SystemPassword
    FROM (SELECT 1) one LEFT JOIN `keys` k ON k.id = keyId;
END //

-- The registered phone loads its key's system data, with the key's PIN (UserPassword).
-- ReturnCode 1, or what usp_AppCheckKey found (101 also for a phone not registered).
CREATE OR REPLACE PROCEDURE DormeniaX_LoadSystemInfo(IN IMEI NVARCHAR(50), IN UserPassword NVARCHAR(100))
BEGIN
    DECLARE rc, userId, keyId INT;
    CALL usp_AppCheckKey(IMEI, NULL, UserPassword, rc, userId, keyId);
    IF rc <> 101 AND NOT EXISTS (SELECT 1 FROM DormeniaX_AppUsers a WHERE a.KeyUserId = userId) THEN
        SET rc = 101;
    END IF;
    SELECT rc AS ReturnCode, k.systemName AS KeySysName, k.systemCode AS KeySysCode, NOW() AS ServerTime,
           ufn_KeySystemPassword(k.id) AS SystemPassword
    FROM (SELECT 1) one LEFT JOIN `keys` k ON k.id = keyId;
END //

-- the active user of a registered phone, else NULL
CREATE OR REPLACE FUNCTION ufn_AppUserByImei(imei NVARCHAR(50)) RETURNS INT READS SQL DATA
BEGIN
    RETURN (SELECT u.ID FROM KeyUsers u JOIN DormeniaX_AppUsers a ON a.KeyUserId = u.ID
            WHERE u.IMEI = imei AND u.StatusID = 2 ORDER BY u.ID DESC LIMIT 1);
END //

-- The phone's registration is dropped: return_value 0, or 1 when the phone is not registered.
CREATE OR REPLACE PROCEDURE usp_UnregisterUserKey(IN IMEI NVARCHAR(50), OUT return_value INT)
BEGIN
    DECLARE userId INT DEFAULT ufn_AppUserByImei(IMEI);
    DELETE FROM DormeniaX_AppUsers WHERE DormeniaX_AppUsers.KeyUserId = userId;
    SET return_value = IF(userId IS NULL, 1, 0);
END //

-- The registered phones' uploads: return_value 0, or 1 (the one failure the C# reads) when the phone
-- is not registered, the key user has a photo already, or a message names an unknown ticket.
CREATE OR REPLACE PROCEDURE usp_uploadKeyUserPhoto(IN IMEI NVARCHAR(50), IN image LONGBLOB, OUT return_value INT)
BEGIN
    DECLARE userId INT DEFAULT ufn_AppUserByImei(IMEI);
    IF userId IS NULL OR EXISTS (SELECT 1 FROM KeyUsers u WHERE u.ID = userId AND u.photo IS NOT NULL) THEN
        SET return_value = 1;
    ELSE
        UPDATE KeyUsers u SET u.photo = image WHERE u.ID = userId;
        SET return_value = 0;
    END IF;
END //

-- TicketNo: a ticket's number, or empty for a message on none
CREATE OR REPLACE PROCEDURE usp_InsertInstantMessage(IN TicketNo NVARCHAR(50), IN IMessage NVARCHAR(4000),
    IN SendTime DATETIME, IN IMEI NVARCHAR(50), OUT return_value INT)
BEGIN
    DECLARE userId INT DEFAULT ufn_AppUserByImei(IMEI);
    DECLARE ticketId INT DEFAULT (SELECT MAX(t.ID) FROM DormeniaX_Tickets t WHERE t.TicketNumber = TicketNo);
    IF userId IS NULL OR (IFNULL(TicketNo, '') <> '' AND ticketId IS NULL) THEN
        SET return_value = 1;
    ELSE
        INSERT INTO DormeniaX_InstantMessages (TicketId, KeyUserId, IMEI, Message, SendTime)
        VALUES (ticketId, userId, IMEI, IMessage, SendTime);
        SET return_value = 0;
    END IF;
END //

-- the user by UserId when given, else by the phone
CREATE OR REPLACE PROCEDURE usp_UploadUserProfile(IN UserId INT, IN UserProfile LONGTEXT, IN SendTime DATETIME,
    IN IMEI NVARCHAR(50), OUT return_value INT)
BEGIN
    DECLARE uid INT DEFAULT IFNULL(UserId, ufn_AppUserByImei(IMEI));
    UPDATE DormeniaX_AppUsers a SET a.UserProfile = UserProfile, a.ProfileTime = SendTime WHERE a.KeyUserId = uid;
    SET return_value = IF(ROW_COUNT() > 0 OR EXISTS (SELECT 1 FROM DormeniaX_AppUsers a WHERE a.KeyUserId = uid), 0, 1);
END //

CREATE OR REPLACE PROCEDURE usp_UpdateUserGPSInfo(IN IMEI NVARCHAR(50), IN longtitude DOUBLE, IN latitude DOUBLE,
    OUT return_value INT)
BEGIN
    DECLARE userId INT DEFAULT ufn_AppUserByImei(IMEI);
    UPDATE DormeniaX_AppUsers a SET a.Longitude = longtitude, a.Latitude = latitude, a.GPSTime = NOW()
    WHERE a.KeyUserId = userId;
    SET return_value = IF(userId IS NULL, 1, 0);
END //

-- RegisterId: the app's push registration id (device token)
CREATE OR REPLACE PROCEDURE usp_UpdateAppRegisterInfo(IN IMEI NVARCHAR(50), IN RegisterId NVARCHAR(500), OUT return_value INT)
BEGIN
    DECLARE userId INT DEFAULT ufn_AppUserByImei(IMEI);
    UPDATE DormeniaX_AppUsers a SET a.RegisterId = RegisterId WHERE a.KeyUserId = userId;
    SET return_value = IF(userId IS NULL, 1, 0);
END //

-- tickets (TelecomMgr) ----------------------------------------------------------------------------

-- The Created tickets of registered phones, to be sent to them: the user, the site, its cluster
-- (the site's organization) and region (that organization's parent).
CREATE OR REPLACE PROCEDURE usp_getPendingToSendTickets()
BEGIN
    SELECT t.ID, t.Title, t.MissionDescr, u.ID AS KeyUserID, u.fnameLang1 AS KeyUserFirstName,
           u.lnameLang1 AS KeyUserLastName, u.Telephone AS telephone, u.IMEI,
           (SELECT k.VendorName FROM Keyuser_Keys kk JOIN `keys` k ON k.id = kk.KeyId
            WHERE kk.KeyUserId = u.ID ORDER BY k.id DESC LIMIT 1) AS VendorName,
           g.name AS SiteName, g.latitude AS Latitude, g.longitude AS Longitude,
           r.nameLang1 AS RegionName, c.nameLang1 AS ClusterName, t.StatusId, t.CreatedTime, t.ModifiedTime
    FROM DormeniaX_Tickets t
    JOIN KeyUsers u ON u.ID = t.KeyUserId
    JOIN DormeniaX_AppUsers a ON a.KeyUserId = u.ID
    LEFT JOIN lockgroups g ON g.id = t.LockGroupId
    LEFT JOIN departments c ON c.ID = g.deptId
    LEFT JOIN departments r ON r.ID = c.parentId
    WHERE t.StatusId = 6
    ORDER BY t.ID;
END //

-- the ids (comma-separated) of the tickets sent (now Sent) and of those whose send failed (still
-- waiting, SendFailCount + 1)
CREATE OR REPLACE PROCEDURE usp_updateTicketsStatus(IN sentSucceedIds NVARCHAR(4000), IN sentFailedIds NVARCHAR(4000))
BEGIN
    UPDATE DormeniaX_Tickets t SET t.StatusId = 12, t.SentTime = NOW(), t.ModifiedTime = NOW()
    WHERE FIND_IN_SET(t.ID, REPLACE(IFNULL(sentSucceedIds, ''), ' ', '')) AND t.StatusId = 6;
    UPDATE DormeniaX_Tickets t SET t.SendFailCount = t.SendFailCount + 1
    WHERE FIND_IN_SET(t.ID, REPLACE(IFNULL(sentFailedIds, ''), ' ', '')) AND t.StatusId = 6;
END //

-- The ticket's user reports an operation on it from the phone: logged, TicketLogId the log entry
-- (0 when the ticket is unknown or not the phone's user's). An operation that succeeded and names a
-- status (Accept..., Decline..., Cancel..., Incomplete..., Complete...) sets it.
CREATE OR REPLACE PROCEDURE usp_updateTicketStatus(IN TicketNo NVARCHAR(50), IN Operation NVARCHAR(50),
    IN OperateResult BOOLEAN, IN Description NVARCHAR(2000), IN IMEI NVARCHAR(50), OUT TicketLogId INT)
BEGIN
    DECLARE userId INT DEFAULT ufn_AppUserByImei(IMEI);
    DECLARE ticketId INT DEFAULT (SELECT MAX(t.ID) FROM DormeniaX_Tickets t WHERE t.TicketNumber = TicketNo AND t.KeyUserId = userId);
    DECLARE status INT DEFAULT CASE WHEN Operation LIKE 'Accept%' THEN 7 WHEN Operation LIKE 'Decline%' THEN 8
        WHEN Operation LIKE 'Cancel%' THEN 9 WHEN Operation LIKE 'Incomplete%' THEN 10 WHEN Operation LIKE 'Complete%' THEN 11 END;
    SET TicketLogId = 0;
    IF ticketId IS NOT NULL THEN
        INSERT INTO DormeniaX_TicketLogs (TicketId, KeyUserId, IMEI, Operation, OperateResult, Description)
        VALUES (ticketId, userId, IMEI, Operation, OperateResult, Description);
        SET TicketLogId = LAST_INSERT_ID();
        IF OperateResult AND status IS NOT NULL THEN
            UPDATE DormeniaX_Tickets t SET t.StatusId = status, t.ModifiedTime = NOW() WHERE t.ID = ticketId;
        END IF;
    END IF;
END //

-- a photo of the ticket (its ID), linked to the log entry of ticketLogId
CREATE OR REPLACE PROCEDURE usp_uploadTicketPhotoes(IN ticketId NVARCHAR(50), IN ticketLogId INT, IN image LONGBLOB,
    IN description NVARCHAR(2000))
BEGIN
    INSERT INTO DormeniaX_TicketPhotos (TicketId, TicketLogId, Image, Description)
    SELECT t.ID, NULLIF(ticketLogId, 0), image, description FROM DormeniaX_Tickets t WHERE t.ID = ticketId;
END //

-- app users and their keys (CyvaNexManager, IVMS-iAMS) -------------------------------------------

-- the key of a checked request registered with the user's app (its row made when missing)
CREATE OR REPLACE PROCEDURE usp_AppRegisterKey(IN userId INT, IN keyId INT)
BEGIN
    INSERT INTO DormeniaX_AppUsers (KeyUserId, KeyId) VALUES (userId, keyId) ON DUPLICATE KEY UPDATE KeyId = keyId;
END //

-- RegisterUserKey: the phone registers the key issued to its user (KeySNO, its PIN). Result 1, or
-- the check's code; MsgDescription its text.
CREATE OR REPLACE PROCEDURE DormeniaX_IsKeyIssued(IN IMEI NVARCHAR(50), IN KeySNO NVARCHAR(50), IN PIN NVARCHAR(100))
BEGIN
    DECLARE rc, userId, keyId INT;
    CALL usp_AppCheckKey(IMEI, KeySNO, PIN, rc, userId, keyId);
    IF rc = 1 THEN CALL usp_AppRegisterKey(userId, keyId); END IF;
    SELECT rc AS Result, IF(rc = 1, 'The key is registered with your phone.', ufn_AppMessage(rc)) AS MsgDescription;
END //

-- ResgiterKey: the same registration for the SME app, answered with the key
CREATE OR REPLACE PROCEDURE iAMSSME_registerUserKey(IN imei NVARCHAR(50), IN KeySno NVARCHAR(50), IN pin NVARCHAR(100))
BEGIN
    DECLARE rc, userId, keyId INT;
    CALL usp_AppCheckKey(imei, KeySno, pin, rc, userId, keyId);
    IF rc = 1 THEN CALL usp_AppRegisterKey(userId, keyId); END IF;
    SELECT rc AS Result, IF(rc = 1, 'The key is registered with your phone.', ufn_AppMessage(rc)) AS Description,
           IF(rc = 1, keyId, NULL) AS KeyId, IF(rc = 1, k.serialNumber, NULL) AS KeySerialNumber,
           IF(rc = 1, t.name, NULL) AS KeyType, IF(rc = 1, CONCAT_WS(' ', u.fnameLang1, u.lnameLang1), NULL) AS FullName
    FROM (SELECT 1) one LEFT JOIN `keys` k ON k.id = keyId LEFT JOIN keytypes t ON t.id = k.keyTypeId
    LEFT JOIN KeyUsers u ON u.ID = userId;
END //

-- registerUser: the SME app registers the phone of the key user with this e-mail address. Result 1;
-- 0 for an address no active key user has; 101 when the user has another phone or another user
-- this one.
CREATE OR REPLACE PROCEDURE iAMSSME_registerUser(IN imei NVARCHAR(50), IN emailid NVARCHAR(100), IN language NVARCHAR(20))
BEGIN
    DECLARE rc INT;
    DECLARE userId INT DEFAULT (SELECT MAX(u.ID) FROM KeyUsers u WHERE u.email = emailid AND u.StatusID = 2);
    SET rc = CASE WHEN userId IS NULL OR IFNULL(emailid, '') = '' THEN 0
                  WHEN IFNULL(imei, '') = '' OR (SELECT IFNULL(u.IMEI, '') NOT IN ('', imei) FROM KeyUsers u WHERE u.ID = userId)
                       OR EXISTS (SELECT 1 FROM KeyUsers o WHERE o.IMEI = imei AND o.ID <> userId AND o.StatusID = 2) THEN 101
                  ELSE 1 END;
    IF rc = 1 THEN
        UPDATE KeyUsers u SET u.IMEI = imei WHERE u.ID = userId;
        INSERT INTO DormeniaX_AppUsers (KeyUserId, Email, Language) VALUES (userId, emailid, language)
        ON DUPLICATE KEY UPDATE Email = emailid, Language = language;
    END IF;
    SELECT rc AS Result, CASE rc WHEN 1 THEN 'Your phone has been registered.'
                                 WHEN 0 THEN 'The e-mail address is not registered.' ELSE ufn_AppMessage(rc) END AS Description;
END //

-- a checked key blocked: blacklisted (blacklistedKeys, which the code requests refuse) and barred
-- from the locks its rights open (blacklists, for a transfer key to take there), as a lost key is
CREATE OR REPLACE PROCEDURE usp_AppBlockKey(IN keyId INT)
BEGIN
    INSERT INTO blacklists (keyId, lockId)
    SELECT DISTINCT keyId, l.id FROM accessrights a JOIN locks l ON l.id = a.lockId OR (a.lockId = 0 AND l.lockGroupId = a.lockGroupId)
    WHERE a.keyId = keyId AND a.statusId = 1
      AND NOT EXISTS (SELECT 1 FROM blacklists b WHERE b.keyId = keyId AND b.lockId = l.id AND b.sent = 0);
    INSERT IGNORE INTO blacklistedKeys (keyid, syncStatusId) VALUES (keyId, 1);
END //

-- FWBlockUserKey: the phone's user blocks the key (KeySno, its Pin)
CREATE OR REPLACE PROCEDURE iAMS_BlockUserKey(IN IMEI NVARCHAR(50), IN KeySno NVARCHAR(50), IN Pin NVARCHAR(100))
BEGIN
    DECLARE rc, userId, keyId INT;
    CALL usp_AppCheckKey(IMEI, KeySno, Pin, rc, userId, keyId);
    IF rc = 1 THEN CALL usp_AppBlockKey(keyId); END IF;
    SELECT rc AS Result, IF(rc = 1, 'Your key has been blocked.', ufn_AppMessage(rc)) AS MsgDescription;
END //

-- BlockBlacklistKey: the same for the SME app
CREATE OR REPLACE PROCEDURE iAMSSME_BlockKey(IN imei NVARCHAR(50), IN KeySno NVARCHAR(50), IN pin NVARCHAR(100))
BEGIN
    DECLARE rc, userId, keyId INT;
    CALL usp_AppCheckKey(imei, KeySno, pin, rc, userId, keyId);
    IF rc = 1 THEN CALL usp_AppBlockKey(keyId); END IF;
    SELECT rc AS Result, IF(rc = 1, 'Your key has been blocked.', ufn_AppMessage(rc)) AS Description;
END //

-- ReturnKeyApp: the user gives the key back; it is no longer the user's (nor the app's)
CREATE OR REPLACE PROCEDURE iAMSSME_ReturnKey_App(IN imei NVARCHAR(50), IN KeySno NVARCHAR(50), IN pin NVARCHAR(100))
BEGIN
    DECLARE rc, userId, keyId INT;
    CALL usp_AppCheckKey(imei, KeySno, pin, rc, userId, keyId);
    IF rc = 1 THEN
        DELETE FROM Keyuser_Keys WHERE Keyuser_Keys.KeyId = keyId;
        UPDATE DormeniaX_AppUsers a SET a.KeyId = NULL WHERE a.KeyUserId = userId AND a.KeyId = keyId;
    END IF;
    SELECT rc AS Result, IF(rc = 1, 'The key has been returned.', ufn_AppMessage(rc)) AS Description;
END //

-- GetAppUserList: the users the phone's user manages,
-- of one UserType when type is given. Result 1, or 101 for an unknown phone (then no second table).
CREATE OR REPLACE PROCEDURE DormeniaX_GetListOfEnableDisableUsers(IN IMEI NVARCHAR(50), IN type NVARCHAR(20))
BEGIN
    DECLARE mgr INT DEFAULT (SELECT MAX(u.ID) FROM KeyUsers u WHERE u.IMEI = IMEI AND IFNULL(IMEI, '') <> '' AND u.StatusID = 2);
    SELECT IF(mgr IS NULL, 101, 1) AS Result;
    IF mgr IS NOT NULL THEN
        SELECT u.ID AS userId, CONCAT_WS(' ', u.fnameLang1, u.lnameLang1) AS FullName,
               IFNULL(a.IsAppUserEnabled, 0) AS IsAppUserEnabled, u.IMEI, IFNULL(a.IsWatchable, 0) AS isWatchable,
               k.batteryStatus AS BatteryStatus, k.serialNumber AS Userserialnumber, t.name AS KeyType
        FROM KeyUsers u
        LEFT JOIN DormeniaX_AppUsers a ON a.KeyUserId = u.ID
        LEFT JOIN `keys` k ON k.id = (SELECT MAX(kk.KeyId) FROM Keyuser_Keys kk WHERE kk.KeyUserId = u.ID)
        LEFT JOIN keytypes t ON t.id = k.keyTypeId
        WHERE ufn_AppManages(mgr, u.ID) AND (IFNULL(type, '') = '' OR u.UserType = type)
        ORDER BY u.ID;
    END IF;
END //

-- EnableDisableAppUser: the manager (the phone, the PIN of the manager's key) lets one of the users
-- the manager manages use the app (isenable 1) or not (0). ResultStatus 1, the check's code, or 113
-- for a user the manager does not manage.
CREATE OR REPLACE PROCEDURE DormeniaX_EnableOrDisableuser(IN IMEI NVARCHAR(50), IN isenable INT, IN userId INT, IN pin NVARCHAR(100))
BEGIN
    DECLARE rc, mgr, keyId INT;
    CALL usp_AppCheckKey(IMEI, NULL, pin, rc, mgr, keyId);
    IF rc = 1 AND NOT ufn_AppManages(mgr, userId) THEN
        SET rc = 113;
    END IF;
    IF rc = 1 THEN
        INSERT INTO DormeniaX_AppUsers (KeyUserId, IsAppUserEnabled) VALUES (userId, IF(isenable = 1, 1, 0))
        ON DUPLICATE KEY UPDATE IsAppUserEnabled = IF(isenable = 1, 1, 0);
    END IF;
    SELECT rc AS ResultStatus;
END //

-- getUnblockcode: the key to make an unblock code for (KeyId: CgsCodeMgr makes the code from it),
-- after the checks; referenceId (a manager's approval, 0 none) is given back.
CREATE OR REPLACE PROCEDURE iams_getUnblockKeyDetails(IN keySno NVARCHAR(50), IN imei NVARCHAR(50), IN pin NVARCHAR(100),
    IN referenceId INT)
BEGIN
    DECLARE rc, userId, keyId INT;
    CALL usp_AppCheckKey(imei, keySno, pin, rc, userId, keyId);
    SELECT rc AS Result, IF(rc = 1, '', ufn_AppMessage(rc)) AS Description, IF(rc = 1, keyId, NULL) AS KeyId,
           IF(rc = 1, k.serialNumber, NULL) AS KeySerialNumber, IF(rc = 1, CONCAT_WS(' ', u.fnameLang1, u.lnameLang1), NULL) AS FullName,
           referenceId AS ReferenceId
    FROM (SELECT 1) one LEFT JOIN `keys` k ON k.id = keyId LEFT JOIN KeyUsers u ON u.ID = userId;
END //

-- ChangeUserKeyPin: the key's PIN becomes NPIN once CPIN is its PIN. Result 1, the check's code,
-- or 95 (EmptyPinCode) for an empty new PIN.
CREATE OR REPLACE PROCEDURE iams_ChangeUserKeyPin(IN IMEI NVARCHAR(50), IN KeySerialNumber NVARCHAR(50), IN CPIN NVARCHAR(100),
    IN NPIN NVARCHAR(100), OUT Result INT)
BEGIN
    DECLARE userId, keyId INT;
    CALL usp_AppCheckKey(IMEI, KeySerialNumber, CPIN, Result, userId, keyId);
    IF Result = 1 AND IFNULL(NPIN, '') = '' THEN SET Result = 95; END IF;
    IF Result = 1 THEN UPDATE `keys` k SET k.PIN = NPIN WHERE k.id = keyId; END IF;
END //

-- GetDevicetoken: the push registration id (DeviceToken) of the phone to tell about the manager
-- approval message msgId (104_cyvanex.sql's codeapprovalmessages): ForCodeAuth the requester's
-- (the holder of the message's key), with the manager's answer; ForAuthExpired the manager's (the
-- key user with the message's MgrPhone), whose approval ran out. No row for an unknown message.
CREATE OR REPLACE PROCEDURE iamsSme_GetDeviceTokenForCodeAuth(IN msgId INT)
BEGIN
    SELECT a.RegisterId AS DeviceToken, u.ID AS UserId, m.KeyUser AS User, m.SiteId, m.AssetName, m.OprType AS Operation,
           m.Status, m.MgrResponse, m.ID AS MsgId
    FROM codeapprovalmessages m LEFT JOIN Keyuser_Keys kk ON kk.KeyId = m.KeyId
    LEFT JOIN KeyUsers u ON u.ID = kk.KeyUserId LEFT JOIN DormeniaX_AppUsers a ON a.KeyUserId = u.ID
    WHERE m.ID = msgId;
END //

CREATE OR REPLACE PROCEDURE iamsSme_GetDeviceTokenForAuthExpired(IN msgId INT)
BEGIN
    SELECT a.RegisterId AS DeviceToken, g.ID AS UserId, m.KeyUser AS User, m.SiteId, m.AssetName, m.OprType AS Operation,
           m.Status, m.ID AS MsgId
    FROM codeapprovalmessages m
    LEFT JOIN KeyUsers g ON g.ID = (SELECT MAX(x.ID) FROM KeyUsers x
                                    WHERE x.StatusID = 2 AND ufn_CgsPhoneMatches(CONCAT(IFNULL(x.AreaCode, ''), IFNULL(x.Telephone, '')), m.MgrPhone))
    LEFT JOIN DormeniaX_AppUsers a ON a.KeyUserId = g.ID
    WHERE m.ID = msgId;
END //

-- ResetUnAuthCount: the wrong PINs counted for the phone's app user start again from 0
CREATE OR REPLACE PROCEDURE iams_ResetUnAuthCount(IN IMEI NVARCHAR(50))
BEGIN
    DECLARE userId INT DEFAULT ufn_AppUserByImei(IMEI);
    UPDATE DormeniaX_AppUsers a SET a.UnAuthCount = 0 WHERE a.KeyUserId = userId;
    SELECT IF(userId IS NULL, 101, 1) AS Result, IF(userId IS NULL, ufn_AppMessage(101), '') AS Description,
           IF(userId IS NULL, NULL, 0) AS UnAuthCount;
END //

-- BLE locks ----------------------------------------------------------------------------------------

-- the lock named lockName (not deleted) at the site siteId (lockgroups.siteId, in use), of the
-- asset type named assetName when one is given
CREATE OR REPLACE FUNCTION ufn_AppSiteLock(siteId NVARCHAR(50), assetName NVARCHAR(100), lockName NVARCHAR(100)) RETURNS INT READS SQL DATA
BEGIN
    RETURN (SELECT MAX(l.id) FROM locks l JOIN lockgroups g ON g.id = l.lockGroupId LEFT JOIN assettypes t ON t.ID = l.assetTypeId
            WHERE g.siteId = siteId AND IFNULL(g.statusId, 2) = 2 AND l.name = lockName AND IFNULL(l.statusId, 2) <> 3
              AND (IFNULL(assetName, '') = '' OR t.TypeName = assetName));
END //

-- the first failing check of a swap (the key check, then 116 a site that does not exist, 125
-- (NotFindAssetLockInSite) a lock not found there), else 1
CREATE OR REPLACE FUNCTION ufn_AppSwapCheck(rc INT, sourceSiteId NVARCHAR(50), sourceAssetName NVARCHAR(100),
    sourceLockId NVARCHAR(100), destSiteId NVARCHAR(50), destAssetName NVARCHAR(100), destLockId NVARCHAR(100)) RETURNS INT READS SQL DATA
BEGIN
    RETURN CASE WHEN rc <> 1 THEN rc
                WHEN NOT EXISTS (SELECT 1 FROM lockgroups g WHERE g.siteId = sourceSiteId AND IFNULL(g.statusId, 2) = 2)
                  OR NOT EXISTS (SELECT 1 FROM lockgroups g WHERE g.siteId = destSiteId AND IFNULL(g.statusId, 2) = 2) THEN 116
                WHEN ufn_AppSiteLock(sourceSiteId, sourceAssetName, sourceLockId) IS NULL
                  OR (IFNULL(destLockId, '') <> '' AND ufn_AppSiteLock(destSiteId, destAssetName, destLockId) IS NULL)
                  OR (IFNULL(destLockId, '') = '' AND NOT EXISTS (SELECT 1 FROM assettypes t WHERE t.TypeName = destAssetName)) THEN 125
                ELSE 1 END;
END //

CREATE OR REPLACE FUNCTION ufn_AppSwapMessage(rc INT, siteId NVARCHAR(50), assetName NVARCHAR(100)) RETURNS NVARCHAR(200) DETERMINISTIC
BEGIN
    RETURN IF(rc = 125, CONCAT('No ', IFNULL(NULLIF(assetName, ''), 'lock'), ' was found at site ', IFNULL(siteId, ''), '.'), ufn_AppMessage(rc));
END //

-- swapLocks: the phone's user (with the PIN of the user's key) swaps the two locks (see
-- DormeniaX_BleLockSwaps); ReferenceId, when not 0, names the swap the user's manager approved,
-- which must be the same. Result 1, the check's code, 116, 125, or 113 for a reference that is not
-- the user's approved swap; ResDesc its text.
CREATE OR REPLACE PROCEDURE DormeniaX_SwapLock(IN IMEI NVARCHAR(50), IN sourceSiteId NVARCHAR(50), IN sourceAssetName NVARCHAR(100),
    IN sourceLockId NVARCHAR(100), IN destSiteId NVARCHAR(50), IN destAssetName NVARCHAR(100), IN destLockId NVARCHAR(100),
    IN pin NVARCHAR(100), IN ReferenceId INT)
BEGIN
    DECLARE rc, userId, keyId, src, dst, srcGroup, srcType INT;
    CALL usp_AppCheckKey(IMEI, NULL, pin, rc, userId, keyId);
    SET rc = ufn_AppSwapCheck(rc, sourceSiteId, sourceAssetName, sourceLockId, destSiteId, destAssetName, destLockId);
    IF rc = 1 AND IFNULL(ReferenceId, 0) <> 0 AND NOT EXISTS (
        SELECT 1 FROM DormeniaX_BleLockSwaps s WHERE s.ID = ReferenceId AND s.KeyUserId = userId AND s.Status = 'Approved'
           AND s.SourceSiteId = sourceSiteId AND s.SourceLockId = sourceLockId AND s.DestSiteId = destSiteId
           AND IFNULL(s.DestLockId, '') = IFNULL(destLockId, '')) THEN
        SET rc = 113;
    END IF;
    IF rc = 1 THEN
        SET src = ufn_AppSiteLock(sourceSiteId, sourceAssetName, sourceLockId);
        SET dst = ufn_AppSiteLock(destSiteId, destAssetName, destLockId);
        SELECT l.lockGroupId, l.assetTypeId INTO srcGroup, srcType FROM locks l WHERE l.id = src;
        IF dst IS NULL THEN
            UPDATE locks l SET l.lockGroupId = (SELECT MAX(g.id) FROM lockgroups g WHERE g.siteId = destSiteId AND IFNULL(g.statusId, 2) = 2),
                l.assetTypeId = (SELECT MIN(t.ID) FROM assettypes t WHERE t.TypeName = destAssetName)
            WHERE l.id = src;
        ELSE
            UPDATE locks l JOIN locks d ON d.id = dst SET l.lockGroupId = d.lockGroupId, l.assetTypeId = d.assetTypeId WHERE l.id = src;
            UPDATE locks l SET l.lockGroupId = srcGroup, l.assetTypeId = srcType WHERE l.id = dst;
        END IF;
        IF IFNULL(ReferenceId, 0) <> 0 THEN
            UPDATE DormeniaX_BleLockSwaps s SET s.Status = 'Swapped', s.SwapTime = NOW() WHERE s.ID = ReferenceId;
        ELSE
            INSERT INTO DormeniaX_BleLockSwaps (KeyUserId, SourceSiteId, SourceAssetName, SourceLockId, DestSiteId, DestAssetName,
                                                DestLockId, Status, SwapTime)
            VALUES (userId, sourceSiteId, sourceAssetName, sourceLockId, destSiteId, destAssetName, destLockId, 'Swapped', NOW());
        END IF;
    END IF;
    SELECT rc AS Result, IF(rc = 1, 'The locks have been swapped.',
        ufn_AppSwapMessage(rc, IF(ufn_AppSiteLock(sourceSiteId, sourceAssetName, sourceLockId) IS NULL, sourceSiteId, destSiteId),
                           IF(ufn_AppSiteLock(sourceSiteId, sourceAssetName, sourceLockId) IS NULL, sourceAssetName, destAssetName))) AS ResDesc;
END //

-- SwapLockAuthtoMgr: the swap is asked of the user's manager (Pending). Result 1 with the
-- ReferenceId and what the manager's phone is told (User, Site1, Ast1, Site2, Ast2, Lck, the
-- manager's DeviceToken), or the check's code with its Description.
CREATE OR REPLACE PROCEDURE iams_SwapLockAuthtoMgr(IN IMEI NVARCHAR(50), IN sourceSiteId NVARCHAR(50), IN sourceAssetName NVARCHAR(100),
    IN sourceLockId NVARCHAR(100), IN destSiteId NVARCHAR(50), IN destAssetName NVARCHAR(100), IN destLockId NVARCHAR(100),
    IN pin NVARCHAR(100))
BEGIN
    DECLARE rc, userId, keyId, ref INT;
    DECLARE mgr INT;
    CALL usp_AppCheckKey(IMEI, NULL, pin, rc, userId, keyId);
    SET rc = ufn_AppSwapCheck(rc, sourceSiteId, sourceAssetName, sourceLockId, destSiteId, destAssetName, destLockId);
    IF rc = 1 THEN
        SET mgr = (SELECT MAX(m.ID) FROM KeyUsers m WHERE m.StatusID = 2 AND ufn_AppManages(m.ID, userId));
        INSERT INTO DormeniaX_BleLockSwaps (KeyUserId, SourceSiteId, SourceAssetName, SourceLockId, DestSiteId, DestAssetName,
                                            DestLockId, MgrKeyUserId)
        VALUES (userId, sourceSiteId, sourceAssetName, sourceLockId, destSiteId, destAssetName, destLockId, mgr);
        SET ref = LAST_INSERT_ID();
    END IF;
    SELECT rc AS Result, IF(rc = 1, 'The swap has been sent to your manager.', ufn_AppSwapMessage(rc,
               IF(ufn_AppSiteLock(sourceSiteId, sourceAssetName, sourceLockId) IS NULL, sourceSiteId, destSiteId),
               IF(ufn_AppSiteLock(sourceSiteId, sourceAssetName, sourceLockId) IS NULL, sourceAssetName, destAssetName))) AS Description,
           ref AS ReferenceId, CONCAT_WS(' ', u.fnameLang1, u.lnameLang1) AS User, sourceSiteId AS Site1, sourceAssetName AS Ast1,
           destSiteId AS Site2, destAssetName AS Ast2, sourceLockId AS Lck, a.RegisterId AS DeviceToken
    FROM (SELECT 1) one LEFT JOIN KeyUsers u ON u.ID = userId AND rc = 1 LEFT JOIN DormeniaX_AppUsers a ON a.KeyUserId = mgr;
END //

-- SwapLockAuthoriseResponse: the manager (the phone) answers the swap ReferenceId: Status Approved
-- (also 1, A, Accept, Approve, Yes) or anything else Rejected. Result 1 with the requester's
-- DeviceToken, 101 for an unknown phone, 113 for a swap that is not one pending with this manager.
CREATE OR REPLACE PROCEDURE iams_SwapLockAuthoriseResponse(IN IMEI NVARCHAR(50), IN ReferenceId NVARCHAR(20), IN Status NVARCHAR(20))
BEGIN
    DECLARE mgr INT DEFAULT (SELECT MAX(u.ID) FROM KeyUsers u WHERE u.IMEI = IMEI AND IFNULL(IMEI, '') <> '' AND u.StatusID = 2);
    DECLARE answer NVARCHAR(20) DEFAULT IF(Status IN ('1', 'A', 'Accept', 'Accepted', 'Approve', 'Approved', 'Yes', 'Y'), 'Approved', 'Rejected');
    DECLARE rc INT DEFAULT CASE WHEN mgr IS NULL THEN 101
        WHEN NOT EXISTS (SELECT 1 FROM DormeniaX_BleLockSwaps s WHERE s.ID = ReferenceId AND s.MgrKeyUserId = mgr AND s.Status = 'Pending') THEN 113
        ELSE 1 END;
    IF rc = 1 THEN
        UPDATE DormeniaX_BleLockSwaps s SET s.Status = answer, s.ResponseTime = NOW() WHERE s.ID = ReferenceId;
    END IF;
    SELECT rc AS Result, IF(rc = 1, CONCAT('The swap has been ', LOWER(answer), '.'), ufn_AppMessage(rc)) AS Description,
           IF(rc = 1, answer, NULL) AS Status, IF(rc = 1, s.ID, NULL) AS ReferenceId, a.RegisterId AS DeviceToken
    FROM (SELECT 1) one LEFT JOIN DormeniaX_BleLockSwaps s ON s.ID = ReferenceId AND rc = 1
    LEFT JOIN DormeniaX_AppUsers a ON a.KeyUserId = s.KeyUserId;
END //

-- deleteLock: the phone's user (with the PIN of the user's key) reports the BLE lock named lockId
-- deleted (DelStatus 1: the lock is Cancelled, as 103_locks.sql's statusId 3) or back in use
-- (DelStatus 0: Initialized again). Result 1, the check's code, or 128 for no such lock.
CREATE OR REPLACE PROCEDURE Dormenia_deleteBleLock(IN IMEI NVARCHAR(50), IN lockId NVARCHAR(100), IN pin NVARCHAR(100), IN DelStatus INT)
BEGIN
    DECLARE rc, userId, keyId INT;
    DECLARE lid INT DEFAULT (SELECT MAX(l.id) FROM locks l WHERE l.name = lockId AND IFNULL(l.statusId, 2) IN (2, 3));
    CALL usp_AppCheckKey(IMEI, NULL, pin, rc, userId, keyId);
    IF rc = 1 AND lid IS NULL THEN SET rc = 128; END IF;
    IF rc = 1 THEN
        UPDATE locks l SET l.statusId = IF(DelStatus = 1, 3, 2), l.operationStatus = IF(DelStatus = 1, 'Deleted', 'init_Completed')
        WHERE l.id = lid;
    END IF;
    SELECT rc AS Result;
END //

-- isUserEnabled: whether the app user of the phone (or of UserId when given) may use the app.
-- Result 1 (enabled), 0 (disabled by the manager) or 101 (no registered app user); LockId and SiteID
-- are given back.
CREATE OR REPLACE PROCEDURE Acsysx_isAppUserEnabledByImei(IN IMEI NVARCHAR(50), IN LockId NVARCHAR(100), IN UserId INT, IN SiteID NVARCHAR(50))
BEGIN
    DECLARE uid INT DEFAULT IF(IFNULL(UserId, 0) <> 0, UserId, ufn_AppUserByImei(IMEI));
    SELECT IFNULL(a.IsAppUserEnabled, 101) AS Result, IF(a.KeyUserId IS NULL, ufn_AppMessage(101), '') AS Description,
           u.ID AS UserId, CONCAT_WS(' ', u.fnameLang1, u.lnameLang1) AS FullName, IFNULL(a.IsAppUserEnabled, 0) AS IsAppUserEnabled,
           LockId AS LockId, SiteID AS SiteID
    FROM (SELECT 1) one LEFT JOIN DormeniaX_AppUsers a ON a.KeyUserId = uid LEFT JOIN KeyUsers u ON u.ID = a.KeyUserId;
END //

-- sync with an outside system (CyvaNexManager, CGS BH sync) ----------------------------------------
-- The XML is what CyvaNexManager.SerializeToXml writes: a root named after the entity's XmlType
-- plus "s", one element per entity with its XmlElement properties as attributes, e.g.
--   @organizations <Organizations><Organization id="5" name="North" parentId="0" operation="0" /></Organizations>
--   @sites         <Sites><Site id="9" name="Hill" organizationId="5" latitude="1.5" longitude="2" operation="0" /></Sites>
--   @keyusers      <SyncKeys><SyncKey employeeId="E1" firstName="" lastName="" organizationId="5"
--                    keySerialNumber="S1" operation="0" /></SyncKeys>
--   @SyncResults   <SyncResults><SyncResult id="12" statusId="1" errorCode="Succeed" /></SyncResults>
-- operation as EnumOperationType (0 Add, 1 Edit, 2 Delete); errorCode as EnumSyncErrorCode, a
-- name (the enum as XAttribute writes it) or its number. Each update answers one row per element:
-- id (the outside id; a key user's own ID for SyncKey, 0 when none), statusId (1 done, 0 refused)
-- and errorCode.

-- the result row of one synced entity
CREATE OR REPLACE PROCEDURE usp_SyncResultRow(IN id INT, IN errorCode INT)
BEGIN
    INSERT INTO tmp_SyncResults (id, statusId, errorCode) VALUES (IFNULL(id, 0), IF(errorCode = 0, 1, 0), errorCode);
END //

-- Organizations are departments (syncOrgId the outside id; parentId the outside id of the parent,
-- 0 none). Codes: 100 DuplicateOrgnizationName (empty, or another department's name), 101
-- OrganiztionIsNotExistOrDeleted, 109 ParentOrgIsNotSyncYet, 110 CurrentOrgHasChild.
CREATE OR REPLACE PROCEDURE usp_UpdateOrganizations(IN organizations LONGTEXT)
BEGIN
    DECLARE i INT DEFAULT 1;
    DECLARE n INT DEFAULT ExtractValue(organizations, 'count(/*/*)');
    DECLARE oid, pid, op, dept, parent, code INT;
    DECLARE nm NVARCHAR(100);
    CREATE OR REPLACE TEMPORARY TABLE tmp_SyncResults (n INT AUTO_INCREMENT PRIMARY KEY, id INT, statusId INT, errorCode INT);
    WHILE i <= n DO
        SET oid = ufn_XmlRowValue(organizations, i, 'id'), pid = IFNULL(NULLIF(ufn_XmlRowValue(organizations, i, 'parentId'), ''), 0),
            op = ufn_XmlRowValue(organizations, i, 'operation'), nm = TRIM(ufn_XmlRowValue(organizations, i, 'name'));
        SET dept = (SELECT MAX(d.ID) FROM departments d WHERE d.syncOrgId = oid);
        SET parent = (SELECT MAX(d.ID) FROM departments d WHERE d.syncOrgId = pid);
        SET code = CASE
            WHEN op = 2 THEN CASE WHEN dept IS NULL THEN 101 WHEN EXISTS (SELECT 1 FROM departments d WHERE d.parentId = dept) THEN 110 ELSE 0 END
            WHEN op = 1 AND dept IS NULL THEN 101
            WHEN op = 0 AND dept IS NOT NULL THEN 100
            WHEN nm = '' OR EXISTS (SELECT 1 FROM departments d WHERE d.nameLang1 = nm AND d.ID <> IFNULL(dept, 0)) THEN 100
            WHEN pid <> 0 AND parent IS NULL THEN 109
            ELSE 0 END;
        IF code = 0 THEN
            IF op = 0 THEN
                INSERT INTO departments (parentId, nameLang1, syncOrgId) VALUES (parent, nm, oid);
            ELSEIF op = 1 THEN
                UPDATE departments d SET d.nameLang1 = nm, d.parentId = parent WHERE d.ID = dept;
            ELSE
                DELETE FROM departments WHERE departments.ID = dept;
            END IF;
        END IF;
        CALL usp_SyncResultRow(oid, code);
        SET i = i + 1;
    END WHILE;
    SELECT r.id, r.statusId, r.errorCode FROM tmp_SyncResults r ORDER BY r.n;
END //

-- Sites are lock groups (iTocSiteId the outside id; siteId, the id the app and SMS name, is the
-- outside id too); their organization a synced department. A new site gets the system name and
-- code a lock group has (103_locks.sql's ufn_NewLockSystemName, 16 random bytes). Codes: 102
-- ClusterIsNotExist (the organization), 103 DuplicateSite (its name), 104 SiteIsNotExist.
CREATE OR REPLACE PROCEDURE usp_UpdateSites(IN sites LONGTEXT)
BEGIN
    DECLARE i INT DEFAULT 1;
    DECLARE n INT DEFAULT ExtractValue(sites, 'count(/*/*)');
    DECLARE sid, op, grp, dept, code INT;
    DECLARE nm NVARCHAR(100);
    DECLARE lat, lng VARCHAR(30);
    CREATE OR REPLACE TEMPORARY TABLE tmp_SyncResults (n INT AUTO_INCREMENT PRIMARY KEY, id INT, statusId INT, errorCode INT);
    WHILE i <= n DO
        SET sid = ufn_XmlRowValue(sites, i, 'id'), op = ufn_XmlRowValue(sites, i, 'operation'),
            nm = TRIM(ufn_XmlRowValue(sites, i, 'name')), lat = ufn_XmlRowValue(sites, i, 'latitude'),
            lng = ufn_XmlRowValue(sites, i, 'longitude');
        SET grp = (SELECT MAX(g.id) FROM lockgroups g WHERE g.iTocSiteId = sid AND IFNULL(g.statusId, 2) = 2);
        SET dept = (SELECT MAX(d.ID) FROM departments d WHERE d.syncOrgId = ufn_XmlRowValue(sites, i, 'organizationId'));
        SET code = CASE
            WHEN op IN (1, 2) AND grp IS NULL THEN 104
            WHEN op = 2 THEN 0
            WHEN op = 0 AND grp IS NOT NULL THEN 103
            WHEN dept IS NULL THEN 102
            WHEN nm = '' OR EXISTS (SELECT 1 FROM lockgroups g WHERE g.name = nm AND IFNULL(g.statusId, 2) = 2 AND g.id <> IFNULL(grp, 0)) THEN 103
            ELSE 0 END;
        IF code = 0 THEN
            IF op = 0 THEN
                INSERT INTO lockgroups (name, systemName, systemCode, deptId, siteId, latitude, longitude, statusId, iTocSiteId)
                VALUES (nm, ufn_NewLockSystemName(), RANDOM_BYTES(16), dept, sid, lat, lng, 2, sid);
            ELSEIF op = 1 THEN
                UPDATE lockgroups g SET g.name = nm, g.deptId = dept, g.latitude = lat, g.longitude = lng WHERE g.id = grp;
            ELSE
                UPDATE lockgroups g SET g.statusId = 3 WHERE g.id = grp;
            END IF;
        END IF;
        CALL usp_SyncResultRow(sid, code);
        SET i = i + 1;
    END WHILE;
    SELECT r.id, r.statusId, r.errorCode FROM tmp_SyncResults r ORDER BY r.n;
END //

-- Keys: an employee (a key user, EmpID employeeId) of a synced organization, with the key of
-- keySerialNumber (none when empty) as the user's key. Codes: 101 OrganiztionIsNotExistOrDeleted,
-- 105 DuplicateEmployee, 106 EmployeeIsNotExist, 107 DuplicateKeySerialNumber (another user's
-- key), 108 KeyIsNotExist, 111 EmployeeHasAssignedKey (a user still holding a key is not deleted).
CREATE OR REPLACE PROCEDURE usp_UpdateSyncKeys(IN keyusers LONGTEXT)
BEGIN
    DECLARE i INT DEFAULT 1;
    DECLARE n INT DEFAULT ExtractValue(keyusers, 'count(/*/*)');
    DECLARE op, usr, dept, keyId, code INT;
    DECLARE emp, sno NVARCHAR(50);
    CREATE OR REPLACE TEMPORARY TABLE tmp_SyncResults (n INT AUTO_INCREMENT PRIMARY KEY, id INT, statusId INT, errorCode INT);
    WHILE i <= n DO
        SET emp = TRIM(ufn_XmlRowValue(keyusers, i, 'employeeId')), op = ufn_XmlRowValue(keyusers, i, 'operation'),
            sno = TRIM(ufn_XmlRowValue(keyusers, i, 'keySerialNumber'));
        SET usr = (SELECT MAX(u.ID) FROM KeyUsers u WHERE u.EmpID = emp AND u.StatusID = 2 AND emp <> '');
        SET dept = (SELECT MAX(d.ID) FROM departments d WHERE d.syncOrgId = ufn_XmlRowValue(keyusers, i, 'organizationId'));
        SET keyId = (SELECT MAX(k.id) FROM `keys` k WHERE k.serialNumber = sno AND k.StatusID <> 3);
        SET code = CASE
            WHEN op IN (1, 2) AND usr IS NULL THEN 106
            WHEN op = 2 THEN IF(EXISTS (SELECT 1 FROM Keyuser_Keys kk WHERE kk.KeyUserId = usr), 111, 0)
            WHEN op = 0 AND (usr IS NOT NULL OR emp = '') THEN 105
            WHEN dept IS NULL THEN 101
            WHEN sno <> '' AND keyId IS NULL THEN 108
            WHEN EXISTS (SELECT 1 FROM Keyuser_Keys kk WHERE kk.KeyId = keyId AND kk.KeyUserId <> IFNULL(usr, 0)) THEN 107
            ELSE 0 END;
        IF code = 0 THEN
            IF op = 0 THEN
                INSERT INTO KeyUsers (fnameLang1, lnameLang1, EmpID, deptId)
                VALUES (ufn_XmlRowValue(keyusers, i, 'firstName'), ufn_XmlRowValue(keyusers, i, 'lastName'), emp, dept);
                SET usr = LAST_INSERT_ID();
            ELSEIF op = 1 THEN
                UPDATE KeyUsers u SET u.fnameLang1 = ufn_XmlRowValue(keyusers, i, 'firstName'),
                    u.lnameLang1 = ufn_XmlRowValue(keyusers, i, 'lastName'), u.deptId = dept WHERE u.ID = usr;
                DELETE FROM Keyuser_Keys WHERE Keyuser_Keys.KeyUserId = usr AND Keyuser_Keys.KeyId <> IFNULL(keyId, 0);
            ELSE
                UPDATE KeyUsers u SET u.StatusID = 3 WHERE u.ID = usr;
            END IF;
            IF op IN (0, 1) AND keyId IS NOT NULL THEN
                INSERT IGNORE INTO Keyuser_Keys (KeyId, KeyUserId) VALUES (keyId, usr);
            END IF;
        END IF;
        CALL usp_SyncResultRow(usr, code);
        SET i = i + 1;
    END WHILE;
    SELECT r.id, r.statusId, r.errorCode FROM tmp_SyncResults r ORDER BY r.n;
END //

-- the lock changes between StartTime and EndTime, oldest first, with the asset type of the lock
-- and the outside id of its site (0 when the site was not synced)
CREATE OR REPLACE PROCEDURE usp_GetSyncLocks(IN StartTime DATETIME, IN EndTime DATETIME)
BEGIN
    SELECT s.Operation AS operation, s.LockId AS id, s.LockCode AS lockCode, s.LockName AS lockName, s.LockDesc AS lockDesc,
           IFNULL(s.AssetTypeId, 0) AS AssetTypeId, t.TypeName, t.TypeDescr, IFNULL(t.StatusId, 1) AS StatusId,
           IFNULL(t.ParentId, 0) AS ParentId, IFNULL(g.iTocSiteId, 0) AS iTocSiteId
    FROM DormeniaX_SyncLocks s LEFT JOIN assettypes t ON t.ID = s.AssetTypeId LEFT JOIN lockgroups g ON g.id = s.LockGroupId
    WHERE s.ChangeTime BETWEEN StartTime AND EndTime
    ORDER BY s.ID;
END //

-- what the outside system answered for the locks it took (id: the lock): the lock's changes taken
-- so far are marked with its statusId and errorCode
CREATE OR REPLACE PROCEDURE usp_UpdateSyncLocksStatus(IN SyncResults LONGTEXT)
BEGIN
    DECLARE i INT DEFAULT 1;
    DECLARE n INT DEFAULT ExtractValue(SyncResults, 'count(/*/*)');
    DECLARE code NVARCHAR(50);
    WHILE i <= n DO
        SET code = ufn_XmlRowValue(SyncResults, i, 'errorCode');
        UPDATE DormeniaX_SyncLocks s
        SET s.SyncStatusId = ufn_XmlRowValue(SyncResults, i, 'statusId'), s.SyncTime = NOW(),
            s.ErrorCode = IF(code REGEXP '^[0-9]+$', code, CASE code WHEN 'Succeed' THEN 0 WHEN 'DuplicateOrgnizationName' THEN 100
                WHEN 'OrganiztionIsNotExistOrDeleted' THEN 101 WHEN 'ClusterIsNotExist' THEN 102 WHEN 'DuplicateSite' THEN 103
                WHEN 'SiteIsNotExist' THEN 104 WHEN 'DuplicateEmployee' THEN 105 WHEN 'EmployeeIsNotExist' THEN 106
                WHEN 'DuplicateKeySerialNumber' THEN 107 WHEN 'KeyIsNotExist' THEN 108 WHEN 'ParentOrgIsNotSyncYet' THEN 109
                WHEN 'CurrentOrgHasChild' THEN 110 WHEN 'EmployeeHasAssignedKey' THEN 111 END)
        WHERE s.LockId = ufn_XmlRowValue(SyncResults, i, 'id') AND s.SyncTime IS NULL;
        SET i = i + 1;
    END WHILE;
END //

-- the changes of locks, recorded for the sync: a new lock (Add), one deleted (statusId 3 or the row
-- removed: Delete), one whose name, number, description, asset type or site changed (Edit)
CREATE OR REPLACE TRIGGER trg_SyncLocksInsert AFTER INSERT ON locks FOR EACH ROW
    INSERT INTO DormeniaX_SyncLocks (LockId, Operation, LockCode, LockName, LockDesc, AssetTypeId, LockGroupId)
    VALUES (NEW.id, 0, IFNULL(NEW.lockNumber, NEW.name), NEW.name, NEW.descLang1, NEW.assetTypeId, NEW.lockGroupId) //

CREATE OR REPLACE TRIGGER trg_SyncLocksUpdate AFTER UPDATE ON locks FOR EACH ROW
    IF (IFNULL(NEW.statusId, 0) = 3 AND IFNULL(OLD.statusId, 0) <> 3)
       OR NOT (NEW.name <=> OLD.name AND NEW.lockNumber <=> OLD.lockNumber AND NEW.descLang1 <=> OLD.descLang1
               AND NEW.assetTypeId <=> OLD.assetTypeId AND NEW.lockGroupId <=> OLD.lockGroupId) THEN
        INSERT INTO DormeniaX_SyncLocks (LockId, Operation, LockCode, LockName, LockDesc, AssetTypeId, LockGroupId)
        VALUES (NEW.id, IF(IFNULL(NEW.statusId, 0) = 3, 2, 1), IFNULL(NEW.lockNumber, NEW.name), NEW.name, NEW.descLang1,
                NEW.assetTypeId, NEW.lockGroupId);
    END IF //

CREATE OR REPLACE TRIGGER trg_SyncLocksDelete AFTER DELETE ON locks FOR EACH ROW
    INSERT INTO DormeniaX_SyncLocks (LockId, Operation, LockCode, LockName, LockDesc, AssetTypeId, LockGroupId)
    VALUES (OLD.id, 2, IFNULL(OLD.lockNumber, OLD.name), OLD.name, OLD.descLang1, OLD.assetTypeId, OLD.lockGroupId) //

DELIMITER ;
