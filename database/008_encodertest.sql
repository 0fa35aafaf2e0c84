-- 008 EncoderTest: what its login window and EncoderEngine write through 002's CommandDBEnginee/
-- EncoderManager (relayed by GarvaRix), each procedure written from its caller: parameter names as
-- the C# sends them, the @errorIndex return value as OUT return_value. GarvaRix relays a bool as the
-- text True or False.
-- A login transaction: the user with the IsLogIn and IsOnlineTime flags as sent, and when.
-- A key's lastSeen: when the encoder last had it (the column EncoderManager.UpdateLastSeen sets).

ALTER TABLE `keys` ADD COLUMN lastSeen DATETIME NULL;
ALTER TABLE transkeys ADD COLUMN lastSeen DATETIME NULL;

CREATE TABLE IF NOT EXISTS logintransactions (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    userId INT NOT NULL,
    isLogIn TINYINT NOT NULL,
    isOnlineTime TINYINT NOT NULL,
    transactionDate DATETIME NOT NULL
);

DELIMITER //

-- a new lock written to the transfer key that will initialize it, by the lock's id
CREATE OR REPLACE PROCEDURE DormeniaX_ACUpdateLockAfterNewSendToTransKeyById(IN lockInitId INT,
    IN stationID INT, IN programmerid BIGINT, OUT return_value BIGINT)
BEGIN
    UPDATE locks l SET l.operationStatus = 'init_Completed'
    WHERE l.id = lockInitId AND l.processType = 'Lock_Init' AND l.operationStatus IN ('Pending', 'init_start');
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE DormeniaXConnect_LoginTransactions(IN UserId INT, IN IsLogIn VARCHAR(5),
    IN IsOnlineTime VARCHAR(5), OUT return_value BIGINT)
BEGIN
    INSERT INTO logintransactions (userId, isLogIn, isOnlineTime, transactionDate)
    VALUES (UserId, IsLogIn = 'True', IsOnlineTime = 'True', NOW());
    SET return_value = 0;
END //

-- keyType is the EnumKeyType name: PKEY a transfer key, UKEY a user key
CREATE OR REPLACE PROCEDURE UpdateTransferAndUserkeyLastSeen(IN keyType VARCHAR(10), IN keySystemName VARBINARY(16))
BEGIN
    IF keyType = 'PKEY' THEN
        UPDATE transkeys t SET t.lastSeen = NOW() WHERE t.systemName = keySystemName;
    ELSE
        UPDATE `keys` k SET k.lastSeen = NOW() WHERE k.systemName = keySystemName;
    END IF;
END //

DELIMITER ;
