-- 002 Dormenia.Communication: what ACEncoderBridge.ConnectToEncoder writes through EncoderManager
-- (relayed by GarvaRix): the USB encoders (programmers) known by their program id with their firmware
-- version, the program id each user's encoder last connected with, and the device status log; and the
-- system password of each client, which the bridge reads before it talks to a key.
-- Parameter names as the C# sends them; RETURN values are OUT return_value. Table columns are always
-- qualified in the procedures, because a parameter of the same name would win over an unqualified
-- column.

CREATE TABLE IF NOT EXISTS usbprogrammers (
    programmerId BIGINT PRIMARY KEY,
    programmerType TINYINT NULL,
    programmerVersion VARCHAR(20) NULL,
    updatedDate DATETIME NULL
);

CREATE TABLE IF NOT EXISTS tempproginfo (
    userId INT PRIMARY KEY,
    progId BIGINT NOT NULL,
    updatedDate DATETIME NULL
);

CREATE TABLE IF NOT EXISTS devicestatuslog (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    deviceID INT NOT NULL,
    deviceType TINYINT NOT NULL,
    programmerType TINYINT NULL,
    programmerName NVARCHAR(100) NULL,
    programmerId BIGINT NULL,
    clientId INT NULL,
    userId INT NULL,
    onlineTime DATETIME NOT NULL,
    offlineTime DATETIME NULL
);

CREATE TABLE IF NOT EXISTS systempasswords (
    clientId INT PRIMARY KEY,
    systemPassword VARBINARY(16) NOT NULL
);

DELIMITER //

CREATE OR REPLACE PROCEDURE DormeniaX_ACConnectDB(IN ClientId INT)
BEGIN
    SELECT s.systemPassword AS systempassword FROM systempasswords s WHERE s.clientId = ClientId;
END //

-- a row means the program id is known
CREATE OR REPLACE PROCEDURE DormeniaX_CheckProgIdExistence(IN ProgId BIGINT)
BEGIN
    SELECT p.programmerId FROM usbprogrammers p WHERE p.programmerId = ProgId;
END //

CREATE OR REPLACE PROCEDURE DormeniaX_UpdateUsbProgrammerVersion(IN programmerVersion VARCHAR(20),
    IN programmerType TINYINT, IN programmerId BIGINT, OUT return_value BIGINT)
BEGIN
    INSERT INTO usbprogrammers (programmerId, programmerType, programmerVersion, updatedDate)
    VALUES (programmerId, programmerType, programmerVersion, NOW())
    ON DUPLICATE KEY UPDATE programmerType = VALUES(programmerType),
        programmerVersion = VALUES(programmerVersion), updatedDate = NOW();
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE DormeniaX_tempProgInfo(IN UserId INT, IN ProgId BIGINT)
BEGIN
    INSERT INTO tempproginfo (userId, progId, updatedDate) VALUES (UserId, ProgId, NOW())
    ON DUPLICATE KEY UPDATE progId = VALUES(progId), updatedDate = NOW();
END //

-- opens a record and returns its ID
CREATE OR REPLACE PROCEDURE DormeniaX_UpdateDeviceOnlineStatus(IN deviceID INT, IN deviceType TINYINT,
    IN programmerType TINYINT, IN programmerName NVARCHAR(100), IN ClientId INT, IN UserId INT,
    IN programmerId BIGINT, OUT return_value BIGINT)
BEGIN
    INSERT INTO devicestatuslog (deviceID, deviceType, programmerType, programmerName, programmerId, clientId, userId, onlineTime)
    VALUES (deviceID, deviceType, programmerType, programmerName, programmerId, ClientId, UserId, NOW());
    SELECT LAST_INSERT_ID() AS ID;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE DormeniaX_UpdateDeviceOfflineStatus(IN ID INT, OUT return_value BIGINT)
BEGIN
    UPDATE devicestatuslog d SET d.offlineTime = NOW() WHERE d.ID = ID;
    SET return_value = 0;
END //

DELIMITER ;
