-- 003 Dormenia.DataAccess: the accounts and client settings the connect client's login helpers read
-- (through GarvaRix), and the departments with their procedures and the function its inline SQL
-- calls (direct path). Parameter names as the C# sends them; RETURN values are OUT return_value.
-- Table columns are always qualified in the procedures, because a parameter of the same name
-- would win over an unqualified column.

CREATE TABLE IF NOT EXISTS accounts (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    loginName NVARCHAR(50) NOT NULL UNIQUE,
    pwdHash VARCHAR(32) NOT NULL,
    fnameLang1 NVARCHAR(50) NOT NULL DEFAULT '',
    lnameLang1 NVARCHAR(50) NOT NULL DEFAULT '',
    departmentId INT NULL,
    clientId INT NOT NULL DEFAULT 0
);

-- name/value settings; clientId 0 holds the system's own values.
CREATE TABLE IF NOT EXISTS settings (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    clientId INT NOT NULL DEFAULT 0,
    name NVARCHAR(50) NOT NULL,
    value NVARCHAR(200) NULL,
    UNIQUE KEY (clientId, name)
);
INSERT IGNORE INTO settings (clientId, name, value) VALUES (0, 'Language', 'English');

-- the operational areas a department belongs to
CREATE TABLE IF NOT EXISTS directions (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Name NVARCHAR(100) NOT NULL UNIQUE
);

CREATE TABLE IF NOT EXISTS departments (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    parentId INT NULL,
    nameLang1 NVARCHAR(100) NOT NULL,
    nameLang2 NVARCHAR(100) NULL,
    descLang1 NVARCHAR(200) NULL,
    descLang2 NVARCHAR(200) NULL,
    locLang1 NVARCHAR(200) NULL,
    locLang2 NVARCHAR(200) NULL,
    directionKey INT NULL,
    SMS_AreaCode NVARCHAR(10) NULL,
    SMS_PhoneNumber NVARCHAR(30) NULL,
    SMS_IP NVARCHAR(50) NULL,
    NOC_Email NVARCHAR(100) NULL,
    statusId INT NOT NULL DEFAULT 1
);

DELIMITER //

-- login helpers of the connect client
CREATE OR REPLACE PROCEDURE DormeniaXConnect_IsValidLogin(IN userName NVARCHAR(50), IN password NVARCHAR(50))
BEGIN
    SELECT CASE WHEN EXISTS (SELECT 1 FROM accounts a WHERE a.loginName = userName AND a.pwdHash = password)
                THEN 'Valid User' ELSE 'Invalid User' END AS Status;
END //

CREATE OR REPLACE PROCEDURE DormeniaXConnect_GetUserID(IN userName NVARCHAR(50), IN password NVARCHAR(50), OUT return_value BIGINT)
BEGIN
    SELECT a.ID AS UserID FROM accounts a WHERE a.loginName = userName AND a.pwdHash = password;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE DormeniaXConnect_GetFNameLName(IN UserId INT, OUT return_value BIGINT)
BEGIN
    SELECT CONCAT(a.fnameLang1, ' ', a.lnameLang1) AS FullName FROM accounts a WHERE a.ID = UserId;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE DormeniaXConnect_GetClientIdbyUserId(IN UserId INT, OUT return_value BIGINT)
BEGIN
    SELECT a.clientId AS ClientId FROM accounts a WHERE a.ID = UserId;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE DormeniaX_GetLanuageByClient(IN ClientID INT, OUT return_value BIGINT)
BEGIN
    SELECT s.value AS value FROM settings s WHERE s.clientId = ClientID AND s.name = 'Language';
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE DormeniaX_GetLangOnLogin(OUT return_value BIGINT)
BEGIN
    SELECT s.value AS Language FROM settings s WHERE s.clientId = 0 AND s.name = 'Language';
    SET return_value = 0;
END //

-- departments: the level of a department counts from 1 at the top of its tree
CREATE OR REPLACE FUNCTION ufn_GetDeptLevel(deptid INT) RETURNS INT READS SQL DATA
BEGIN
    DECLARE lvl INT DEFAULT 0;
    WHILE deptid IS NOT NULL AND lvl < 100 DO
        SET lvl = lvl + 1;
        SET deptid = (SELECT d.parentId FROM departments d WHERE d.ID = deptid);
    END WHILE;
    RETURN lvl;
END //

-- the department and all its ancestors (a table-valued function: it fills the temporary table of
-- its own name, which the caller's SELECT reads)
CREATE OR REPLACE PROCEDURE ufn_GetInvertedTreeByDeptId(IN deptid INT)
BEGIN
    DROP TEMPORARY TABLE IF EXISTS ufn_GetInvertedTreeByDeptId;
    CREATE TEMPORARY TABLE ufn_GetInvertedTreeByDeptId AS
        WITH RECURSIVE tree AS (
            SELECT d.ID, d.nameLang1, d.statusId, d.parentId FROM departments d WHERE d.ID = deptid
            UNION ALL
            SELECT p.ID, p.nameLang1, p.statusId, p.parentId FROM departments p JOIN tree t ON p.ID = t.parentId)
        SELECT tree.ID, tree.nameLang1 AS NameLang1, tree.statusId AS StatusId, tree.parentId AS ParentId FROM tree;
END //

-- the departments an account may see: its own department and the ones below it, or all of them
-- when the account has no department
CREATE OR REPLACE PROCEDURE usp_getDeptsOfAccount(IN accountid INT)
BEGIN
    DECLARE topDept INT;
    SET topDept = (SELECT a.departmentId FROM accounts a WHERE a.ID = accountid);
    DROP TEMPORARY TABLE IF EXISTS deptsOfAccount;
    CREATE TEMPORARY TABLE deptsOfAccount AS
        WITH RECURSIVE tree AS (
            SELECT d.ID FROM departments d WHERE (topDept IS NULL AND d.parentId IS NULL) OR d.ID = topDept
            UNION ALL
            SELECT c.ID FROM departments c JOIN tree t ON c.parentId = t.ID)
        SELECT tree.ID FROM tree;
END //

CREATE OR REPLACE PROCEDURE usp_getDepartments(IN accountid INT, IN session NVARCHAR(100), OUT return_value BIGINT)
BEGIN
    SELECT d.ID, d.nameLang1, d.nameLang2, d.locLang1, d.locLang2, d.descLang1, d.descLang2, d.parentId AS parentid,
           p.nameLang1 AS pNameLang1, p.nameLang2 AS pNameLang2, d.directionKey, r.Name AS DirectionName,
           d.SMS_AreaCode, d.SMS_PhoneNumber, d.SMS_IP, d.NOC_Email
    FROM departments d LEFT JOIN departments p ON p.ID = d.parentId LEFT JOIN directions r ON r.ID = d.directionKey
    ORDER BY d.ID;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_getDepts(IN accountid INT, IN session NVARCHAR(100), OUT return_value BIGINT)
BEGIN
    CALL usp_getDeptsOfAccount(accountid);
    SELECT d.ID, d.nameLang1, d.nameLang2, ufn_GetDeptLevel(d.ID) AS hlevel, d.parentId AS parentid,
           p.nameLang1 AS parentName, d.descLang1, d.descLang2
    FROM deptsOfAccount v JOIN departments d ON d.ID = v.ID LEFT JOIN departments p ON p.ID = d.parentId
    ORDER BY d.ID;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_getDepartmentsByAccountID(IN accountid INT, IN currsession NVARCHAR(100), IN curraccountid INT, OUT return_value BIGINT)
BEGIN
    CALL usp_getDeptsOfAccount(accountid);
    SELECT d.ID, d.nameLang1, d.nameLang2, ufn_GetDeptLevel(d.ID) AS hlevel
    FROM deptsOfAccount v JOIN departments d ON d.ID = v.ID ORDER BY d.ID;
    SET return_value = 0;
END //

-- the departments below the given one
CREATE OR REPLACE PROCEDURE usp_getDeptsByDeptID(IN deptid INT, OUT return_value BIGINT)
BEGIN
    WITH RECURSIVE tree AS (
        SELECT c.ID FROM departments c WHERE c.parentId = deptid
        UNION ALL
        SELECT c.ID FROM departments c JOIN tree t ON c.parentId = t.ID)
    SELECT d.ID, d.nameLang1, d.nameLang2, d.parentId AS parentid, p.nameLang1 AS PName1, p.nameLang2 AS PName2,
           d.descLang1 AS Descr1, d.descLang2 AS Descr2, d.locLang1 AS Location1, d.locLang2 AS Location2,
           ufn_GetDeptLevel(d.ID) AS LevelNumber, d.directionKey, r.Name AS DirectionName,
           d.SMS_AreaCode, d.SMS_PhoneNumber, d.SMS_IP, d.NOC_Email
    FROM tree JOIN departments d ON d.ID = tree.ID LEFT JOIN departments p ON p.ID = d.parentId
         LEFT JOIN directions r ON r.ID = d.directionKey
    ORDER BY d.ID;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_getDeptInfo(IN accountid INT, IN session NVARCHAR(100), IN deptid INT, OUT return_value BIGINT)
BEGIN
    SELECT d.nameLang1, d.nameLang2, d.descLang1, d.descLang2, d.locLang1, d.locLang2, d.parentId AS parentid,
           ufn_GetDeptLevel(d.ID) AS LevelNumber, d.SMS_AreaCode, d.SMS_PhoneNumber, d.SMS_IP, d.NOC_Email
    FROM departments d WHERE d.ID = deptid;
    SET return_value = 0;
END //

-- how many other departments under the same parent carry one of the two names
CREATE OR REPLACE PROCEDURE usp_CheckDepartmentNameExist(IN accountid INT, IN session NVARCHAR(100), IN namelang1 NVARCHAR(100),
    IN namelang2 NVARCHAR(100), IN departmentid INT, IN ParentId INT, OUT return_value BIGINT)
BEGIN
    DECLARE n INT;
    SET n = (SELECT COUNT(*) FROM departments d WHERE d.ID <> departmentid AND IFNULL(d.parentId, 0) = ParentId
             AND (d.nameLang1 = namelang1 OR d.nameLang2 = namelang2));
    SELECT n AS result;
    SET return_value = 0;
END //

-- the id of the named operational area, added when new; none for a blank name
CREATE OR REPLACE FUNCTION ufn_GetDirectionKey(directionName NVARCHAR(100)) RETURNS INT MODIFIES SQL DATA
BEGIN
    IF TRIM(IFNULL(directionName, '')) = '' THEN
        RETURN NULL;
    END IF;
    INSERT IGNORE INTO directions (Name) VALUES (TRIM(directionName));
    RETURN (SELECT r.ID FROM directions r WHERE r.Name = TRIM(directionName));
END //

CREATE OR REPLACE PROCEDURE usp_createDept(IN accountid INT, IN session NVARCHAR(100), IN parentid INT,
    IN namelang1 NVARCHAR(100), IN namelang2 NVARCHAR(100), IN descLang1 NVARCHAR(200), IN descLang2 NVARCHAR(200),
    IN locLang1 NVARCHAR(200), IN locLang2 NVARCHAR(200), IN directionName NVARCHAR(100), IN SMS_AreaCode NVARCHAR(10),
    IN SMS_PhoneNumber NVARCHAR(30), IN SMS_IP NVARCHAR(50), IN NOC_Email NVARCHAR(100), OUT return_value BIGINT)
BEGIN
    INSERT INTO departments (parentId, nameLang1, nameLang2, descLang1, descLang2, locLang1, locLang2, directionKey,
                             SMS_AreaCode, SMS_PhoneNumber, SMS_IP, NOC_Email)
    VALUES (NULLIF(parentid, 0), namelang1, namelang2, descLang1, descLang2, locLang1, locLang2,
            ufn_GetDirectionKey(directionName), SMS_AreaCode, SMS_PhoneNumber, SMS_IP, NOC_Email);
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_updateDept(IN accountid INT, IN session NVARCHAR(100), IN deptid INT,
    IN directionName NVARCHAR(100), IN parentid INT, IN namelang1 NVARCHAR(100), IN namelang2 NVARCHAR(100),
    IN descLang1 NVARCHAR(200), IN descLang2 NVARCHAR(200), IN locLang1 NVARCHAR(200), IN locLang2 NVARCHAR(200),
    IN SMS_AreaCode NVARCHAR(10), IN SMS_PhoneNumber NVARCHAR(30), IN SMS_IP NVARCHAR(50), IN NOC_Email NVARCHAR(100),
    OUT return_value BIGINT)
BEGIN
    UPDATE departments d SET d.parentId = NULLIF(parentid, 0), d.nameLang1 = namelang1, d.nameLang2 = namelang2,
           d.descLang1 = descLang1, d.descLang2 = descLang2, d.locLang1 = locLang1, d.locLang2 = locLang2,
           d.directionKey = ufn_GetDirectionKey(directionName), d.SMS_AreaCode = SMS_AreaCode,
           d.SMS_PhoneNumber = SMS_PhoneNumber, d.SMS_IP = SMS_IP, d.NOC_Email = NOC_Email
    WHERE d.ID = deptid;
    SET return_value = 0;
END //

-- refused (3044, Delete_Department_Not_Allowed) while departments or accounts hang below it
CREATE OR REPLACE PROCEDURE usp_deleteDept(IN accountId INT, IN session NVARCHAR(100), IN deptid INT, OUT return_value BIGINT)
BEGIN
    IF EXISTS (SELECT 1 FROM departments c WHERE c.parentId = deptid)
       OR EXISTS (SELECT 1 FROM accounts a WHERE a.departmentId = deptid) THEN
        SET return_value = 3044;
    ELSE
        DELETE FROM departments WHERE ID = deptid;
        SET return_value = 0;
    END IF;
END //

DELIMITER ;
