-- 104 CyvaNex (004 CyvaNex.BusinessHandlers over 005 CyvaNex.DataAccess): one-time code requests by
-- phone, SMS and app, the code engine's lookups, manager approval of code requests, the request and
-- access logs and the cloud server registration. Parameter names as the C# sends them (without @);
-- RETURN values (@return, @returnValue) are OUT return_value; table columns always qualified (a
-- parameter of the same name would win). The two given scripts (005 StoredProcedures/CGS) are
-- usp_Cgs2CheckUserPin and usp_Cgs2GetUserKeyByMobile below, in MariaDB's dialect.
--
-- A site is a lock group (lockgroups.siteId, statusId 2 in use); a code asked for a site is for the
-- locks of that lock group the key has a right on (accessrights in force for the lock group or the
-- lock). A lock's asset type is locks.assetTypeId (assettypes: ParentId 0 a front gate, a site's
-- way in; other types are assets behind it).
-- A key holder's phones are KeyUsers.AreaCode + Telephone, several separated by ';' (the C# picks
-- the one that matches); the phone an app registered is KeyUsers.IMEI. A phone matches a request's
-- number on their last eight characters, as the given script does.
-- User keys are 006's `keys`: a key's PIN (keys.PIN) is stored AES-encrypted as 004's AesHelper
-- writes it (the host's AesKey); its firmware version is keys.firmwareVersion (a CGS key's starts
-- with CG: CG4, CGN4, CG6, CGL4, CGL6, CGP is CGS+); its status keys.StatusID (103_userkeys.sql: 2
-- initialized, 3 deleted); a blacklisted key is in blacklistedKeys.
--
-- Every code request, given or refused, is a row of cgscoderequestlogs (103_userkeys.sql made it; the
-- columns below are added): ErrorIndex is the EnumRequestResult the C# logs (1 RequestSuccess, else
-- the refusal), CgsCode the reply text, ServiceType EnumServiceType (1 software management / key
-- serial number, 2 SMS, 3 app, 4 Invendis, 5 MoPro, 7 Calnorio), CodeType EnumCodeType,
-- MobileNumber the phone number or IMEI the request came from, LockIds the locks coded
-- (comma-separated), AssetTypeName the asset asked for, OperationType O open / C close (CI, CO check
-- in and out), Description OPEN or CLOSE for a request that passed (another writer may confirm it as
-- OPENED or CLOSED: 004's CheckSiteStatus). A site request is one with no asset type or a front gate:
-- a site is open for a key from its site request O that passed until its site request C.

-- the tables of the other groups this file reads are made by 103_*.sql, which load first
ALTER TABLE `keys` ADD COLUMN IF NOT EXISTS PIN NVARCHAR(100) NULL;
ALTER TABLE cgscoderequestlogs ADD COLUMN IF NOT EXISTS AccountId INT NULL,
    ADD COLUMN IF NOT EXISTS LockId INT NULL, ADD COLUMN IF NOT EXISTS LockIds VARCHAR(1000) NULL,
    ADD COLUMN IF NOT EXISTS CodeType INT NULL, ADD COLUMN IF NOT EXISTS CgsCode NVARCHAR(2000) NULL,
    ADD COLUMN IF NOT EXISTS ServiceType INT NULL, ADD COLUMN IF NOT EXISTS MobileNumber NVARCHAR(50) NULL,
    ADD COLUMN IF NOT EXISTS AssetTypeName NVARCHAR(100) NULL, ADD COLUMN IF NOT EXISTS TicketNumber NVARCHAR(50) NULL,
    ADD COLUMN IF NOT EXISTS Workflow VARCHAR(5) NULL, ADD COLUMN IF NOT EXISTS KeySerialNumber NVARCHAR(50) NULL;


-- a code request that waits for the key holder's manager (ApprovalMsgToMgr): Status Pending until
-- the manager's reply (MgrResponse) makes it Approved (Y or YES) or Rejected; IsSent 1 once the
-- answer has been handed to the service that tells the requester (usp_GetMgrResp). Msg is the text
-- to the manager in the host's language, OrgMsg the same in English.
CREATE TABLE IF NOT EXISTS codeapprovalmessages (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    KeyUser NVARCHAR(100) NULL,
    KeyId INT NOT NULL,
    SiteId NVARCHAR(50) NULL,
    AssetName NVARCHAR(100) NULL,
    OprType NVARCHAR(10) NULL,
    UserPhone NVARCHAR(50) NULL,
    MgrPhone NVARCHAR(50) NULL,
    ServiceType NVARCHAR(10) NULL,
    Workflow NVARCHAR(10) NULL,
    AsstIds NVARCHAR(200) NULL,
    Msg NVARCHAR(1000) NULL,
    OrgMsg NVARCHAR(1000) NULL,
    MgrResponse NVARCHAR(200) NULL,
    Status NVARCHAR(10) NOT NULL DEFAULT 'Pending',
    IsSent INT NOT NULL DEFAULT 0,
    RequestTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    ResponseTime DATETIME NULL
);

-- the cloud servers this installation is registered with, one per ServerType (CgsCloudSettingMgr
-- uses type 1), as CgsCloudHelper's inline SQL names them
CREATE TABLE IF NOT EXISTS RegisteredServers (
    ServerId NVARCHAR(100) NOT NULL,
    ServerToken NVARCHAR(500) NULL,
    ServerType INT NOT NULL,
    RegisteredDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    PRIMARY KEY (ServerType, ServerId)
);

DELIMITER //

-- helpers --------------------------------------------------------------------------------------------

-- 1 when one of the ';'-separated phones ends with the same eight characters as the number asked
CREATE OR REPLACE FUNCTION ufn_CgsPhoneMatches(phones NVARCHAR(200), mobile NVARCHAR(50)) RETURNS BOOLEAN DETERMINISTIC
BEGIN
    RETURN IFNULL(TRIM(mobile), '') <> '' AND
        LOCATE(CONCAT(RIGHT(TRIM(mobile), 8), ';'), CONCAT(REPLACE(IFNULL(phones, ''), ' ', ''), ';')) > 0;
END //

-- 1 when a logged request is one for the site itself: no asset type, or a front gate (an asset type
-- with no parent)
CREATE OR REPLACE FUNCTION ufn_CgsIsSiteRequest(assetTypeName NVARCHAR(100)) RETURNS BOOLEAN READS SQL DATA
BEGIN
    RETURN IFNULL(assetTypeName, '') = '' OR EXISTS (SELECT 1 FROM assettypes t
        WHERE (t.TypeName = assetTypeName OR t.ShortName = assetTypeName) AND t.ParentId = 0);
END //

-- the log id of the key's last site request that passed (at the lock group given, or at any when
-- it is 0)
CREATE OR REPLACE FUNCTION ufn_CgsLastSiteRequest(forKey INT, forGroup INT) RETURNS INT READS SQL DATA
BEGIN
    RETURN (SELECT MAX(c.LogId) FROM cgscoderequestlogs c
            WHERE c.KeyId = forKey AND c.ErrorIndex = 1 AND c.LockGroupId > 0 AND c.OperationType IN ('O', 'C')
              AND (forGroup = 0 OR c.LockGroupId = forGroup) AND ufn_CgsIsSiteRequest(c.AssetTypeName));
END //

-- 1 when a key user's names hold the names asked for (an empty one asks for any)
CREATE OR REPLACE FUNCTION ufn_CgsNamesMatch(fname1 NVARCHAR(50), lname1 NVARCHAR(50), fname2 NVARCHAR(50), lname2 NVARCHAR(50),
    firstName NVARCHAR(50), lastName NVARCHAR(50)) RETURNS BOOLEAN DETERMINISTIC
BEGIN
    RETURN (IFNULL(firstName, '') = '' OR IFNULL(fname1, '') LIKE CONCAT('%', firstName, '%') OR IFNULL(fname2, '') LIKE CONCAT('%', firstName, '%'))
       AND (IFNULL(lastName, '') = '' OR IFNULL(lname1, '') LIKE CONCAT('%', lastName, '%') OR IFNULL(lname2, '') LIKE CONCAT('%', lastName, '%'));
END //

-- 1 when the time lies between the two given as text (an empty one: no bound)
CREATE OR REPLACE FUNCTION ufn_CgsInPeriod(t DATETIME, startTime NVARCHAR(50), endTime NVARCHAR(50)) RETURNS BOOLEAN DETERMINISTIC
BEGIN
    RETURN (IFNULL(startTime, '') = '' OR t >= CAST(REPLACE(startTime, '/', '-') AS DATETIME))
       AND (IFNULL(endTime, '') = '' OR t <= CAST(REPLACE(endTime, '/', '-') AS DATETIME));
END //

-- CgsUserKeyHelper.CheckIsBlacklistedKey's inline SQL
CREATE OR REPLACE FUNCTION ufn_IsBlacklistedKey(forKey INT) RETURNS BOOLEAN READS SQL DATA
BEGIN
    RETURN EXISTS (SELECT 1 FROM blacklistedKeys b WHERE b.keyid = forKey);
END //

-- CgsUserKeyHelper.CheckIsMobileClosedToSite's inline SQL: the phone is within 150 metres of the
-- site (005's CheckRadianceAccuracy allows 50 metres and a 100-metre accuracy by default); a site
-- without a position accepts any
CREATE OR REPLACE FUNCTION ufn_IsMobileClosedToSite(forGroup INT, lng DOUBLE, lat DOUBLE) RETURNS BOOLEAN READS SQL DATA
BEGIN
    DECLARE siteLat, siteLng DOUBLE;
    SELECT CAST(NULLIF(g.latitude, '') AS DOUBLE), CAST(NULLIF(g.longitude, '') AS DOUBLE) INTO siteLat, siteLng
    FROM lockgroups g WHERE g.id = forGroup;
    IF siteLat IS NULL OR siteLng IS NULL THEN
        RETURN TRUE;
    END IF;
    RETURN 6371000 * 2 * ASIN(SQRT(POW(SIN(RADIANS(lat - siteLat) / 2), 2) +
        COS(RADIANS(siteLat)) * COS(RADIANS(lat)) * POW(SIN(RADIANS(lng - siteLng) / 2), 2))) <= 150;
END //

-- code requests --------------------------------------------------------------------------------------

-- given script (005 StoredProcedures/CGS/GetUserKeyByMobile.cs): the active CGS key of the active
-- key user with this phone; EndTime the next five-minute mark (10:23 gives 10:25, 10:25 gives 10:30)
CREATE OR REPLACE PROCEDURE usp_Cgs2GetUserKeyByMobile(IN MobileNumber NVARCHAR(50))
BEGIN
    DECLARE startTime DATETIME DEFAULT NOW();
    DECLARE stString DATETIME DEFAULT CAST(DATE_FORMAT(startTime, '%Y-%m-%d %H:%i:00') AS DATETIME);
    DECLARE mnt INT DEFAULT MINUTE(startTime) % 10;
    SET mnt = IF(mnt < 5, 5 - mnt, 10 - mnt);
    SELECT k.id AS KeyId, k.systemName AS KeyFirmId, k.systemCode AS KeyPassword,
           CONCAT(IFNULL(ku.AreaCode, ''), IFNULL(ku.Telephone, '')) AS UserPhone,
           startTime AS StartTime, stString + INTERVAL mnt MINUTE AS EndTime, k.firmwareVersion AS FirmVersion
    FROM KeyUsers ku LEFT JOIN Keyuser_Keys kuk ON ku.ID = kuk.KeyUserId
         LEFT JOIN `keys` k ON kuk.KeyId = k.id
    WHERE RIGHT(TRIM(CONCAT(IFNULL(ku.AreaCode, ''), IFNULL(ku.Telephone, ''))), 8) = RIGHT(TRIM(MobileNumber), 8)
      AND ku.StatusID = 2 AND k.StatusID = 2 AND k.firmwareVersion LIKE 'CG%'
    LIMIT 1;
END //

-- given script (005 StoredProcedures/CGS/CheckUserPin.cs): 1 when the key's PIN is the one given
-- (a key without a PIN takes '0000')
CREATE OR REPLACE PROCEDURE usp_Cgs2CheckUserPin(IN KeyId INT, IN PinCode VARCHAR(100))
BEGIN
    SELECT COUNT(*) AS PinCount FROM `keys` k WHERE k.id = KeyId AND IFNULL(k.PIN, '0000') = PinCode;
END //

-- the key of the key user with this phone, whatever its state (the caller refuses a key that is
-- not initialized or blacklisted): an initialized key first, then the newest
CREATE OR REPLACE PROCEDURE usp_GetCGSPlusKeyInfoByMobile(IN MobileNumber NVARCHAR(50))
BEGIN
    SELECT k.id AS KeyId, k.systemName AS KeyFirmId, k.systemCode AS KeyPassword, k.firmwareVersion AS FirmVersion,
           k.PIN AS PIN, k.StatusID AS statusId, ku.fnameLang1 AS FirstName, ku.lnameLang1 AS LastName,
           CONCAT(IFNULL(ku.AreaCode, ''), IFNULL(ku.Telephone, '')) AS UserPhone, d.nameLang1 AS Department,
           ku.UserType AS UserType
    FROM KeyUsers ku JOIN Keyuser_Keys kuk ON kuk.KeyUserId = ku.ID JOIN `keys` k ON k.id = kuk.KeyId
         LEFT JOIN departments d ON d.ID = ku.deptId
    WHERE ku.StatusID = 2 AND ufn_CgsPhoneMatches(CONCAT(IFNULL(ku.AreaCode, ''), IFNULL(ku.Telephone, '')), MobileNumber)
    ORDER BY k.StatusID = 2 DESC, k.id DESC
    LIMIT 1;
END //

-- a CGS key's request by phone (CgsCodeInvokingMgr.GetCgsCodeByPhone); LockId a lock, or the lock
-- group the code was asked for
CREATE OR REPLACE PROCEDURE usp_Cgs2WriteUserReqCodeLog(IN AccountId INT, IN KeyId INT, IN LockId INT, IN CodeType INT,
    IN CgsCode NVARCHAR(2000), IN SvrType INT, IN ErrIndex INT)
BEGIN
    INSERT INTO cgscoderequestlogs (AccountId, KeyId, LockId, LockGroupId, CodeType, CgsCode, ServiceType, ErrorIndex)
    VALUES (AccountId, KeyId, LockId, (SELECT l.lockGroupId FROM locks l WHERE l.id = LockId), CodeType, CgsCode, SvrType, ErrIndex);
END //

-- a CGS+ code given for a site (workflow A)
CREATE OR REPLACE PROCEDURE usp_CgsPlusWriteUserReqCodeLog(IN AccountId INT, IN KeyId INT, IN CodeType INT, IN CgsCode NVARCHAR(2000),
    IN SvrType INT, IN ErrIndex INT, IN LockGroupId INT, IN Operation VARCHAR(10), IN MobileNumber NVARCHAR(50),
    IN LockIds VARCHAR(1000), IN AssetTypeName NVARCHAR(100), IN TicketNumber NVARCHAR(50))
BEGIN
    INSERT INTO cgscoderequestlogs (AccountId, KeyId, LockIds, LockGroupId, CodeType, CgsCode, ServiceType, ErrorIndex,
        OperationType, Description, MobileNumber, AssetTypeName, TicketNumber, Workflow)
    VALUES (AccountId, KeyId, LockIds, LockGroupId, CodeType, CgsCode, SvrType, ErrIndex, Operation,
        CASE WHEN ErrIndex <> 1 THEN NULL WHEN Operation = 'O' THEN 'OPEN' WHEN Operation = 'C' THEN 'CLOSE' END,
        MobileNumber, AssetTypeName, TicketNumber, 'A');
END //

-- a refused code request
CREATE OR REPLACE PROCEDURE usp_CgsPlusWriteDeclinedReqLog(IN AccountId INT, IN KeyId INT, IN LockIds VARCHAR(1000), IN CodeType INT,
    IN CgsCode NVARCHAR(2000), IN SvrType INT, IN ErrIndex INT, IN LockGroupId INT, IN Operation VARCHAR(10),
    IN MobileNumber NVARCHAR(50), IN TicketNumber NVARCHAR(50), IN AssetTypeName NVARCHAR(100))
BEGIN
    INSERT INTO cgscoderequestlogs (AccountId, KeyId, LockIds, LockGroupId, CodeType, CgsCode, ServiceType, ErrorIndex,
        OperationType, MobileNumber, AssetTypeName, TicketNumber)
    VALUES (AccountId, KeyId, LockIds, LockGroupId, CodeType, CgsCode, SvrType, ErrIndex, Operation, MobileNumber,
        AssetTypeName, TicketNumber);
END //

-- a request by key serial number (CyvaNexManager.RequestCGSCode)
CREATE OR REPLACE PROCEDURE usp_WriteRemedyRequestCGSCodeLog(IN KeySerialNumber NVARCHAR(50), IN CodeType INT, IN ErrorIndex INT)
BEGIN
    INSERT INTO cgscoderequestlogs (KeyId, KeySerialNumber, CodeType, ServiceType, ErrorIndex)
    VALUES (IFNULL((SELECT MAX(k.id) FROM `keys` k WHERE k.serialNumber = KeySerialNumber), 0), KeySerialNumber, CodeType, 1, ErrorIndex);
END //

-- the key with this serial number and its holder, when the PIN is its own: ResultCode 1; else
-- ResultCode the refusal (EnumRequestResult) and no row. The code's window ends at the next
-- five-minute mark, as usp_Cgs2GetUserKeyByMobile's.
CREATE OR REPLACE PROCEDURE usp_GetCgsCodeBySerialNumber(IN PIN NVARCHAR(100), IN KeySerialNumber NVARCHAR(50), OUT ResultCode INT)
BEGIN
    DECLARE kid, kst, uid, ust INT;
    DECLARE kpin NVARCHAR(100);
    DECLARE firm VARCHAR(20);
    DECLARE mnt INT DEFAULT MINUTE(NOW()) % 10;
    SELECT k.id, k.StatusID, k.PIN, k.firmwareVersion INTO kid, kst, kpin, firm FROM `keys` k
    WHERE k.serialNumber = KeySerialNumber ORDER BY k.StatusID = 2 DESC, k.id DESC LIMIT 1;
    SELECT u.ID, u.StatusID INTO uid, ust FROM Keyuser_Keys uk JOIN KeyUsers u ON u.ID = uk.KeyUserId WHERE uk.KeyId = kid;
    SET ResultCode = CASE
        WHEN kid IS NULL THEN 108
        WHEN ufn_IsBlacklistedKey(kid) THEN 103
        WHEN kst = 3 THEN 104
        WHEN kst <> 2 THEN 105
        WHEN IFNULL(firm, '') NOT LIKE 'CG%' THEN 110
        WHEN uid IS NULL THEN 109
        WHEN ust <> 2 THEN 111
        WHEN IFNULL(kpin, '0000') <> IFNULL(PIN, '') THEN 100
        ELSE 1 END;
    IF ResultCode = 1 THEN
        SET mnt = IF(mnt < 5, 5 - mnt, 10 - mnt);
        SELECT k.id, NOW() AS serverTime, CAST(DATE_FORMAT(NOW(), '%Y-%m-%d %H:%i:00') AS DATETIME) + INTERVAL mnt MINUTE AS endTime,
               k.systemName AS keyId, k.systemCode AS keyPassword, k.firmwareVersion AS FirmVersion,
               u.fnameLang1, u.lnameLang1, u.fnameLang2, u.lnameLang2
        FROM `keys` k JOIN KeyUsers u ON u.ID = uid WHERE k.id = kid;
    END IF;
END //

-- whether the key may ask a code to open or close the site (lock group): 0 yes; 104 the key is
-- deleted, 111 its holder is not active, 103 it is blacklisted; to open, 113 while the site it
-- last opened is another and not closed (LastRequestSiteID that site); to close, 118 when the site
-- was not opened, 120 when it is closed already. Check-in and other operations are not checked here.
CREATE OR REPLACE PROCEDURE usp_CheckRequestValid(IN KeyId INT, IN LockgroupId INT, IN OperationType VARCHAR(10),
    OUT LastRequestSiteID NVARCHAR(50), OUT return_value INT)
BEGIN
    DECLARE kst, ust, lastGroup INT;
    DECLARE lastOp VARCHAR(10);
    DECLARE op VARCHAR(10) DEFAULT UPPER(TRIM(OperationType));
    SELECT k.StatusID INTO kst FROM `keys` k WHERE k.id = KeyId;
    SELECT u.StatusID INTO ust FROM Keyuser_Keys uk JOIN KeyUsers u ON u.ID = uk.KeyUserId WHERE uk.KeyId = KeyId;
    SET return_value = 0;
    IF kst IS NULL OR kst = 3 THEN
        SET return_value = 104;
    ELSEIF IFNULL(ust, 0) <> 2 THEN
        SET return_value = 111;
    ELSEIF ufn_IsBlacklistedKey(KeyId) THEN
        SET return_value = 103;
    ELSEIF op = 'O' THEN
        SELECT c.OperationType, c.LockGroupId INTO lastOp, lastGroup FROM cgscoderequestlogs c
        WHERE c.LogId = ufn_CgsLastSiteRequest(KeyId, 0);
        IF lastOp = 'O' AND lastGroup <> LockgroupId THEN
            SET return_value = 113;
            SELECT g.siteId INTO LastRequestSiteID FROM lockgroups g WHERE g.id = lastGroup;
        END IF;
    ELSEIF op = 'C' THEN
        SELECT c.OperationType INTO lastOp FROM cgscoderequestlogs c WHERE c.LogId = ufn_CgsLastSiteRequest(KeyId, LockgroupId);
        IF lastOp IS NULL THEN
            SET return_value = 118;
        ELSEIF lastOp = 'C' THEN
            SET return_value = 120;
        END IF;
    END IF;
END //

-- a check-in (CI) or check-out (CO) at the site (CheckCGSPlusRequestValid for those operations): it
-- checks the key in or out, logs it (ErrorIndex the answer) and answers with the text's
-- EnumRequestResult: 104, 111, 103 as usp_CheckRequestValid; CI: 501 nobody has the site open, 503
-- the key opened it itself, 502 checked in; CO: 512 the key opened the site (it closes it instead),
-- 113 it is not checked in there, 511 nobody has the site open and nobody else is checked in (the
-- last may not leave), 513 checked out. A key is checked in from its CI until its CO.
CREATE OR REPLACE PROCEDURE DormeniaX_CheckCheckInRequestValid(IN KeyId INT, IN LockgroupId INT, IN OperationType VARCHAR(10),
    IN IMEI NVARCHAR(50), OUT LastRequestSiteID NVARCHAR(50), OUT return_value INT)
BEGIN
    DECLARE op VARCHAR(10) DEFAULT UPPER(TRIM(OperationType));
    DECLARE opener INT DEFAULT (SELECT c.KeyId FROM cgscoderequestlogs c WHERE c.LockGroupId = LockgroupId AND c.OperationType = 'O'
                                  AND c.LogId = ufn_CgsLastSiteRequest(c.KeyId, LockgroupId) ORDER BY c.LogId DESC LIMIT 1);
    DECLARE checkedIn BOOLEAN DEFAULT IFNULL((SELECT c.OperationType = 'CI' FROM cgscoderequestlogs c WHERE c.KeyId = KeyId
                                  AND c.LockGroupId = LockgroupId AND c.ErrorIndex IN (502, 503, 513) ORDER BY c.LogId DESC LIMIT 1), FALSE);
    SET return_value = CASE
        WHEN IFNULL((SELECT k.StatusID FROM `keys` k WHERE k.id = KeyId), 3) = 3 THEN 104
        WHEN NOT EXISTS (SELECT 1 FROM Keyuser_Keys uk JOIN KeyUsers u ON u.ID = uk.KeyUserId WHERE uk.KeyId = KeyId AND u.StatusID = 2) THEN 111
        WHEN ufn_IsBlacklistedKey(KeyId) THEN 103
        WHEN op = 'CI' THEN IF(opener IS NULL, 501, IF(opener = KeyId, 503, 502))
        WHEN opener = KeyId THEN 512
        WHEN NOT checkedIn THEN 113
        WHEN opener IS NULL AND NOT EXISTS (SELECT 1 FROM cgscoderequestlogs c WHERE c.LockGroupId = LockgroupId AND c.KeyId <> KeyId
             AND c.ErrorIndex IN (502, 503) AND c.LogId = (SELECT MAX(x.LogId) FROM cgscoderequestlogs x WHERE x.KeyId = c.KeyId
             AND x.LockGroupId = LockgroupId AND x.ErrorIndex IN (502, 503, 513))) THEN 511
        ELSE 513 END;
    IF return_value IN (502, 503, 513) THEN
        INSERT INTO cgscoderequestlogs (KeyId, LockGroupId, OperationType, ErrorIndex, MobileNumber)
        VALUES (KeyId, LockgroupId, op, return_value, IMEI);
    END IF;
END //

-- the code engine (CgsCodeMgr) ---------------------------------------------------------------------

-- the key's rights in force at the lock group (on the group or on one of its locks), one row per
-- daily slot (none: NULL slot columns), ordered by right, those whose dates hold now first (the
-- caller checks the first)
CREATE OR REPLACE PROCEDURE usp_getAccessRightsByKeySiteID(IN keyId INT, IN lockGroupId INT)
BEGIN
    SELECT a.id, lockGroupId AS lockGroupId, a.startDateTime, a.endDateTime, s.id AS dsid, s.startTime, s.endTime, s.dailyType
    FROM accessrights a LEFT JOIN accessrightslots s ON s.accessRightId = a.id
    WHERE a.keyId = keyId AND a.profileId = 0 AND a.statusId = 1
      AND (a.lockGroupId = lockGroupId OR a.lockId IN (SELECT l.id FROM locks l WHERE l.lockGroupId = lockGroupId))
    ORDER BY NOW() BETWEEN a.startDateTime AND IFNULL(a.endDateTime, NOW()) DESC, a.id, s.id;
END //

-- the site's locks the key has a right on, front gates (no asset type, or one with no parent)
-- first: by siteId only the front gates (a code for the site), by lockGroupId all of them (the
-- caller picks the asset's)
CREATE OR REPLACE PROCEDURE usp_GetParentAssertLocks(IN keyId INT, IN siteId NVARCHAR(50), IN lockGroupId INT)
BEGIN
    SELECT l.id AS lockId, l.lockGroupId, l.lockNumber, t.TypeName AS assetTypeName, t.ShortName AS assetTypeShortName,
           l.systemName, l.systemCode
    FROM locks l JOIN lockgroups g ON g.id = l.lockGroupId LEFT JOIN assettypes t ON t.ID = l.assetTypeId
    WHERE IF(siteId IS NULL, g.id = lockGroupId, g.siteId = siteId AND g.statusId = 2 AND IFNULL(t.ParentId, 0) = 0)
      AND IFNULL(l.statusId, 0) <> 3
      AND EXISTS (SELECT 1 FROM accessrights a WHERE a.keyId = keyId AND a.profileId = 0 AND a.statusId = 1
                  AND (a.lockGroupId = g.id OR a.lockId = l.id))
    ORDER BY IFNULL(t.ParentId, 0) <> 0, l.id;
END //

-- the steps of a visit to the site, for the key's locks there: 1 open the front gates, then for
-- each asset type behind them (in type order, k = 1, 2, ...) 2k open and 2k+1 close its locks, and
-- last 2n+2 close the front gates. A visit starts with the first site request O that passed after
-- the key last closed the site; a step is done when a request of the visit for its operation
-- coded its lock. No open visit: no steps.
CREATE OR REPLACE PROCEDURE usp_GetCurrentRequestSteps(IN keyId INT, IN lockGroupId INT)
BEGIN
    DECLARE lastId, startId, n INT;
    SET lastId = ufn_CgsLastSiteRequest(keyId, lockGroupId);
    IF (SELECT c.OperationType FROM cgscoderequestlogs c WHERE c.LogId = lastId) = 'O' THEN
        SELECT MIN(c.LogId) INTO startId FROM cgscoderequestlogs c
        WHERE c.KeyId = keyId AND c.LockGroupId = lockGroupId AND c.ErrorIndex = 1 AND c.OperationType = 'O'
          AND ufn_CgsIsSiteRequest(c.AssetTypeName)
          AND c.LogId > IFNULL((SELECT MAX(p.LogId) FROM cgscoderequestlogs p WHERE p.KeyId = keyId AND p.LockGroupId = lockGroupId
                                AND p.ErrorIndex = 1 AND p.OperationType = 'C' AND ufn_CgsIsSiteRequest(p.AssetTypeName)), 0);
        DROP TEMPORARY TABLE IF EXISTS cgs_steplocks;
        CREATE TEMPORARY TABLE cgs_steplocks AS
            SELECT l.id AS lockId, IFNULL(t.ID, 0) AS assetTypeId, IFNULL(t.ParentId, 0) AS assetParentId,
                   IFNULL(t.TypeName, '') AS assetTypeName, IFNULL(t.ShortName, '') AS assetTypeShortName,
                   IF(IFNULL(t.ParentId, 0) = 0, 0, DENSE_RANK() OVER (PARTITION BY IFNULL(t.ParentId, 0) = 0 ORDER BY t.ID)) AS k
            FROM locks l LEFT JOIN assettypes t ON t.ID = l.assetTypeId
            WHERE l.lockGroupId = lockGroupId AND IFNULL(l.statusId, 0) <> 3
              AND EXISTS (SELECT 1 FROM accessrights a WHERE a.keyId = keyId AND a.profileId = 0 AND a.statusId = 1
                          AND (a.lockGroupId = l.lockGroupId OR a.lockId = l.id));
        SELECT IFNULL(MAX(s.k), 0) INTO n FROM cgs_steplocks s;
        SELECT ROW_NUMBER() OVER (ORDER BY x.step, x.lockId) AS id, x.step, x.lockId, x.assetTypeId, x.assetParentId,
               x.assetTypeName, x.assetTypeShortName, x.operation,
               EXISTS (SELECT 1 FROM cgscoderequestlogs c WHERE c.KeyId = keyId AND c.LockGroupId = lockGroupId AND c.ErrorIndex = 1
                       AND c.LogId >= startId AND c.OperationType = x.operation AND FIND_IN_SET(x.lockId, c.LockIds)) AS isDone
        FROM (SELECT s.*, IF(s.k = 0, 1, 2 * s.k) AS step, 'O' AS operation FROM cgs_steplocks s
              UNION ALL
              SELECT s.*, IF(s.k = 0, 2 * n + 2, 2 * s.k + 1), 'C' FROM cgs_steplocks s) x
        ORDER BY x.step, x.lockId;
        DROP TEMPORARY TABLE cgs_steplocks;
    ELSE
        SELECT 0 AS id, 0 AS step, 0 AS lockId, 0 AS assetTypeId, 0 AS assetParentId, '' AS assetTypeName,
               '' AS assetTypeShortName, '' AS operation, FALSE AS isDone FROM DUAL WHERE FALSE;
    END IF;
END //

-- the lock (by its name, number or system name in hex) or the site (by its name or site id) a
-- request names
CREATE OR REPLACE PROCEDURE usp_getSpecifyPlusLockInfo(IN lockname NVARCHAR(100))
BEGIN
    SELECT l.id AS lockId, l.lockGroupId, l.lockNumber, t.TypeName AS assetTypeName, t.ShortName AS assetTypeShortName,
           l.systemName, l.systemCode, 1 AS isLock
    FROM locks l LEFT JOIN assettypes t ON t.ID = l.assetTypeId
    WHERE (l.name = lockname OR l.lockNumber = lockname OR HEX(l.systemName) = lockname) AND IFNULL(l.statusId, 0) <> 3
    UNION ALL
    SELECT 0, g.id, NULL, NULL, NULL, g.systemName, g.systemCode, 0
    FROM lockgroups g WHERE (g.name = lockname OR g.siteId = lockname) AND IFNULL(g.statusId, 2) = 2;
END //

-- the last request for a site logged for the phone or IMEI; Status its ErrorIndex
CREATE OR REPLACE PROCEDURE DormeniaX_GetLastRequestSiteByImei(IN imei NVARCHAR(50))
BEGIN
    SELECT c.MobileNumber AS IMEI, c.OperationType, c.Description, c.ErrorIndex AS Status, g.siteId AS SiteId
    FROM cgscoderequestlogs c LEFT JOIN lockgroups g ON g.id = c.LockGroupId
    WHERE c.MobileNumber = imei AND c.LockGroupId > 0
    ORDER BY c.LogId DESC LIMIT 1;
END //

-- manager approval ----------------------------------------------------------------------------------

-- the approval settings (settings of client 0: CodeAuthorizationFromMgr, CodeNotificationToMgr,
-- OpenCodeAuthorizationFromMgr, CloseCodeAuthorizationFromMgr as 1 or 0, Workflow A or B) and the
-- key holder's name, manager's phone and ids, as name/value rows
CREATE OR REPLACE PROCEDURE DormeniaX_getCodeAuthParams(IN KeyId INT)
BEGIN
    SELECT s.name, s.value FROM settings s
    WHERE s.clientId = 0 AND s.name IN ('CodeAuthorizationFromMgr', 'CodeNotificationToMgr', 'OpenCodeAuthorizationFromMgr',
                                        'CloseCodeAuthorizationFromMgr', 'Workflow')
    UNION ALL SELECT 'KeyUserName', TRIM(CONCAT(u.fnameLang1, ' ', u.lnameLang1)) FROM Keyuser_Keys uk JOIN KeyUsers u ON u.ID = uk.KeyUserId WHERE uk.KeyId = KeyId
    UNION ALL SELECT 'MgrPhone', IFNULL(u.MgrPhone, '') FROM Keyuser_Keys uk JOIN KeyUsers u ON u.ID = uk.KeyUserId WHERE uk.KeyId = KeyId
    UNION ALL SELECT 'KeyUserId', u.ID FROM Keyuser_Keys uk JOIN KeyUsers u ON u.ID = uk.KeyUserId WHERE uk.KeyId = KeyId
    UNION ALL SELECT 'ClientId', '0';
END //

-- Mode Insert: a code request waits for the manager (MgrPhone). Any other mode: the manager's reply
-- (MgrResponse; Y or YES approves, anything else refuses) to the oldest request waiting for that
-- phone, of the key (KeyId) and site (SiteId) when they are given.
CREATE OR REPLACE PROCEDURE usp_MsgApprForCodeReq(IN KeyUser NVARCHAR(100), IN KeyId INT, IN SiteId NVARCHAR(50), IN AssetName NVARCHAR(100),
    IN OprType NVARCHAR(10), IN UserPhone NVARCHAR(50), IN MgrPhone NVARCHAR(50), IN Mode NVARCHAR(20), IN MgrResponse NVARCHAR(200),
    IN workflow NVARCHAR(10), IN AsstIds NVARCHAR(200), IN serviceType NVARCHAR(10), IN Msg NVARCHAR(1000), IN orgMsg NVARCHAR(1000))
BEGIN
    IF Mode = 'Insert' THEN
        INSERT INTO codeapprovalmessages (KeyUser, KeyId, SiteId, AssetName, OprType, UserPhone, MgrPhone, ServiceType, Workflow,
            AsstIds, Msg, OrgMsg)
        VALUES (KeyUser, KeyId, SiteId, AssetName, OprType, UserPhone, MgrPhone, serviceType, workflow, AsstIds, Msg, orgMsg);
    ELSE
        UPDATE codeapprovalmessages m
        SET m.MgrResponse = MgrResponse, m.ResponseTime = NOW(),
            m.Status = IF(UPPER(TRIM(MgrResponse)) IN ('Y', 'YES'), 'Approved', 'Rejected')
        WHERE m.Status = 'Pending' AND ufn_CgsPhoneMatches(m.MgrPhone, MgrPhone)
          AND (IFNULL(KeyId, 0) <= 0 OR m.KeyId = KeyId) AND (IFNULL(SiteId, '') = '' OR m.SiteId = SiteId)
        ORDER BY m.ID LIMIT 1;
    END IF;
END //

-- the requests of the service type the manager answered that were not handed on yet; they count as
-- handed on now
CREATE OR REPLACE PROCEDURE usp_GetMgrResp(IN serviceType NVARCHAR(10))
BEGIN
    DROP TEMPORARY TABLE IF EXISTS cgs_mgrresp;
    CREATE TEMPORARY TABLE cgs_mgrresp AS
        SELECT m.ID, m.KeyId, m.KeyUser, m.SiteId, m.AssetName, m.OprType, m.UserPhone, m.MgrPhone, m.ServiceType, m.Workflow,
               m.AsstIds, m.MgrResponse, m.Status, m.Msg, m.RequestTime, m.ResponseTime
        FROM codeapprovalmessages m WHERE m.ServiceType = serviceType AND m.Status <> 'Pending' AND m.IsSent = 0;
    UPDATE codeapprovalmessages m JOIN cgs_mgrresp r ON r.ID = m.ID SET m.IsSent = 1;
    SELECT * FROM cgs_mgrresp ORDER BY ID;
    DROP TEMPORARY TABLE cgs_mgrresp;
END //

-- request and access logs -----------------------------------------------------------------------------

-- the code requests of the key users with these names in the period (empty: any), newest first
CREATE OR REPLACE PROCEDURE usp_GetCgsCodeRequestLogs(IN FirstName NVARCHAR(50), IN LastName NVARCHAR(50), IN StartTime NVARCHAR(50),
    IN EndTime NVARCHAR(50))
BEGIN
    SELECT c.LogId, u.fnameLang1, u.lnameLang1, c.EventTime, c.CodeType, g.siteId AS SiteId, g.name AS SiteName, l.name AS LockName,
           l.serialNumber AS LockSerialNum, c.OperationType, c.ServiceType, c.ErrorIndex
    FROM cgscoderequestlogs c LEFT JOIN Keyuser_Keys uk ON uk.KeyId = c.KeyId LEFT JOIN KeyUsers u ON u.ID = uk.KeyUserId
         LEFT JOIN lockgroups g ON g.id = c.LockGroupId
         LEFT JOIN locks l ON l.id = IFNULL(c.LockId, SUBSTRING_INDEX(c.LockIds, ',', 1))
    WHERE ufn_CgsNamesMatch(u.fnameLang1, u.lnameLang1, u.fnameLang2, u.lnameLang2, FirstName, LastName)
      AND ufn_CgsInPeriod(c.EventTime, StartTime, EndTime)
    ORDER BY c.LogId DESC;
END //

-- the code requests logged after the one given (ID), with their reply texts
CREATE OR REPLACE PROCEDURE usp_GetCgsCodeRequestLogsInIDs(IN ID INT)
BEGIN
    SELECT c.LogId, u.fnameLang1, u.lnameLang1, c.EventTime, c.CodeType, g.siteId AS SiteId, g.name AS SiteName, l.name AS LockName,
           l.serialNumber AS LockSerialNum, c.OperationType, c.ServiceType, c.ErrorIndex, c.CgsCode
    FROM cgscoderequestlogs c LEFT JOIN Keyuser_Keys uk ON uk.KeyId = c.KeyId LEFT JOIN KeyUsers u ON u.ID = uk.KeyUserId
         LEFT JOIN lockgroups g ON g.id = c.LockGroupId
         LEFT JOIN locks l ON l.id = IFNULL(c.LockId, SUBSTRING_INDEX(c.LockIds, ',', 1))
    WHERE c.LogId > ID
    ORDER BY c.LogId;
END //

CREATE OR REPLACE PROCEDURE usp_GetAllActivedKeyUsers()
BEGIN
    SELECT u.fnameLang1, u.lnameLang1, u.fnameLang2, u.lnameLang2 FROM KeyUsers u WHERE u.StatusID = 2 ORDER BY u.ID;
END //

-- the active key users holding an initialized CGS key
CREATE OR REPLACE PROCEDURE usp_GetAllActivedCGSKeyUsers()
BEGIN
    SELECT u.fnameLang1, u.lnameLang1, u.fnameLang2, u.lnameLang2 FROM KeyUsers u
    WHERE u.StatusID = 2 AND EXISTS (SELECT 1 FROM Keyuser_Keys uk JOIN `keys` k ON k.id = uk.KeyId
                                     WHERE uk.KeyUserId = u.ID AND k.StatusID = 2 AND k.firmwareVersion LIKE 'CG%')
    ORDER BY u.ID;
END //

-- the accesses of the key users with these names in the period, as the encoder downloaded them
-- (userkeylogs: LogDate yyyy/MM/dd HH:mm:ss, AccessResult EnumKeyAccessRight + 1); names as
-- "Last,First" in each language; return_value 300 and no rows when there are more than 10000
CREATE OR REPLACE PROCEDURE usp_getUserAccessLogs(IN firstName NVARCHAR(50), IN lastName NVARCHAR(50), IN startTime NVARCHAR(50),
    IN endTime NVARCHAR(50), OUT return_value INT)
BEGIN
    DROP TEMPORARY TABLE IF EXISTS cgs_accesslogs;
    CREATE TEMPORARY TABLE cgs_accesslogs AS
        SELECT x.id, CAST(REPLACE(x.logDate, '/', '-') AS DATETIME) AS logDateTime, CAST(x.accessResult AS INT) AS openResultId,
               CONCAT(IFNULL(u.lnameLang1, ''), ',', IFNULL(u.fnameLang1, '')) AS username1,
               IF(IFNULL(u.fnameLang2, '') = '' AND IFNULL(u.lnameLang2, '') = '', '', CONCAT(IFNULL(u.lnameLang2, ''), ',', IFNULL(u.fnameLang2, ''))) AS username2,
               l.name AS lockname1, l.nameLang2 AS lockname2, g.name AS lockGroup1, g.nameLang2 AS lockGroup2,
               l.descLang1, l.descLang2
        FROM userkeylogs x JOIN `keys` k ON k.systemName = x.keySystemName
             JOIN Keyuser_Keys uk ON uk.KeyId = k.id JOIN KeyUsers u ON u.ID = uk.KeyUserId
             LEFT JOIN locks l ON HEX(l.systemName) = x.lockSystemName LEFT JOIN lockgroups g ON g.id = l.lockGroupId
        WHERE ufn_CgsNamesMatch(u.fnameLang1, u.lnameLang1, u.fnameLang2, u.lnameLang2, firstName, lastName)
          AND ufn_CgsInPeriod(CAST(REPLACE(x.logDate, '/', '-') AS DATETIME), startTime, endTime);
    IF (SELECT COUNT(*) FROM cgs_accesslogs) > 10000 THEN
        SET return_value = 300;
    ELSE
        SET return_value = 0;
        SELECT * FROM cgs_accesslogs ORDER BY logDateTime DESC, id DESC;
    END IF;
    DROP TEMPORARY TABLE cgs_accesslogs;
END //

-- the accesses downloaded after the one given (ID)
CREATE OR REPLACE PROCEDURE usp_GetUserAccessLogsInIDs(IN ID INT)
BEGIN
    SELECT x.id, u.fnameLang1 AS firstName, u.lnameLang1 AS lastName, l.name AS lockName, g.name AS siteInfo,
           d.nameLang1 AS siteParent, CAST(REPLACE(x.logDate, '/', '-') AS DATETIME) AS logDateTime,
           CAST(x.accessResult AS INT) AS openResultId
    FROM userkeylogs x LEFT JOIN `keys` k ON k.systemName = x.keySystemName
         LEFT JOIN Keyuser_Keys uk ON uk.KeyId = k.id LEFT JOIN KeyUsers u ON u.ID = uk.KeyUserId
         LEFT JOIN locks l ON HEX(l.systemName) = x.lockSystemName LEFT JOIN lockgroups g ON g.id = l.lockGroupId
         LEFT JOIN departments d ON d.ID = g.deptId
    WHERE x.id > ID
    ORDER BY x.id;
END //

-- the visits of the key users with these names that began in the period, newest first, at most
-- RowCount (0: all): a visit begins with a site request O that passed (the first after the key's
-- last close of the site) and ends with the key's next site request C there that passed
CREATE OR REPLACE PROCEDURE usp_GetSiteRequestLogs(IN FirstName NVARCHAR(50), IN LastName NVARCHAR(50), IN StartTime NVARCHAR(50),
    IN EndTime NVARCHAR(50), IN `RowCount` INT)
BEGIN
    DECLARE n INT DEFAULT IF(IFNULL(`RowCount`, 0) > 0, `RowCount`, 2147483647);
    SELECT v.LogId, u.fnameLang1, u.lnameLang1, CONCAT(IFNULL(u.AreaCode, ''), IFNULL(u.Telephone, '')) AS telephone,
           k.VendorName, k.serialNumber AS serialnumber, g.siteId AS SiteId, g.name AS SiteName, v.EventTime AS EntryTime,
           (SELECT e.EventTime FROM cgscoderequestlogs e WHERE e.KeyId = v.KeyId AND e.LockGroupId = v.LockGroupId AND e.ErrorIndex = 1
              AND e.OperationType = 'C' AND e.LogId > v.LogId AND ufn_CgsIsSiteRequest(e.AssetTypeName) ORDER BY e.LogId LIMIT 1) AS ExitTime
    FROM cgscoderequestlogs v JOIN `keys` k ON k.id = v.KeyId
         LEFT JOIN Keyuser_Keys uk ON uk.KeyId = v.KeyId LEFT JOIN KeyUsers u ON u.ID = uk.KeyUserId
         LEFT JOIN lockgroups g ON g.id = v.LockGroupId
    WHERE v.ErrorIndex = 1 AND v.OperationType = 'O' AND v.LockGroupId > 0 AND ufn_CgsIsSiteRequest(v.AssetTypeName)
      AND IFNULL((SELECT p.OperationType FROM cgscoderequestlogs p WHERE p.KeyId = v.KeyId AND p.LockGroupId = v.LockGroupId
                    AND p.ErrorIndex = 1 AND p.OperationType IN ('O', 'C') AND p.LogId < v.LogId AND ufn_CgsIsSiteRequest(p.AssetTypeName)
                  ORDER BY p.LogId DESC LIMIT 1), 'C') = 'C'
      AND ufn_CgsNamesMatch(u.fnameLang1, u.lnameLang1, u.fnameLang2, u.lnameLang2, FirstName, LastName)
      AND ufn_CgsInPeriod(v.EventTime, StartTime, EndTime)
    ORDER BY v.LogId DESC
    LIMIT n;
END //

-- cloud servers ---------------------------------------------------------------------------------------

-- ChgFlag 0: the server registered for the type (ServerID -10000: any); 1: the server ServerID if it
-- is registered for the type; 2: registers ServerID with its token as the type's one server; 3:
-- stores ServerID's new token, or removes its registration when no token is sent
CREATE OR REPLACE PROCEDURE usp_AmmOperateCloudServer(IN ServerID NVARCHAR(100), IN ChgFlag INT, IN ServerToken NVARCHAR(500), IN ServerType INT)
BEGIN
    IF ChgFlag = 0 THEN
        SELECT r.ServerId FROM RegisteredServers r WHERE r.ServerType = ServerType ORDER BY r.RegisteredDate DESC LIMIT 1;
    ELSEIF ChgFlag = 1 THEN
        SELECT r.ServerId FROM RegisteredServers r WHERE r.ServerType = ServerType AND r.ServerId = ServerID;
    ELSEIF ChgFlag = 2 THEN
        DELETE r FROM RegisteredServers r WHERE r.ServerType = ServerType;
        INSERT INTO RegisteredServers (ServerId, ServerToken, ServerType) VALUES (ServerID, ServerToken, ServerType);
    ELSEIF ChgFlag = 3 AND IFNULL(ServerToken, '') = '' THEN
        DELETE r FROM RegisteredServers r WHERE r.ServerType = ServerType AND r.ServerId = ServerID;
    ELSEIF ChgFlag = 3 THEN
        UPDATE RegisteredServers r SET r.ServerToken = ServerToken WHERE r.ServerType = ServerType AND r.ServerId = ServerID;
    END IF;
END //

DELIMITER ;
