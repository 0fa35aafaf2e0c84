-- The encoder station's remaining steps: CommandsManager (.6, .7, .8) through GarvaRix's relay, as
-- 002's EncoderManager/CommandDBEnginee and 008's engine call them. Parameter names as the C# sends
-- them, result columns as it reads them, the @errorIndex return value as OUT return_value.
-- A station (the PC an encoder is attached to) is registered by its host name and MAC address
-- (InsertNewStations) or by the CPU and disk ids of its PC (cpuId, hddId, as 103_accounts.sql); its
-- client (stations.clientId, else its account's, else 0, the system's own) gives it its system
-- password (systempasswords) and settings: the client's own, and the system's (client 0) for a name
-- the client has none of. An unregistered station gets no row and return value 1.
-- Keys, transfer keys and locks waiting to be made: processType Userkey_Init, Transferkey_Init,
-- Lock_Init with operationStatus Pending or init_start (006_garvarix.sql), then init_Completed; keys
-- waiting to be erased: keyStatus PendingDelete (007_mineria.sql). A name's first language is the
-- column name. The lists are of the department asked (a key's or transfer key's deptId, a lock's
-- group's), or of all of them for department 0.
-- encoderStatus: Online, Offline or Pending, what the station last heard of the encoder at it (a USB
-- encoder by the station's host name and MAC, an IP encoder by its address or MAC).

ALTER TABLE stations ADD COLUMN IF NOT EXISTS cpuId NVARCHAR(100) NULL, ADD COLUMN IF NOT EXISTS hddId NVARCHAR(100) NULL,
    ADD COLUMN IF NOT EXISTS clientId INT NULL, ADD COLUMN IF NOT EXISTS encoderStatus VARCHAR(20) NULL, ADD COLUMN IF NOT EXISTS encoderStatusDate DATETIME NULL;
ALTER TABLE `keys` ADD COLUMN IF NOT EXISTS nameLang2 NVARCHAR(100) NULL, ADD COLUMN IF NOT EXISTS serialNumber NVARCHAR(50) NULL,
    ADD COLUMN IF NOT EXISTS deptId INT NULL;
ALTER TABLE transkeys ADD COLUMN IF NOT EXISTS nameLang2 NVARCHAR(100) NULL, ADD COLUMN IF NOT EXISTS serialNumber NVARCHAR(50) NULL,
    ADD COLUMN IF NOT EXISTS deptId INT NULL;
ALTER TABLE locks ADD COLUMN IF NOT EXISTS nameLang2 NVARCHAR(100) NULL, ADD COLUMN IF NOT EXISTS serialNumber NVARCHAR(50) NULL;
ALTER TABLE lockgroups ADD COLUMN IF NOT EXISTS deptId INT NULL;

-- the connect client's log file could not be written (EncoderManager.WriteLogfileException)
CREATE TABLE IF NOT EXISTS connectlogfailures (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    userId INT NULL,
    clientId INT NULL,
    failDate DATETIME NOT NULL
);

DELIMITER //

-- the client of the registered station, NULL when none is
CREATE OR REPLACE FUNCTION ufn_GetStationClientId(cpuID VARCHAR(100), hddID VARCHAR(100), hostname VARCHAR(100),
    macAddress VARCHAR(50)) RETURNS INT READS SQL DATA
BEGIN
    RETURN (SELECT COALESCE(s.clientId, a.clientId, 0) FROM stations s LEFT JOIN accounts a ON a.ID = s.userId
            WHERE IF(cpuID IS NOT NULL, s.cpuId = cpuID AND s.hddId = hddID, s.hostName = hostname AND s.macAddress = macAddress)
            ORDER BY s.id LIMIT 1);
END //

CREATE OR REPLACE PROCEDURE usp_ACConnectDB(IN cpuID VARCHAR(100), IN hddID VARCHAR(100), IN hostname VARCHAR(100),
    IN macAddress VARCHAR(50), OUT return_value BIGINT)
BEGIN
    DECLARE client INT DEFAULT ufn_GetStationClientId(cpuID, hddID, hostname, macAddress);
    IF client IS NULL THEN
        SET return_value = 1;
    ELSE
        SELECT p.systemPassword FROM systempasswords p WHERE p.clientId = client;
        SET return_value = 0;
    END IF;
END //

CREATE OR REPLACE PROCEDURE usp_GetSystemSettings(IN cpuID VARCHAR(100), IN hddID VARCHAR(100), IN hostname VARCHAR(100),
    IN macAddress VARCHAR(50), OUT return_value BIGINT)
BEGIN
    DECLARE client INT DEFAULT ufn_GetStationClientId(cpuID, hddID, hostname, macAddress);
    IF client IS NULL THEN
        SET return_value = 1;
    ELSE
        SELECT s.name, s.value FROM settings s
        WHERE s.clientId = client
           OR (s.clientId = 0 AND NOT EXISTS (SELECT 1 FROM settings c WHERE c.clientId = client AND c.name = s.name))
        ORDER BY s.name;
        SET return_value = 0;
    END IF;
END //

-- user keys and transfer keys waiting to be made
CREATE OR REPLACE PROCEDURE usp_ACGetnewkeys(IN deptid INT, OUT return_value BIGINT)
BEGIN
    SELECT k.id, k.name AS nameLang1, k.nameLang2, k.serialNumber AS serialnumber, k.systemCode, k.systemName
    FROM `keys` k WHERE k.processType = 'Userkey_Init' AND k.operationStatus IN ('Pending', 'init_start')
      AND IFNULL(deptid, 0) IN (0, k.deptId)
    ORDER BY k.id;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_ACGetNewKeyInfo(IN keyid INT, OUT return_value BIGINT)
BEGIN
    SELECT k.name AS nameLang1, k.nameLang2, k.serialNumber AS serialnumber, k.systemCode, k.systemName
    FROM `keys` k WHERE k.id = keyid AND k.processType = 'Userkey_Init' AND k.operationStatus IN ('Pending', 'init_start');
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_ACGetNewTransKeys(IN deptid INT, OUT return_value BIGINT)
BEGIN
    SELECT t.id, t.name AS nameLang1, t.nameLang2, t.serialNumber AS serialnumber
    FROM transkeys t WHERE t.processType = 'Transferkey_Init' AND t.operationStatus IN ('Pending', 'init_start')
      AND IFNULL(deptid, 0) IN (0, t.deptId)
    ORDER BY t.id;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_ACGetNewTransKeyInfo(IN transkeyid INT, OUT return_value BIGINT)
BEGIN
    SELECT t.name AS nameLang1, t.nameLang2, t.serialNumber AS serialnumber
    FROM transkeys t WHERE t.id = transkeyid AND t.processType = 'Transferkey_Init' AND t.operationStatus IN ('Pending', 'init_start');
    SET return_value = 0;
END //

-- a key made at the station's encoder: a user key by its system name, a transfer key by its id or
-- by its system name
CREATE OR REPLACE PROCEDURE usp_ACUpdateKeyAfterInit(IN keySystemName VARBINARY(16), IN stationid INT,
    IN programmerid BIGINT, OUT return_value BIGINT)
BEGIN
    UPDATE `keys` k SET k.operationStatus = 'init_Completed' WHERE k.systemName = keySystemName;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE DormeniaX_ACInitNewTransKey(IN keyid INT, IN stationid INT, IN programmerid BIGINT,
    OUT return_value BIGINT)
BEGIN
    UPDATE transkeys t SET t.operationStatus = 'init_Completed' WHERE t.id = keyid;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE DormeniaX_ACUpdateTransferKeyAfterInitSent(IN keySystemName VARBINARY(16), IN stationid INT,
    IN programmerid BIGINT, OUT return_value BIGINT)
BEGIN
    UPDATE transkeys t SET t.operationStatus = 'init_Completed' WHERE t.systemName = keySystemName;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_ACGetPendingDeleteKeys(IN deptid INT, OUT return_value BIGINT)
BEGIN
    SELECT k.id, k.name AS nameLang1, k.nameLang2, k.serialNumber AS serialnumber, k.systemCode, k.systemName
    FROM `keys` k WHERE k.keyStatus = 'PendingDelete' AND IFNULL(deptid, 0) IN (0, k.deptId)
    ORDER BY k.id;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_ACGetPendingDeleteTransKeys(IN deptid INT, OUT return_value BIGINT)
BEGIN
    SELECT t.id, t.name AS nameLang1, t.nameLang2, t.serialNumber AS serialnumber
    FROM transkeys t WHERE t.keyStatus = 'PendingDelete' AND IFNULL(deptid, 0) IN (0, t.deptId)
    ORDER BY t.id;
    SET return_value = 0;
END //

-- locks waiting to be made. GetBlankLocks and GetNewLockToCreate take the group's system name from
-- the column lockGroupSystemCode and its code from lockGroupSystemName, so they are given so.
CREATE OR REPLACE PROCEDURE usp_ACGetNewLocks(IN deptid INT, OUT return_value BIGINT)
BEGIN
    SELECT l.id, l.systemName, l.systemCode, g.systemName AS lockGroupSystemCode, g.systemCode AS lockGroupSystemName
    FROM locks l JOIN lockgroups g ON g.id = l.lockGroupId
    WHERE l.processType = 'Lock_Init' AND l.operationStatus IN ('Pending', 'init_start') AND IFNULL(deptid, 0) IN (0, g.deptId)
    ORDER BY l.id;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_ACGetNewLockInfo(IN lockid INT, OUT return_value BIGINT)
BEGIN
    SELECT l.id, l.lockGroupId AS lockgroupid, l.name AS namelang1, l.nameLang2 AS namelang2, l.serialNumber AS serialnumber,
           l.systemName, l.systemCode, g.systemName AS lockGroupSystemCode, g.systemCode AS lockGroupSystemName, g.deptId
    FROM locks l JOIN lockgroups g ON g.id = l.lockGroupId
    WHERE l.id = lockid AND l.processType = 'Lock_Init' AND l.operationStatus IN ('Pending', 'init_start');
    SET return_value = 0;
END //

-- the made lock of the highest id
CREATE OR REPLACE PROCEDURE usp_getLatestInitializedLock()
BEGIN
    SELECT l.name AS namelang1, l.nameLang2 AS namelang2, l.systemName, l.systemCode
    FROM locks l WHERE l.operationStatus = 'init_Completed'
    ORDER BY l.id DESC LIMIT 1;
END //

-- the lock (its system name in hex) could not be made: it waits again for the user's encoder
CREATE OR REPLACE PROCEDURE SetLockInitFailed(IN InitializedLockSysname VARCHAR(32), IN ClientId INT, IN UserId INT,
    OUT return_value BIGINT)
BEGIN
    UPDATE locks l SET l.processType = 'Lock_Init', l.operationStatus = 'Pending'
    WHERE HEX(l.systemName) = InitializedLockSysname AND IFNULL(l.userId, UserId) = UserId
      AND l.processType IN ('Lock_Init', 'Lock_InitPending');
    SET return_value = 0;
END //

-- a user key's rights whose change has still to reach it (statusId 1 in force, 2 deleted)
CREATE OR REPLACE PROCEDURE usp_ACGetUpdatedKeyAccessRights(IN keySysName VARBINARY(16), OUT return_value BIGINT)
BEGIN
    CALL DormeniaX_AccessRightsForNormalKey(keySysName, return_value);
END //

-- an IP encoder renews the rights it keeps as any encoder does
CREATE OR REPLACE PROCEDURE usp_ACGetRenewAccessRightsForIP(IN keySysName VARBINARY(16), OUT return_value BIGINT)
BEGIN
    CALL DormeniaX_ACGetRenewAccessRights(keySysName, return_value);
END //

CREATE OR REPLACE PROCEDURE DormeniaX_ACUpdateUserKeyAfterAccessRightSent(IN AccessRightId INT, OUT return_value BIGINT)
BEGIN
    CALL usp_ACUpdateUserKeyAfterAccessRightSent(AccessRightId, NULL, NULL, return_value);
END //

-- what the encoder has to do with the presented key, and the server's UTC time; as OUT parameters
-- and as a row (GarvaRix brings back rows, not OUT parameters)
CREATE OR REPLACE PROCEDURE usp_GetUserKeyStatusInfo(IN keyType VARCHAR(10), IN keySysName VARBINARY(16),
    OUT serverTime DATETIME, OUT isDeleteKey BOOLEAN, OUT isRenewKey BOOLEAN, OUT isUpdateKey BOOLEAN, OUT return_value BIGINT)
BEGIN
    SET serverTime = UTC_TIMESTAMP();
    IF keyType = 'PKEY' THEN
        SET isDeleteKey = EXISTS (SELECT 1 FROM transkeys t WHERE t.systemName = keySysName AND t.keyStatus = 'PendingDelete');
        SET isRenewKey = FALSE, isUpdateKey = FALSE;
    ELSE
        SET isDeleteKey = EXISTS (SELECT 1 FROM `keys` k WHERE k.systemName = keySysName AND k.keyStatus = 'PendingDelete');
        CALL DormeniaX_ACIsKeyPendingRenew(keySysName, isRenewKey);
        SET isUpdateKey = EXISTS (SELECT 1 FROM accessrights a JOIN `keys` k ON k.id = a.keyId
                                  WHERE k.systemName = keySysName AND a.onKey = 0);
    END IF;
    SELECT serverTime, isDeleteKey, isRenewKey, isUpdateKey;
    SET return_value = 0;
END //

-- a user key read at the station: its battery, firmware version and access logs
CREATE OR REPLACE PROCEDURE usp_DownloadUserKeyInfoToDB(IN keyType VARCHAR(10), IN keySysName VARBINARY(16),
    IN keyBatteryStatus INT, IN keyVersion VARCHAR(20), IN stationid INT, IN programmerid BIGINT, IN accessLogs LONGTEXT,
    OUT return_value BIGINT)
BEGIN
    CALL DormeniaX_ACUpdateBatteryAndVersion(keyType, keySysName, keyBatteryStatus, keyVersion);
    CALL DormeniaX_ACDownloadUserKeyAccessLogs(keySysName, stationid, programmerid, accessLogs, return_value);
END //

-- the edited rights (ids, each followed by a comma) now on the key: the added ones written, the
-- deleted ones taken off
CREATE OR REPLACE PROCEDURE usp_ACUpdateEditedARStatus(IN deletedRightIds VARCHAR(4000), IN addedRightIds VARCHAR(4000),
    OUT return_value BIGINT)
BEGIN
    UPDATE accessrights a SET a.onKey = 1
    WHERE (a.statusId = 1 AND FIND_IN_SET(a.id, addedRightIds)) OR (a.statusId = 2 AND FIND_IN_SET(a.id, deletedRightIds));
    SET return_value = 0;
END //

-- comma-separated lists: the MAC addresses of the IP encoders that answer, the addresses of those
-- still pending and of those offline
CREATE OR REPLACE PROCEDURE usp_UpdateIPEncoderStatus(IN PendingIps VARCHAR(4000), IN OfflineIps VARCHAR(4000),
    IN MacAddresses VARCHAR(4000), OUT return_value BIGINT)
BEGIN
    UPDATE stations s
    SET s.encoderStatus = CASE WHEN FIND_IN_SET(s.IPv4, REPLACE(OfflineIps, ' ', '')) THEN 'Offline'
                               WHEN FIND_IN_SET(s.IPv4, REPLACE(PendingIps, ' ', '')) THEN 'Pending' ELSE 'Online' END,
        s.encoderStatusDate = NOW()
    WHERE FIND_IN_SET(s.IPv4, REPLACE(OfflineIps, ' ', '')) OR FIND_IN_SET(s.IPv4, REPLACE(PendingIps, ' ', ''))
       OR FIND_IN_SET(s.macAddress, REPLACE(MacAddresses, ' ', ''));
    SET return_value = 0;
END //

-- IsOnline as GarvaRix relays a bool: True or False
CREATE OR REPLACE PROCEDURE DormeniaX_UpdateUsbEncoderStatus(IN Hostname VARCHAR(100), IN IsOnline VARCHAR(5),
    IN MacAddress VARCHAR(50), OUT return_value BIGINT)
BEGIN
    UPDATE stations s SET s.encoderStatus = IF(IsOnline IN ('True', '1'), 'Online', 'Offline'), s.encoderStatusDate = NOW()
    WHERE s.hostName = Hostname AND s.macAddress = MacAddress;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE iams_connectLogFailMsg(IN UserId INT, IN ClientId INT)
BEGIN
    INSERT INTO connectlogfailures (userId, clientId, failDate) VALUES (UserId, ClientId, NOW());
END //

DELIMITER ;
