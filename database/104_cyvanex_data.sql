-- 104 CyvaNex.DataAccess (005): what only 005's own helpers need, those 004 does not call
-- (CgsMobileHelper, FootPrintTicketHelper, part of CgsUserKeyHelper). Parameter names as the C#
-- sends them (without @); a ReturnValue parameter is OUT return_value; result columns as the C#
-- reads them, or, where a helper hands back a DataTable/DataSet nobody reads, named like the
-- columns of the sibling procedures. Table columns are always qualified (a parameter of the same
-- name would win). The tables are the ones database/ holds (keys, locks, lockgroups = sites,
-- accessrights, KeyUsers, Keyuser_Keys, assettypes, keyassettypes, settings) and the CyvaNex
-- tables of 104_cyvanex.sql and 104_cyvanex_app.sql, repeated here with the same shape where this
-- file needs them, so that it loads alone.

-- a site's client, which its settings (CHECKGPS) and way points belong to (0: the system's own);
-- statusId 2: a site in use (103_locks.sql)
ALTER TABLE lockgroups ADD COLUMN IF NOT EXISTS clientId INT NOT NULL DEFAULT 0,
    ADD COLUMN IF NOT EXISTS statusId INT NULL;
-- a lock's number and statusId (3: deleted), as 103_locks.sql has them
ALTER TABLE locks ADD COLUMN IF NOT EXISTS lockNumber NVARCHAR(50) NULL, ADD COLUMN IF NOT EXISTS statusId INT NULL;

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

-- THE tickets (104_cyvanex_app.sql, repeated): StatusId is the EnumTicketStatus value + 6 (6
-- Created: waits to be sent to the phone); FootPrintsTicketId the outside helpdesk's own id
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

-- the asset types a ticket's job is at (a code asked for with the ticket opens the site's locks of
-- these types)
CREATE TABLE IF NOT EXISTS DormeniaX_TicketAssetTypes (
    TicketId INT NOT NULL,
    AssetTypeId INT NOT NULL,
    PRIMARY KEY (TicketId, AssetTypeId)
);

-- the code requests (103_keys.sql, 104_cyvanex.sql, repeated): Description OPEN or CLOSE for a
-- request that passed, OPENED or CLOSED once the lock has done it (usp_updateRefStatus)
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
    ADD COLUMN IF NOT EXISTS AssetTypeName NVARCHAR(100) NULL, ADD COLUMN IF NOT EXISTS TicketNumber NVARCHAR(50) NULL;

-- a key's PIN, the AES text 004's AesHelper makes (104_cyvanex.sql)
ALTER TABLE `keys` ADD COLUMN IF NOT EXISTS PIN NVARCHAR(100) NULL;

-- each registration of the app on a phone (WriteAppRegisterLog): its EnumRegisterResult
CREATE TABLE IF NOT EXISTS cgsappregisterlogs (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    IMEI NVARCHAR(50) NULL,
    KeyUserId INT NULL,
    ErrorIndex INT NOT NULL,
    LogTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

DELIMITER //

-- attribute attr of the n-th row of an XML parameter, its entities decoded (ExtractValue leaves
-- them); 103_locks.sql's, repeated
CREATE OR REPLACE FUNCTION ufn_XmlRowValue(x LONGTEXT, n INT, attr VARCHAR(50)) RETURNS NVARCHAR(4000) DETERMINISTIC
BEGIN
    RETURN REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(ExtractValue(x, CONCAT('/*/*[', n, ']/@', attr)),
        '&lt;', '<'), '&gt;', '>'), '&quot;', '"'), '&apos;', ''''), '&amp;', '&');
END //

-- the active key user whose phone (area code and number) ends with the same eight digits, as
-- usp_Cgs2GetUserKeyByMobile (the given script) matches a phone
CREATE OR REPLACE FUNCTION ufn_KeyUserByMobile(mobileNumber NVARCHAR(50)) RETURNS INT READS SQL DATA
    RETURN (SELECT MIN(u.ID) FROM KeyUsers u
            WHERE u.StatusID = 2 AND IFNULL(mobileNumber, '') <> ''
              AND RIGHT(TRIM(CONCAT(IFNULL(u.AreaCode, ''), IFNULL(u.Telephone, ''))), 8) = RIGHT(TRIM(mobileNumber), 8)) //

-- FootPrintTicketHelper ----------------------------------------------------------------------------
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


-- tickets and the locks they open -------------------------------------------------------------------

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

-- CgsUserKeyHelper ---------------------------------------------------------------------------------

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

-- CgsMobileHelper ----------------------------------------------------------------------------------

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
