-- 003 Dormenia.DataAccess: key users (key holders) with their access rights, key groups, vendors,
-- operational areas, asset types, organizations (the departments' path) and the site checks.
-- Parameter names as the C# sends them; RETURN values are OUT return_value; table columns are
-- always qualified in the procedures (a parameter of the same name would win).

-- A key user (the person a user key is issued to); table and columns ID, AreaCode, Telephone and
-- StatusID as CyvaNex's given SQL names them. StatusID 2: active (CyvaNex finds only these),
-- 3: inactive (deleted; kept for the logs and reports, found again by the inactive lists).
-- pwd is the MD5 hash the C# sends.
CREATE TABLE IF NOT EXISTS KeyUsers (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    fnameLang1 NVARCHAR(50) NOT NULL DEFAULT '',
    fnameLang2 NVARCHAR(50) NULL,
    lnameLang1 NVARCHAR(50) NOT NULL DEFAULT '',
    lnameLang2 NVARCHAR(50) NULL,
    positionLang1 NVARCHAR(100) NULL,
    positionLang2 NVARCHAR(100) NULL,
    AreaCode NVARCHAR(10) NULL,
    Telephone NVARCHAR(50) NULL,
    email NVARCHAR(100) NULL,
    photo LONGBLOB NULL,
    deptId INT NULL,
    EmpID NVARCHAR(50) NULL,
    Employer NVARCHAR(100) NULL,
    MgrName NVARCHAR(100) NULL,
    MgrPhone NVARCHAR(50) NULL,
    MgrEmail NVARCHAR(100) NULL,
    IMEI NVARCHAR(50) NULL,
    UserType NVARCHAR(20) NULL,
    pwd VARCHAR(32) NULL,
    StatusID INT NOT NULL DEFAULT 2
);

-- the key user a user key is issued to (a key has one holder); named as CyvaNex's given SQL names it
CREATE TABLE IF NOT EXISTS Keyuser_Keys (
    KeyId INT NOT NULL PRIMARY KEY,
    KeyUserId INT NOT NULL,
    KEY (KeyUserId)
);

-- key groups, owned by a department (deptId 0 or NULL: none)
CREATE TABLE IF NOT EXISTS keygroups (
    id INT AUTO_INCREMENT PRIMARY KEY,
    deptId INT NULL,
    nameLang1 NVARCHAR(100) NOT NULL DEFAULT '',
    nameLang2 NVARCHAR(100) NULL,
    descLang1 NVARCHAR(200) NULL,
    descLang2 NVARCHAR(200) NULL,
    cUserId INT NULL,
    cDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- a user key's group and vendor (InsertNewKey sends @keygroupId and @VendorName)
ALTER TABLE `keys` ADD COLUMN IF NOT EXISTS keyGroupId INT NULL, ADD COLUMN IF NOT EXISTS VendorName NVARCHAR(100) NULL;

-- vendors (contractor companies) a key's holder works for: a list the program reads, never writes
CREATE TABLE IF NOT EXISTS vendors (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    VendorName NVARCHAR(100) NOT NULL UNIQUE,
    IsActive INT NOT NULL DEFAULT 1
);
INSERT IGNORE INTO vendors (ID, VendorName) VALUES (1, 'Internal staff'), (2, 'Contractor');

-- the operational areas are 003's directions (ID, Name); the list the program reads
INSERT IGNORE INTO directions (ID, Name) VALUES (1, 'North'), (2, 'South'), (3, 'East'), (4, 'West');

-- asset types, a tree through ParentId (0: top). The code names type 1 Front Gate and type 2 Guard.
-- StatusId as EnumEntityStatus (1 Added, 2 Changed, 3 Deleted), which CyvaNex syncs from.
CREATE TABLE IF NOT EXISTS assettypes (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    TypeName NVARCHAR(100) NOT NULL,
    ShortName NVARCHAR(20) NULL,
    TypeDescr NVARCHAR(200) NULL,
    ParentId INT NOT NULL DEFAULT 0,
    StatusId INT NOT NULL DEFAULT 1
);
INSERT IGNORE INTO assettypes (ID, TypeName, ShortName, TypeDescr) VALUES
    (1, 'Front Gate', 'FG', 'Front Gate'), (2, 'Guard', 'GD', 'Guard');

-- the asset types a user key opens (InsertNewKey sends them as @AssetTypeIds "3,7,12"); a lock's
-- asset type is locks.assetTypeId
CREATE TABLE IF NOT EXISTS keyassettypes (
    KeyId INT NOT NULL,
    AssetTypeId INT NOT NULL,
    PRIMARY KEY (KeyId, AssetTypeId)
);
ALTER TABLE locks ADD COLUMN IF NOT EXISTS assetTypeId INT NULL;

-- sites are the lock groups (their name is 006's name column); the columns the site checks read
-- besides it (LockGroup's SiteId, DepartID, Latitude, Longitude)
ALTER TABLE lockgroups ADD COLUMN IF NOT EXISTS siteId NVARCHAR(50) NULL, ADD COLUMN IF NOT EXISTS deptId INT NULL,
    ADD COLUMN IF NOT EXISTS latitude VARCHAR(30) NULL, ADD COLUMN IF NOT EXISTS longitude VARCHAR(30) NULL;

DELIMITER //

-- key users ------------------------------------------------------------------------------------

CREATE OR REPLACE PROCEDURE usp_createKeyUser(IN accountid INT, IN session NVARCHAR(100), IN telephone NVARCHAR(50),
    IN email NVARCHAR(100), IN positionLang1 NVARCHAR(100), IN positionLang2 NVARCHAR(100), IN fnameLang1 NVARCHAR(50),
    IN fnameLang2 NVARCHAR(50), IN lnameLang1 NVARCHAR(50), IN lnameLang2 NVARCHAR(50), IN photo LONGBLOB, IN deptId INT,
    IN empID NVARCHAR(50), IN employer NVARCHAR(100), IN mgrName NVARCHAR(100), IN mgrPhone NVARCHAR(50),
    IN mgrEmail NVARCHAR(100), IN IMEI NVARCHAR(50), IN userType NVARCHAR(20), IN password VARCHAR(32),
    OUT keyuserid INT, OUT return_value BIGINT)
BEGIN
    INSERT INTO KeyUsers (fnameLang1, fnameLang2, lnameLang1, lnameLang2, positionLang1, positionLang2, Telephone, email,
                          photo, deptId, EmpID, Employer, MgrName, MgrPhone, MgrEmail, IMEI, UserType, pwd)
    VALUES (IFNULL(fnameLang1, ''), fnameLang2, IFNULL(lnameLang1, ''), lnameLang2, positionLang1, positionLang2, telephone,
            email, photo, NULLIF(deptId, 0), empID, employer, mgrName, mgrPhone, mgrEmail, IMEI, userType, password);
    SET keyuserid = LAST_INSERT_ID();
    SET return_value = 0;
END //

-- isActive 1: the active key users only; any other value: all of them (IsActive tells which)
CREATE OR REPLACE PROCEDURE usp_getKeyUsers(IN accountid INT, IN session NVARCHAR(100), IN isActive INT, OUT return_value BIGINT)
BEGIN
    SELECT u.ID, u.Telephone AS telephone, u.email, u.positionLang1, u.positionLang2, u.fnameLang1, u.fnameLang2,
           u.lnameLang1, u.lnameLang2, u.pwd, u.UserType, u.photo, u.EmpID, u.Employer, u.MgrName, u.MgrPhone, u.MgrEmail,
           u.IMEI, u.deptId AS DeptId, d.nameLang1 AS DeptName,
           (SELECT k.VendorName FROM Keyuser_Keys kk JOIN `keys` k ON k.id = kk.KeyId
            WHERE kk.KeyUserId = u.ID ORDER BY k.id DESC LIMIT 1) AS VendorName,
           IF(u.StatusID = 2, 1, 0) AS IsActive
    FROM KeyUsers u LEFT JOIN departments d ON d.ID = u.deptId
    WHERE isActive <> 1 OR u.StatusID = 2
    ORDER BY u.ID;
    SET return_value = 0;
END //

-- the active key users who hold no key
CREATE OR REPLACE PROCEDURE usp_getFreeKeyUsers(IN accountid INT, IN session NVARCHAR(100))
BEGIN
    SELECT u.ID AS keyuserId, u.fnameLang1 AS fnamelang1, u.fnameLang2
    FROM KeyUsers u
    WHERE u.StatusID = 2 AND NOT EXISTS (SELECT 1 FROM Keyuser_Keys kk WHERE kk.KeyUserId = u.ID)
    ORDER BY u.ID;
END //

CREATE OR REPLACE PROCEDURE usp_getInactiveKeyUsers(IN accountid INT, IN session NVARCHAR(100), OUT return_value BIGINT)
BEGIN
    SELECT u.ID, u.Telephone AS telephone, u.email, u.positionLang1, u.positionLang2, u.fnameLang1, u.fnameLang2,
           u.lnameLang1, u.lnameLang2, u.photo, u.pwd
    FROM KeyUsers u WHERE u.StatusID = 3 ORDER BY u.ID;
    SET return_value = 0;
END //

-- Two callers: GelInactiveKeyUsersByKeyword sends @keyword (the inactive key users whose names,
-- employee id, employer or telephone hold it); GetKeyUserAccessRights sends @keyUserId instead
-- (that key user's rights to sites: the rights in force of its keys on lock groups).
CREATE OR REPLACE PROCEDURE usp_getInactiveKeyUsersByKeyword(IN accountid INT, IN session NVARCHAR(100),
    IN keyword NVARCHAR(100), IN keyUserId INT, OUT return_value BIGINT)
BEGIN
    IF keyUserId IS NOT NULL THEN
        SELECT kk.KeyUserId AS ID, g.siteId AS SiteId, g.name AS SiteName, a.startDateTime AS StartTime,
               a.endDateTime AS EndTime, a.lockGroupId AS LockGroupId, d.nameLang1 AS departname
        FROM Keyuser_Keys kk JOIN accessrights a ON a.keyId = kk.KeyId
             LEFT JOIN lockgroups g ON g.id = a.lockGroupId LEFT JOIN departments d ON d.ID = g.deptId
        WHERE kk.KeyUserId = keyUserId AND a.lockId = 0 AND a.lockGroupId > 0 AND a.statusId = 1
        ORDER BY a.id;
    ELSE
        SELECT u.ID, u.Telephone AS telephone, u.email, u.positionLang1, u.positionLang2, u.fnameLang1, u.fnameLang2,
               u.lnameLang1, u.lnameLang2, u.EmpID, u.Employer, u.MgrName, u.MgrPhone, u.MgrEmail, u.IMEI,
               u.deptId AS DeptId, d.nameLang1 AS DeptName
        FROM KeyUsers u LEFT JOIN departments d ON d.ID = u.deptId
        WHERE u.StatusID = 3
          AND CONCAT_WS(' ', u.fnameLang1, u.lnameLang1, u.fnameLang2, u.lnameLang2, u.EmpID, u.Employer, u.Telephone)
              LIKE CONCAT('%', IFNULL(keyword, ''), '%')
        ORDER BY u.ID;
    END IF;
    SET return_value = 0;
END //

-- an empty pwd keeps the password
CREATE OR REPLACE PROCEDURE usp_updateKeyuser(OUT return_value BIGINT, IN accountId INT, IN session NVARCHAR(100),
    IN keyuserid INT, IN telephone NVARCHAR(50), IN email NVARCHAR(100), IN positionlang1 NVARCHAR(100),
    IN positionlang2 NVARCHAR(100), IN fnamelang1 NVARCHAR(50), IN fnamelang2 NVARCHAR(50), IN lnamelang1 NVARCHAR(50),
    IN lnamelang2 NVARCHAR(50), IN userType NVARCHAR(20), IN photo LONGBLOB, IN deptId INT, IN empID NVARCHAR(50),
    IN employer NVARCHAR(100), IN mgrName NVARCHAR(100), IN mgrPhone NVARCHAR(50), IN mgrEmail NVARCHAR(100),
    IN IMEI NVARCHAR(50), IN pwd VARCHAR(32))
BEGIN
    UPDATE KeyUsers u SET u.Telephone = telephone, u.email = email, u.positionLang1 = positionlang1,
           u.positionLang2 = positionlang2, u.fnameLang1 = IFNULL(fnamelang1, ''), u.fnameLang2 = fnamelang2,
           u.lnameLang1 = IFNULL(lnamelang1, ''), u.lnameLang2 = lnamelang2, u.UserType = userType, u.photo = photo,
           u.deptId = NULLIF(deptId, 0), u.EmpID = empID, u.Employer = employer, u.MgrName = mgrName,
           u.MgrPhone = mgrPhone, u.MgrEmail = mgrEmail, u.IMEI = IMEI, u.pwd = IFNULL(NULLIF(pwd, ''), u.pwd)
    WHERE u.ID = keyuserid;
    SET return_value = 0;
END //

-- a deleted key user turns inactive
CREATE OR REPLACE PROCEDURE usp_deleteKeyuser(OUT return_value BIGINT, IN accountId INT, IN session NVARCHAR(100), IN keyuserid INT)
BEGIN
    UPDATE KeyUsers u SET u.StatusID = 3 WHERE u.ID = keyuserid;
    SET return_value = 0;
END //

-- a key that failed to initialize loses its holder, and the holder goes when it holds no other key
CREATE OR REPLACE PROCEDURE usp_RemoveKeyUserAfterKeyFailed2Init(OUT return_value BIGINT, IN AccountId INT,
    IN Session NVARCHAR(100), IN KeyId INT)
BEGIN
    DECLARE holder INT;
    SET holder = (SELECT kk.KeyUserId FROM Keyuser_Keys kk WHERE kk.KeyId = KeyId);
    DELETE FROM Keyuser_Keys WHERE Keyuser_Keys.KeyId = KeyId;
    IF NOT EXISTS (SELECT 1 FROM Keyuser_Keys kk WHERE kk.KeyUserId = holder) THEN
        DELETE FROM KeyUsers WHERE KeyUsers.ID = holder;
    END IF;
    SET return_value = 0;
END //

-- how many other key users have this employee id (CheckType 0) or this name, "first last" (1)
CREATE OR REPLACE PROCEDURE usp_CheckIsKeyUserExisted(IN accountid INT, IN session NVARCHAR(100), IN employeeId NVARCHAR(100),
    IN CheckType INT, IN KeyUserId INT, OUT return_value BIGINT)
BEGIN
    DECLARE n INT;
    SET n = (SELECT COUNT(*) FROM KeyUsers u WHERE u.ID <> IFNULL(KeyUserId, 0)
             AND IF(CheckType = 1, CONCAT(u.fnameLang1, ' ', u.lnameLang1), u.EmpID) = employeeId);
    SELECT n AS result;
    SET return_value = 0;
END //

-- how many other key users have this IMEI
CREATE OR REPLACE PROCEDURE usp_CheckIsIMEIExisted(IN accountid INT, IN session NVARCHAR(100), IN KeyUserId INT,
    IN IMEI NVARCHAR(50), OUT return_value BIGINT)
BEGIN
    DECLARE n INT;
    SET n = (SELECT COUNT(*) FROM KeyUsers u WHERE u.ID <> IFNULL(KeyUserId, 0) AND u.IMEI = IMEI AND IMEI <> '');
    SELECT n AS result;
    SET return_value = 0;
END //

-- A key user's access rights are its keys' rights to sites (accessrights with lockGroupId, lockId 0),
-- temporary from StartTime to EndTime, waiting to be written to the key (onKey 0). @rights is a
-- serialized List<UserAccessRight>:
-- <ArrayOfUserAccessRight><UserAccessRight><LockGroupId>..</LockGroupId><StartTime>..</StartTime>..
CREATE OR REPLACE FUNCTION ufn_XmlDateTime(x NVARCHAR(50)) RETURNS DATETIME DETERMINISTIC
    RETURN STR_TO_DATE(LEFT(x, 19), '%Y-%m-%dT%H:%i:%s') //

CREATE OR REPLACE PROCEDURE usp_InsertUserAccessRight(IN accountid INT, IN session NVARCHAR(100), IN keyId INT,
    IN rights LONGTEXT, OUT return_value BIGINT)
BEGIN
    DECLARE i INT DEFAULT 1;
    WHILE i <= ExtractValue(rights, 'count(//UserAccessRight)') DO
        INSERT INTO accessrights (keyId, lockId, lockGroupId, scheduleType, startDateTime, endDateTime)
        VALUES (keyId, 0, ExtractValue(rights, '//UserAccessRight[$i]/LockGroupId'), 'temporary',
                ufn_XmlDateTime(ExtractValue(rights, '//UserAccessRight[$i]/StartTime')),
                ufn_XmlDateTime(ExtractValue(rights, '//UserAccessRight[$i]/EndTime')));
        SET i = i + 1;
    END WHILE;
    SET return_value = 0;
END //

-- the key user's site rights become the listed ones, on each of its keys: a listed site's right
-- takes the new times, a new site gets a right, a site no longer listed loses its right (statusId 2)
CREATE OR REPLACE PROCEDURE usp_UpdateUserAccessRight(IN accountid INT, IN session NVARCHAR(100), IN keyUserId INT,
    IN rights LONGTEXT, OUT return_value BIGINT)
BEGIN
    DECLARE i INT DEFAULT 1;
    DECLARE groupId INT;
    DECLARE startTime, endTime DATETIME;
    DECLARE listed TEXT DEFAULT '';
    WHILE i <= ExtractValue(rights, 'count(//UserAccessRight)') DO
        SET groupId = ExtractValue(rights, '//UserAccessRight[$i]/LockGroupId');
        SET startTime = ufn_XmlDateTime(ExtractValue(rights, '//UserAccessRight[$i]/StartTime'));
        SET endTime = ufn_XmlDateTime(ExtractValue(rights, '//UserAccessRight[$i]/EndTime'));
        SET listed = CONCAT(listed, ',', groupId);
        UPDATE accessrights a JOIN Keyuser_Keys kk ON kk.KeyId = a.keyId
        SET a.startDateTime = startTime, a.endDateTime = endTime, a.onKey = 0
        WHERE kk.KeyUserId = keyUserId AND a.lockId = 0 AND a.lockGroupId = groupId AND a.statusId = 1;
        INSERT INTO accessrights (keyId, lockId, lockGroupId, scheduleType, startDateTime, endDateTime)
        SELECT kk.KeyId, 0, groupId, 'temporary', startTime, endTime FROM Keyuser_Keys kk
        WHERE kk.KeyUserId = keyUserId AND NOT EXISTS (SELECT 1 FROM accessrights a WHERE a.keyId = kk.KeyId
              AND a.lockId = 0 AND a.lockGroupId = groupId AND a.statusId = 1);
        SET i = i + 1;
    END WHILE;
    UPDATE accessrights a JOIN Keyuser_Keys kk ON kk.KeyId = a.keyId SET a.statusId = 2, a.onKey = 0
    WHERE kk.KeyUserId = keyUserId AND a.lockId = 0 AND a.lockGroupId > 0 AND a.statusId = 1
      AND NOT FIND_IN_SET(a.lockGroupId, listed);
    SET return_value = 0;
END //

-- key groups -----------------------------------------------------------------------------------

-- the groups of the departments the account sees (usp_getDeptsOfAccount) and those of no department
CREATE OR REPLACE PROCEDURE usp_getKeygroups(IN accountid INT, IN session NVARCHAR(100), OUT return_value BIGINT)
BEGIN
    CALL usp_getDeptsOfAccount(accountid);
    SELECT g.id, g.nameLang1, g.nameLang2, g.descLang1, g.descLang2, IFNULL(g.deptId, 0) AS deptId
    FROM keygroups g
    WHERE IFNULL(g.deptId, 0) = 0 OR g.deptId IN (SELECT v.ID FROM deptsOfAccount v)
    ORDER BY g.id;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_getKeygroupsInDept(IN deptid INT, OUT return_value BIGINT)
BEGIN
    SELECT g.id, g.nameLang1, g.nameLang2 FROM keygroups g WHERE g.deptId = deptid ORDER BY g.id;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_getKeygroupInfo(IN accountid INT, IN session NVARCHAR(100), IN keygroupid INT, OUT return_value BIGINT)
BEGIN
    SELECT g.nameLang1, g.nameLang2, g.descLang1, g.descLang2, IFNULL(g.deptId, 0) AS deptId
    FROM keygroups g WHERE g.id = keygroupid;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_createKeygroup(IN accountid INT, IN session NVARCHAR(100), IN deptid INT,
    IN namelang1 NVARCHAR(100), IN namelang2 NVARCHAR(100), IN desclang1 NVARCHAR(200), IN desclang2 NVARCHAR(200),
    OUT return_value BIGINT)
BEGIN
    INSERT INTO keygroups (deptId, nameLang1, nameLang2, descLang1, descLang2, cUserId)
    VALUES (NULLIF(deptid, 0), IFNULL(namelang1, ''), namelang2, desclang1, desclang2, accountid);
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_updateKeygroup(IN keygroupid INT, IN accountid INT, IN session NVARCHAR(100), IN deptid INT,
    IN namelang1 NVARCHAR(100), IN namelang2 NVARCHAR(100), IN desclang1 NVARCHAR(200), IN desclang2 NVARCHAR(200),
    OUT return_value BIGINT)
BEGIN
    UPDATE keygroups g SET g.deptId = NULLIF(deptid, 0), g.nameLang1 = IFNULL(namelang1, ''), g.nameLang2 = namelang2,
           g.descLang1 = desclang1, g.descLang2 = desclang2
    WHERE g.id = keygroupid;
    SET return_value = 0;
END //

-- refused (3038, KeyGroup_Has_ExistKey) while keys not deleted belong to the group
CREATE OR REPLACE PROCEDURE usp_deleteKeygroup(IN accountId INT, IN session NVARCHAR(100), IN keygroupid INT, OUT return_value BIGINT)
BEGIN
    IF EXISTS (SELECT 1 FROM `keys` k WHERE k.keyGroupId = keygroupid AND k.StatusID <> 3) THEN
        SET return_value = 3038;
    ELSE
        DELETE FROM keygroups WHERE id = keygroupid;
        SET return_value = 0;
    END IF;
END //

-- how many other groups carry one of the two names
CREATE OR REPLACE PROCEDURE usp_CheckKeyGroupNameExist(IN accountid INT, IN session NVARCHAR(100), IN namelang1 NVARCHAR(100),
    IN namelang2 NVARCHAR(100), IN keygroupid INT, OUT return_value BIGINT)
BEGIN
    DECLARE n INT;
    SET n = (SELECT COUNT(*) FROM keygroups g WHERE g.id <> IFNULL(keygroupid, 0)
             AND (g.nameLang1 = namelang1 OR (IFNULL(namelang2, '') <> '' AND g.nameLang2 = namelang2)));
    SELECT n AS result;
    SET return_value = 0;
END //

-- vendors, operational areas, asset types --------------------------------------------------------

CREATE OR REPLACE PROCEDURE usp_GetVendors(IN accountid INT, IN session NVARCHAR(100), IN keywords NVARCHAR(100), OUT return_value BIGINT)
BEGIN
    SELECT v.VendorName, v.IsActive FROM vendors v
    WHERE v.VendorName LIKE CONCAT('%', IFNULL(keywords, ''), '%') ORDER BY v.VendorName;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_GetOperationalAreas(IN AccountId INT, IN Session NVARCHAR(100), OUT return_value BIGINT)
BEGIN
    SELECT r.ID, r.Name FROM directions r ORDER BY r.ID;
    SET return_value = 0;
END //

-- the level of an asset type counts from 1 at the top of its tree
CREATE OR REPLACE FUNCTION ufn_GetAssetTypeLevel(typeId INT) RETURNS INT READS SQL DATA
BEGIN
    DECLARE lvl INT DEFAULT 0;
    WHILE IFNULL(typeId, 0) <> 0 AND lvl < 100 DO
        SET lvl = lvl + 1;
        SET typeId = (SELECT t.ParentId FROM assettypes t WHERE t.ID = typeId);
    END WHILE;
    RETURN lvl;
END //

-- the asset types not deleted whose name, short name or description hold the keywords; HasLevel 1
-- lists them level by level, else by ID
CREATE OR REPLACE PROCEDURE usp_GetAssetTypes(IN AccountId INT, IN Session NVARCHAR(100), IN Keywords NVARCHAR(100),
    IN HasLevel INT, OUT return_value BIGINT)
BEGIN
    SELECT t.ID, t.TypeName, t.ShortName, t.TypeDescr, ufn_GetAssetTypeLevel(t.ID) AS LevelNumber, t.ParentId,
           p.TypeName AS ParentTypeName
    FROM assettypes t LEFT JOIN assettypes p ON p.ID = t.ParentId
    WHERE t.StatusId <> 3
      AND CONCAT_WS(' ', t.TypeName, t.ShortName, t.TypeDescr) LIKE CONCAT('%', IFNULL(Keywords, ''), '%')
    ORDER BY IF(HasLevel = 1, ufn_GetAssetTypeLevel(t.ID), 0), t.ID;
    SET return_value = 0;
END //

-- Action as EnumEntityStatus: 1 adds the type, 2 changes it, 3 deletes it (StatusId 3)
CREATE OR REPLACE PROCEDURE usp_UpdateAssetTypes(IN AccountId INT, IN Session NVARCHAR(100), IN ID INT, IN TypeName NVARCHAR(100),
    IN ShortName NVARCHAR(20), IN TypeDescr NVARCHAR(200), IN ParentId INT, IN Action INT, OUT return_value BIGINT)
BEGIN
    IF Action = 1 THEN
        INSERT INTO assettypes (TypeName, ShortName, TypeDescr, ParentId) VALUES (TypeName, ShortName, TypeDescr, IFNULL(ParentId, 0));
    ELSEIF Action = 2 THEN
        UPDATE assettypes t SET t.TypeName = TypeName, t.ShortName = ShortName, t.TypeDescr = TypeDescr,
               t.ParentId = IFNULL(ParentId, 0), t.StatusId = 2
        WHERE t.ID = ID;
    ELSEIF Action = 3 THEN
        UPDATE assettypes t SET t.StatusId = 3 WHERE t.ID = ID;
    END IF;
    SET return_value = 0;
END //

-- how many locks (CheckType 0), user keys (1) or both (2) not deleted have the asset type
CREATE OR REPLACE PROCEDURE usp_CheckAssetType2LocksKeys(IN accountid INT, IN session NVARCHAR(100), IN ID INT, IN CheckType INT,
    OUT return_value BIGINT)
BEGIN
    DECLARE n INT;
    SET n = IF(CheckType = 1, 0, (SELECT COUNT(*) FROM locks l WHERE l.assetTypeId = ID AND l.statusId IN (1, 2, 4)))
          + IF(CheckType = 0, 0, (SELECT COUNT(*) FROM keyassettypes ka JOIN `keys` k ON k.id = ka.KeyId
                                  WHERE ka.AssetTypeId = ID AND k.StatusID <> 3));
    SELECT n AS result;
    SET return_value = 0;
END //

-- sites (lock groups) and organizations (departments) -----------------------------------------------

-- how many other sites have this site id (CheckType 0) or, in the department, this name (1)
CREATE OR REPLACE PROCEDURE usp_CheckIsSiteExisted(IN accountid INT, IN session NVARCHAR(100), IN Checker NVARCHAR(100),
    IN DeptId INT, IN CheckType INT, IN LockGroupId INT, OUT return_value BIGINT)
BEGIN
    DECLARE n INT;
    SET n = (SELECT COUNT(*) FROM lockgroups g WHERE g.id <> IFNULL(LockGroupId, 0)
             AND IF(CheckType = 1, g.name = Checker AND IFNULL(g.deptId, 0) = IFNULL(DeptId, 0), g.siteId = Checker));
    SELECT n AS result;
    SET return_value = 0;
END //

-- how many other sites lie at this latitude and longitude
CREATE OR REPLACE PROCEDURE usp_CheckIsSiteLatLongExisted(IN accountid INT, IN session NVARCHAR(100), IN latitude VARCHAR(30),
    IN longitude VARCHAR(30), IN lockGroupId INT, OUT return_value BIGINT)
BEGIN
    DECLARE n INT;
    SET n = (SELECT COUNT(*) FROM lockgroups g WHERE g.id <> IFNULL(lockGroupId, 0)
             AND g.latitude = latitude AND g.longitude = longitude);
    SELECT n AS result;
    SET return_value = 0;
END //

-- a department's full organization: the names from the top of its tree down to it, each followed
-- by '/' ("HQ/Sales/"; the key lists trim the last '/')
CREATE OR REPLACE FUNCTION ufn_getParentDepartsByID(deptId INT) RETURNS NVARCHAR(2000) READS SQL DATA
BEGIN
    DECLARE path NVARCHAR(2000) DEFAULT '';
    DECLARE lvl INT DEFAULT 0;
    WHILE deptId IS NOT NULL AND lvl < 100 DO
        SET path = CONCAT((SELECT d.nameLang1 FROM departments d WHERE d.ID = deptId), '/', path);
        SET deptId = (SELECT d.parentId FROM departments d WHERE d.ID = deptId);
        SET lvl = lvl + 1;
    END WHILE;
    RETURN path;
END //

DELIMITER ;
