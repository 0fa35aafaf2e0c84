-- 103 reports: the reports and logs of 003's CommandsManager (.12 to .16) and the pending and
-- blacklist status, read from what the other groups and the encoder service write. Parameter names
-- as the C# sends them; RETURN values (@errorIndex) are OUT return_value; result columns as the C#
-- reads them; table columns always qualified (a parameter of the same name would win).
--
-- Sources: the user keys (`keys`, their holders KeyUsers/Keyuser_Keys, a deleted key's holder in
-- deletedKeyUserId), locks and sites (lockgroups), transfer keys (transkeys), access rights, and the
-- logs 007's upload keeps as the encoder workflow sends them: userkeylogs (what a user key
-- recorded), transkeylogs (what a lock recorded, brought back by a transfer key) and transkeyevents
-- (what a transfer key did at a lock: eventType ACSYSEVENT_INSERT, _KEYSTATUS, _WITHDRAW, _FAILED).
-- A log names its lock (or lock group) by its system name in hex, '000000' a blank lock; its date
-- is the lock's time as 'yyyy/MM/dd HH:mm:ss'; its result is the access result plus one (1 granted,
-- 2 no right, 3 wrong time, 4 wrong system, 5 key not initialized, 6 blacklisted, 7 invalid data,
-- 8 key pulled out; EnumKeyAccessRight for a key's log, EnumLockAccessRight for a lock's).
-- Names of people are "first,last" (the report entities swap the two parts for Chinese).
--
-- The lists take:
-- * departmentId: that department and those below it; 0: the departments the account sees
--   (usp_getDeptsOfAccount) and the rows of no department. A key's report follows the key's
--   department, a lock's or site's report the site's, a transfer key's the transfer key's.
-- * startTime, endTime: the period (a date alone ends with its day; empty: open), compared with a
--   log's own (lock) time, and with a time the server recorded (a key made or deleted, an account's
--   operation) after turning that into @timezone ('+08:00'; empty: the server's time).
-- * The lists of expired and of unused keys are paged: startTime and endTime are the numbers of the
--   first and last row (anything else: every row); the Rows procedures count the rows these page
--   through, narrowed by key users (@KUsrIDs, ids) and vendors (@VenNames, names), comma-separated.
-- Settings (103_accounts.sql's system settings): a key expires when its rights in force all end and
-- the last end is less than UserKeyExpiredDays days ahead; a key is unused after UnusedDays days
-- without a log; a padlock opened is left unlocked when its key is not pulled out of it within
-- UnlockHours hours (0 or none: at all).
-- The operations accounts do on keys and locks (accountoperations) have no writer yet; keyType
-- UKEY a user key, PKEY a transfer key (EnumKeyType).

-- a log's own number (ListOfUnauthorizedLogs.LogId)
ALTER TABLE userkeylogs ADD COLUMN IF NOT EXISTS id INT AUTO_INCREMENT PRIMARY KEY FIRST;
ALTER TABLE transkeylogs ADD COLUMN IF NOT EXISTS id INT AUTO_INCREMENT PRIMARY KEY FIRST;

-- when a lock was made, and when and by which account it was deleted (the trigger below: 103_locks'
-- usp_deletelock sets statusId 3 and the account as the lock's userId)
ALTER TABLE locks ADD COLUMN IF NOT EXISTS createdDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    ADD COLUMN IF NOT EXISTS deletedDate DATETIME NULL, ADD COLUMN IF NOT EXISTS deletedBy INT NULL;

CREATE TABLE IF NOT EXISTS accountoperations (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    accountId INT NOT NULL,
    eventDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    evtAction NVARCHAR(50) NOT NULL,
    keyType VARCHAR(10) NULL,
    keyId INT NULL,
    lockId INT NULL,
    actionResult NVARCHAR(50) NULL
);

DELIMITER //

CREATE OR REPLACE TRIGGER trg_locks_deleted BEFORE UPDATE ON locks FOR EACH ROW
BEGIN
    IF NEW.statusId = 3 AND IFNULL(OLD.statusId, 0) <> 3 THEN
        SET NEW.deletedDate = NOW(), NEW.deletedBy = NEW.userId;
    END IF;
END //

-- helpers ------------------------------------------------------------------------------------------

-- a time as the caller or a log writes it: 'yyyy-MM-dd HH:mm:ss', 'yyyy/MM/dd ...', 'MM/dd/yyyy ...'
CREATE OR REPLACE FUNCTION ufn_ReportDateTime(x VARCHAR(50)) RETURNS DATETIME DETERMINISTIC
BEGIN
    SET x = TRIM(x);
    IF IFNULL(x, '') = '' THEN
        RETURN NULL;
    ELSEIF x REGEXP '^[0-9]{4}' THEN
        RETURN CAST(x AS DATETIME);
    END IF;
    SET x = REPLACE(x, '-', '/');
    RETURN COALESCE(STR_TO_DATE(x, '%m/%d/%Y %h:%i:%s %p'), STR_TO_DATE(x, '%m/%d/%Y %H:%i:%s'));
END //

-- a time the server recorded, in the report's time zone
CREATE OR REPLACE FUNCTION ufn_ReportTime(t DATETIME, timezone VARCHAR(20)) RETURNS DATETIME DETERMINISTIC
BEGIN
    RETURN IFNULL(CONVERT_TZ(t, @@session.time_zone, NULLIF(timezone, '')), t);
END //

-- whether the time falls in the period (a date alone as the end takes its whole day)
CREATE OR REPLACE FUNCTION ufn_InReportRange(t DATETIME, startTime VARCHAR(50), endTime VARCHAR(50)) RETURNS BOOLEAN DETERMINISTIC
BEGIN
    RETURN t IS NOT NULL AND (IFNULL(startTime, '') = '' OR t >= ufn_ReportDateTime(startTime))
        AND (IFNULL(endTime, '') = '' OR t <= IF(LENGTH(TRIM(endTime)) <= 10,
             ufn_ReportDateTime(endTime) + INTERVAL 1 DAY - INTERVAL 1 SECOND, ufn_ReportDateTime(endTime)));
END //

CREATE OR REPLACE FUNCTION ufn_ReportName(firstName NVARCHAR(50), lastName NVARCHAR(50)) RETURNS NVARCHAR(120) DETERMINISTIC
BEGIN
    RETURN IF(IFNULL(firstName, '') = '' AND IFNULL(lastName, '') = '', NULL, CONCAT(IFNULL(firstName, ''), ',', IFNULL(lastName, '')));
END //

-- an access result's name (the enum of the key's or of the lock's log, see the head of the file)
CREATE OR REPLACE FUNCTION ufn_AccessResultName(result INT, fromLock BOOLEAN) RETURNS VARCHAR(50) DETERMINISTIC
BEGIN
    RETURN CASE result WHEN 1 THEN 'AccessGranted' WHEN 2 THEN 'AccessDenyWithoutRight'
        WHEN 3 THEN IF(fromLock, 'AccessDenyWithRightButWrongTime', 'AccessDenyWrongTime') WHEN 4 THEN 'AccessDenyWrongSystem'
        WHEN 5 THEN 'AccessDenyKeyNotInitialized' WHEN 6 THEN IF(fromLock, 'AccessDenyBlackList', 'AccessDenyBlacklisted')
        WHEN 7 THEN 'InvalidData' WHEN 8 THEN 'KeyIsPullOut' ELSE CAST(result AS CHAR) END;
END //

-- the temporary table reportDepts: the departments of the report (see the head of the file), 0
-- standing for no department; a query reads it once (MariaDB opens a temporary table once a query)
CREATE OR REPLACE PROCEDURE usp_ReportDepts(IN accountid INT, IN departmentId INT)
BEGIN
    DROP TEMPORARY TABLE IF EXISTS reportDepts;
    IF IFNULL(departmentId, 0) > 0 THEN
        CREATE TEMPORARY TABLE reportDepts (ID INT PRIMARY KEY) AS
            WITH RECURSIVE tree AS (
                SELECT d.ID FROM departments d WHERE d.ID = departmentId
                UNION ALL
                SELECT c.ID FROM departments c JOIN tree t ON c.parentId = t.ID)
            SELECT tree.ID FROM tree;
    ELSE
        CALL usp_getDeptsOfAccount(accountid);
        CREATE TEMPORARY TABLE reportDepts (ID INT PRIMARY KEY) AS SELECT v.ID FROM deptsOfAccount v;
        INSERT INTO reportDepts VALUES (0);
    END IF;
END //

-- the temporary table reportaccesslogs: the access logs of keys and locks, each with its key, the
-- key's holder, its lock and site
CREATE OR REPLACE PROCEDURE usp_ReportAccessLogs()
BEGIN
    DROP TEMPORARY TABLE IF EXISTS reportaccesslogs;
    CREATE TEMPORARY TABLE reportaccesslogs AS
    SELECT v.logType, v.logId, v.logTime, v.result, v.lockHex, k.id AS keyId, k.name AS keyName1, k.serialNumber,
           k.VendorName, k.deptId AS keyDeptId, u.ID AS keyUserId, u.fnameLang1, u.lnameLang1, u.fnameLang2, u.lnameLang2,
           u.Telephone, u.email, u.MgrName, u.MgrPhone, u.MgrEmail, u.Employer, u.deptId AS userDeptId, l.id AS lockId,
           l.name AS lockName1, l.nameLang2 AS lockName2, l.assetTypeId, y.TypeName AS assetTypeName, g.id AS lockGroupId,
           g.siteId, g.name AS siteName1, g.nameLang2 AS siteName2, g.deptId AS siteDeptId
    FROM (SELECT 1 AS logType, x.id AS logId, x.keySystemName, x.lockSystemName AS lockHex, ufn_ReportDateTime(x.logDate) AS logTime,
                 CAST(x.accessResult AS SIGNED) AS result FROM userkeylogs x
          UNION ALL
          SELECT 2, x.id, UNHEX(x.userKeySystemName), x.lockSystemName, ufn_ReportDateTime(x.logDate),
                 CAST(x.accessResult AS SIGNED) FROM transkeylogs x) v
         LEFT JOIN `keys` k ON k.systemName = v.keySystemName
         LEFT JOIN Keyuser_Keys kk ON kk.KeyId = k.id
         LEFT JOIN KeyUsers u ON u.ID = IFNULL(kk.KeyUserId, k.deletedKeyUserId)
         LEFT JOIN locks l ON l.systemName = UNHEX(v.lockHex)
         LEFT JOIN assettypes y ON y.ID = l.assetTypeId
         LEFT JOIN lockgroups g ON g.id = l.lockGroupId OR (l.id IS NULL AND g.systemName = UNHEX(v.lockHex));
END //

-- users, locks, deleted and blacklisted keys and locks -----------------------------------------------

-- the keys of the active key users, made in the period
CREATE OR REPLACE PROCEDURE usp_getListOfUsers(IN accountid INT, IN session NVARCHAR(100), IN departmentId INT,
    IN startTime VARCHAR(50), IN endTime VARCHAR(50), IN timezone VARCHAR(20), OUT return_value BIGINT)
BEGIN
    CALL usp_ReportDepts(accountid, departmentId);
    SELECT ufn_ReportName(u.fnameLang1, u.lnameLang1) AS username1, ufn_ReportName(u.fnameLang2, u.lnameLang2) AS username2,
           k.serialNumber AS serialnumber, d.nameLang1 AS deptname1, d.nameLang2 AS deptname2, g.nameLang1 AS groupname1,
           g.nameLang2 AS groupname2, k.descLang1, k.descLang2, u.email, u.Telephone AS telephone, k.VendorName, u.MgrName, u.MgrPhone
    FROM KeyUsers u JOIN Keyuser_Keys kk ON kk.KeyUserId = u.ID JOIN `keys` k ON k.id = kk.KeyId
         LEFT JOIN departments d ON d.ID = u.deptId LEFT JOIN keygroups g ON g.id = k.keyGroupId
    WHERE u.StatusID = 2 AND k.StatusID <> 3 AND IFNULL(u.deptId, 0) IN (SELECT r.ID FROM reportDepts r)
      AND ufn_InReportRange(ufn_ReportTime(k.createdDate, timezone), startTime, endTime)
    ORDER BY u.ID, k.id;
    SET return_value = 0;
END //

-- the locks not deleted, made in the period
CREATE OR REPLACE PROCEDURE usp_getListOfLocks(IN accountid INT, IN session NVARCHAR(100), IN departmentId INT,
    IN startTime VARCHAR(50), IN endTime VARCHAR(50), IN timezone VARCHAR(20), OUT return_value BIGINT)
BEGIN
    CALL usp_ReportDepts(accountid, departmentId);
    SELECT l.assetTypeId AS LockAssetTypeId, y.TypeName AS LockAssetTypeName, l.name AS nameLang1, l.nameLang2,
           d.nameLang1 AS departmentName1, d.nameLang2 AS departmentName2, g.siteId AS SiteId, g.name AS lockgroupName1,
           g.nameLang2 AS lockgroupName2, l.locLang1, l.locLang2, l.descLang1, l.descLang2
    FROM locks l LEFT JOIN lockgroups g ON g.id = l.lockGroupId LEFT JOIN departments d ON d.ID = g.deptId
         LEFT JOIN assettypes y ON y.ID = l.assetTypeId
    WHERE l.statusId IN (1, 2, 4) AND IFNULL(g.deptId, 0) IN (SELECT r.ID FROM reportDepts r)
      AND ufn_InReportRange(ufn_ReportTime(l.createdDate, timezone), startTime, endTime)
    ORDER BY l.id;
    SET return_value = 0;
END //

-- the keys deleted in the period, with why (DelReason), how (keyAction: Deleted or Blacklisted), by
-- which account and whose they were
CREATE OR REPLACE PROCEDURE usp_getListOfDeletedUserkeys(IN accountid INT, IN session NVARCHAR(100), IN departmentId INT,
    IN startTime VARCHAR(50), IN endTime VARCHAR(50), IN timezone VARCHAR(20), OUT return_value BIGINT)
BEGIN
    CALL usp_ReportDepts(accountid, departmentId);
    SELECT k.name AS keyName1, k.nameLang2 AS keyName2, g.nameLang1 AS keygroupName1, g.nameLang2 AS keygroupName2,
           d.nameLang1 AS departmentName1, d.nameLang2 AS departmentName2, k.descLang1, k.descLang2,
           ufn_ReportName(u.fnameLang1, u.lnameLang1) AS userName1, ufn_ReportName(u.fnameLang2, u.lnameLang2) AS userName2,
           ufn_ReportTime(k.deletedDate, timezone) AS cdate, k.serialNumber AS SerialNumber, k.deleteType AS keyAction,
           ufn_ReportName(a.fnameLang1, a.lnameLang1) AS acctNameLang1, ufn_ReportName(a.fnameLang2, a.lnameLang2) AS acctNameLang2,
           k.VendorName, k.deleteReason AS DelReason, NULL AS BLKReason
    FROM `keys` k LEFT JOIN keygroups g ON g.id = k.keyGroupId LEFT JOIN departments d ON d.ID = k.deptId
         LEFT JOIN KeyUsers u ON u.ID = k.deletedKeyUserId LEFT JOIN accounts a ON a.ID = k.deletedBy
    WHERE k.StatusID = 3 AND IFNULL(k.deptId, 0) IN (SELECT r.ID FROM reportDepts r)
      AND ufn_InReportRange(ufn_ReportTime(k.deletedDate, timezone), startTime, endTime)
    ORDER BY k.deletedDate, k.id;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_getListOfDeletedLocks(IN accountid INT, IN session NVARCHAR(100), IN departmentId INT,
    IN startTime VARCHAR(50), IN endTime VARCHAR(50), IN timezone VARCHAR(20), OUT return_value BIGINT)
BEGIN
    CALL usp_ReportDepts(accountid, departmentId);
    SELECT l.assetTypeId AS LockAssetTypeId, y.TypeName AS LockAssetTypeName, l.name AS nameLang1, l.nameLang2,
           g.siteId AS SiteId, g.name AS groupName1, g.nameLang2 AS groupName2, d.nameLang1 AS departmentName1,
           d.nameLang2 AS departmentName2, l.locLang1, l.locLang2, l.descLang1, l.descLang2,
           ufn_ReportTime(l.deletedDate, timezone) AS cdate, l.serialNumber AS serialnumber,
           ufn_ReportName(a.fnameLang1, a.lnameLang1) AS acctNameLang1, ufn_ReportName(a.fnameLang2, a.lnameLang2) AS acctNameLang2
    FROM locks l LEFT JOIN lockgroups g ON g.id = l.lockGroupId LEFT JOIN departments d ON d.ID = g.deptId
         LEFT JOIN assettypes y ON y.ID = l.assetTypeId LEFT JOIN accounts a ON a.ID = l.deletedBy
    WHERE l.statusId = 3 AND IFNULL(g.deptId, 0) IN (SELECT r.ID FROM reportDepts r)
      AND ufn_InReportRange(ufn_ReportTime(l.deletedDate, timezone), startTime, endTime)
    ORDER BY l.deletedDate, l.id;
    SET return_value = 0;
END //

-- access logs and access rights ----------------------------------------------------------------------

-- what the locks of the sites recorded in the period; lockName1 'Blank Lock' for a blank lock,
-- 'Unknown Lock' for one the database does not hold
CREATE OR REPLACE PROCEDURE usp_getListOfAccessLogsOfLocks(IN accountid INT, IN session NVARCHAR(100), IN departmentId INT,
    IN startTime VARCHAR(50), IN endTime VARCHAR(50), IN timezone VARCHAR(20), OUT return_value BIGINT)
BEGIN
    CALL usp_ReportDepts(accountid, departmentId);
    CALL usp_ReportAccessLogs();
    SELECT x.logTime AS logDateTime, ufn_AccessResultName(x.result, TRUE) AS operation,
           ufn_ReportName(x.fnameLang1, x.lnameLang1) AS username1, ufn_ReportName(x.fnameLang2, x.lnameLang2) AS username2,
           IFNULL(x.lockName1, IF(x.lockHex = '000000', 'Blank Lock', 'Unknown Lock')) AS lockName1, x.lockName1 AS lockFullName,
           x.assetTypeName AS LockAssetType, x.lockName2, x.siteId AS SiteId, x.siteName1 AS lockGroup1, x.siteName2 AS lockGroup2,
           d.nameLang1 AS DepartmentName1, d.nameLang2 AS DepartmentName2
    FROM reportaccesslogs x LEFT JOIN departments d ON d.ID = x.siteDeptId
    WHERE x.logType = 2 AND IFNULL(x.siteDeptId, 0) IN (SELECT r.ID FROM reportDepts r)
      AND ufn_InReportRange(x.logTime, startTime, endTime)
    ORDER BY x.logTime, x.logId;
    SET return_value = 0;
END //

-- what the user keys of the department recorded in the period
CREATE OR REPLACE PROCEDURE usp_getListOfAccessLogsOfUsers(IN accountid INT, IN session NVARCHAR(100), IN departmentId INT,
    IN startTime VARCHAR(50), IN endTime VARCHAR(50), IN timezone VARCHAR(20), OUT return_value BIGINT)
BEGIN
    CALL usp_ReportDepts(accountid, departmentId);
    CALL usp_ReportAccessLogs();
    SELECT x.logTime AS logDateTime, ufn_AccessResultName(x.result, FALSE) AS operation,
           ufn_ReportName(x.fnameLang1, x.lnameLang1) AS username1, ufn_ReportName(x.fnameLang2, x.lnameLang2) AS username2,
           IFNULL(x.lockName1, IF(x.lockHex = '000000', 'Blank Lock', 'Unknown Lock')) AS lockName1,
           x.assetTypeName AS LockAssetType, x.lockName2, x.siteId AS SiteId, x.siteName1 AS lockGroup1, x.siteName2 AS lockGroup2,
           d.nameLang1 AS departmentName1, d.nameLang2 AS departmentName2, x.VendorName
    FROM reportaccesslogs x LEFT JOIN departments d ON d.ID = x.keyDeptId
    WHERE x.logType = 1 AND IFNULL(x.keyDeptId, 0) IN (SELECT r.ID FROM reportDepts r)
      AND ufn_InReportRange(x.logTime, startTime, endTime)
    ORDER BY x.logTime, x.logId;
    SET return_value = 0;
END //

-- the rights in force of the keys held (one row per time slot) that overlap the period, of the key
-- users (keyUsrIds) and vendors (vendors) listed (comma-separated; empty: all); a lock's name carries
-- its asset type, the two the code names in the caller's language (lang_FrontGate, lang_Guard)
CREATE OR REPLACE PROCEDURE usp_GetUserKeyAccessRights(IN accountId INT, IN deptId INT, IN session NVARCHAR(100),
    IN startTime VARCHAR(50), IN endTime VARCHAR(50), IN keyUsrIds VARCHAR(4000), IN vendors NVARCHAR(4000),
    IN lang_FrontGate NVARCHAR(100), IN lang_Guard NVARCHAR(100), IN timezone VARCHAR(20), OUT return_value BIGINT)
BEGIN
    CALL usp_ReportDepts(accountId, deptId);
    SELECT a.id, d.nameLang1 AS departNameLang1, d.nameLang2 AS departNameLang2, k.id AS keyid, k.name AS keyNameLang1,
           k.nameLang2 AS keyNameLang2, k.serialNumber AS serialnumber, k.firmwareVersion AS KeyFirmVersion, g.siteId AS SiteId,
           g.name AS lgNameLang1,
           IF(l.name IS NULL OR l.assetTypeId IS NULL, l.name, CONCAT(l.name, ' (', CASE l.assetTypeId WHEN 1 THEN lang_FrontGate
              WHEN 2 THEN lang_Guard ELSE IFNULL(y.TypeName, '') END, ')')) AS lockNameLang1, l.nameLang2 AS lockNameLang2,
           a.scheduleType AS ARTypeName, a.startDateTime, a.endDateTime, a.renewableType AS ARRTypeName, a.renewTime,
           a.dayNumber, a.numberInterval, ufn_ReportName(u.fnameLang1, u.lnameLang1) AS keyUserNameLang1,
           ufn_ReportName(u.fnameLang2, u.lnameLang2) AS keyUserNameLang2, kg.nameLang1 AS kgNameLang1, kg.nameLang2 AS kgNameLang2,
           ud.nameLang1 AS Organization, s.dailyType, s.startTime, s.endTime, k.VendorName, u.Employer AS KeyCmpName,
           u.Telephone AS KeyUsrMobile, u.MgrPhone AS KeyMgrNumber, u.MgrName AS KeyMgrName,
           IFNULL((SELECT GROUP_CONCAT(t.AssetTypeId ORDER BY t.AssetTypeId) FROM keyassettypes t WHERE t.KeyId = k.id), '0') AS AssetTypeId
    FROM accessrights a JOIN `keys` k ON k.id = a.keyId JOIN Keyuser_Keys kk ON kk.KeyId = k.id JOIN KeyUsers u ON u.ID = kk.KeyUserId
         LEFT JOIN locks l ON l.id = a.lockId LEFT JOIN assettypes y ON y.ID = l.assetTypeId
         LEFT JOIN lockgroups g ON g.id = IF(a.lockId = 0, a.lockGroupId, l.lockGroupId)
         LEFT JOIN keygroups kg ON kg.id = k.keyGroupId LEFT JOIN departments d ON d.ID = k.deptId
         LEFT JOIN departments ud ON ud.ID = u.deptId LEFT JOIN accessrightslots s ON s.accessRightId = a.id
    WHERE a.profileId = 0 AND a.statusId = 1 AND k.StatusID <> 3 AND IFNULL(k.deptId, 0) IN (SELECT r.ID FROM reportDepts r)
      AND (IFNULL(keyUsrIds, '') = '' OR FIND_IN_SET(u.ID, REPLACE(keyUsrIds, ' ', '')))
      AND (IFNULL(vendors, '') = '' OR FIND_IN_SET(k.VendorName, vendors))
      AND (IFNULL(endTime, '') = '' OR a.startDateTime <= ufn_ReportDateTime(endTime))
      AND (IFNULL(startTime, '') = '' OR a.endDateTime IS NULL OR a.endDateTime >= ufn_ReportDateTime(startTime))
    ORDER BY a.id, s.id;
    SET return_value = 0;
END //

-- the refused accesses (results 2 to 6) the keys of the department (logType 1) and the locks (2,
-- by the key they refused) recorded in the period
CREATE OR REPLACE PROCEDURE usp_GetListOfUnauthorizedAccessLogs(IN accountid INT, IN session NVARCHAR(100), IN departmentId INT,
    IN startTime VARCHAR(50), IN endTime VARCHAR(50), IN timezone VARCHAR(20), OUT return_value BIGINT)
BEGIN
    CALL usp_ReportDepts(accountid, departmentId);
    CALL usp_ReportAccessLogs();
    SELECT x.logId, x.serialNumber AS serialnumber, x.Telephone AS telephone, x.email, d.nameLang1 AS department,
           x.result AS Result, x.fnameLang1, x.lnameLang1, x.logType, x.logTime AS logDate, x.MgrName, x.MgrPhone, x.MgrEmail,
           x.siteId AS SiteId, x.siteName1 AS SiteName, x.lockName1 AS LockName, x.assetTypeName AS AssetTypeName, x.VendorName
    FROM reportaccesslogs x LEFT JOIN departments d ON d.ID = x.keyDeptId
    WHERE x.result BETWEEN 2 AND 6 AND IFNULL(x.keyDeptId, 0) IN (SELECT r.ID FROM reportDepts r)
      AND ufn_InReportRange(x.logTime, startTime, endTime)
    ORDER BY x.logTime, x.logType, x.logId;
    SET return_value = 0;
END //

-- the locks a key of the department opened in the period (its own log) and was not pulled out of
-- within UnlockHours hours (0 or none: at all)
CREATE OR REPLACE PROCEDURE usp_GetUnlockedPadlocks(IN accountid INT, IN session NVARCHAR(100), IN departmentId INT,
    IN startTime VARCHAR(50), IN endTime VARCHAR(50), OUT return_value BIGINT)
BEGIN
    DECLARE hours INT DEFAULT IFNULL(ufn_GetSysSetting('UnlockHours'), 0);
    CALL usp_ReportDepts(accountid, departmentId);
    CALL usp_ReportAccessLogs();
    SELECT x.logId, x.serialNumber AS serialnumber, x.Telephone AS telephone, x.email, d.nameLang1 AS department,
           x.fnameLang1 AS FirstName, x.lnameLang1 AS LastName, x.logTime AS LogDate, x.MgrName, x.MgrPhone, x.MgrEmail,
           x.siteId AS SiteId, x.siteName1 AS SiteName, x.lockName1 AS LockName
    FROM reportaccesslogs x LEFT JOIN departments d ON d.ID = x.keyDeptId
    WHERE x.logType = 1 AND x.result = 1 AND x.lockId IS NOT NULL AND IFNULL(x.keyDeptId, 0) IN (SELECT r.ID FROM reportDepts r)
      AND ufn_InReportRange(x.logTime, startTime, endTime)
      AND NOT EXISTS (SELECT 1 FROM userkeylogs o JOIN `keys` ok ON ok.systemName = o.keySystemName
                      WHERE ok.id = x.keyId AND o.lockSystemName = x.lockHex AND o.accessResult = '8'
                        AND ufn_ReportDateTime(o.logDate) >= x.logTime
                        AND (hours = 0 OR ufn_ReportDateTime(o.logDate) <= x.logTime + INTERVAL hours HOUR))
    ORDER BY x.logTime, x.logId;
    SET return_value = 0;
END //

-- the sites whose locks granted accessTimes accesses or more in the period (an access both the key
-- and the lock recorded counts once)
CREATE OR REPLACE PROCEDURE usp_GetListOfSiteAccessLogs(IN accountid INT, IN session NVARCHAR(100), IN departmentId INT,
    IN startTime VARCHAR(50), IN endTime VARCHAR(50), IN accessTimes INT, IN timezone VARCHAR(20), OUT return_value BIGINT)
BEGIN
    CALL usp_ReportDepts(accountid, departmentId);
    CALL usp_ReportAccessLogs();
    SELECT x.siteId AS SiteId, x.siteName1 AS SiteName, d.nameLang1 AS Organization,
           COUNT(DISTINCT IFNULL(x.keyId, 0), x.lockHex, x.logTime) AS AccessTimes
    FROM reportaccesslogs x LEFT JOIN departments d ON d.ID = x.siteDeptId
    WHERE x.result = 1 AND x.lockGroupId IS NOT NULL AND IFNULL(x.siteDeptId, 0) IN (SELECT r.ID FROM reportDepts r)
      AND ufn_InReportRange(x.logTime, startTime, endTime)
    GROUP BY x.lockGroupId, x.siteId, x.siteName1, d.nameLang1
    HAVING COUNT(DISTINCT IFNULL(x.keyId, 0), x.lockHex, x.logTime) >= IFNULL(accessTimes, 0)
    ORDER BY x.siteName1, x.lockGroupId;
    SET return_value = 0;
END //

-- Two result sets: the access logs of the key users' keys at the sites in the period, then their
-- visits (a key user at a site on one day: the first and the last access, AccessResult 1 when one was
-- granted), of the key users (keyUsrIds), sites (siteIds, lock group ids) and vendors listed
-- (comma-separated; empty: all).
CREATE OR REPLACE PROCEDURE usp_GetListOfDetailedUserAccessLogs(IN accountid INT, IN session NVARCHAR(100), IN departmentId INT,
    IN startTime VARCHAR(50), IN endTime VARCHAR(50), IN keyUsrIds VARCHAR(4000), IN siteIds VARCHAR(4000),
    IN vendors NVARCHAR(4000), IN timezone VARCHAR(20), OUT return_value BIGINT)
BEGIN
    CALL usp_ReportDepts(accountid, departmentId);
    CALL usp_ReportAccessLogs();
    DROP TEMPORARY TABLE IF EXISTS detailedLogs;
    CREATE TEMPORARY TABLE detailedLogs AS
        SELECT x.*, ud.nameLang1 AS organization FROM reportaccesslogs x LEFT JOIN departments ud ON ud.ID = x.userDeptId
        WHERE x.logType = 1 AND x.keyUserId IS NOT NULL AND x.lockGroupId IS NOT NULL
          AND IFNULL(x.keyDeptId, 0) IN (SELECT r.ID FROM reportDepts r) AND ufn_InReportRange(x.logTime, startTime, endTime)
          AND (IFNULL(keyUsrIds, '') = '' OR FIND_IN_SET(x.keyUserId, REPLACE(keyUsrIds, ' ', '')))
          AND (IFNULL(siteIds, '') = '' OR FIND_IN_SET(x.lockGroupId, REPLACE(siteIds, ' ', '')))
          AND (IFNULL(vendors, '') = '' OR FIND_IN_SET(x.VendorName, vendors));
    SELECT l.keyUserId AS KeyUserId, l.organization AS Organization, l.siteId AS SiteId, l.siteName1 AS SiteName,
           l.lockName1 AS LockName, l.assetTypeName AS AssetTypeName, l.logTime AS AccessTime,
           ufn_AccessResultName(l.result, FALSE) AS AccessResult
    FROM detailedLogs l ORDER BY l.logTime, l.logId;
    SELECT ROW_NUMBER() OVER (ORDER BY MIN(l.logTime), l.keyUserId, l.lockGroupId) AS ID, l.keyUserId AS KeyUserId,
           ufn_ReportName(MAX(l.fnameLang1), MAX(l.lnameLang1)) AS KeyUserName, MAX(l.organization) AS Organization,
           l.lockGroupId AS LockGroupId, MAX(l.siteId) AS SiteId, MAX(l.siteName1) AS SiteName, MIN(l.logTime) AS EntryTime,
           MAX(l.logTime) AS ExitTime, TIMESTAMPDIFF(MINUTE, MIN(l.logTime), MAX(l.logTime)) AS MinuteDuration,
           MIN(l.logTime) AS AccessStartTime, MAX(l.logTime) AS SiteCloseTime, MAX(l.logTime) AS AccessEndTime,
           MAX(l.serialNumber) AS KeySerialNumber, MAX(l.Employer) AS KeyCmpName, MAX(l.Telephone) AS KeyUsrMobile,
           MAX(l.MgrPhone) AS KeyMgrNumber, MAX(l.MgrName) AS KeyMgrName, MAX(l.result = 1) AS AccessResult,
           MAX(l.VendorName) AS VendorName,
           IFNULL((SELECT GROUP_CONCAT(DISTINCT t.AssetTypeId ORDER BY t.AssetTypeId) FROM keyassettypes t
                   JOIN Keyuser_Keys kk ON kk.KeyId = t.KeyId WHERE kk.KeyUserId = l.keyUserId), '0') AS AssetTypeId
    FROM detailedLogs l
    GROUP BY l.keyUserId, l.lockGroupId, DATE(l.logTime)
    ORDER BY ID;
    DROP TEMPORARY TABLE detailedLogs;
    SET return_value = 0;
END //

-- the sites in use with the number of their locks not deleted
CREATE OR REPLACE PROCEDURE usp_GetListOfLockDeploymentInSites(IN accountid INT, IN session NVARCHAR(100), IN departmentId INT,
    OUT return_value BIGINT)
BEGIN
    CALL usp_ReportDepts(accountid, departmentId);
    SELECT g.siteId AS SiteId, g.name AS SiteName, d.nameLang1 AS Organization,
           (SELECT COUNT(*) FROM locks l WHERE l.lockGroupId = g.id AND l.statusId IN (1, 2, 4)) AS LockCount
    FROM lockgroups g LEFT JOIN departments d ON d.ID = g.deptId
    WHERE g.statusId = 2 AND IFNULL(g.deptId, 0) IN (SELECT r.ID FROM reportDepts r)
    ORDER BY g.name, g.id;
    SET return_value = 0;
END //

-- operations ------------------------------------------------------------------------------------------

-- the programmers (encoders) registered with a name, at the stations of the department's accounts
-- (a station with no account's department counts as of none)
CREATE OR REPLACE PROCEDURE usp_getListOfProgrammers(IN accountid INT, IN session NVARCHAR(100), IN departmentId INT,
    OUT return_value BIGINT)
BEGIN
    CALL usp_ReportDepts(accountid, departmentId);
    SELECT p.nameLang1 AS name1, p.nameLang2 AS name2, NULL AS location1, NULL AS location2, p.descLang1, p.descLang2,
           s.hostName AS station
    FROM usbprogrammers p LEFT JOIN stations s ON s.id = p.stationId LEFT JOIN accounts a ON a.ID = s.userId
    WHERE p.nameLang1 IS NOT NULL AND IFNULL(a.departmentId, 0) IN (SELECT r.ID FROM reportDepts r)
    ORDER BY p.programmerId;
    SET return_value = 0;
END //

-- what the transfer keys of the department did at the locks in the period (transkeyevents), with
-- the account that made the transfer key; actionResult False for ACSYSEVENT_FAILED, else True
CREATE OR REPLACE PROCEDURE usp_GetTransKeyEvents(IN departId INT, IN accountId INT, IN session NVARCHAR(100),
    IN startTime VARCHAR(50), IN endTime VARCHAR(50), IN timezone VARCHAR(20), OUT return_value BIGINT)
BEGIN
    CALL usp_ReportDepts(accountId, departId);
    SELECT t.name AS tKeyNameLang1, t.nameLang2 AS tKeyNameLang2, ufn_ReportName(a.fnameLang1, a.lnameLang1) AS acctNameLang1,
           ufn_ReportName(a.fnameLang2, a.lnameLang2) AS acctNameLang2, e.eventType AS evtAction,
           ufn_ReportDateTime(e.eventDate) AS eventDate, d.nameLang1 AS deptNameLang1, d.nameLang2 AS deptNameLang2,
           NULL AS keyNameLang1, NULL AS keyNameLang2, l.assetTypeId AS LockAssetTypeId, y.TypeName AS LockAssetTypeName,
           l.name AS lockNameLang1, l.nameLang2 AS lockNameLang2, IF(e.eventType = 'ACSYSEVENT_FAILED', 'False', 'True') AS actionResult
    FROM transkeyevents e JOIN transkeys t ON t.systemName = e.transKeySystemName
         LEFT JOIN accounts a ON a.ID = t.userId LEFT JOIN departments d ON d.ID = t.deptId
         LEFT JOIN locks l ON l.systemName = UNHEX(e.lockSystemName) LEFT JOIN assettypes y ON y.ID = l.assetTypeId
    WHERE IFNULL(t.deptId, 0) IN (SELECT r.ID FROM reportDepts r) AND ufn_InReportRange(ufn_ReportDateTime(e.eventDate), startTime, endTime)
    ORDER BY ufn_ReportDateTime(e.eventDate), t.id;
    SET return_value = 0;
END //

-- the operations the accounts of the department did on keys and locks in the period
CREATE OR REPLACE PROCEDURE usp_GetAccountOperations(IN accountId INT, IN session NVARCHAR(100), IN departId INT,
    IN startTime VARCHAR(50), IN endTime VARCHAR(50), IN timezone VARCHAR(20), OUT return_value BIGINT)
BEGIN
    CALL usp_ReportDepts(accountId, departId);
    SELECT ufn_ReportName(a.fnameLang1, a.lnameLang1) AS acctNameLang1, ufn_ReportName(a.fnameLang2, a.lnameLang2) AS acctNameLang2,
           d.nameLang1 AS deptNameLang1, d.nameLang2 AS deptNameLang2, a.typeId AS AccountTypeId, a.jobtitleLang1 AS position,
           IF(o.keyType = 'PKEY', t.name, k.name) AS keyNameLang1, IF(o.keyType = 'PKEY', t.nameLang2, k.nameLang2) AS keyNameLang2,
           l.assetTypeId AS LockAssetTypeId, y.TypeName AS LockAssetTypeName, l.name AS lockNameLang1, l.nameLang2 AS lockNameLang2,
           o.evtAction, o.keyType, o.actionResult, ufn_ReportTime(o.eventDate, timezone) AS eventDate
    FROM accountoperations o JOIN accounts a ON a.ID = o.accountId LEFT JOIN departments d ON d.ID = a.departmentId
         LEFT JOIN `keys` k ON k.id = o.keyId LEFT JOIN transkeys t ON t.id = o.keyId
         LEFT JOIN locks l ON l.id = o.lockId LEFT JOIN assettypes y ON y.ID = l.assetTypeId
    WHERE IFNULL(a.departmentId, 0) IN (SELECT r.ID FROM reportDepts r)
      AND ufn_InReportRange(ufn_ReportTime(o.eventDate, timezone), startTime, endTime)
    ORDER BY o.eventDate, o.ID;
    SET return_value = 0;
END //

-- every use of a key of the department in the period (its own logs), with its holder
CREATE OR REPLACE PROCEDURE usp_getListOfUserActions(IN accountid INT, IN session NVARCHAR(100), IN departmentId INT,
    IN startTime VARCHAR(50), IN endTime VARCHAR(50), IN timezone VARCHAR(20), OUT return_value BIGINT)
BEGIN
    CALL usp_ReportDepts(accountid, departmentId);
    CALL usp_ReportAccessLogs();
    SELECT ufn_ReportName(x.fnameLang1, x.lnameLang1) AS username1, ufn_ReportName(x.fnameLang2, x.lnameLang2) AS username2,
           x.serialNumber AS serialnumber, d.nameLang1 AS deptname1, d.nameLang2 AS deptname2, g.nameLang1 AS groupname1,
           g.nameLang2 AS groupname2, k.descLang1, k.descLang2, x.email, x.Telephone AS telephone, x.logTime AS userActionTime,
           x.VendorName
    FROM reportaccesslogs x JOIN `keys` k ON k.id = x.keyId LEFT JOIN departments d ON d.ID = x.userDeptId
         LEFT JOIN keygroups g ON g.id = k.keyGroupId
    WHERE x.logType = 1 AND x.keyUserId IS NOT NULL AND IFNULL(x.keyDeptId, 0) IN (SELECT r.ID FROM reportDepts r)
      AND ufn_InReportRange(x.logTime, startTime, endTime)
    ORDER BY x.logTime, x.logId;
    SET return_value = 0;
END //

-- key conditions ------------------------------------------------------------------------------------

-- the keys not deleted whose battery the encoder last read low (0)
CREATE OR REPLACE PROCEDURE usp_GetLowerBatteryKeys(IN accountid INT, IN session NVARCHAR(100), IN departmentId INT,
    OUT return_value BIGINT)
BEGIN
    CALL usp_ReportDepts(accountid, departmentId);
    SELECT u.fnameLang1, u.lnameLang1, u.Telephone AS telephone, u.email, d.nameLang1 AS departname, k.serialNumber AS serialnumber,
           k.batteryStatus
    FROM `keys` k LEFT JOIN Keyuser_Keys kk ON kk.KeyId = k.id LEFT JOIN KeyUsers u ON u.ID = kk.KeyUserId
         LEFT JOIN departments d ON d.ID = k.deptId
    WHERE k.batteryStatus = 0 AND k.StatusID <> 3 AND IFNULL(k.deptId, 0) IN (SELECT r.ID FROM reportDepts r)
    ORDER BY k.id;
    SET return_value = 0;
END //

-- the temporary table reportKeys: the keys not deleted of the department with their holder, the
-- last time they were used, and (expired 1) the keys that expire (see the head of the file) or
-- (expired 0) those unused
CREATE OR REPLACE PROCEDURE usp_ReportKeyConditions(IN accountid INT, IN departmentId INT, IN timezone VARCHAR(20), IN expired BOOLEAN)
BEGIN
    DECLARE today DATETIME DEFAULT ufn_ReportTime(NOW(), timezone);
    DECLARE expiredDays INT DEFAULT IFNULL(ufn_GetSysSetting('UserKeyExpiredDays'), 0);
    DECLARE unusedDays INT DEFAULT IFNULL(ufn_GetSysSetting('UnusedDays'), 0);
    CALL usp_ReportDepts(accountid, departmentId);
    DROP TEMPORARY TABLE IF EXISTS reportKeys;
    CREATE TEMPORARY TABLE reportKeys AS
        SELECT k.id AS ID, k.serialNumber AS SerialNumber, k.VendorName, u.ID AS KeyUserId, u.fnameLang1, u.lnameLang1,
               u.Telephone AS telephone, u.email, u.deptId AS KUserDeptId, d.nameLang1 AS department, u.MgrName, u.MgrPhone,
               u.MgrEmail, ufn_ReportTime(k.createdDate, timezone) AS madeTime,
               (SELECT MAX(ufn_ReportDateTime(x.logDate)) FROM userkeylogs x WHERE x.keySystemName = k.systemName) AS LastTime,
               IF(EXISTS (SELECT 1 FROM accessrights a WHERE a.keyId = k.id AND a.profileId = 0 AND a.statusId = 1 AND a.endDateTime IS NULL),
                  NULL, (SELECT MAX(a.endDateTime) FROM accessrights a WHERE a.keyId = k.id AND a.profileId = 0 AND a.statusId = 1)) AS validUntil
        FROM `keys` k LEFT JOIN Keyuser_Keys kk ON kk.KeyId = k.id LEFT JOIN KeyUsers u ON u.ID = kk.KeyUserId
             LEFT JOIN departments d ON d.ID = u.deptId
        WHERE k.StatusID <> 3 AND IFNULL(k.deptId, 0) IN (SELECT r.ID FROM reportDepts r);
    IF expired THEN
        DELETE FROM reportKeys WHERE validUntil IS NULL OR validUntil >= today + INTERVAL expiredDays DAY;
        ALTER TABLE reportKeys ADD COLUMN IsExpired VARCHAR(5), ADD COLUMN DayCount INT;
        UPDATE reportKeys SET IsExpired = IF(validUntil <= today, 'True', 'False'), DayCount = DATEDIFF(today, validUntil);
    ELSE
        DELETE FROM reportKeys WHERE DATEDIFF(today, IFNULL(LastTime, madeTime)) < unusedDays;
        ALTER TABLE reportKeys ADD COLUMN IsUnused VARCHAR(5), ADD COLUMN UnusedTime DATETIME, ADD COLUMN DayCount INT;
        UPDATE reportKeys SET IsUnused = IF(LastTime IS NULL, 'True', 'False'), UnusedTime = IFNULL(LastTime, madeTime),
               DayCount = DATEDIFF(today, IFNULL(LastTime, madeTime));
    END IF;
END //

-- the number of the department's (OrgId) expired keys, of the key users and vendors listed
CREATE OR REPLACE PROCEDURE usp_GetRowsOfExpiredUserKeys(IN AccountId INT, IN Session NVARCHAR(100), IN OrgId INT,
    IN KUsrIDs VARCHAR(4000), IN VenNames NVARCHAR(4000), IN Timezone VARCHAR(20), OUT return_value BIGINT)
BEGIN
    CALL usp_ReportKeyConditions(AccountId, OrgId, Timezone, TRUE);
    SELECT COUNT(*) AS RowsCount FROM reportKeys r
    WHERE (IFNULL(KUsrIDs, '') = '' OR FIND_IN_SET(r.KeyUserId, REPLACE(KUsrIDs, ' ', '')))
      AND (IFNULL(VenNames, '') = '' OR FIND_IN_SET(r.VendorName, VenNames));
    SET return_value = 0;
END //

-- a page (rows startTime to endTime, by key id) of the department's expired keys; the email service
-- (isForEmailService 1) gets them all
CREATE OR REPLACE PROCEDURE usp_GetListOfExpiredUserKeys(IN accountid INT, IN session NVARCHAR(100), IN departmentId INT,
    IN startTime VARCHAR(50), IN endTime VARCHAR(50), IN isForEmailService INT, IN Timezone VARCHAR(20), OUT return_value BIGINT)
BEGIN
    DECLARE paged BOOLEAN DEFAULT IFNULL(IFNULL(isForEmailService, 0) <> 1 AND startTime REGEXP '^[0-9]+$' AND endTime REGEXP '^[0-9]+$', FALSE);
    CALL usp_ReportKeyConditions(accountid, departmentId, Timezone, TRUE);
    SELECT p.ID, p.SerialNumber, p.telephone, p.email, p.KUserDeptId, p.department, p.LastTime, p.KeyUserId, p.fnameLang1,
           p.lnameLang1, p.IsExpired, p.MgrName, p.MgrPhone, p.MgrEmail, p.VendorName, p.DayCount
    FROM (SELECT r.*, ROW_NUMBER() OVER (ORDER BY r.ID) AS rowNumber FROM reportKeys r) p
    WHERE NOT paged OR p.rowNumber BETWEEN CAST(startTime AS SIGNED) AND CAST(endTime AS SIGNED)
    ORDER BY p.ID;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_GetRowsOfUnusedUserKeys(IN AccountId INT, IN Session NVARCHAR(100), IN OrgId INT,
    IN KUsrIDs VARCHAR(4000), IN VenNames NVARCHAR(4000), IN Timezone VARCHAR(20), OUT return_value BIGINT)
BEGIN
    CALL usp_ReportKeyConditions(AccountId, OrgId, Timezone, FALSE);
    SELECT COUNT(*) AS RowsCount FROM reportKeys r
    WHERE (IFNULL(KUsrIDs, '') = '' OR FIND_IN_SET(r.KeyUserId, REPLACE(KUsrIDs, ' ', '')))
      AND (IFNULL(VenNames, '') = '' OR FIND_IN_SET(r.VendorName, VenNames));
    SET return_value = 0;
END //

-- a page (rows startTime to endTime, by key id) of the department's unused keys; IsUnused: never used
CREATE OR REPLACE PROCEDURE usp_GetListOfUnusedUserKeys(IN accountid INT, IN session NVARCHAR(100), IN departmentId INT,
    IN startTime VARCHAR(50), IN endTime VARCHAR(50), IN Timezone VARCHAR(20), OUT return_value BIGINT)
BEGIN
    DECLARE paged BOOLEAN DEFAULT IFNULL(startTime REGEXP '^[0-9]+$' AND endTime REGEXP '^[0-9]+$', FALSE);
    CALL usp_ReportKeyConditions(accountid, departmentId, Timezone, FALSE);
    SELECT p.ID, p.SerialNumber, p.telephone, p.email, p.department, p.LastTime, p.KeyUserId, p.fnameLang1, p.lnameLang1,
           p.UnusedTime, p.IsUnused, p.MgrName, p.MgrPhone, p.MgrEmail, p.VendorName, p.DayCount
    FROM (SELECT r.*, ROW_NUMBER() OVER (ORDER BY r.ID) AS rowNumber FROM reportKeys r) p
    WHERE NOT paged OR p.rowNumber BETWEEN CAST(startTime AS SIGNED) AND CAST(endTime AS SIGNED)
    ORDER BY p.ID;
    SET return_value = 0;
END //

-- pending and blacklist status ------------------------------------------------------------------------

-- the keys not deleted of the department (0: all) with a renewable right at the end of its cycle
CREATE OR REPLACE PROCEDURE usp_ACGetPendingRenewKeys(IN deptid INT, OUT return_value BIGINT)
BEGIN
    SELECT k.id AS ID, k.name AS nameLang1, k.serialNumber AS serialnumber FROM `keys` k
    WHERE k.StatusID <> 3 AND IFNULL(deptid, 0) IN (0, k.deptId)
      AND EXISTS (SELECT 1 FROM accessrights a WHERE a.keyId = k.id AND a.profileId = 0 AND a.renewableType IS NOT NULL
                  AND a.statusId = 1 AND a.onKey = 1 AND (a.renewedUntil IS NULL OR a.renewedUntil < UTC_TIMESTAMP()))
    ORDER BY k.id;
    SET return_value = 0;
END //

-- the keys made (initialized) and not deleted of the department (0: all) whose rights changed since
-- the encoder last wrote them
CREATE OR REPLACE PROCEDURE usp_ACGetPendingEditKeys(IN deptid INT, OUT return_value BIGINT)
BEGIN
    SELECT k.id AS ID, k.name AS nameLang1, k.serialNumber AS serialnumber FROM `keys` k
    WHERE k.StatusID = 2 AND IFNULL(deptid, 0) IN (0, k.deptId)
      AND EXISTS (SELECT 1 FROM accessrights a WHERE a.keyId = k.id AND a.profileId = 0 AND a.onKey = 0)
    ORDER BY k.id;
    SET return_value = 0;
END //

-- each lock a key is barred from (blacklists): syncStatus needUpdate until a transfer key takes it,
-- pending while that transfer key has not reported the lock's key status (ACSYSEVENT_KEYSTATUS), ok after;
-- the locks of the department (0: all)
CREATE OR REPLACE PROCEDURE usp_ACGetBlacklistedLocksKeys(IN deptid INT, OUT return_value BIGINT)
BEGIN
    SELECT l.name AS lockNameLang1, k.name AS keyNameLang1,
           CASE WHEN b.sent = 0 THEN 'needUpdate'
                WHEN EXISTS (SELECT 1 FROM transkeyevents e WHERE e.transKeySystemName = b.transKeySystemName
                             AND e.lockSystemName = HEX(l.systemName) AND e.eventType = 'ACSYSEVENT_KEYSTATUS') THEN 'ok'
                ELSE 'pending' END AS syncStatus
    FROM blacklists b JOIN `keys` k ON k.id = b.keyId JOIN locks l ON l.id = b.lockId
    LEFT JOIN lockgroups g ON g.id = l.lockGroupId
    WHERE IFNULL(deptid, 0) IN (0, g.deptId)
    ORDER BY l.id, k.id;
    SET return_value = 0;
END //

DELIMITER ;
