-- 103 keys: user keys, access rights and access-right profiles, for 003's CommandsManager (direct
-- path). Parameter names as the C# sends them; RETURN values (@errorIndex, @returnvalue) are OUT
-- return_value; columns always qualified (a parameter of the same name would win).
-- Access rights are stored the way 007's encoder procedures read them (accessrights,
-- accessrightslots): scheduleType temporary, permenent or weekly; endDateTime NULL for no end;
-- statusId 1 in force, 2 deleted; onKey 0 while the change still has to reach the key (the encoder
-- writes it, or removes a deleted one, and sets onKey 1); renewableType Daily, Weekly or Monthly.
-- A right of an access-right profile is a row of the same table with keyId 0 and its profileId.
-- The 003 callers send rights as XmlSerializer writes AccessRights: <ArrayOfAccessRight><AccessRight>
-- <ID/><LockID/><LockGroupID/><ScheduleType/><EntityStatus/><StartDate/><EndDate/><XShotTimes/>
-- <TimezoneOffset/><DST/><Renewable/><RenewableSchedule RenewableType= NumberInterval= DayNumber=
-- RenewTime=/><DailySlots><Everyday><Slot ID= StartTime= EndTime=/></Everyday><Weekdays/>...
-- <Sunday/></DailySlots></AccessRight>...; a slot's list names its dailyType (EnumDailySlotType).

ALTER TABLE accessrights ADD COLUMN IF NOT EXISTS profileId INT NOT NULL DEFAULT 0,
    ADD COLUMN IF NOT EXISTS renewable BOOLEAN NOT NULL DEFAULT FALSE,
    ADD COLUMN IF NOT EXISTS shotCounter INT NOT NULL DEFAULT 0,
    ADD COLUMN IF NOT EXISTS timezoneOffset DOUBLE NOT NULL DEFAULT 0,
    ADD COLUMN IF NOT EXISTS dst INT NOT NULL DEFAULT 0;
ALTER TABLE accessrightslots ADD COLUMN IF NOT EXISTS id INT AUTO_INCREMENT PRIMARY KEY FIRST;

CREATE TABLE IF NOT EXISTS accessrightprofiles (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    nameLang1 NVARCHAR(100) NOT NULL,
    nameLang2 NVARCHAR(100) NULL,
    descLang1 NVARCHAR(200) NULL,
    descLang2 NVARCHAR(200) NULL
);

-- User keys are 006's `keys`, written by the encoder: a new key waits for the encoder of the account
-- that made it (userId, processType Userkey_Init, operationStatus Pending) with a new 5-byte system
-- name and 16-byte system code; name holds nameLang1. StatusID as EnumUserKeyStatus, from what the
-- encoder and this file write: 1 Original, 2 Initialized (init_Completed), 3 Cancelled (deleted),
-- 4 Failed (Wrong_Key_Type), 5 AccessRightsFailed. A deleted key that was returned is erased when the
-- encoder next sees it (keyStatus PendingDelete); one that was not is Deleted at once and barred
-- from the locks its rights open (blacklists, for a transfer key to take there; blacklistedKeys,
-- which 003's pending-data SQL reads, syncStatusId 1 until then). deleteReason as 003's deleted-keys
-- report reads it (0 returned, 1 lost, 2 defective, 3 stolen, 4 blacklisted by SMS, 6 damaged),
-- deleteType its key action (Deleted, Blacklisted), deletedBy the account, deletedKeyUserId the holder
-- it had (the key user holds it no longer, Keyuser_Keys).
-- A key's holder, group, vendor and asset types are in 103_keyusers.sql's tables (KeyUsers,
-- Keyuser_Keys, keygroups, keys.keyGroupId and VendorName, assettypes, keyassettypes), which loads
-- first, as is its ufn_getParentDepartsByID (a department's path); a key's department is its
-- holder's when made, then as edited; oprArea is a directions ID (operational area); a key made at
-- the encoder is marked by 103_encoder.sql's usp_ACUpdateKeyAfterInit.
ALTER TABLE `keys` ADD COLUMN IF NOT EXISTS nameLang2 NVARCHAR(100) NULL,
    ADD COLUMN IF NOT EXISTS descLang1 NVARCHAR(200) NULL, ADD COLUMN IF NOT EXISTS descLang2 NVARCHAR(200) NULL,
    ADD COLUMN IF NOT EXISTS locLang1 NVARCHAR(200) NULL, ADD COLUMN IF NOT EXISTS locLang2 NVARCHAR(200) NULL,
    ADD COLUMN IF NOT EXISTS serialNumber NVARCHAR(50) NULL, ADD COLUMN IF NOT EXISTS oprArea INT NOT NULL DEFAULT 0,
    ADD COLUMN IF NOT EXISTS deptId INT NULL,
    ADD COLUMN IF NOT EXISTS deleteReason INT NULL, ADD COLUMN IF NOT EXISTS deleteType NVARCHAR(20) NULL,
    ADD COLUMN IF NOT EXISTS deletedDate DATETIME NULL, ADD COLUMN IF NOT EXISTS deletedBy INT NULL,
    ADD COLUMN IF NOT EXISTS deletedKeyUserId INT NULL,
    ADD COLUMN IF NOT EXISTS StatusID INT AS (CASE WHEN keyStatus IN ('PendingDelete', 'Deleted') OR operationStatus = 'Deleted' THEN 3
        WHEN keyStatus = 'AccessRightsFailed' THEN 5 WHEN operationStatus = 'init_Completed' THEN 2
        WHEN operationStatus = 'Wrong_Key_Type' THEN 4 ELSE 1 END) VIRTUAL;

-- the key types 003 names (UserKey.UserKeyType); a CGS key's firmware starts with CG
INSERT IGNORE INTO keytypes (id, name, firmwareVersions) VALUES (1, 'Normal Key', NULL), (2, 'CGS Plus Key', 'CG');

CREATE TABLE IF NOT EXISTS blacklistedKeys (
    keyid INT PRIMARY KEY,
    syncStatusId INT NOT NULL DEFAULT 1
);

-- a CGS key's requests for a site (lock group): OperationType O open, C close, CI check-in,
-- CO check-out; a close is done when its Description reads CLOSED (004's CheckSiteStatus)
CREATE TABLE IF NOT EXISTS cgscoderequestlogs (
    LogId INT AUTO_INCREMENT PRIMARY KEY,
    KeyId INT NOT NULL,
    LockGroupId INT NULL,
    OperationType VARCHAR(10) NULL,
    Description NVARCHAR(50) NULL,
    ErrorIndex INT NOT NULL DEFAULT 0,
    EventTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

DELIMITER //

-- Stores the n-th right of the XML for the key (keyId) or the profile (profileId): a new row when
-- rightId is 0, else the row rightId; its slots are written anew. The right waits for the encoder.
CREATE OR REPLACE PROCEDURE usp_SaveAccessRightFromXml(IN xml LONGTEXT, IN n INT, IN keyId INT, IN profileId INT,
    INOUT rightId INT)
BEGIN
    DECLARE p VARCHAR(100) DEFAULT CONCAT('//AccessRight[', n, ']');
    DECLARE schedule VARCHAR(20) DEFAULT CASE ExtractValue(xml, CONCAT(p, '/ScheduleType'))
        WHEN 'Temporary' THEN 'temporary' WHEN 'Permanent' THEN 'permenent' ELSE 'weekly' END;
    DECLARE startText VARCHAR(30) DEFAULT ExtractValue(xml, CONCAT(p, '/StartDate'));
    DECLARE endText VARCHAR(30) DEFAULT ExtractValue(xml, CONCAT(p, '/EndDate'));
    DECLARE isRenewable BOOLEAN DEFAULT ExtractValue(xml, CONCAT(p, '/Renewable')) = 'true'
        AND ExtractValue(xml, CONCAT('count(', p, '/RenewableSchedule)')) > 0;
    DECLARE days VARCHAR(100) DEFAULT 'Everyday,Weekdays,Weekends,Monday,Tuesday,Wednesday,Thursday,Friday,Saturday,Sunday';
    DECLARE d INT DEFAULT 1;
    DECLARE i INT;
    DECLARE slotPath VARCHAR(200);
    IF rightId = 0 THEN
        INSERT INTO accessrights (keyId, profileId, scheduleType, startDateTime) VALUES (keyId, profileId, schedule, NOW());
        SET rightId = LAST_INSERT_ID();
    END IF;
    UPDATE accessrights a SET
        a.lockId = IFNULL(NULLIF(ExtractValue(xml, CONCAT(p, '/LockID')), ''), 0),
        a.lockGroupId = IFNULL(NULLIF(ExtractValue(xml, CONCAT(p, '/LockGroupID')), ''), 0),
        a.scheduleType = schedule,
        a.startDateTime = IFNULL(CAST(NULLIF(startText, '') AS DATETIME), a.startDateTime),
        a.endDateTime = CAST(NULLIF(NULLIF(endText, ''), '0') AS DATETIME),
        a.shotCounter = IFNULL(NULLIF(ExtractValue(xml, CONCAT(p, '/XShotTimes')), ''), 0),
        a.timezoneOffset = IFNULL(NULLIF(ExtractValue(xml, CONCAT(p, '/TimezoneOffset')), ''), 0),
        a.dst = IFNULL(NULLIF(ExtractValue(xml, CONCAT(p, '/DST')), ''), 0),
        a.renewable = isRenewable,
        a.renewableType = IF(isRenewable, ExtractValue(xml, CONCAT(p, '/RenewableSchedule/@RenewableType')), NULL),
        a.numberInterval = IF(isRenewable, ExtractValue(xml, CONCAT(p, '/RenewableSchedule/@NumberInterval')), NULL),
        a.dayNumber = IF(isRenewable, ExtractValue(xml, CONCAT(p, '/RenewableSchedule/@DayNumber')), NULL),
        a.renewTime = IF(isRenewable, ExtractValue(xml, CONCAT(p, '/RenewableSchedule/@RenewTime')), NULL),
        a.renewedUntil = NULL, a.statusId = 1, a.onKey = 0
    WHERE a.id = rightId;
    DELETE FROM accessrightslots WHERE accessRightId = rightId;
    WHILE d <= 10 DO
        SET slotPath = CONCAT(p, '/DailySlots/', SUBSTRING_INDEX(SUBSTRING_INDEX(days, ',', d), ',', -1), '/Slot');
        SET i = 1;
        WHILE i <= ExtractValue(xml, CONCAT('count(', slotPath, ')')) DO
            INSERT INTO accessrightslots (accessRightId, dailyType, startTime, endTime)
            VALUES (rightId, d, ExtractValue(xml, CONCAT(slotPath, '[', i, ']/@StartTime')),
                    ExtractValue(xml, CONCAT(slotPath, '[', i, ']/@EndTime')));
            SET i = i + 1;
        END WHILE;
        SET d = d + 1;
    END WHILE;
END //

-- Stores the rights of the XML for a key (keyId) or a profile (profileId), by their EntityStatus
-- (byStatus): Added ones as new rows, Changed ones over their row, Deleted ones marked deleted for
-- the encoder to remove from the key, Unchanged ones stay; else every one not Deleted as a new row
-- (rights given anew, such as a profile's). idList: the ids of the rows written.
CREATE OR REPLACE PROCEDURE usp_SaveAccessRightsFromXml(IN xml LONGTEXT, IN keyId INT, IN profileId INT, IN byStatus BOOLEAN,
    OUT idList VARCHAR(4000))
BEGIN
    DECLARE n INT DEFAULT 1;
    DECLARE rightId INT;
    DECLARE entityStatus VARCHAR(20);
    SET idList = '';
    WHILE n <= ExtractValue(xml, 'count(//AccessRight)') DO
        SET entityStatus = ExtractValue(xml, CONCAT('//AccessRight[', n, ']/EntityStatus'));
        SET rightId = IF(byStatus AND entityStatus <> 'Added', ExtractValue(xml, CONCAT('//AccessRight[', n, ']/ID')), 0);
        IF byStatus AND entityStatus = 'Deleted' THEN
            UPDATE accessrights a SET a.statusId = 2, a.onKey = 0 WHERE a.id = rightId AND a.keyId = keyId AND a.profileId = profileId;
        ELSEIF (rightId = 0 AND entityStatus <> 'Deleted') OR (entityStatus = 'Changed'
               AND EXISTS (SELECT 1 FROM accessrights a WHERE a.id = rightId AND a.keyId = keyId AND a.profileId = profileId)) THEN
            CALL usp_SaveAccessRightFromXml(xml, n, keyId, profileId, rightId);
            SET idList = CONCAT_WS(',', NULLIF(idList, ''), rightId);
        END IF;
        SET n = n + 1;
    END WHILE;
END //

-- the rights of a key or profile as GetAccessRightsByKeyID reads them, one row per time slot
CREATE OR REPLACE PROCEDURE usp_getAccessRights(IN keyId INT, IN profileId INT)
BEGIN
    SELECT a.id AS ID, a.renewable AS ARRenewable,
           CASE a.scheduleType WHEN 'permenent' THEN 1 WHEN 'temporary' THEN 2 ELSE 3 END AS ARScheduleTypeID,
           a.lockId, l.name AS lnameLang1, l.systemName AS lockSystemName, l.systemCode AS lockSystemCode,
           a.lockGroupId AS lockgroupID, g.name AS lgnameLang1, g.systemName AS lockGroupSystemName,
           g.systemCode AS lockGroupSystemCode, lg.name AS lockslockGroupName, a.shotCounter,
           DATE_FORMAT(a.startDateTime, '%Y-%m-%d %H:%i:%s') AS startDateTime,
           IFNULL(DATE_FORMAT(a.endDateTime, '%Y-%m-%d %H:%i:%s'), '0') AS endDateTime, a.timezoneOffset AS `offset`,
           CASE a.renewableType WHEN 'Daily' THEN 1 WHEN 'Weekly' THEN 2 WHEN 'Monthly' THEN 3 END AS ARRenewableTypeID,
           a.numberInterval, a.dayNumber, a.renewTime, s.id AS dsid, s.dailyType, s.startTime, s.endTime
    FROM accessrights a LEFT JOIN locks l ON l.id = a.lockId LEFT JOIN lockgroups lg ON lg.id = l.lockGroupId
         LEFT JOIN lockgroups g ON g.id = a.lockGroupId LEFT JOIN accessrightslots s ON s.accessRightId = a.id
    WHERE a.keyId = keyId AND a.profileId = profileId AND a.statusId = 1
    ORDER BY a.id, s.id;
END //

CREATE OR REPLACE PROCEDURE usp_CreateAccessRights(IN accountid INT, IN sessionID NVARCHAR(100), IN keyid INT,
    IN ARXML LONGTEXT, OUT accessRightIdList NVARCHAR(4000), OUT return_value BIGINT)
BEGIN
    CALL usp_SaveAccessRightsFromXml(ARXML, keyid, 0, FALSE, accessRightIdList);
    SET return_value = 0;
END //

-- ModifyAccessRight sends one right (accessRightID, accessRightXML); ModifyKeyAccessRight the
-- rights of a key by their EntityStatus (keyid, ARXML) and gets the ids it stored back.
CREATE OR REPLACE PROCEDURE usp_UpdateAccessRights(IN accountid INT, IN session NVARCHAR(100), IN sessionID NVARCHAR(100),
    IN accessRightID INT, IN accessRightXML LONGTEXT, IN keyid INT, IN ARXML LONGTEXT,
    OUT accessRightIdList NVARCHAR(4000), OUT return_value BIGINT)
BEGIN
    DECLARE rightId INT DEFAULT accessRightID;
    DECLARE rightKeyId INT;
    IF ARXML IS NOT NULL THEN
        CALL usp_SaveAccessRightsFromXml(ARXML, keyid, 0, TRUE, accessRightIdList);
    ELSE
        SELECT a.keyId INTO rightKeyId FROM accessrights a WHERE a.id = accessRightID AND a.profileId = 0;
        IF rightKeyId IS NOT NULL THEN
            CALL usp_SaveAccessRightFromXml(accessRightXML, 1, rightKeyId, 0, rightId);
        END IF;
    END IF;
    SET return_value = 0;
END //

-- the rights of a CGS Plus key take effect at once: no encoder writes them
CREATE OR REPLACE PROCEDURE usp_UpdateCgsPlusUserKeyAccessRights(IN accountId INT, IN session NVARCHAR(100),
    IN KeyId INT, IN AccessRightIDs NVARCHAR(4000), OUT return_value BIGINT)
BEGIN
    UPDATE accessrights a SET a.onKey = 1 WHERE a.keyId = KeyId AND FIND_IN_SET(a.id, AccessRightIDs);
    SET return_value = 0;
END //

-- a key's right is marked deleted for the encoder to remove it from the key; a profile's is dropped
CREATE OR REPLACE PROCEDURE usp_deleteAccessRight(IN accountid INT, IN session NVARCHAR(100), IN accessRightID INT,
    OUT return_value BIGINT)
BEGIN
    UPDATE accessrights a SET a.statusId = 2, a.onKey = 0 WHERE a.id = accessRightID AND a.profileId = 0;
    DELETE FROM accessrightslots WHERE accessrightslots.accessRightId IN
        (SELECT a.id FROM accessrights a WHERE a.id = accessRightID AND a.profileId <> 0);
    DELETE FROM accessrights WHERE accessrights.id = accessRightID AND accessrights.profileId <> 0;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_getAccessRightsByKeyID(IN accountid INT, IN session NVARCHAR(100), IN keyid INT,
    IN needsession BOOLEAN, OUT return_value BIGINT)
BEGIN
    CALL usp_getAccessRights(keyid, 0);
    SET return_value = 0;
END //

-- keyid carries the profile's id
CREATE OR REPLACE PROCEDURE usp_getAccessRightsByProfileID(IN accountid INT, IN session NVARCHAR(100), IN keyid INT,
    IN needsession BOOLEAN, OUT return_value BIGINT)
BEGIN
    CALL usp_getAccessRights(0, keyid);
    SET return_value = 0;
END //

-- how many other rights in force of the key open the same lock, or the same lock group
CREATE OR REPLACE PROCEDURE usp_CheckKeyAccessRightExist(IN accountid INT, IN session NVARCHAR(100),
    IN accessrightid INT, IN keyid INT, IN lockid INT, IN lockgroupid INT, OUT return_value BIGINT)
BEGIN
    DECLARE n INT;
    SET n = (SELECT COUNT(*) FROM accessrights a WHERE a.keyId = keyid AND a.profileId = 0 AND a.statusId = 1
             AND a.id <> accessrightid AND a.lockId = lockid AND (lockid <> 0 OR a.lockGroupId = lockgroupid));
    SELECT n;
    SET return_value = 0;
END //

-- the same for a profile: keyid carries the profile's id, accessrightid the profile right's
CREATE OR REPLACE PROCEDURE usp_CheckAccessRightProfileExist(IN accountid INT, IN session NVARCHAR(100),
    IN accessrightid INT, IN keyid INT, IN lockid INT, IN lockgroupid INT, OUT return_value BIGINT)
BEGIN
    DECLARE n INT;
    SET n = (SELECT COUNT(*) FROM accessrights a WHERE a.profileId = keyid AND keyid <> 0 AND a.statusId = 1
             AND a.id <> accessrightid AND a.lockId = lockid AND (lockid <> 0 OR a.lockGroupId = lockgroupid));
    SELECT n;
    SET return_value = 0;
END //

-- after the encoder wrote a key's changed rights: they are on the key, or the key is marked
-- AccessRightsFailed (EnumUserKeyStatus 5) and its rights stay pending
CREATE OR REPLACE PROCEDURE usp_UpdateAccessRightAfterUpdated(IN keySystemName VARBINARY(16), IN isSucceed BOOLEAN,
    OUT return_value BIGINT)
BEGIN
    IF isSucceed THEN
        UPDATE accessrights a JOIN `keys` k ON k.id = a.keyId SET a.onKey = 1
        WHERE k.systemName = keySystemName AND a.profileId = 0 AND a.onKey = 0;
        UPDATE `keys` k SET k.keyStatus = NULL WHERE k.systemName = keySystemName AND k.keyStatus = 'AccessRightsFailed';
    ELSE
        UPDATE `keys` k SET k.keyStatus = 'AccessRightsFailed' WHERE k.systemName = keySystemName AND k.keyStatus IS NULL;
    END IF;
    SET return_value = 0;
END //

-- access-right profiles: a profile's rights are replaced by those of the XML
CREATE OR REPLACE PROCEDURE usp_CreateARProfile(IN accountid INT, IN sessionID NVARCHAR(100), IN namelang1 NVARCHAR(100),
    IN namelang2 NVARCHAR(100), IN desclang1 NVARCHAR(200), IN desclang2 NVARCHAR(200), IN ARXml LONGTEXT,
    OUT return_value BIGINT)
BEGIN
    DECLARE ids VARCHAR(4000);
    INSERT INTO accessrightprofiles (nameLang1, nameLang2, descLang1, descLang2) VALUES (namelang1, namelang2, desclang1, desclang2);
    CALL usp_SaveAccessRightsFromXml(ARXml, 0, LAST_INSERT_ID(), FALSE, ids);
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_UpdateARProfile(IN accountid INT, IN sessionID NVARCHAR(100), IN namelang1 NVARCHAR(100),
    IN namelang2 NVARCHAR(100), IN desclang1 NVARCHAR(200), IN desclang2 NVARCHAR(200), IN ARProfileId INT,
    IN ARXml LONGTEXT, OUT return_value BIGINT)
BEGIN
    DECLARE ids VARCHAR(4000);
    UPDATE accessrightprofiles p SET p.nameLang1 = namelang1, p.nameLang2 = namelang2, p.descLang1 = desclang1,
        p.descLang2 = desclang2 WHERE p.ID = ARProfileId;
    IF EXISTS (SELECT 1 FROM accessrightprofiles p WHERE p.ID = ARProfileId) THEN
        CALL usp_DeleteProfileRights(ARProfileId);
        CALL usp_SaveAccessRightsFromXml(ARXml, 0, ARProfileId, FALSE, ids);
    END IF;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_DeleteProfileRights(IN profileId INT)
BEGIN
    DELETE FROM accessrightslots WHERE accessrightslots.accessRightId IN
        (SELECT a.id FROM accessrights a WHERE a.profileId = profileId AND profileId <> 0);
    DELETE FROM accessrights WHERE accessrights.profileId = profileId AND profileId <> 0;
END //

CREATE OR REPLACE PROCEDURE usp_DeleteARProfile(IN accountid INT, IN sessionID NVARCHAR(100), IN namelang1 NVARCHAR(100),
    IN namelang2 NVARCHAR(100), IN ARProfileId INT, OUT return_value BIGINT)
BEGIN
    CALL usp_DeleteProfileRights(ARProfileId);
    DELETE FROM accessrightprofiles WHERE accessrightprofiles.ID = ARProfileId;
    SET return_value = 0;
END //

-- how many other profiles carry one of the two names
CREATE OR REPLACE PROCEDURE usp_CheckARProfileNameExist(IN accountid INT, IN session NVARCHAR(100), IN namelang1 NVARCHAR(100),
    IN namelang2 NVARCHAR(100), IN profileid INT, OUT return_value BIGINT)
BEGIN
    DECLARE n INT;
    SET n = (SELECT COUNT(*) FROM accessrightprofiles p WHERE p.ID <> profileid
             AND (p.nameLang1 = namelang1 OR p.nameLang2 = NULLIF(namelang2, '')));
    SELECT n;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_getAccessRightProfilesByKeyword(IN accountid INT, IN session NVARCHAR(100),
    IN keyword NVARCHAR(100), OUT return_value BIGINT)
BEGIN
    SELECT p.ID, p.nameLang1 AS namelang1, p.nameLang2 AS namelang2, p.descLang1 AS desclang1, p.descLang2 AS desclang2
    FROM accessrightprofiles p
    WHERE IFNULL(keyword, '') = '' OR CONCAT_WS(' ', p.nameLang1, p.nameLang2, p.descLang1, p.descLang2) LIKE CONCAT('%', keyword, '%')
    ORDER BY p.ID;
    SET return_value = 0;
END //

-- user keys

CREATE OR REPLACE PROCEDURE usp_createkey(IN accountid INT, IN session NVARCHAR(100), IN namelang1 NVARCHAR(100),
    IN namelang2 NVARCHAR(100), IN descLang1 NVARCHAR(200), IN descLang2 NVARCHAR(200), IN locLang1 NVARCHAR(200),
    IN locLang2 NVARCHAR(200), IN serialnumber NVARCHAR(50), IN keygroupId INT, IN keyuserid INT, IN KeyType NVARCHAR(50),
    IN AssetTypeIds NVARCHAR(4000), IN OprArea INT, IN VendorName NVARCHAR(100), OUT keyid INT,
    OUT keySystemName BINARY(5), OUT keySystemCode BINARY(16), OUT return_value BIGINT)
BEGIN
    SET keySystemName = ufn_NewKeySystemName();
    SET keySystemCode = RANDOM_BYTES(16);
    INSERT INTO `keys` (name, nameLang2, descLang1, descLang2, locLang1, locLang2, serialNumber, keyGroupId, keyTypeId,
                        oprArea, VendorName, deptId, systemName, systemCode, userId, processType, operationStatus)
    VALUES (namelang1, namelang2, descLang1, descLang2, locLang1, locLang2, serialnumber, NULLIF(keygroupId, 0),
            (SELECT t.id FROM keytypes t WHERE t.name = KeyType ORDER BY t.id LIMIT 1), IFNULL(OprArea, 0), VendorName,
            (SELECT u.deptId FROM KeyUsers u WHERE u.ID = keyuserid), keySystemName, keySystemCode, accountid,
            'Userkey_Init', 'Pending');
    SET keyid = LAST_INSERT_ID();
    IF keyuserid > 0 THEN
        INSERT INTO Keyuser_Keys (KeyId, KeyUserId) VALUES (keyid, keyuserid);
    END IF;
    INSERT INTO keyassettypes (KeyId, AssetTypeId) SELECT keyid, t.ID FROM assettypes t WHERE FIND_IN_SET(t.ID, AssetTypeIds);
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_updateKey(IN accountid INT, IN keyid INT, IN session NVARCHAR(100), IN namelang1 NVARCHAR(100),
    IN namelang2 NVARCHAR(100), IN descLang1 NVARCHAR(200), IN descLang2 NVARCHAR(200), IN locLang1 NVARCHAR(200),
    IN locLang2 NVARCHAR(200), IN serialnumber NVARCHAR(50), IN keygroupId INT, IN keyType NVARCHAR(50),
    IN AssetTypeIds NVARCHAR(4000), IN OprArea INT, IN deptId INT, IN VendorName NVARCHAR(100), OUT return_value BIGINT)
BEGIN
    UPDATE `keys` k SET k.name = namelang1, k.nameLang2 = namelang2, k.descLang1 = descLang1, k.descLang2 = descLang2,
        k.locLang1 = locLang1, k.locLang2 = locLang2, k.serialNumber = serialnumber, k.keyGroupId = NULLIF(keygroupId, 0),
        k.keyTypeId = (SELECT t.id FROM keytypes t WHERE t.name = keyType ORDER BY t.id LIMIT 1), k.oprArea = IFNULL(OprArea, 0),
        k.deptId = NULLIF(deptId, 0), k.VendorName = VendorName
    WHERE k.id = keyid;
    DELETE FROM keyassettypes WHERE keyassettypes.KeyId = keyid;
    INSERT INTO keyassettypes (KeyId, AssetTypeId) SELECT keyid, t.ID FROM assettypes t WHERE FIND_IN_SET(t.ID, AssetTypeIds);
    SET return_value = 0;
END //

-- see the head of the file: a key never written is simply dropped from the encoder's work
CREATE OR REPLACE PROCEDURE usp_DeleteUserKey(IN accountId INT, IN keyId INT, IN isKeyReturned BOOLEAN, IN delReason INT,
    IN delType NVARCHAR(20))
BEGIN
    DECLARE written BOOLEAN DEFAULT EXISTS (SELECT 1 FROM `keys` k WHERE k.id = keyId AND k.operationStatus = 'init_Completed');
    IF written AND NOT isKeyReturned THEN
        INSERT INTO blacklists (keyId, lockId)
        SELECT DISTINCT keyId, l.id FROM accessrights a JOIN locks l ON l.id = a.lockId OR (a.lockId = 0 AND l.lockGroupId = a.lockGroupId)
        WHERE a.keyId = keyId AND a.profileId = 0 AND (a.statusId = 1 OR a.onKey = 0)
          AND NOT EXISTS (SELECT 1 FROM blacklists b WHERE b.keyId = keyId AND b.lockId = l.id AND b.sent = 0);
        INSERT IGNORE INTO blacklistedKeys (keyid, syncStatusId) VALUES (keyId, 1);
    END IF;
    UPDATE accessrights a SET a.statusId = 2 WHERE a.keyId = keyId AND a.profileId = 0;
    UPDATE `keys` k SET k.keyStatus = IF(written AND isKeyReturned, 'PendingDelete', 'Deleted'),
        k.operationStatus = IF(written, k.operationStatus, 'Deleted'), k.deleteReason = delReason, k.deleteType = delType,
        k.deletedDate = NOW(), k.deletedBy = accountId,
        k.deletedKeyUserId = (SELECT u.KeyUserId FROM Keyuser_Keys u WHERE u.KeyId = keyId)
    WHERE k.id = keyId AND k.StatusID <> 3;
    DELETE FROM Keyuser_Keys WHERE Keyuser_Keys.KeyId = keyId;
END //

CREATE OR REPLACE PROCEDURE usp_deletekey(IN accountId INT, IN session NVARCHAR(100), IN keyid INT, IN isKeyReturned BOOLEAN,
    IN delReason INT, IN delType NVARCHAR(20), OUT return_value BIGINT)
BEGIN
    CALL usp_DeleteUserKey(accountId, keyid, isKeyReturned, delReason, delType);
    SET return_value = 0;
END //

-- a key reported lost by SMS: deleted as not returned (reason 4) and blacklisted
CREATE OR REPLACE PROCEDURE usp_BlacklistKeyBySmsGateway(IN accountid INT, IN session NVARCHAR(100), IN keyId INT,
    OUT return_value BIGINT)
BEGIN
    CALL usp_DeleteUserKey(accountid, keyId, FALSE, 4, 'Blacklisted');
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_getAllKeys(IN accountid INT, IN session NVARCHAR(100), OUT return_value BIGINT)
BEGIN
    SELECT k.id, k.name AS namelang1, k.nameLang2 AS namelang2 FROM `keys` k WHERE k.StatusID <> 3 ORDER BY k.id;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_getKeysInKeygroup(IN keygroupid INT, OUT return_value BIGINT)
BEGIN
    SELECT k.id, k.name AS namelang1, k.nameLang2 AS namelang2 FROM `keys` k
    WHERE k.keyGroupId = keygroupid AND k.StatusID <> 3 ORDER BY k.id;
    SET return_value = 0;
END //

-- AssetTypeId: the key's asset type ids, comma-separated
CREATE OR REPLACE PROCEDURE usp_getUserKeyInfo(IN accountid INT, IN session NVARCHAR(100), IN keyid INT, OUT return_value BIGINT)
BEGIN
    SELECT k.name AS nameLang1, k.nameLang2, k.descLang1, k.descLang2, k.locLang1, k.locLang2, k.serialNumber AS serialnumber,
           k.keyGroupId AS keygroupid, (SELECT GROUP_CONCAT(t.AssetTypeId ORDER BY t.AssetTypeId) FROM keyassettypes t
           WHERE t.KeyId = k.id) AS AssetTypeId, k.oprArea AS OprArea, k.deptId AS DeptId
    FROM `keys` k WHERE k.id = keyid;
    SET return_value = 0;
END //

-- the keys in force that no key user holds
CREATE OR REPLACE PROCEDURE usp_getFreeKeys(IN accountid INT, IN session NVARCHAR(100), OUT return_value BIGINT)
BEGIN
    SELECT k.id, k.name AS nameLang1, k.nameLang2 FROM `keys` k
    WHERE k.StatusID <> 3 AND NOT EXISTS (SELECT 1 FROM Keyuser_Keys u WHERE u.KeyId = k.id) ORDER BY k.id;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_GetUserKeyStatus(IN accountid INT, IN session NVARCHAR(100), IN keyid INT, OUT return_value BIGINT)
BEGIN
    SELECT k.StatusID FROM `keys` k WHERE k.id = keyid;
    SET return_value = 0;
END //

-- how many other keys in force carry the serial number (CheckType is not needed to tell)
CREATE OR REPLACE PROCEDURE usp_CheckKeySerialNumberExist(IN accountid INT, IN session NVARCHAR(100), IN serialnumber NVARCHAR(50),
    IN CheckType INT, IN keyid INT, OUT return_value BIGINT)
BEGIN
    DECLARE n INT;
    SET n = (SELECT COUNT(*) FROM `keys` k WHERE k.serialNumber = serialnumber AND k.id <> keyid AND k.StatusID <> 3);
    SELECT n;
    SET return_value = 0;
END //

-- how many other keys in force carry one of the two names
CREATE OR REPLACE PROCEDURE usp_CheckKeyNameExist(IN accountid INT, IN session NVARCHAR(100), IN namelang1 NVARCHAR(100),
    IN namelang2 NVARCHAR(100), IN keyid INT, OUT return_value BIGINT)
BEGIN
    DECLARE n INT;
    SET n = (SELECT COUNT(*) FROM `keys` k WHERE k.id <> keyid AND k.StatusID <> 3
             AND (k.name = namelang1 OR k.nameLang2 = NULLIF(namelang2, '')));
    SELECT n;
    SET return_value = 0;
END //

-- the keys in force whose names, serial number, description, holder or group hold the keyword
CREATE OR REPLACE PROCEDURE usp_getKeysByKeyword(IN accountid INT, IN session NVARCHAR(100), IN keyword NVARCHAR(100),
    OUT return_value BIGINT)
BEGIN
    SELECT k.id AS ID, k.name AS nameLang1, k.nameLang2, k.serialNumber AS serialnumber, k.descLang1, k.descLang2,
           k.keyGroupId AS keygroupid, u.fnameLang1, u.lnameLang1, u.fnameLang2, u.lnameLang2, k.systemCode, k.systemName,
           k.firmwareVersion AS FirmVersion, g.nameLang1 AS kgNameLang1, g.nameLang2 AS kgNameLang2, k.oprArea AS OprArea,
           k.deptId AS DeptId, ufn_getParentDepartsByID(k.deptId) AS DeptName, r.Name AS OperationAreaName, k.VendorName, t.name AS KeyType
    FROM `keys` k LEFT JOIN Keyuser_Keys uk ON uk.KeyId = k.id LEFT JOIN KeyUsers u ON u.ID = uk.KeyUserId
         LEFT JOIN keygroups g ON g.id = k.keyGroupId LEFT JOIN directions r ON r.ID = k.oprArea LEFT JOIN keytypes t ON t.id = k.keyTypeId
    WHERE k.StatusID <> 3 AND (IFNULL(keyword, '') = '' OR CONCAT_WS(' ', k.name, k.nameLang2, k.serialNumber, k.descLang1,
          k.descLang2, u.fnameLang1, u.lnameLang1, u.fnameLang2, u.lnameLang2, g.nameLang1, g.nameLang2) LIKE CONCAT('%', keyword, '%'))
    ORDER BY k.id;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_GetUserKeyAssetTypes(IN AccountId INT, IN Session NVARCHAR(100), OUT return_value BIGINT)
BEGIN
    SELECT a.KeyId, a.AssetTypeId, t.TypeName AS AssetTypeName
    FROM keyassettypes a JOIN assettypes t ON t.ID = a.AssetTypeId JOIN `keys` k ON k.id = a.KeyId
    WHERE k.StatusID <> 3 ORDER BY a.KeyId, a.AssetTypeId;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_getSerialNumberByKeySystemName(IN keySystemName VARBINARY(16), OUT return_value BIGINT)
BEGIN
    SELECT k.serialNumber AS serialnumber FROM `keys` k WHERE k.systemName = keySystemName;
    SET return_value = 0;
END //

-- the keys in force of a key user that hold no access right in force yet (ActivateAccessRights gives them)
CREATE OR REPLACE PROCEDURE usp_GetToBeActivatedUserKeys(IN accountid INT, IN session NVARCHAR(100), OUT return_value BIGINT)
BEGIN
    SELECT k.id AS KeyId, k.serialNumber AS SerialNumber, t.name AS KeyType, k.VendorName,
           ufn_getParentDepartsByID(k.deptId) AS OrganizationName,
           k.oprArea AS OprArea, k.systemCode AS SystemCode, k.systemName AS SystemName, k.firmwareVersion AS FirmVersion,
           u.ID AS KeyUserId, u.fnameLang1 AS KuFirstName, u.lnameLang1 AS KuLastName
    FROM `keys` k JOIN Keyuser_Keys uk ON uk.KeyId = k.id JOIN KeyUsers u ON u.ID = uk.KeyUserId
         LEFT JOIN keytypes t ON t.id = k.keyTypeId
    WHERE k.StatusID <> 3 AND NOT EXISTS (SELECT 1 FROM accessrights a WHERE a.keyId = k.id AND a.profileId = 0 AND a.statusId = 1)
    ORDER BY k.id;
    SET return_value = 0;
END //

-- 1 when the site the key last asked for (a request that passed: ErrorIndex 1, EnumRequestResult.RequestSuccess as
-- 004 logs it) is closed again, or it asked for none
CREATE OR REPLACE FUNCTION ufn_IsRequestedSiteClosed(keyId INT) RETURNS BOOLEAN READS SQL DATA
BEGIN
    DECLARE opType VARCHAR(10);
    DECLARE descr NVARCHAR(50);
    SELECT c.OperationType, c.Description INTO opType, descr FROM cgscoderequestlogs c
    WHERE c.KeyId = keyId AND c.ErrorIndex = 1 AND c.LockGroupId > 0 ORDER BY c.EventTime DESC, c.LogId DESC LIMIT 1;
    RETURN opType IS NULL OR opType = 'CO' OR (opType = 'C' AND IFNULL(descr, '') <> 'CLOSE');
END //

DELIMITER ;
