-- GarvaRix (006): the tables its one procedure reads and writes, and ACSYSXSERVICE_KEY_INSUPDLOAD
-- (EvmeRen.Data.DormeniaXserviceDAL sends its parameters; the Mode picks the job).
-- A key or lock waiting for the encoder carries the user whose encoder takes it (userId: the desktop
-- sends its logged-in user id in @systemip), the process (processType: Transferkey_Init,
-- Transferkey_Delete, Userkey_Init, Userkey_Delete, Lock_Init, Lock_InitPending, Lock_Delete) and how
-- far it got (operationStatus: Pending, init_start, init_Completed, Wrong_Key_Type, Deleted).
-- The GET modes return the rows still Pending or init_start, columns in the order the callers read.

CREATE TABLE stations (
    id INT AUTO_INCREMENT PRIMARY KEY,
    hostName VARCHAR(100),
    IPv4 VARCHAR(50),
    macAddress VARCHAR(50),
    userId INT
);

CREATE TABLE transkeys (
    id INT AUTO_INCREMENT PRIMARY KEY,
    name VARCHAR(100),
    systemName VARBINARY(16),
    systemCode VARBINARY(16),
    systemPassword VARCHAR(50),
    userId INT,
    systemIp VARCHAR(50),
    processType VARCHAR(50),
    hardwareType VARCHAR(50),
    hardwareStatus VARCHAR(50),
    operationStatus VARCHAR(50)
);

-- firmwareVersions: the '|'-separated two-character prefixes a key's firmware may start with.
CREATE TABLE keytypes (
    id INT AUTO_INCREMENT PRIMARY KEY,
    name VARCHAR(50),
    firmwareVersions VARCHAR(200)
);

CREATE TABLE `keys` (
    id INT AUTO_INCREMENT PRIMARY KEY,
    name VARCHAR(100),
    systemName VARBINARY(16),
    systemCode VARBINARY(16),
    systemPassword VARCHAR(50),
    userId INT,
    systemIp VARCHAR(50),
    processType VARCHAR(50),
    hardwareType VARCHAR(50),
    hardwareStatus VARCHAR(50),
    operationStatus VARCHAR(50),
    keyTypeId INT
);

CREATE TABLE lockgroups (
    id INT AUTO_INCREMENT PRIMARY KEY,
    name VARCHAR(100),
    systemName VARBINARY(16),
    systemCode VARBINARY(16)
);

CREATE TABLE locks (
    id INT AUTO_INCREMENT PRIMARY KEY,
    name VARCHAR(100),
    systemName VARBINARY(16),
    systemCode VARBINARY(16),
    lockGroupId INT,
    userId INT,
    processType VARCHAR(50),
    operationStatus VARCHAR(50)
);

DELIMITER //
-- Parameter names match the columns they fill, so every column below is named with its table alias.
CREATE PROCEDURE ACSYSXSERVICE_KEY_INSUPDLOAD(
    IN transferkeyid INT, IN transferkeyname VARCHAR(100), IN systemname VARBINARY(16), IN systemcode VARBINARY(16),
    IN systempassword VARCHAR(50), IN userid INT, IN systemip VARCHAR(4000), IN processtype VARCHAR(50),
    IN hardwaretype VARCHAR(50), IN hardwarestatus VARCHAR(50), IN transferkeyOperationStatus VARCHAR(50),
    IN BulkKeyID VARCHAR(4000), IN Mode VARCHAR(50), IN Username VARCHAR(100), OUT Retval VARCHAR(100))
BEGIN
    DECLARE unknown VARCHAR(200) DEFAULT CONCAT('ACSYSXSERVICE_KEY_INSUPDLOAD: unknown mode ', IFNULL(Mode, 'NULL'));
    IF Mode = 'CHECKEXISTTRANSFERKEYSTATUS' THEN
        SELECT COUNT(*) FROM transkeys t
        WHERE t.processType = processtype AND t.systemIp = systemip AND t.operationStatus IN ('Pending', 'init_start');
    ELSEIF Mode = 'CHECKSYSTEMIP' THEN
        SELECT COUNT(*) FROM stations s WHERE s.userId = userid AND IFNULL(s.IPv4, '') <> '';
    ELSEIF Mode = 'INSERTTRANSFERKEY' THEN
        IF EXISTS (SELECT 1 FROM transkeys t WHERE t.id = transferkeyid) THEN
            UPDATE transkeys t SET t.name = transferkeyname, t.systemName = systemname, t.systemCode = systemcode,
                t.systemPassword = systempassword, t.userId = userid, t.systemIp = systemip, t.processType = processtype,
                t.hardwareType = hardwaretype, t.hardwareStatus = hardwarestatus, t.operationStatus = 'Pending'
            WHERE t.id = transferkeyid;
        ELSE
            INSERT INTO transkeys (id, name, systemName, systemCode, systemPassword, userId, systemIp, processType,
                                   hardwareType, hardwareStatus, operationStatus)
            VALUES (transferkeyid, transferkeyname, systemname, systemcode, systempassword, userid, systemip, processtype,
                    hardwaretype, hardwarestatus, 'Pending');
        END IF;
        SELECT IF(transferkeyid = 0, LAST_INSERT_ID(), transferkeyid);
    ELSEIF Mode IN ('GETCONNECTUSERKEYVALUES', 'GETFLASHUSERKEYDET')
        OR (Mode IN ('GETKEYVALUESBYID', 'GETBULKKEYVALUESBYID') AND processtype LIKE 'Userkey%') THEN
        SELECT k.id, k.name, k.systemName, k.systemCode, k.systemPassword, k.userId, k.systemIp, k.processType,
               k.hardwareType, k.hardwareStatus, k.operationStatus, k.keyTypeId, kt.name AS keyType, kt.firmwareVersions
        FROM `keys` k LEFT JOIN keytypes kt ON kt.id = k.keyTypeId
        WHERE k.processType = processtype AND k.operationStatus IN ('Pending', 'init_start')
          AND CASE Mode WHEN 'GETFLASHUSERKEYDET' THEN k.systemName = systemname
                        WHEN 'GETKEYVALUESBYID' THEN k.id = transferkeyid AND k.userId = systemip
                        WHEN 'GETBULKKEYVALUESBYID' THEN FIND_IN_SET(k.id, BulkKeyID) AND k.userId = systemip
                        ELSE k.userId = systemip END
        ORDER BY k.id;
    ELSEIF Mode IN ('GETCONNECTTRANSFERKEYVALUES', 'GETFLASHTRANSFERKEYDET', 'GETKEYVALUESBYID', 'GETBULKKEYVALUESBYID') THEN
        SELECT t.id, t.name, t.systemName, t.systemCode, t.systemPassword, t.userId, t.systemIp, t.processType,
               t.hardwareType, t.hardwareStatus, t.operationStatus
        FROM transkeys t
        WHERE t.processType = processtype AND t.operationStatus IN ('Pending', 'init_start')
          AND CASE Mode WHEN 'GETFLASHTRANSFERKEYDET' THEN t.systemName = systemname
                        WHEN 'GETKEYVALUESBYID' THEN t.id = transferkeyid AND t.userId = systemip
                        WHEN 'GETBULKKEYVALUESBYID' THEN FIND_IN_SET(t.id, BulkKeyID) AND t.userId = systemip
                        ELSE t.userId = systemip END
        ORDER BY t.id;
    -- 008 puts column 4 into the lock's group system name (3 bytes on the key) and column 5 into its
    -- group system code.
    ELSEIF Mode IN ('GETCONNECTLOCKVALUES', 'GETFLASHLOCKDET') THEN
        SELECT l.id, l.systemName, l.systemCode, l.lockGroupId, g.systemName AS lockGroupSystemName,
               g.systemCode AS lockGroupSystemCode
        FROM locks l LEFT JOIN lockgroups g ON g.id = l.lockGroupId
        WHERE l.userId = systemip AND l.processType = processtype AND l.operationStatus IN ('Pending', 'init_start')
        ORDER BY l.id;
    ELSEIF Mode IN ('UPDATETRANSFERKEYSTATUS', 'FLASHTRANSFERKEY') THEN
        UPDATE transkeys t SET t.operationStatus = transferkeyOperationStatus
        WHERE t.id = transferkeyid AND t.processType = processtype;
        SELECT ROW_COUNT();
    ELSEIF Mode IN ('UPDATEUSERKEYSTATUS', 'FLASHUSERKEY') THEN
        UPDATE `keys` k SET k.operationStatus = transferkeyOperationStatus
        WHERE k.id = transferkeyid AND k.processType = processtype;
        SELECT ROW_COUNT();
    -- The lock modes get the user id in @transferkeyid and the ids of the locks read (comma-separated)
    -- in @systemip: those of the user's locks waiting for Lock_Init move on to the given process, then
    -- take the given status.
    ELSEIF Mode = 'UPDATELOCKPROCESSTYPE' THEN
        UPDATE locks l SET l.processType = processtype
        WHERE l.userId = transferkeyid AND FIND_IN_SET(l.id, systemip) AND l.processType = 'Lock_Init' AND l.operationStatus IN ('Pending', 'init_start');
        SELECT ROW_COUNT();
    ELSEIF Mode = 'UPDATELOCKSTATUS' THEN
        UPDATE locks l SET l.operationStatus = transferkeyOperationStatus
        WHERE l.userId = transferkeyid AND FIND_IN_SET(l.id, systemip) AND l.processType = processtype AND l.operationStatus IN ('Pending', 'init_start');
        SELECT ROW_COUNT();
    -- RevertLockInitializeStatus: the lock (id, system name, user) goes back to waiting for Lock_Init.
    ELSEIF Mode = 'REVERTLOCKINITIALIZESTATUS' THEN
        UPDATE locks l SET l.processType = 'Lock_Init', l.operationStatus = 'Pending'
        WHERE l.id = transferkeyid AND l.systemName = systemname AND l.userId = userid AND l.processType = 'Lock_InitPending';
        SELECT ROW_COUNT();
    ELSE
        SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = unknown;
    END IF;
END//
DELIMITER ;
