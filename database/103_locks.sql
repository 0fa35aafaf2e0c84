-- 103 Dormenia.DataAccess: locks, lock groups (sites) and the administration of transfer keys
-- (CommandsManager.Locks, .LockGroups, .SystemStatusAndTransKeys), on 006's tables, so that a lock
-- or transfer key made here is one the encoder service and GarvaRix then find. Parameter names as the
-- C# sends them; RETURN values are OUT return_value; table columns are always qualified (a parameter
-- of the same name wins).
--
-- Names: 006's name column is a row's nameLang1. System names: a lock's and a lock group's are 3
-- bytes, unique over both tables (a key's right names one or the other); a transfer key's 5 bytes,
-- unique over transfer and user keys; system codes are 16 random bytes.
-- locks.statusId as EnumLockStatus: 1 Original (made here, waiting to be put on a lock), 2
-- Initialized, 3 Cancelled (deleted), 4 Failed; NULL on rows not made here. A lock made (or given
-- a new identity) here waits for the account's encoder as GarvaRix reads it: userId the account,
-- processType Lock_Init, operationStatus Pending. A deleted lock that may be on a door waits for a
-- transfer key to take it there (processType Lock_Delete, Pending: 007's pending deletes); one that
-- never left the database is removed.
-- lockgroups.statusId: 2 a site in use (CyvaNex reads statusId 2), 3 deleted; IsActive is
-- statusId 2.
-- transkeys.statusId as EnumTansKeyStatus: 1 Original, 2 Activated, 3 Cancelled, 4 Failed. A
-- transfer key made here waits for the account's encoder: userId and systemIp the account,
-- processType Transferkey_Init, operationStatus Pending. A deleted one that was initialized is
-- erased when the encoder next sees it (007's keyStatus PendingDelete).
-- The lists an account reads hold the rows of its departments (usp_getDeptsOfAccount) and those of
-- no department; the *NoRights/Available lists leave the account's departments out of it.
-- XML parameters: a root element holding one element per row, its values as attributes named like
-- the parameters of the matching update procedure, system names in hex:
--   @locks (usp_createLocks)          <Locks><Lock rowid="1" lockgroupid="5" namelang1="Door 1" namelang2=""
--                                       loclang1="" loclang2="" desclang1="" desclang2="" assetTypeId="3"
--                                       LockNumber="L1" /></Locks>
--   @locks (usp_resetLocksInfo)       <Locks><Lock rowid="1" lockid="12" /></Locks>
--   @locks (the encoder's results)    <Locks><Lock SystemName="0C01A2" /></Locks>
--   @lockgroups (usp_createLockgroups) <LockGroups><LockGroup rowid="1" namelang1="Site" namelang2="" loclang1=""
--                                       loclang2="" desclang1="" desclang2="" deptid="2" timezoneid="28"
--                                       latitude="" longitude="" SiteId="S1" /></LockGroups>
--   @lockgroups (usp_resetLockgroupsInfo) <LockGroups><LockGroup rowid="1" lockgroupid="5" /></LockGroups>
--   @transKeys                        <TransKeys><TransKey namelang1="TK" namelang2="" desclang1="" desclang2=""
--                                       deptid="2" programmerid="0" /></TransKeys>

-- lock groups name a timezone (103_accounts.sql) and locks an asset type (103_keyusers.sql): both
-- files load before this one
ALTER TABLE locks ADD COLUMN IF NOT EXISTS nameLang2 NVARCHAR(100) NULL,
    ADD COLUMN IF NOT EXISTS locLang1 NVARCHAR(200) NULL, ADD COLUMN IF NOT EXISTS locLang2 NVARCHAR(200) NULL,
    ADD COLUMN IF NOT EXISTS descLang1 NVARCHAR(200) NULL, ADD COLUMN IF NOT EXISTS descLang2 NVARCHAR(200) NULL,
    ADD COLUMN IF NOT EXISTS lockNumber NVARCHAR(50) NULL, ADD COLUMN IF NOT EXISTS assetTypeId INT NULL,
    ADD COLUMN IF NOT EXISTS statusId INT NULL;
ALTER TABLE lockgroups ADD COLUMN IF NOT EXISTS nameLang2 NVARCHAR(100) NULL,
    ADD COLUMN IF NOT EXISTS locLang1 NVARCHAR(200) NULL, ADD COLUMN IF NOT EXISTS locLang2 NVARCHAR(200) NULL,
    ADD COLUMN IF NOT EXISTS descLang1 NVARCHAR(200) NULL, ADD COLUMN IF NOT EXISTS descLang2 NVARCHAR(200) NULL,
    ADD COLUMN IF NOT EXISTS siteId NVARCHAR(50) NULL, ADD COLUMN IF NOT EXISTS deptId INT NULL,
    ADD COLUMN IF NOT EXISTS latitude VARCHAR(30) NULL, ADD COLUMN IF NOT EXISTS longitude VARCHAR(30) NULL,
    ADD COLUMN IF NOT EXISTS timezoneId INT NULL, ADD COLUMN IF NOT EXISTS statusId INT NULL;
ALTER TABLE transkeys ADD COLUMN IF NOT EXISTS nameLang2 NVARCHAR(100) NULL,
    ADD COLUMN IF NOT EXISTS descLang1 NVARCHAR(200) NULL, ADD COLUMN IF NOT EXISTS descLang2 NVARCHAR(200) NULL,
    ADD COLUMN IF NOT EXISTS deptId INT NULL, ADD COLUMN IF NOT EXISTS programmerId INT NULL,
    ADD COLUMN IF NOT EXISTS statusId INT NULL;

DELIMITER //

-- helpers ------------------------------------------------------------------------------------------

-- attribute attr of the n-th row of an XML parameter, its entities decoded (ExtractValue leaves them)
CREATE OR REPLACE FUNCTION ufn_XmlRowValue(x LONGTEXT, n INT, attr VARCHAR(50)) RETURNS NVARCHAR(4000) DETERMINISTIC
BEGIN
    RETURN REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(ExtractValue(x, CONCAT('/*/*[', n, ']/@', attr)),
        '&lt;', '<'), '&gt;', '>'), '&quot;', '"'), '&apos;', ''''), '&amp;', '&');
END //

-- the system names of an XML parameter's rows (SystemName), upper-case hex, comma-separated
CREATE OR REPLACE FUNCTION ufn_XmlSystemNames(x LONGTEXT) RETURNS VARCHAR(8000) DETERMINISTIC
BEGIN
    RETURN UPPER(REPLACE(ExtractValue(x, '/*/*/@SystemName'), ' ', ','));
END //

-- a 3-byte system name no lock and no lock group has (not 000000, which a log reads as none)
CREATE OR REPLACE FUNCTION ufn_NewLockSystemName() RETURNS VARBINARY(3) NOT DETERMINISTIC READS SQL DATA
BEGIN
    DECLARE n VARBINARY(3);
    REPEAT
        SET n = RANDOM_BYTES(3);
    UNTIL n <> 0x000000 AND NOT EXISTS (SELECT 1 FROM locks l WHERE l.systemName = n)
          AND NOT EXISTS (SELECT 1 FROM lockgroups g WHERE g.systemName = n) END REPEAT;
    RETURN n;
END //

-- a 5-byte system name no transfer key and no user key has
CREATE OR REPLACE FUNCTION ufn_NewKeySystemName() RETURNS VARBINARY(5) NOT DETERMINISTIC READS SQL DATA
BEGIN
    DECLARE n VARBINARY(5);
    REPEAT
        SET n = RANDOM_BYTES(5);
    UNTIL NOT EXISTS (SELECT 1 FROM transkeys t WHERE t.systemName = n)
          AND NOT EXISTS (SELECT 1 FROM `keys` k WHERE k.systemName = n) END REPEAT;
    RETURN n;
END //

-- locks -------------------------------------------------------------------------------------------

-- the locks as GetLocksByCondition reads them: those of the account's departments that are not
-- deleted (allDepts 0), or those of every department that are made or initialized (allDepts 1)
CREATE OR REPLACE PROCEDURE usp_selectLocks(IN accountid INT, IN keyword NVARCHAR(100), IN allDepts INT)
BEGIN
    CALL usp_getDeptsOfAccount(accountid);
    SELECT l.id, l.name AS namelang1, l.nameLang2 AS namelang2, l.locLang1, l.locLang2, l.descLang1, l.descLang2,
           l.systemCode, l.systemName AS systemname, l.lockGroupId AS lockgroupId, g.name AS lockgroupNamelang1,
           g.nameLang2 AS lockgroupNamelang2, z.name AS tzname, IFNULL(z.`offset`, 0) AS `offset`,
           d.nameLang1 AS deptNameLang1, d.nameLang2 AS deptNameLang2, l.assetTypeId AS AssetTypeId,
           y.TypeName AS AssetName, l.lockNumber AS LockNumber, g.siteId AS SiteId
    FROM locks l LEFT JOIN lockgroups g ON g.id = l.lockGroupId LEFT JOIN timezones z ON z.id = g.timezoneId
         LEFT JOIN departments d ON d.ID = g.deptId LEFT JOIN assettypes y ON y.ID = l.assetTypeId
    WHERE IF(allDepts = 1, l.statusId IN (1, 2), l.statusId IN (1, 2, 4)
             AND (g.deptId IS NULL OR g.deptId IN (SELECT v.ID FROM deptsOfAccount v)))
      AND (IFNULL(keyword, '') = '' OR CONCAT_WS('|', l.name, l.nameLang2, l.locLang1, l.locLang2, l.descLang1,
           l.descLang2, l.lockNumber, g.name, g.nameLang2, g.siteId) LIKE CONCAT('%', keyword, '%'))
    ORDER BY l.id;
END //

CREATE OR REPLACE PROCEDURE usp_getLocksByKeyword(IN accountid INT, IN session NVARCHAR(100), IN keyword NVARCHAR(100),
    OUT return_value BIGINT)
BEGIN
    CALL usp_selectLocks(accountid, keyword, 0);
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_getAvailableLocksByKeyword(IN accountid INT, IN session NVARCHAR(100),
    IN keyword NVARCHAR(100), OUT return_value BIGINT)
BEGIN
    CALL usp_selectLocks(accountid, keyword, 1);
    SET return_value = 0;
END //

-- no row for an id that is not there
CREATE OR REPLACE PROCEDURE usp_getLockInfo(IN accountid INT, IN session NVARCHAR(100), IN lockid INT, OUT return_value BIGINT)
BEGIN
    SELECT l.lockGroupId AS lockgroupid, l.name AS nameLang1, l.nameLang2 FROM locks l WHERE l.id = lockid;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_getLocksInLockgroup(IN lockgroupid INT, OUT return_value BIGINT)
BEGIN
    SELECT l.id, l.name AS namelang1, l.nameLang2 AS namelang2, l.locLang1, l.locLang2, l.descLang1, l.descLang2,
           g.name AS lockgroupNamelang1, l.systemCode, l.systemName, z.name AS tzname,
           IFNULL(z.`offset`, 0) AS `offset`, l.lockNumber AS LockNumber
    FROM locks l JOIN lockgroups g ON g.id = l.lockGroupId LEFT JOIN timezones z ON z.id = g.timezoneId
    WHERE l.lockGroupId = lockgroupid AND l.statusId IN (1, 2, 4)
    ORDER BY l.id;
    SET return_value = 0;
END //

-- the rows of @locks as new locks, each with its new system name and code (rowid, systemName,
-- systemCode); none when a row's site is not in use or another lock has its name: errorRowID is
-- then that row's rowid
CREATE OR REPLACE PROCEDURE usp_createLocks(IN accountid INT, IN session NVARCHAR(100), IN locks LONGTEXT,
    OUT errorRowID INT, OUT return_value BIGINT)
BEGIN
    DECLARE i INT DEFAULT 1;
    DECLARE rowCount INT DEFAULT ExtractValue(locks, 'count(/*/*)');
    DECLARE nm NVARCHAR(100);
    DECLARE nm2 NVARCHAR(100);
    DROP TEMPORARY TABLE IF EXISTS createdLocks;
    CREATE TEMPORARY TABLE createdLocks (rowid INT, systemName VARBINARY(3), systemCode VARBINARY(16));
    SET errorRowID = 0;
    START TRANSACTION;
    WHILE i <= rowCount AND errorRowID = 0 DO
        SET nm = ufn_XmlRowValue(locks, i, 'namelang1'), nm2 = ufn_XmlRowValue(locks, i, 'namelang2');
        IF NOT EXISTS (SELECT 1 FROM lockgroups g WHERE g.id = ufn_XmlRowValue(locks, i, 'lockgroupid') AND g.statusId = 2)
           OR EXISTS (SELECT 1 FROM locks l WHERE l.statusId IN (1, 2, 4) AND (l.name = nm OR (nm2 <> '' AND l.nameLang2 = nm2))) THEN
            SET errorRowID = ufn_XmlRowValue(locks, i, 'rowid');
        ELSE
            INSERT INTO locks (name, nameLang2, locLang1, locLang2, descLang1, descLang2, lockNumber, assetTypeId,
                               lockGroupId, systemName, systemCode, statusId, userId, processType, operationStatus)
            VALUES (nm, nm2, ufn_XmlRowValue(locks, i, 'loclang1'), ufn_XmlRowValue(locks, i, 'loclang2'),
                    ufn_XmlRowValue(locks, i, 'desclang1'), ufn_XmlRowValue(locks, i, 'desclang2'),
                    ufn_XmlRowValue(locks, i, 'LockNumber'), NULLIF(ufn_XmlRowValue(locks, i, 'assetTypeId'), ''),
                    ufn_XmlRowValue(locks, i, 'lockgroupid'), ufn_NewLockSystemName(), RANDOM_BYTES(16), 1, accountid,
                    'Lock_Init', 'Pending');
            INSERT INTO createdLocks SELECT ufn_XmlRowValue(locks, i, 'rowid'), l.systemName, l.systemCode
                FROM locks l WHERE l.id = LAST_INSERT_ID();
        END IF;
        SET i = i + 1;
    END WHILE;
    IF errorRowID = 0 THEN
        COMMIT;
    ELSE
        ROLLBACK;
        DELETE FROM createdLocks;
    END IF;
    SELECT c.rowid, c.systemName, c.systemCode FROM createdLocks c ORDER BY c.rowid;
    SET return_value = 0;
END //

-- the locks of @locks (lockid) with a new system name and code, waiting again to be put on the
-- lock; none when a row names no lock or a deleted one: errorRowID is then that row's rowid
CREATE OR REPLACE PROCEDURE usp_resetLocksInfo(IN accountid INT, IN session NVARCHAR(100), IN locks LONGTEXT,
    OUT errorRowID INT, OUT return_value BIGINT)
BEGIN
    DECLARE i INT DEFAULT 1;
    DECLARE rowCount INT DEFAULT ExtractValue(locks, 'count(/*/*)');
    DECLARE lockId INT;
    DROP TEMPORARY TABLE IF EXISTS createdLocks;
    CREATE TEMPORARY TABLE createdLocks (rowid INT, systemName VARBINARY(3), systemCode VARBINARY(16));
    SET errorRowID = 0;
    START TRANSACTION;
    WHILE i <= rowCount AND errorRowID = 0 DO
        SET lockId = ufn_XmlRowValue(locks, i, 'lockid');
        IF NOT EXISTS (SELECT 1 FROM locks l WHERE l.id = lockId AND l.statusId IN (1, 2, 4)) THEN
            SET errorRowID = ufn_XmlRowValue(locks, i, 'rowid');
        ELSE
            UPDATE locks l SET l.systemName = ufn_NewLockSystemName(), l.systemCode = RANDOM_BYTES(16), l.statusId = 1,
                   l.userId = accountid, l.processType = 'Lock_Init', l.operationStatus = 'Pending'
            WHERE l.id = lockId;
            INSERT INTO createdLocks SELECT ufn_XmlRowValue(locks, i, 'rowid'), l.systemName, l.systemCode
                FROM locks l WHERE l.id = lockId;
        END IF;
        SET i = i + 1;
    END WHILE;
    IF errorRowID = 0 THEN
        COMMIT;
    ELSE
        ROLLBACK;
        DELETE FROM createdLocks;
    END IF;
    SELECT c.rowid, c.systemName, c.systemCode FROM createdLocks c ORDER BY c.rowid;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_updateLock(IN accountId INT, IN session NVARCHAR(100), IN namelang1 NVARCHAR(100),
    IN namelang2 NVARCHAR(100), IN desclang1 NVARCHAR(200), IN desclang2 NVARCHAR(200), IN assetTypeId INT,
    IN lockid INT, IN LockNumber NVARCHAR(50), OUT return_value BIGINT)
BEGIN
    UPDATE locks l SET l.name = namelang1, l.nameLang2 = namelang2, l.descLang1 = desclang1, l.descLang2 = desclang2,
           l.assetTypeId = NULLIF(assetTypeId, 0), l.lockNumber = LockNumber
    WHERE l.id = lockid;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_deletelock(IN accountId INT, IN session NVARCHAR(100), IN lockid INT, OUT return_value BIGINT)
BEGIN
    DELETE FROM locks WHERE id = lockid AND statusId = 1 AND IFNULL(operationStatus, 'Pending') = 'Pending';
    UPDATE locks l SET l.statusId = 3, l.userId = accountId, l.processType = 'Lock_Delete', l.operationStatus = 'Pending'
    WHERE l.id = lockid AND l.statusId IN (1, 2, 4);
    SET return_value = 0;
END //

-- the ids of the locks of the lock groups listed (comma-separated ids)
CREATE OR REPLACE PROCEDURE usp_getLocksByLockGroupIDList(IN accountid INT, IN session NVARCHAR(100),
    IN lockgroupidlist VARCHAR(4000), OUT return_value BIGINT)
BEGIN
    SELECT l.id FROM locks l
    WHERE FIND_IN_SET(l.lockGroupId, REPLACE(lockgroupidlist, ' ', '')) AND l.statusId IN (1, 2, 4)
    ORDER BY l.id;
    SET return_value = 0;
END //

-- the transfer key came back to the encoder: the made locks of @locks (system names) are on their
-- doors, or, in the other procedure, failed
CREATE OR REPLACE PROCEDURE usp_ACUpdateLocksAfterTransKeyBackInEncoder(IN locks LONGTEXT, OUT return_value BIGINT)
BEGIN
    UPDATE locks l SET l.statusId = 2, l.operationStatus = 'init_Completed'
    WHERE FIND_IN_SET(HEX(l.systemName), ufn_XmlSystemNames(locks)) AND l.statusId = 1;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_ACUpdateFailedLocksStatus(IN locks LONGTEXT, OUT return_value BIGINT)
BEGIN
    UPDATE locks l SET l.statusId = 4
    WHERE FIND_IN_SET(HEX(l.systemName), ufn_XmlSystemNames(locks)) AND l.statusId = 1;
    SET return_value = 0;
END //

-- 1 when a key is barred from one of the locks of @locks (system names) and no transfer key has
-- taken that there yet
CREATE OR REPLACE PROCEDURE usp_GetBlacklistStatusAfterCreateLocks(IN locks LONGTEXT, OUT return_value BIGINT)
BEGIN
    SET return_value = EXISTS (SELECT 1 FROM blacklists b JOIN locks l ON l.id = b.lockId
        WHERE b.sent = 0 AND FIND_IN_SET(HEX(l.systemName), ufn_XmlSystemNames(locks)));
END //

-- how many other locks carry one of the names
CREATE OR REPLACE PROCEDURE usp_CheckLockNameExist(IN accountid INT, IN session NVARCHAR(100), IN namelang1 NVARCHAR(100),
    IN namelang2 NVARCHAR(100), IN lockid INT, OUT return_value BIGINT)
BEGIN
    DECLARE n INT;
    SET n = (SELECT COUNT(*) FROM locks l WHERE l.id <> IFNULL(lockid, 0) AND l.statusId IN (1, 2, 4)
             AND (l.name = namelang1 OR (IFNULL(namelang2, '') <> '' AND l.nameLang2 = namelang2)));
    SELECT n AS result;
    SET return_value = 0;
END //

-- how many other locks of the lock group have this lock number (CheckType 0) or name (1)
CREATE OR REPLACE PROCEDURE usp_CheckIsLockExisted(IN accountid INT, IN session NVARCHAR(100), IN Checker NVARCHAR(100),
    IN LockGroupId INT, IN CheckType INT, IN LockId INT, OUT return_value BIGINT)
BEGIN
    DECLARE n INT;
    SET n = (SELECT COUNT(*) FROM locks l WHERE l.id <> IFNULL(LockId, 0) AND l.lockGroupId = LockGroupId
             AND l.statusId IN (1, 2, 4) AND IF(CheckType = 1, l.name = Checker, l.lockNumber = Checker));
    SELECT n AS result;
    SET return_value = 0;
END //

-- 1 when the lock may take the asset type: it has it already, or no right in force names the lock
CREATE OR REPLACE PROCEDURE usp_IsAllowChangeLockAssetType(IN accountid INT, IN session NVARCHAR(100), IN LockId INT,
    IN AssetTypeId INT, OUT return_value BIGINT)
BEGIN
    DECLARE allowed INT;
    SET allowed = EXISTS (SELECT 1 FROM locks l WHERE l.id = LockId AND IFNULL(l.assetTypeId, 0) = IFNULL(AssetTypeId, 0))
               OR NOT EXISTS (SELECT 1 FROM accessrights a WHERE a.lockId = LockId AND a.statusId = 1);
    SELECT allowed AS result;
    SET return_value = 0;
END //

-- 1 when the lock may be deleted: no right in force names it
CREATE OR REPLACE PROCEDURE usp_IsAllowDeleteLocks(IN accountid INT, IN session NVARCHAR(100), IN LockId INT,
    OUT return_value BIGINT)
BEGIN
    DECLARE allowed INT;
    SET allowed = NOT EXISTS (SELECT 1 FROM accessrights a WHERE a.lockId = LockId AND a.statusId = 1);
    SELECT allowed AS result;
    SET return_value = 0;
END //

-- count system names for new locks, none of them in use
CREATE OR REPLACE PROCEDURE usp_GenerateCGSPlusLockIds(IN count INT)
BEGIN
    DECLARE n VARBINARY(3);
    DROP TEMPORARY TABLE IF EXISTS newLockIds;
    CREATE TEMPORARY TABLE newLockIds (lockId VARBINARY(3) PRIMARY KEY);
    WHILE (SELECT COUNT(*) FROM newLockIds) < IFNULL(count, 0) DO
        INSERT IGNORE INTO newLockIds VALUES (ufn_NewLockSystemName());
    END WHILE;
    SELECT v.lockId FROM newLockIds v;
END //

-- the locks made or initialized, and whether they reach the system's MaxLocks setting (no setting:
-- no limit)
CREATE OR REPLACE PROCEDURE usp_CheckIsFullLocksInDb(IN accountid INT, IN session NVARCHAR(100), OUT return_value BIGINT)
BEGIN
    DECLARE active INT;
    DECLARE maxLocks INT;
    SET active = (SELECT COUNT(*) FROM locks l WHERE l.statusId IN (1, 2));
    SET maxLocks = (SELECT s.value FROM settings s WHERE s.clientId = 0 AND s.name = 'MaxLocks');
    SELECT IF(active >= maxLocks, 1, 0) AS IsFullLocks, active AS ActiveLocks;
    SET return_value = 0;
END //

-- lock groups (sites) -----------------------------------------------------------------------------

-- the lock groups as GetLockGroups reads them: in use (isActive 1, or NULL), deleted (0) or both
-- (any other value), of the account's departments (allDepts 0) or of all (1)
CREATE OR REPLACE PROCEDURE usp_selectLockgroups(IN accountid INT, IN isActive INT, IN allDepts INT)
BEGIN
    CALL usp_getDeptsOfAccount(accountid);
    SELECT g.id, g.name AS nameLang1, g.nameLang2, g.locLang1, g.locLang2, g.latitude, g.longitude, g.descLang1,
           g.descLang2, g.deptId, g.timezoneId AS timezoneid, z.name AS tzname, d.nameLang1 AS Organization,
           d.nameLang1 AS dNameLang1, d.nameLang2 AS dNameLang2, g.siteId AS SiteId, g.statusId = 2 AS IsActive,
           g.systemCode AS SystemCode, g.systemName AS Systemname
    FROM lockgroups g LEFT JOIN timezones z ON z.id = g.timezoneId LEFT JOIN departments d ON d.ID = g.deptId
    WHERE CASE IFNULL(isActive, 1) WHEN 1 THEN g.statusId = 2 WHEN 0 THEN g.statusId = 3 ELSE g.statusId IN (2, 3) END
      AND (allDepts = 1 OR g.deptId IS NULL OR g.deptId IN (SELECT v.ID FROM deptsOfAccount v))
    ORDER BY g.id;
END //

CREATE OR REPLACE PROCEDURE usp_getLockgroups(IN accountid INT, IN session NVARCHAR(100), IN isActive INT, OUT return_value BIGINT)
BEGIN
    CALL usp_selectLockgroups(accountid, isActive, 0);
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_getLockgroupsNoRights(IN accountid INT, IN session NVARCHAR(100), OUT return_value BIGINT)
BEGIN
    CALL usp_selectLockgroups(accountid, 1, 1);
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_getLockgroupsInDept(IN deptid INT, OUT return_value BIGINT)
BEGIN
    SELECT g.id, g.name AS nameLang1, g.nameLang2, g.deptId AS DeptId, d.nameLang1 AS DepartName, g.siteId AS SiteId,
           g.latitude AS Latitude, g.longitude AS Longitude, g.descLang1 AS Descr, g.locLang1 AS Location
    FROM lockgroups g LEFT JOIN departments d ON d.ID = g.deptId
    WHERE g.deptId = deptid AND g.statusId = 2
    ORDER BY g.id;
    SET return_value = 0;
END //

-- no row for an id that is not there
CREATE OR REPLACE PROCEDURE usp_getLockgroupInfo(IN accountid INT, IN session NVARCHAR(100), IN lockgroupid INT,
    OUT return_value BIGINT)
BEGIN
    SELECT g.name AS nameLang1, g.nameLang2, g.locLang1, g.locLang2, g.descLang1, g.descLang2, g.deptId,
           g.timezoneId AS timezoneid, g.latitude, g.longitude
    FROM lockgroups g WHERE g.id = lockgroupid;
    SET return_value = 0;
END //

-- the rows of @lockgroups as new sites, each with its new system name and code (rowid,
-- systemName, systemCode); none when a site in use of the same department has a row's name:
-- errorLockgroupid is then that row's rowid, and the error 3034 (LockGroup_Name_Is_Same_With_DB)
CREATE OR REPLACE PROCEDURE usp_createLockgroups(IN accountid INT, IN session NVARCHAR(100), IN lockgroups LONGTEXT,
    OUT errorLockgroupid INT, OUT return_value BIGINT)
BEGIN
    DECLARE i INT DEFAULT 1;
    DECLARE rowCount INT DEFAULT ExtractValue(lockgroups, 'count(/*/*)');
    DECLARE nm NVARCHAR(100);
    DECLARE dept INT;
    DROP TEMPORARY TABLE IF EXISTS createdLockgroups;
    CREATE TEMPORARY TABLE createdLockgroups (rowid INT, systemName VARBINARY(3), systemCode VARBINARY(16));
    SET errorLockgroupid = 0;
    START TRANSACTION;
    WHILE i <= rowCount AND errorLockgroupid = 0 DO
        SET nm = ufn_XmlRowValue(lockgroups, i, 'namelang1'), dept = NULLIF(ufn_XmlRowValue(lockgroups, i, 'deptid'), '');
        IF EXISTS (SELECT 1 FROM lockgroups g WHERE g.statusId = 2 AND g.name = nm AND IFNULL(g.deptId, 0) = IFNULL(dept, 0)) THEN
            SET errorLockgroupid = ufn_XmlRowValue(lockgroups, i, 'rowid');
        ELSE
            INSERT INTO lockgroups (name, nameLang2, locLang1, locLang2, descLang1, descLang2, deptId, timezoneId,
                                    latitude, longitude, siteId, systemName, systemCode, statusId)
            VALUES (nm, ufn_XmlRowValue(lockgroups, i, 'namelang2'), ufn_XmlRowValue(lockgroups, i, 'loclang1'),
                    ufn_XmlRowValue(lockgroups, i, 'loclang2'), ufn_XmlRowValue(lockgroups, i, 'desclang1'),
                    ufn_XmlRowValue(lockgroups, i, 'desclang2'), NULLIF(dept, 0),
                    NULLIF(NULLIF(ufn_XmlRowValue(lockgroups, i, 'timezoneid'), ''), 0),
                    ufn_XmlRowValue(lockgroups, i, 'latitude'), ufn_XmlRowValue(lockgroups, i, 'longitude'),
                    ufn_XmlRowValue(lockgroups, i, 'SiteId'), ufn_NewLockSystemName(), RANDOM_BYTES(16), 2);
            INSERT INTO createdLockgroups SELECT ufn_XmlRowValue(lockgroups, i, 'rowid'), g.systemName, g.systemCode
                FROM lockgroups g WHERE g.id = LAST_INSERT_ID();
        END IF;
        SET i = i + 1;
    END WHILE;
    IF errorLockgroupid = 0 THEN
        COMMIT;
        SET return_value = 0;
    ELSE
        ROLLBACK;
        DELETE FROM createdLockgroups;
        SET return_value = 3034;
    END IF;
    SELECT c.rowid, c.systemName, c.systemCode FROM createdLockgroups c ORDER BY c.rowid;
END //

-- the sites of @lockgroups (lockgroupid) with a new system name and code; none when a row names no
-- site in use: errorRowID is then that row's rowid
CREATE OR REPLACE PROCEDURE usp_resetLockgroupsInfo(IN accountid INT, IN session NVARCHAR(100), IN lockgroups LONGTEXT,
    OUT errorRowID INT, OUT return_value BIGINT)
BEGIN
    DECLARE i INT DEFAULT 1;
    DECLARE rowCount INT DEFAULT ExtractValue(lockgroups, 'count(/*/*)');
    DECLARE groupId INT;
    DROP TEMPORARY TABLE IF EXISTS createdLockgroups;
    CREATE TEMPORARY TABLE createdLockgroups (rowid INT, systemName VARBINARY(3), systemCode VARBINARY(16));
    SET errorRowID = 0;
    START TRANSACTION;
    WHILE i <= rowCount AND errorRowID = 0 DO
        SET groupId = ufn_XmlRowValue(lockgroups, i, 'lockgroupid');
        IF NOT EXISTS (SELECT 1 FROM lockgroups g WHERE g.id = groupId AND g.statusId = 2) THEN
            SET errorRowID = ufn_XmlRowValue(lockgroups, i, 'rowid');
        ELSE
            UPDATE lockgroups g SET g.systemName = ufn_NewLockSystemName(), g.systemCode = RANDOM_BYTES(16)
            WHERE g.id = groupId;
            INSERT INTO createdLockgroups SELECT ufn_XmlRowValue(lockgroups, i, 'rowid'), g.systemName, g.systemCode
                FROM lockgroups g WHERE g.id = groupId;
        END IF;
        SET i = i + 1;
    END WHILE;
    IF errorRowID = 0 THEN
        COMMIT;
    ELSE
        ROLLBACK;
        DELETE FROM createdLockgroups;
    END IF;
    SELECT c.rowid, c.systemName, c.systemCode FROM createdLockgroups c ORDER BY c.rowid;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_updateLockgroup(IN lockgroupid INT, IN accountId INT, IN session NVARCHAR(100),
    IN namelang1 NVARCHAR(100), IN namelang2 NVARCHAR(100), IN loclang1 NVARCHAR(200), IN loclang2 NVARCHAR(200),
    IN desclang1 NVARCHAR(200), IN desclang2 NVARCHAR(200), IN latitude VARCHAR(30), IN longitude VARCHAR(30),
    IN SiteId NVARCHAR(50), OUT return_value BIGINT)
BEGIN
    UPDATE lockgroups g SET g.name = namelang1, g.nameLang2 = namelang2, g.locLang1 = loclang1, g.locLang2 = loclang2,
           g.descLang1 = desclang1, g.descLang2 = desclang2, g.latitude = latitude, g.longitude = longitude,
           g.siteId = SiteId
    WHERE g.id = lockgroupid;
    SET return_value = 0;
END //

-- refused (3036, LockGroup_Has_ExistLock) while locks that are not deleted belong to it
CREATE OR REPLACE PROCEDURE usp_deleteLockgroup(IN accountId INT, IN session NVARCHAR(100), IN lockgroupid INT,
    OUT return_value BIGINT)
BEGIN
    IF EXISTS (SELECT 1 FROM locks l WHERE l.lockGroupId = lockgroupid AND l.statusId IN (1, 2, 4)) THEN
        SET return_value = 3036;
    ELSE
        UPDATE lockgroups g SET g.statusId = 3 WHERE g.id = lockgroupid AND g.statusId = 2;
        SET return_value = 0;
    END IF;
END //

-- the account's sites in use whose names, site id, location or department hold the keyword
CREATE OR REPLACE PROCEDURE usp_getLockGroupsByKeyword(IN accountid INT, IN session NVARCHAR(100), IN keyword NVARCHAR(100),
    OUT return_value BIGINT)
BEGIN
    CALL usp_getDeptsOfAccount(accountid);
    SELECT g.id AS ID, g.name AS kgnameLang1, g.nameLang2 AS kgnameLang2, g.locLang1, g.locLang2, g.latitude,
           g.longitude, g.systemCode, g.systemName AS systemname, d.nameLang1 AS dpnameLang1, d.nameLang2 AS dpnameLang2,
           z.name AS tzname, IFNULL(z.`offset`, 0) AS `offset`,
           (SELECT COUNT(*) FROM locks l WHERE l.lockGroupId = g.id AND l.statusId IN (1, 2, 4)) AS totalLocks
    FROM lockgroups g LEFT JOIN timezones z ON z.id = g.timezoneId LEFT JOIN departments d ON d.ID = g.deptId
    WHERE g.statusId = 2 AND (g.deptId IS NULL OR g.deptId IN (SELECT v.ID FROM deptsOfAccount v))
      AND (IFNULL(keyword, '') = '' OR CONCAT_WS('|', g.name, g.nameLang2, g.siteId, g.locLang1, g.locLang2,
           d.nameLang1, d.nameLang2) LIKE CONCAT('%', keyword, '%'))
    ORDER BY g.id;
    SET return_value = 0;
END //

-- transfer keys ---------------------------------------------------------------------------------

-- the account's transfer keys that are not deleted, whose names or descriptions hold the keyword
CREATE OR REPLACE PROCEDURE usp_selectTransKeys(IN accountid INT, IN keyword NVARCHAR(100))
BEGIN
    CALL usp_getDeptsOfAccount(accountid);
    SELECT t.id AS ID, t.name AS nameLang1, t.nameLang2, t.descLang1, t.descLang2, t.deptId, t.programmerId
    FROM transkeys t
    WHERE t.statusId IN (1, 2, 4) AND (t.deptId IS NULL OR t.deptId IN (SELECT v.ID FROM deptsOfAccount v))
      AND (IFNULL(keyword, '') = '' OR CONCAT_WS('|', t.name, t.nameLang2, t.descLang1, t.descLang2) LIKE CONCAT('%', keyword, '%'))
    ORDER BY t.id;
END //

CREATE OR REPLACE PROCEDURE usp_getTransKeys(IN accountid INT, IN session NVARCHAR(100), OUT return_value BIGINT)
BEGIN
    CALL usp_selectTransKeys(accountid, NULL);
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_getTransKeysByKeyword(IN accountid INT, IN session NVARCHAR(100), IN keyword NVARCHAR(100),
    OUT return_value BIGINT)
BEGIN
    CALL usp_selectTransKeys(accountid, keyword);
    SET return_value = 0;
END //

-- the rows of @transKeys as new transfer keys waiting for the account's encoder; transkeyid and the
-- first row (systemName, systemCode) are the first key's
CREATE OR REPLACE PROCEDURE DormeniaX_createTransKeys(IN accountid INT, IN session NVARCHAR(100), IN transKeys LONGTEXT,
    OUT transkeyid INT)
BEGIN
    DECLARE i INT DEFAULT 1;
    DECLARE rowCount INT DEFAULT ExtractValue(transKeys, 'count(/*/*)');
    DROP TEMPORARY TABLE IF EXISTS createdTransKeys;
    CREATE TEMPORARY TABLE createdTransKeys (id INT, systemName VARBINARY(5), systemCode VARBINARY(16));
    WHILE i <= rowCount DO
        INSERT INTO transkeys (name, nameLang2, descLang1, descLang2, deptId, programmerId, systemName, systemCode,
                               statusId, userId, systemIp, processType, operationStatus)
        VALUES (ufn_XmlRowValue(transKeys, i, 'namelang1'), ufn_XmlRowValue(transKeys, i, 'namelang2'),
                ufn_XmlRowValue(transKeys, i, 'desclang1'), ufn_XmlRowValue(transKeys, i, 'desclang2'),
                NULLIF(NULLIF(ufn_XmlRowValue(transKeys, i, 'deptid'), ''), 0),
                NULLIF(NULLIF(ufn_XmlRowValue(transKeys, i, 'programmerid'), ''), 0),
                ufn_NewKeySystemName(), RANDOM_BYTES(16), 1, accountid, accountid, 'Transferkey_Init', 'Pending');
        INSERT INTO createdTransKeys SELECT t.id, t.systemName, t.systemCode FROM transkeys t WHERE t.id = LAST_INSERT_ID();
        SET i = i + 1;
    END WHILE;
    SET transkeyid = (SELECT MIN(c.id) FROM createdTransKeys c);
    SELECT c.systemName, c.systemCode FROM createdTransKeys c ORDER BY c.id;
END //

CREATE OR REPLACE PROCEDURE usp_updateTranskey(IN accountId INT, IN session NVARCHAR(100), IN transkeyid INT, IN deptid INT,
    IN programmerid INT, IN namelang1 NVARCHAR(100), IN namelang2 NVARCHAR(100), IN desclang1 NVARCHAR(200),
    IN desclang2 NVARCHAR(200), OUT return_value BIGINT)
BEGIN
    UPDATE transkeys t SET t.deptId = NULLIF(deptid, 0), t.programmerId = NULLIF(programmerid, 0), t.name = namelang1,
           t.nameLang2 = namelang2, t.descLang1 = desclang1, t.descLang2 = desclang2
    WHERE t.id = transkeyid;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_deleteTranskey(IN accountId INT, IN session NVARCHAR(100), IN transkeyid INT,
    OUT return_value BIGINT)
BEGIN
    DELETE FROM transkeys WHERE id = transkeyid AND statusId = 1 AND IFNULL(operationStatus, 'Pending') = 'Pending';
    UPDATE transkeys t SET t.statusId = 3, t.keyStatus = 'PendingDelete'
    WHERE t.id = transkeyid AND t.statusId IN (1, 2, 4);
    SET return_value = 0;
END //

-- -1 when another transfer key carries one of the names, else 1
CREATE OR REPLACE PROCEDURE usp_CheckTransKeyNameExist(IN accountid INT, IN session NVARCHAR(100), IN namelang1 NVARCHAR(100),
    IN namelang2 NVARCHAR(100), IN transkeyid INT, OUT return_value BIGINT)
BEGIN
    DECLARE result INT;
    SET result = IF(EXISTS (SELECT 1 FROM transkeys t WHERE t.id <> IFNULL(transkeyid, 0) AND t.statusId IN (1, 2, 4)
                  AND (t.name = namelang1 OR (IFNULL(namelang2, '') <> '' AND t.nameLang2 = namelang2))), -1, 1);
    SELECT result;
    SET return_value = 0;
END //

-- 1 activated, 0 not (made, deleted or failed), -1 no such transfer key
CREATE OR REPLACE PROCEDURE usp_GetTransKeyStatus(IN accountid INT, IN session NVARCHAR(100), IN transkeyid INT,
    OUT return_value BIGINT)
BEGIN
    DECLARE result INT;
    SET result = IFNULL((SELECT IFNULL(t.statusId, 0) = 2 FROM transkeys t WHERE t.id = transkeyid), -1);
    SELECT result;
    SET return_value = 0;
END //

-- the transfer key of this system name is initialized
CREATE OR REPLACE PROCEDURE DormeniaX_UpdateTransKeyAfterInit(IN keySysName VARBINARY(16), OUT return_value BIGINT)
BEGIN
    UPDATE transkeys t SET t.statusId = 2 WHERE t.systemName = keySysName AND t.statusId IN (1, 4);
    SET return_value = 0;
END //

DELIMITER ;
