-- 007 MineRia: the encoder service. It has no login, so Login.ClientId stays 0 and the bridge reads
-- client 0's system password before it talks to a key: the service's own row.
-- The encoder workflow's procedures (EncoderEngine through 002's CommandDBEnginee/EncoderManager,
-- relayed by GarvaRix), each written from its caller: parameter names as the C# sends them, result
-- columns as it reads them, the @errorIndex return value as OUT return_value.
-- A user key (`keys`) or transfer key (transkeys) is found by its system name; the encoder writes
-- back its battery (0 low, 1 full) and firmware version. An access right belongs to a user key and
-- opens a lock (lockId) or a lock group (lockGroupId, lockId 0); statusId 1 is a right in force,
-- 2 a deleted one; onKey 0 means the change still has to reach the key, 1 that the key holds it.

INSERT IGNORE INTO systempasswords (clientId, systemPassword)
VALUES (0, UNHEX('4D696E65526961205379734B65793037'));

ALTER TABLE `keys` ADD COLUMN batteryStatus INT NULL, ADD COLUMN firmwareVersion VARCHAR(20) NULL;
ALTER TABLE transkeys ADD COLUMN batteryStatus INT NULL, ADD COLUMN firmwareVersion VARCHAR(20) NULL;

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
    onKey INT NOT NULL DEFAULT 0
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

DELIMITER ;
