-- 007 MineRia: the encoder service. It has no login, so Login.ClientId stays 0 and the bridge reads
-- client 0's system password before it talks to a key: the service's own row.
-- The encoder workflow's procedures (EncoderEngine through 002's CommandDBEnginee/EncoderManager,
-- relayed by GarvaRix), each written from its caller: parameter names as the C# sends them, result
-- columns as it reads them, the @errorIndex return value as OUT return_value.
-- A user key (`keys`) or transfer key (transkeys) is found by its system name; the encoder writes
-- back its battery (0 low, 1 full) and firmware version. An access right belongs to a user key and
-- opens a lock (lockId) or a lock group (lockGroupId, lockId 0); statusId 1 is a right in force,
-- 2 a deleted one; onKey 0 means the change still has to reach the key, 1 that the key holds it.
-- A renewable right (renewableType Daily, Weekly or Monthly) is written with the end of its current
-- cycle (renewedUntil); once that has passed the key is pending renewal.
-- keyStatus PendingDelete: the key is erased when the encoder next sees it (then Deleted).
-- A lock waiting for a transfer key to take it to the door: processType Lock_Init (a new lock) or
-- Lock_Delete, operationStatus Pending; then init_Completed or Deleted. A blacklist entry bars a
-- user key from a lock until a transfer key has taken it (sent 1).
-- Logs and events are kept as the encoder workflow sends them (its XML attributes).

INSERT IGNORE INTO systempasswords (clientId, systemPassword)
VALUES (0, UNHEX('4D696E65526961205379734B65793037'));

ALTER TABLE `keys` ADD COLUMN batteryStatus INT NULL, ADD COLUMN firmwareVersion VARCHAR(20) NULL,
    ADD COLUMN keyStatus VARCHAR(20) NULL, ADD COLUMN createdDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP;
ALTER TABLE transkeys ADD COLUMN batteryStatus INT NULL, ADD COLUMN firmwareVersion VARCHAR(20) NULL,
    ADD COLUMN keyStatus VARCHAR(20) NULL, ADD COLUMN createdDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP;

-- scheduleType as the readers spell it: temporary, permenent, weekly; endDateTime NULL: no end
CREATE TABLE IF NOT EXISTS accessrights (
    id INT AUTO_INCREMENT PRIMARY KEY,
    keyId INT NOT NULL,
    lockId INT NOT NULL DEFAULT 0,
    lockGroupId INT NOT NULL DEFAULT 0,
    scheduleType VARCHAR(20) NOT NULL,
    startDateTime DATETIME NOT NULL,
    endDateTime DATETIME NULL,
    statusId INT NOT NULL DEFAULT 1,
    onKey INT NOT NULL DEFAULT 0,
    renewableType VARCHAR(20) NULL,
    numberInterval INT NULL,
    dayNumber INT NULL,
    renewTime VARCHAR(5) NULL,
    renewedUntil DATETIME NULL
);

-- a weekly right's time slots; dailyType as EnumDailySlotType (1 Everyday ... 10 Sunday)
CREATE TABLE IF NOT EXISTS accessrightslots (
    accessRightId INT NOT NULL,
    dailyType INT NOT NULL,
    startTime VARCHAR(5) NOT NULL,
    endTime VARCHAR(5) NOT NULL
);

CREATE TABLE IF NOT EXISTS blacklists (
    keyId INT NOT NULL,
    lockId INT NOT NULL,
    sent INT NOT NULL DEFAULT 0,
    transKeySystemName VARBINARY(16) NULL
);

CREATE TABLE IF NOT EXISTS userkeylogs (
    keySystemName VARBINARY(16) NOT NULL,
    lockSystemName VARCHAR(32) NULL,
    logDate VARCHAR(30) NULL,
    accessResult VARCHAR(30) NULL,
    leftCount VARCHAR(10) NULL
);

CREATE TABLE IF NOT EXISTS transkeylogs (
    transKeySystemName VARBINARY(16) NOT NULL,
    lockSystemName VARCHAR(32) NULL,
    logDate VARCHAR(30) NULL,
    userKeySystemName VARCHAR(32) NULL,
    accessResult VARCHAR(30) NULL
);

CREATE TABLE IF NOT EXISTS transkeyevents (
    transKeySystemName VARBINARY(16) NOT NULL,
    eventType VARCHAR(30) NULL,
    eventDate VARCHAR(30) NULL,
    lockSystemName VARCHAR(32) NULL
);

DELIMITER //

CREATE OR REPLACE PROCEDURE DormeniaX_GetUTCDateTime(OUT return_value BIGINT)
BEGIN
    SELECT UTC_TIMESTAMP();
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE DormeniaX_ACUpdateUserKeyAfterInitSent(IN keySystemName VARBINARY(16), IN stationid INT,
    IN programmerid BIGINT, OUT return_value BIGINT)
BEGIN
    UPDATE `keys` k SET k.operationStatus = 'init_Completed' WHERE k.systemName = keySystemName;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_ACUpdateUserKeyAfterAccessRightSent(IN accessRightId INT, IN stationid INT,
    IN programmerid BIGINT, OUT return_value BIGINT)
BEGIN
    UPDATE accessrights a SET a.onKey = 1 WHERE a.id = accessRightId;
    SET return_value = 0;
END //

-- keyType is the EnumKeyType name: PKEY a transfer key, UKEY a user key
CREATE OR REPLACE PROCEDURE DormeniaX_ACUpdateBatteryAndVersion(IN keyType VARCHAR(10), IN keySysName VARBINARY(16),
    IN keyBatteryStatus INT, IN keyVersion VARCHAR(20))
BEGIN
    IF keyType = 'PKEY' THEN
        UPDATE transkeys t SET t.batteryStatus = keyBatteryStatus, t.firmwareVersion = keyVersion WHERE t.systemName = keySysName;
    ELSE
        UPDATE `keys` k SET k.batteryStatus = keyBatteryStatus, k.firmwareVersion = keyVersion WHERE k.systemName = keySysName;
    END IF;
END //

-- the key in the encoder, by the kind and system name its handshake gave (columns as the reader
-- takes them; GarvaRix adds errorindex, which makes 10 columns for a user key)
CREATE OR REPLACE PROCEDURE DormeniaX_GetKeyDetailInfo(IN keyType VARCHAR(10), IN keySysName VARBINARY(16),
    OUT return_value BIGINT)
BEGIN
    IF keyType = 'PKEY' THEN
        SELECT t.id AS TransferKeyId, t.createdDate AS CreatedDate, t.name AS TransferKeyName,
               NULL AS keyGroupNameLang1, NULL AS keyGroupNameLang2, t.systemCode AS SystemCode,
               NULL AS UserName, NULL AS KeySerialNumer, t.firmwareVersion AS firmwareversion,
               t.batteryStatus AS batteryStatus
        FROM transkeys t WHERE t.systemName = keySysName;
    ELSE
        SELECT k.id AS Userkeyid, k.createdDate AS createddate, k.name AS Userkeyname, k.systemCode AS Systemcode,
               NULL AS keyGroupNameLang1, NULL AS keyGroupNameLang2, NULL AS Userserialnumber,
               k.firmwareVersion AS firmwareversion, k.batteryStatus AS batterystatus
        FROM `keys` k WHERE k.systemName = keySysName;
    END IF;
    SET return_value = 0;
END //

-- 1 when the key is to be erased
CREATE OR REPLACE PROCEDURE DormeniaX_IsPendingDeleteKey(IN keyType VARCHAR(10), IN keySysName VARBINARY(16),
    OUT return_value BIGINT)
BEGIN
    IF keyType = 'PKEY' THEN
        SET return_value = EXISTS (SELECT 1 FROM transkeys t WHERE t.systemName = keySysName AND t.keyStatus = 'PendingDelete');
    ELSE
        SET return_value = EXISTS (SELECT 1 FROM `keys` k WHERE k.systemName = keySysName AND k.keyStatus = 'PendingDelete');
    END IF;
END //

CREATE OR REPLACE PROCEDURE DormeniaX_ACUpdateKeyAfterDelete(IN keySystemName VARBINARY(16), IN keyType VARCHAR(10),
    IN stationid INT, IN programmerid BIGINT, OUT return_value BIGINT)
BEGIN
    IF keyType = 'PKEY' THEN
        UPDATE transkeys t SET t.keyStatus = 'Deleted' WHERE t.systemName = keySystemName;
    ELSE
        UPDATE `keys` k SET k.keyStatus = 'Deleted' WHERE k.systemName = keySystemName;
        UPDATE accessrights a JOIN `keys` k ON k.id = a.keyId SET a.onKey = 0 WHERE k.systemName = keySystemName;
    END IF;
    SET return_value = 0;
END //

-- the logs a user key brought back: <UserKeyLog LogDate= LockSysName= AccessResult= LeftCount=/>
CREATE OR REPLACE PROCEDURE DormeniaX_ACDownloadUserKeyAccessLogs(IN keySystemName VARBINARY(16), IN stationid INT,
    IN programmerid BIGINT, IN accessLogs LONGTEXT, OUT return_value BIGINT)
BEGIN
    DECLARE i INT DEFAULT 1;
    WHILE i <= ExtractValue(accessLogs, 'count(//UserKeyLog)') DO
        INSERT INTO userkeylogs (keySystemName, lockSystemName, logDate, accessResult, leftCount)
        VALUES (keySystemName, ExtractValue(accessLogs, '//UserKeyLog[$i]/@LockSysName'),
                ExtractValue(accessLogs, '//UserKeyLog[$i]/@LogDate'), ExtractValue(accessLogs, '//UserKeyLog[$i]/@AccessResult'),
                ExtractValue(accessLogs, '//UserKeyLog[$i]/@LeftCount'));
        SET i = i + 1;
    END WHILE;
    SET return_value = 0;
END //

-- the rights whose change has still to reach the key, one row per time slot
CREATE OR REPLACE PROCEDURE DormeniaX_AccessRightsForNormalKey(IN systemname VARBINARY(16), OUT return_value BIGINT)
BEGIN
    SELECT a.id AS AccessRightId, a.lockId, a.lockGroupId AS lockgroupID, l.systemName AS lockSystemName,
           l.systemCode AS lockSystemCode, g.systemName AS lockGroupSystemName, g.systemCode AS lockGroupSystemCode,
           DATE_FORMAT(a.startDateTime, '%Y-%m-%d %H:%i:%s') AS startDateTime,
           IFNULL(DATE_FORMAT(a.endDateTime, '%Y-%m-%d %H:%i:%s'), '0') AS endDateTime,
           a.scheduleType, s.dailyType, s.startTime, s.endTime, a.statusId,
           a.renewableType AS ARRenewableTypeName, a.numberInterval, a.dayNumber, a.renewTime
    FROM accessrights a JOIN `keys` k ON k.id = a.keyId
         LEFT JOIN locks l ON l.id = a.lockId LEFT JOIN lockgroups g ON g.id = a.lockGroupId
         LEFT JOIN accessrightslots s ON s.accessRightId = a.id
    WHERE k.systemName = systemname AND a.onKey = 0
    ORDER BY a.id;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_ACUpdateUKeyAfterDeletedAR(IN accessRightId INT, IN stationid INT,
    IN programmerid BIGINT, OUT return_value BIGINT)
BEGIN
    UPDATE accessrights a SET a.onKey = 1 WHERE a.id = accessRightId AND a.statusId = 2;
    SET return_value = 0;
END //

-- 1 when a renewable right on the key has come to the end of its cycle
CREATE OR REPLACE PROCEDURE DormeniaX_ACIsKeyPendingRenew(IN keySysName VARBINARY(16), OUT return_value BIGINT)
BEGIN
    SET return_value = EXISTS (SELECT 1 FROM accessrights a JOIN `keys` k ON k.id = a.keyId
        WHERE k.systemName = keySysName AND a.renewableType IS NOT NULL AND a.statusId = 1 AND a.onKey = 1
          AND (a.renewedUntil IS NULL OR a.renewedUntil < UTC_TIMESTAMP()));
END //

CREATE OR REPLACE PROCEDURE DormeniaX_ACGetRenewAccessRights(IN keySysName VARBINARY(16), OUT return_value BIGINT)
BEGIN
    SELECT a.id AS AccessRightId, a.lockId, a.lockGroupId AS lockgroupID, l.systemName AS lockSystemName,
           l.systemCode AS lockSystemCode, g.systemName AS lockGroupSystemName, g.systemCode AS lockGroupSystemCode,
           DATE_FORMAT(a.startDateTime, '%Y-%m-%d %H:%i:%s') AS startDateTime,
           IFNULL(DATE_FORMAT(a.endDateTime, '%Y-%m-%d %H:%i:%s'), '0') AS endDateTime,
           a.scheduleType, s.dailyType, s.startTime, s.endTime, a.statusId,
           a.renewableType AS ARRenewableTypeName, a.numberInterval, a.dayNumber, a.renewTime
    FROM accessrights a JOIN `keys` k ON k.id = a.keyId
         LEFT JOIN locks l ON l.id = a.lockId LEFT JOIN lockgroups g ON g.id = a.lockGroupId
         LEFT JOIN accessrightslots s ON s.accessRightId = a.id
    WHERE k.systemName = keySysName AND a.renewableType IS NOT NULL AND a.statusId = 1 AND a.onKey = 1
      AND (a.renewedUntil IS NULL OR a.renewedUntil < UTC_TIMESTAMP())
    ORDER BY a.id;
    SET return_value = 0;
END //

-- <ArrayOfRenewAccessRight><RenewAccessRight><AccessRightID/><StartDateTime/><EndDateTime/>...
CREATE OR REPLACE PROCEDURE DormeniaX_ACUpdateRenewAccessRights(IN renewAccessRights LONGTEXT, OUT return_value BIGINT)
BEGIN
    DECLARE i INT DEFAULT 1;
    WHILE i <= ExtractValue(renewAccessRights, 'count(//RenewAccessRight)') DO
        UPDATE accessrights a SET a.renewedUntil = STR_TO_DATE(ExtractValue(renewAccessRights, '//RenewAccessRight[$i]/EndDateTime'), '%Y-%m-%d %H:%i')
        WHERE a.id = ExtractValue(renewAccessRights, '//RenewAccessRight[$i]/AccessRightID');
        SET i = i + 1;
    END WHILE;
    SET return_value = 0;
END //

-- what a transfer key brought back from the locks:
-- <TransferKeyLog lockSystemName= logDate= userKeySystemName= accessResult=/>
CREATE OR REPLACE PROCEDURE DormeniaX_ACDownloadTransKeyAccessLogs(IN keySystemName VARBINARY(16), IN stationid INT,
    IN programmerid BIGINT, IN accessLogs LONGTEXT, OUT return_value BIGINT)
BEGIN
    DECLARE i INT DEFAULT 1;
    WHILE i <= ExtractValue(accessLogs, 'count(//TransferKeyLog)') DO
        INSERT INTO transkeylogs (transKeySystemName, lockSystemName, logDate, userKeySystemName, accessResult)
        VALUES (keySystemName, ExtractValue(accessLogs, '//TransferKeyLog[$i]/@lockSystemName'),
                ExtractValue(accessLogs, '//TransferKeyLog[$i]/@logDate'), ExtractValue(accessLogs, '//TransferKeyLog[$i]/@userKeySystemName'),
                ExtractValue(accessLogs, '//TransferKeyLog[$i]/@accessResult'));
        SET i = i + 1;
    END WHILE;
    SET return_value = 0;
END //

-- <TransferKeyEvent eventType= eventDate= lockSystemName=/>
CREATE OR REPLACE PROCEDURE DormeniaX_ACDownloadTransKeyEvents(IN keySystemName VARBINARY(16), IN stationid INT,
    IN programmerid BIGINT, IN transkeyEvents LONGTEXT, OUT return_value BIGINT)
BEGIN
    DECLARE i INT DEFAULT 1;
    WHILE i <= ExtractValue(transkeyEvents, 'count(//TransferKeyEvent)') DO
        INSERT INTO transkeyevents (transKeySystemName, eventType, eventDate, lockSystemName)
        VALUES (keySystemName, ExtractValue(transkeyEvents, '//TransferKeyEvent[$i]/@eventType'),
                ExtractValue(transkeyEvents, '//TransferKeyEvent[$i]/@eventDate'),
                ExtractValue(transkeyEvents, '//TransferKeyEvent[$i]/@lockSystemName'));
        SET i = i + 1;
    END WHILE;
    SET return_value = 0;
END //

-- (nameLang1 and syncStatus for 003's GetSystemPendingData: still to be written to a transfer key)
CREATE OR REPLACE PROCEDURE usp_ACGetPendingDeleteLocks(IN deptid INT, OUT return_value BIGINT)
BEGIN
    SELECT l.id, l.systemName, l.systemCode, g.systemName AS lockGroupSysName, g.systemCode AS lockGroupSysCode,
           l.name AS nameLang1, 'needUpdate' AS syncStatus
    FROM locks l JOIN lockgroups g ON g.id = l.lockGroupId
    WHERE l.processType = 'Lock_Delete' AND l.operationStatus = 'Pending'
    ORDER BY l.id;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE DormeniaX_ACUpdateLockAfterDeleteSendToTransKey(IN lockSystemName VARBINARY(16),
    IN stationID INT, IN programmerid BIGINT, OUT return_value BIGINT)
BEGIN
    UPDATE locks l SET l.operationStatus = 'Deleted'
    WHERE l.systemName = lockSystemName AND l.processType = 'Lock_Delete' AND l.operationStatus = 'Pending';
    SET return_value = 0;
END //

-- one row per barred key (keysysName first: the reader tests column 0 for NULL)
CREATE OR REPLACE PROCEDURE DormeniaX_ACGetBlacklistedLocksKeys()
BEGIN
    SELECT k.systemName AS keysysName, l.systemName AS locksysName, l.systemCode AS locksysCode
    FROM blacklists b JOIN `keys` k ON k.id = b.keyId JOIN locks l ON l.id = b.lockId
    WHERE b.sent = 0
    ORDER BY l.id, k.id;
END //

-- keySysNames: the hex system names of the keys taken, comma-separated
CREATE OR REPLACE PROCEDURE DormeniaX_ACUpdateBlackListAfterSendToTransKey(IN keySysNames VARCHAR(4000),
    IN lockSysName VARBINARY(16), IN stationID INT, IN programmerid BIGINT, IN tkeySysName VARBINARY(16),
    OUT return_value BIGINT)
BEGIN
    UPDATE blacklists b JOIN `keys` k ON k.id = b.keyId JOIN locks l ON l.id = b.lockId
    SET b.sent = 1, b.transKeySystemName = tkeySysName
    WHERE l.systemName = lockSysName AND FIND_IN_SET(HEX(k.systemName), keySysNames) AND b.sent = 0;
    SET return_value = 0;
END //

-- a new lock written to the transfer key that will initialize it
CREATE OR REPLACE PROCEDURE DormeniaX_ACUpdateLockAfterNewSendToTransKey(IN lockSystemName VARBINARY(16),
    IN stationID INT, IN programmerid BIGINT, OUT return_value BIGINT)
BEGIN
    UPDATE locks l SET l.operationStatus = 'init_Completed'
    WHERE l.systemName = lockSystemName AND l.processType = 'Lock_Init' AND l.operationStatus IN ('Pending', 'init_start');
    SET return_value = 0;
END //

DELIMITER ;
