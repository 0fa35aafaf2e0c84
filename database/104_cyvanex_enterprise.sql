-- 104 CyvaNex enterprise (004 CyvaNexManager over 005 EnterpriseHelper): the manager's watch list,
-- tickets, dashboard, panic alerts, sites left open and access policy of the enterprise app, and the
-- records of the push notifications these jobs find to send. Parameter names as the C# sends them
-- (without @); Output parameters OUT; table columns always qualified (a parameter of the same name
-- would win).
--
-- The app's user is the active key user whose phone is the IMEI sent (KeyUsers.IMEI). A manager
-- manages the key users whose MgrPhone is the manager's Telephone (as 104_cyvanex_app.sql has it).
-- A user's sites are the lock groups in use (lockgroups.siteId, statusId 2 or none) of the user's
-- department (lockgroups.deptId = KeyUsers.deptId; all sites for a user of no department). A site
-- is open while the last site request that passed there (cgscoderequestlogs, ErrorIndex 1, no asset
-- type or a front gate) is an O; the key that asked it has it open. A user is away from a site
-- farther than 150 metres from it (as 104_cyvanex.sql's ufn_IsMobileClosedToSite), near it within
-- 5 km (the sites a panic alert goes to). An app user's device is the push registration id
-- (DormeniaX_AppUsers.RegisterId) of an enabled app: an iOS device token is 64 hexadecimal digits,
-- any other id is an Android one.
--
-- Answers: the first result set (or the one row of a DataTable job) holds Result, an
-- EnumRequestResult value (1 RequestSuccess, 100 IncorrectPin, 101 IncorrectIMEI: an unknown phone,
-- 113 InvalidRequest: a user the manager does not manage, 116 SiteNotExist, 125
-- NotFindAssetLockInSite, 132 CannotFindMatchedTicket, 134 WrongTicketNumber, 150
-- NoKeyIssuedForUser), and Description, its text. A job that finds someone to tell records one push
-- notification per receiver whose app has a device (DormeniaX_PushNotifications) and answers each
-- receiver with DeviceId, DeviceType, NotificationId and NotificationCode, beside the values 004's
-- PushNotificationHelper builds that code's message from (User, SiteId, LockId, AssetName,
-- Operation, DateTime, TicketId).

-- the tables of the other groups this file reads are made by the files before it (103_*.sql,
-- 104_cyvanex.sql, 104_cyvanex_app.sql, 104_cyvanex_data.sql)

-- the kinds of ticket (EnterpriseHelper.GetTicketType's inline SQL names the table and columns): a
-- list the program reads and never writes
CREATE TABLE IF NOT EXISTS DormeniaX_TicketType (
    TicketTypeid INT PRIMARY KEY,
    TicketTypeName NVARCHAR(100) NOT NULL
);
INSERT IGNORE INTO DormeniaX_TicketType (TicketTypeid, TicketTypeName) VALUES
    (1, 'Maintenance'), (2, 'Repair'), (3, 'Installation'), (4, 'Inspection');

-- A manager's watch on one of the users the manager manages at one of the manager's sites (StatusId
-- 1 watched, 0 no longer): the manager is told of the user's accesses there (iams_getMangerNotifyWatch).
-- A user watched anywhere is IsWatchable in DormeniaX_AppUsers.
CREATE TABLE IF NOT EXISTS iAMS_WatchList (
    ManagerId INT NOT NULL,
    KeyUserId INT NOT NULL,
    LockGroupId INT NOT NULL,
    StatusId INT NOT NULL DEFAULT 1,
    ModifiedTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    PRIMARY KEY (ManagerId, KeyUserId, LockGroupId)
);

-- The push notifications to send (004's PushNotificationHelper; NotificationId is the ID): their
-- NotificationCode (211 a watched user's access, 212/213/214 a ticket assigned/reopened/closed, 250
-- a panic alert, 260 a site left open), the receiver (KeyUserId), the device they go to
-- (PushNotificationTo, PushNotificationType Android or iOS), the key/value pairs the message carries
-- (Description, JSON). A sender may note what it sent and got back (PushNotificationMessageCode,
-- PushNotificationResponse, the site hand-over it was about, Status Pending, Sent or Canceled).
CREATE TABLE IF NOT EXISTS DormeniaX_PushNotifications (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    NotificationCode INT NULL,
    KeyUserId INT NULL,
    PushNotificationType NVARCHAR(20) NULL,
    PushNotificationTo NVARCHAR(500) NULL,
    Description NVARCHAR(2000) NULL,
    PushNotificationMessageCode NVARCHAR(2000) NULL,
    PushNotificationResponse NVARCHAR(2000) NULL,
    SiteHandOverId INT NOT NULL DEFAULT 0,
    Status NVARCHAR(20) NOT NULL DEFAULT 'Pending',
    CreatedTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    SentTime DATETIME NULL,
    KEY (KeyUserId)
);

DELIMITER //

-- helpers ----------------------------------------------------------------------------------------------

CREATE OR REPLACE FUNCTION ufn_iamsMessage(code INT) RETURNS NVARCHAR(200) DETERMINISTIC
BEGIN
    RETURN CASE code
        WHEN 1 THEN ''
        WHEN 100 THEN 'The PIN is not correct.'
        WHEN 101 THEN 'This phone is not registered for the key.'
        WHEN 113 THEN 'The request is not valid.'
        WHEN 116 THEN 'The site does not exist.'
        WHEN 125 THEN 'The asset was not found at the site.'
        WHEN 132 THEN 'No matching ticket was found.'
        WHEN 134 THEN 'The ticket number is not correct.'
        WHEN 150 THEN 'No key is issued to you.'
        ELSE '' END;
END //

-- the active key user of the phone, else NULL
CREATE OR REPLACE FUNCTION ufn_iamsUserByImei(imei NVARCHAR(50)) RETURNS INT READS SQL DATA
BEGIN
    RETURN (SELECT MAX(u.ID) FROM KeyUsers u WHERE u.IMEI = imei AND IFNULL(imei, '') <> '' AND u.StatusID = 2);
END //

CREATE OR REPLACE FUNCTION ufn_iamsManages(mgr INT, userId INT) RETURNS BOOLEAN READS SQL DATA
BEGIN
    RETURN EXISTS (SELECT 1 FROM KeyUsers m JOIN KeyUsers u ON u.MgrPhone = m.Telephone AND u.ID <> m.ID
                   WHERE m.ID = mgr AND u.ID = userId AND u.StatusID = 2 AND IFNULL(m.Telephone, '') <> '');
END //

-- 1 when the lock group is one of the user's sites
CREATE OR REPLACE FUNCTION ufn_iamsIsUserSite(userId INT, groupId INT) RETURNS BOOLEAN READS SQL DATA
BEGIN
    RETURN EXISTS (SELECT 1 FROM lockgroups g JOIN KeyUsers u ON u.ID = userId
                   WHERE g.id = groupId AND IFNULL(g.siteId, '') <> '' AND IFNULL(g.statusId, 2) = 2
                     AND (IFNULL(u.deptId, 0) = 0 OR g.deptId = u.deptId));
END //

-- the lock group of the user's site siteId, else NULL
CREATE OR REPLACE FUNCTION ufn_iamsUserSite(userId INT, siteId NVARCHAR(50)) RETURNS INT READS SQL DATA
BEGIN
    RETURN (SELECT MAX(g.id) FROM lockgroups g WHERE g.siteId = siteId AND ufn_iamsIsUserSite(userId, g.id));
END //

CREATE OR REPLACE FUNCTION ufn_iamsIsSiteRequest(assetTypeName NVARCHAR(100)) RETURNS BOOLEAN READS SQL DATA
BEGIN
    RETURN IFNULL(assetTypeName, '') = '' OR EXISTS (SELECT 1 FROM assettypes t WHERE t.TypeName = assetTypeName AND t.ParentId = 0);
END //

-- the key that has the site (lock group) open, else NULL
CREATE OR REPLACE FUNCTION ufn_iamsSiteOpenedBy(groupId INT) RETURNS INT READS SQL DATA
BEGIN
    DECLARE lastLog INT DEFAULT (SELECT MAX(l.LogId) FROM cgscoderequestlogs l
                                 WHERE l.LockGroupId = groupId AND l.ErrorIndex = 1 AND l.OperationType IN ('O', 'C')
                                   AND ufn_iamsIsSiteRequest(l.AssetTypeName));
    RETURN (SELECT l.KeyId FROM cgscoderequestlogs l WHERE l.LogId = lastLog AND l.OperationType = 'O');
END //

-- the user holding the key that has the site open, else NULL
CREATE OR REPLACE FUNCTION ufn_iamsSiteOpenUser(groupId INT) RETURNS INT READS SQL DATA
BEGIN
    RETURN (SELECT kk.KeyUserId FROM Keyuser_Keys kk WHERE kk.KeyId = ufn_iamsSiteOpenedBy(groupId));
END //

-- the user's last request that passed at the lock group (any lock group when groupId is NULL)
CREATE OR REPLACE FUNCTION ufn_iamsLastAccess(userId INT, groupId INT) RETURNS INT READS SQL DATA
BEGIN
    RETURN (SELECT MAX(l.LogId) FROM cgscoderequestlogs l JOIN Keyuser_Keys kk ON kk.KeyId = l.KeyId
            WHERE kk.KeyUserId = userId AND l.ErrorIndex = 1 AND (groupId IS NULL OR l.LockGroupId = groupId));
END //

-- metres between two positions (NULL when one is unknown)
CREATE OR REPLACE FUNCTION ufn_iamsDistance(lat1 DOUBLE, lng1 DOUBLE, lat2 DOUBLE, lng2 DOUBLE) RETURNS DOUBLE DETERMINISTIC
BEGIN
    RETURN 6371000 * 2 * ASIN(SQRT(POW(SIN(RADIANS(lat2 - lat1) / 2), 2) +
        COS(RADIANS(lat1)) * COS(RADIANS(lat2)) * POW(SIN(RADIANS(lng2 - lng1) / 2), 2)));
END //

CREATE OR REPLACE FUNCTION ufn_iamsSiteDistance(groupId INT, lat DOUBLE, lng DOUBLE) RETURNS DOUBLE READS SQL DATA
BEGIN
    RETURN (SELECT ufn_iamsDistance(CAST(NULLIF(g.latitude, '') AS DOUBLE), CAST(NULLIF(g.longitude, '') AS DOUBLE), lat, lng)
            FROM lockgroups g WHERE g.id = groupId);
END //

CREATE OR REPLACE FUNCTION ufn_iamsDeviceType(registerId NVARCHAR(500)) RETURNS NVARCHAR(10) DETERMINISTIC
BEGIN
    RETURN IF(registerId REGEXP '^[0-9A-Fa-f]{64}$', 'iOS', 'Android');
END //

-- the Operation a watched access is told with (211): 0 opened, 1 closed, 2 checked in, 3 out
CREATE OR REPLACE FUNCTION ufn_iamsOperation(operationType VARCHAR(10)) RETURNS VARCHAR(1) DETERMINISTIC
BEGIN
    RETURN CASE operationType WHEN 'O' THEN '0' WHEN 'C' THEN '1' WHEN 'CI' THEN '2' ELSE '3' END;
END //

CREATE OR REPLACE FUNCTION ufn_iamsTicketStatus(statusId INT) RETURNS NVARCHAR(20) DETERMINISTIC
BEGIN
    RETURN ELT(statusId - 5, 'Created', 'Accepted', 'Declined', 'Canceled', 'Incompleted', 'Completed', 'Sent');
END //

CREATE OR REPLACE FUNCTION ufn_iamsFullName(userId INT) RETURNS NVARCHAR(101) READS SQL DATA
BEGIN
    RETURN (SELECT CONCAT_WS(' ', u.fnameLang1, u.lnameLang1) FROM KeyUsers u WHERE u.ID = userId);
END //

-- the tickets of the phone's user and of the users the user manages
CREATE OR REPLACE FUNCTION ufn_iamsSeesTicket(userId INT, ticketUser INT, createdBy INT) RETURNS BOOLEAN READS SQL DATA
BEGIN
    RETURN ticketUser = userId OR createdBy = userId OR ufn_iamsManages(userId, ticketUser);
END //

-- the receivers of one notification, filled by the job that calls usp_iamsNotify
CREATE OR REPLACE PROCEDURE usp_iamsNewReceivers()
BEGIN
    DROP TEMPORARY TABLE IF EXISTS tmp_iamsReceivers;
    CREATE TEMPORARY TABLE tmp_iamsReceivers (KeyUserId INT PRIMARY KEY, NotificationId INT NULL, Distance DOUBLE NULL);
END //

-- records the notification (its code and the pairs it carries) for each receiver whose app has a
-- device, and gives the receiver its NotificationId
CREATE OR REPLACE PROCEDURE usp_iamsNotify(IN code INT, IN pairs NVARCHAR(2000))
BEGIN
    DECLARE added, first INT;
    INSERT INTO DormeniaX_PushNotifications (NotificationCode, KeyUserId, PushNotificationType, PushNotificationTo, Description)
    SELECT code, r.KeyUserId, ufn_iamsDeviceType(a.RegisterId), a.RegisterId, pairs
    FROM tmp_iamsReceivers r JOIN DormeniaX_AppUsers a ON a.KeyUserId = r.KeyUserId
    WHERE IFNULL(a.RegisterId, '') <> '' AND a.IsAppUserEnabled = 1
    ORDER BY r.KeyUserId;
    SET added = ROW_COUNT(), first = LAST_INSERT_ID();
    IF added > 0 THEN
        UPDATE tmp_iamsReceivers r JOIN DormeniaX_PushNotifications n ON n.KeyUserId = r.KeyUserId
        SET r.NotificationId = n.ID
        WHERE n.ID BETWEEN first AND first + added - 1;
    END IF;
END //

-- the receivers with their devices: those with no device are left out
CREATE OR REPLACE PROCEDURE usp_iamsReceivers(IN code INT)
BEGIN
    SELECT r.KeyUserId AS UserId, ufn_iamsFullName(r.KeyUserId) AS FullName, a.RegisterId AS DeviceId,
           ufn_iamsDeviceType(a.RegisterId) AS DeviceType, r.NotificationId, code AS NotificationCode, r.Distance
    FROM tmp_iamsReceivers r JOIN DormeniaX_AppUsers a ON a.KeyUserId = r.KeyUserId
    WHERE r.NotificationId IS NOT NULL
    ORDER BY r.KeyUserId;
END //

-- watch list ---------------------------------------------------------------------------------------------

-- UpdateWatchList: the manager (the phone) watches (StatusId 1) or no longer watches (any other) one
-- of the users the manager manages at one of the manager's sites.
CREATE OR REPLACE PROCEDURE iams_updatewatchlist(IN IMEI NVARCHAR(50), IN SiteId NVARCHAR(50), IN UserId INT, IN StatusId INT)
BEGIN
    DECLARE mgr INT DEFAULT ufn_iamsUserByImei(IMEI);
    DECLARE grp INT DEFAULT ufn_iamsUserSite(mgr, SiteId);
    DECLARE rc INT DEFAULT CASE WHEN mgr IS NULL THEN 101 WHEN NOT ufn_iamsManages(mgr, UserId) THEN 113
                                WHEN grp IS NULL THEN 116 ELSE 1 END;
    IF rc = 1 THEN
        UPDATE iAMS_WatchList w SET w.StatusId = IF(StatusId = 1, 1, 0), w.ModifiedTime = NOW()
        WHERE w.ManagerId = mgr AND w.KeyUserId = UserId AND w.LockGroupId = grp;
        INSERT IGNORE INTO iAMS_WatchList (ManagerId, KeyUserId, LockGroupId, StatusId) VALUES (mgr, UserId, grp, IF(StatusId = 1, 1, 0));
        UPDATE DormeniaX_AppUsers a
        SET a.IsWatchable = EXISTS (SELECT 1 FROM iAMS_WatchList w WHERE w.KeyUserId = UserId AND w.StatusId = 1)
        WHERE a.KeyUserId = UserId;
    END IF;
    SELECT rc AS Result, ufn_iamsMessage(rc) AS Description, UserId AS UserId, SiteId AS SiteId,
           IF(rc = 1, IF(StatusId = 1, 1, 0), NULL) AS StatusId;
END //

-- GetWatchList: the users the manager watches, by site, with whether the user has the site open now
-- and the user's last access there
CREATE OR REPLACE PROCEDURE iams_getWatchListStatus(IN IMEI NVARCHAR(50))
BEGIN
    DECLARE mgr INT DEFAULT ufn_iamsUserByImei(IMEI);
    SELECT IF(mgr IS NULL, 101, 1) AS Result, ufn_iamsMessage(IF(mgr IS NULL, 101, 1)) AS Description;
    IF mgr IS NOT NULL THEN
        SELECT w.KeyUserId AS UserId, ufn_iamsFullName(w.KeyUserId) AS FullName, g.siteId AS SiteId, g.name AS SiteName,
               IF(ufn_iamsSiteOpenUser(g.id) <=> w.KeyUserId, 'Open', 'Closed') AS SiteStatus,
               l.EventTime AS LastAccessTime, l.OperationType AS LastOperation, l.AssetTypeName AS LastAssetName
        FROM iAMS_WatchList w JOIN lockgroups g ON g.id = w.LockGroupId
        LEFT JOIN cgscoderequestlogs l ON l.LogId = ufn_iamsLastAccess(w.KeyUserId, w.LockGroupId)
        WHERE w.ManagerId = mgr AND w.StatusId = 1
        ORDER BY FullName, g.siteId;
    END IF;
END //

-- GetWacthListMgrNotify: the user of the phone has accessed the lock LockId at the site: the
-- managers watching the user there, with the access (211); mgrNotified 1 records their
-- notifications (NotificationId), 0 only lists them.
CREATE OR REPLACE PROCEDURE iams_getMangerNotifyWatch(IN siteId NVARCHAR(50), IN mgrNotified INT, IN imei NVARCHAR(50), IN LockId NVARCHAR(100))
BEGIN
    DECLARE userId INT DEFAULT ufn_iamsUserByImei(imei);
    DECLARE grp INT DEFAULT (SELECT MAX(g.id) FROM lockgroups g WHERE g.siteId = siteId);
    DECLARE lastLog INT DEFAULT ufn_iamsLastAccess(userId, grp);
    DECLARE assetName NVARCHAR(100) DEFAULT IFNULL(
        (SELECT MAX(t.TypeName) FROM locks l JOIN assettypes t ON t.ID = l.assetTypeId
         WHERE l.lockGroupId = grp AND (l.name = LockId OR l.lockNumber = LockId)),
        (SELECT l.AssetTypeName FROM cgscoderequestlogs l WHERE l.LogId = lastLog));
    DECLARE operation VARCHAR(1) DEFAULT (SELECT ufn_iamsOperation(l.OperationType) FROM cgscoderequestlogs l WHERE l.LogId = lastLog);
    DECLARE accessTime VARCHAR(19) DEFAULT (SELECT DATE_FORMAT(l.EventTime, '%Y-%m-%d %H:%i:%s') FROM cgscoderequestlogs l WHERE l.LogId = lastLog);
    CALL usp_iamsNewReceivers();
    INSERT INTO tmp_iamsReceivers (KeyUserId)
    SELECT w.ManagerId FROM iAMS_WatchList w WHERE w.KeyUserId = userId AND w.LockGroupId = grp AND w.StatusId = 1;
    IF mgrNotified = 1 THEN
        CALL usp_iamsNotify(211, JSON_OBJECT('User', ufn_iamsFullName(userId), 'SiteId', siteId, 'LockId', LockId,
            'AssetName', assetName, 'Operation', operation, 'DateTime', accessTime));
    END IF;
    SELECT r.KeyUserId AS ManagerId, ufn_iamsFullName(r.KeyUserId) AS FullName, a.RegisterId AS DeviceId,
           IF(a.RegisterId IS NULL, NULL, ufn_iamsDeviceType(a.RegisterId)) AS DeviceType, IFNULL(r.NotificationId, 0) AS NotificationId,
           211 AS NotificationCode, ufn_iamsFullName(userId) AS User, userId AS UserId, siteId AS SiteId, LockId AS LockId,
           assetName AS AssetName, operation AS Operation, accessTime AS DateTime
    FROM tmp_iamsReceivers r LEFT JOIN DormeniaX_AppUsers a ON a.KeyUserId = r.KeyUserId
    ORDER BY r.KeyUserId;
END //

-- sites and activity --------------------------------------------------------------------------------------

-- GetAllSiteList: the phone's user's sites, with whether each is open now (none for an unknown phone)
CREATE OR REPLACE PROCEDURE iams_getSiteList(IN imei NVARCHAR(50))
BEGIN
    DECLARE userId INT DEFAULT ufn_iamsUserByImei(imei);
    SELECT g.id AS SiteRefId, g.siteId AS SiteId, g.name AS SiteName, g.latitude AS Latitude, g.longitude AS Longitude,
           IF(ufn_iamsSiteOpenedBy(g.id) IS NULL, 0, 1) AS IsOpen
    FROM lockgroups g WHERE userId IS NOT NULL AND ufn_iamsIsUserSite(userId, g.id)
    ORDER BY g.siteId;
END //

-- GetFieldActivity: who is in the field now: the phone's user's sites that are open, by whom and
-- since when
CREATE OR REPLACE PROCEDURE iams_getFieldActivity(IN IMEI NVARCHAR(50))
BEGIN
    DECLARE userId INT DEFAULT ufn_iamsUserByImei(IMEI);
    SELECT IF(userId IS NULL, 101, 1) AS Result, ufn_iamsMessage(IF(userId IS NULL, 101, 1)) AS Description;
    IF userId IS NOT NULL THEN
        SELECT g.siteId AS SiteId, g.name AS SiteName, kk.KeyUserId AS UserId, ufn_iamsFullName(kk.KeyUserId) AS FullName,
               l.EventTime AS OpenedTime, TIMESTAMPDIFF(MINUTE, l.EventTime, NOW()) AS MinutesOpen
        FROM lockgroups g
        JOIN cgscoderequestlogs l ON l.LogId = (SELECT MAX(o.LogId) FROM cgscoderequestlogs o
                                                WHERE o.LockGroupId = g.id AND o.ErrorIndex = 1 AND o.OperationType = 'O'
                                                  AND o.KeyId = ufn_iamsSiteOpenedBy(g.id) AND ufn_iamsIsSiteRequest(o.AssetTypeName))
        LEFT JOIN Keyuser_Keys kk ON kk.KeyId = l.KeyId
        WHERE ufn_iamsIsUserSite(userId, g.id)
        ORDER BY l.EventTime;
    END IF;
END //

-- GetAccessActivity: today's requests that passed at the phone's user's sites, the latest first
CREATE OR REPLACE PROCEDURE iams_GetAccessActivity(IN IMEI NVARCHAR(50))
BEGIN
    DECLARE userId INT DEFAULT ufn_iamsUserByImei(IMEI);
    SELECT IF(userId IS NULL, 101, 1) AS Result, ufn_iamsMessage(IF(userId IS NULL, 101, 1)) AS Description;
    IF userId IS NOT NULL THEN
        SELECT l.LogId, kk.KeyUserId AS UserId, ufn_iamsFullName(kk.KeyUserId) AS FullName, g.siteId AS SiteId,
               g.name AS SiteName, l.AssetTypeName AS AssetName, l.OperationType AS Operation, l.EventTime
        FROM cgscoderequestlogs l JOIN lockgroups g ON g.id = l.LockGroupId LEFT JOIN Keyuser_Keys kk ON kk.KeyId = l.KeyId
        WHERE l.ErrorIndex = 1 AND l.EventTime >= CURDATE() AND ufn_iamsIsUserSite(userId, g.id)
        ORDER BY l.LogId DESC;
    END IF;
END //

-- GetUserListDash: the users the manager manages, with their app, watch and where they were last
CREATE OR REPLACE PROCEDURE iams_GetUserAccessActivity(IN IMEI NVARCHAR(50))
BEGIN
    DECLARE mgr INT DEFAULT ufn_iamsUserByImei(IMEI);
    SELECT IF(mgr IS NULL, 101, 1) AS Result, ufn_iamsMessage(IF(mgr IS NULL, 101, 1)) AS Description;
    IF mgr IS NOT NULL THEN
        SELECT u.ID AS UserId, ufn_iamsFullName(u.ID) AS FullName, u.IMEI, IFNULL(a.IsAppUserEnabled, 0) AS IsAppUserEnabled,
               IFNULL(a.IsWatchable, 0) AS IsWatchable,
               (SELECT COUNT(*) FROM lockgroups g WHERE ufn_iamsSiteOpenUser(g.id) = u.ID) AS SitesOpen,
               l.EventTime AS LastAccessTime, g.siteId AS LastSiteId, l.OperationType AS LastOperation
        FROM KeyUsers u LEFT JOIN DormeniaX_AppUsers a ON a.KeyUserId = u.ID
        LEFT JOIN cgscoderequestlogs l ON l.LogId = ufn_iamsLastAccess(u.ID, NULL)
        LEFT JOIN lockgroups g ON g.id = l.LockGroupId
        WHERE ufn_iamsManages(mgr, u.ID)
        ORDER BY u.ID;
    END IF;
END //

-- GetDashboard: the manager's figures: users, their apps and watches, sites and those open, tickets
-- open and done, today's accesses, panic alerts and sites left open
CREATE OR REPLACE PROCEDURE iams_GetDashboard(IN IMEI NVARCHAR(50))
BEGIN
    DECLARE mgr INT DEFAULT ufn_iamsUserByImei(IMEI);
    SELECT IF(mgr IS NULL, 101, 1) AS Result, ufn_iamsMessage(IF(mgr IS NULL, 101, 1)) AS Description;
    IF mgr IS NOT NULL THEN
        SELECT (SELECT COUNT(*) FROM KeyUsers u WHERE ufn_iamsManages(mgr, u.ID)) AS Users,
               (SELECT COUNT(*) FROM DormeniaX_AppUsers a WHERE a.IsAppUserEnabled = 1 AND ufn_iamsManages(mgr, a.KeyUserId)) AS AppUsers,
               (SELECT COUNT(DISTINCT w.KeyUserId) FROM iAMS_WatchList w WHERE w.ManagerId = mgr AND w.StatusId = 1) AS WatchedUsers,
               (SELECT COUNT(*) FROM lockgroups g WHERE ufn_iamsIsUserSite(mgr, g.id)) AS Sites,
               (SELECT COUNT(*) FROM lockgroups g WHERE ufn_iamsIsUserSite(mgr, g.id) AND ufn_iamsSiteOpenedBy(g.id) IS NOT NULL) AS SitesOpen,
               (SELECT COUNT(*) FROM DormeniaX_Tickets k WHERE k.StatusId IN (6, 7, 10, 12) AND ufn_iamsSeesTicket(mgr, k.KeyUserId, k.CreatedBy)) AS TicketsOpen,
               (SELECT COUNT(*) FROM DormeniaX_Tickets k WHERE k.StatusId = 11 AND ufn_iamsSeesTicket(mgr, k.KeyUserId, k.CreatedBy)) AS TicketsCompleted,
               (SELECT COUNT(*) FROM cgscoderequestlogs l JOIN Keyuser_Keys kk ON kk.KeyId = l.KeyId
                WHERE l.ErrorIndex = 1 AND l.EventTime >= CURDATE() AND ufn_iamsManages(mgr, kk.KeyUserId)) AS AccessesToday,
               (SELECT COUNT(*) FROM DormeniaX_PushNotifications n WHERE n.KeyUserId = mgr AND n.NotificationCode = 250 AND n.CreatedTime >= CURDATE()) AS PanicAlertsToday,
               (SELECT COUNT(*) FROM DormeniaX_PushNotifications n WHERE n.KeyUserId = mgr AND n.NotificationCode = 260 AND n.CreatedTime >= CURDATE()) AS SitesLeftOpenToday;
    END IF;
END //

-- GetUserIdsDetails: what the app shows of the ids it names: the user, the site, the ticket, the
-- lock at the site (its id or number) and the way point of the site's client; the unknown ones NULL
CREATE OR REPLACE PROCEDURE iams_GetUserIdsDetails(IN imei NVARCHAR(50), IN SiteId NVARCHAR(50), IN UserId BIGINT,
    IN TicketId NVARCHAR(50), IN LockId NVARCHAR(100), IN waypoint NVARCHAR(100))
BEGIN
    DECLARE caller INT DEFAULT ufn_iamsUserByImei(imei);
    SELECT IF(caller IS NULL, 101, 1) AS Result, ufn_iamsMessage(IF(caller IS NULL, 101, 1)) AS Description;
    IF caller IS NOT NULL THEN
        SELECT u.ID AS UserId, ufn_iamsFullName(u.ID) AS FullName, CONCAT(IFNULL(u.AreaCode, ''), IFNULL(u.Telephone, '')) AS Telephone,
               g.id AS SiteRefId, g.siteId AS SiteId, g.name AS SiteName, g.latitude AS Latitude, g.longitude AS Longitude,
               t.ID AS TicketId, t.TicketNumber, t.Title AS TicketTitle, ufn_iamsTicketStatus(t.StatusId) AS TicketStatus,
               l.id AS LockId, l.name AS LockName, l.lockNumber AS LockNumber, ty.TypeName AS AssetName,
               w.WaypointName AS Waypoint, w.latitude AS WaypointLatitude, w.longitude AS WaypointLongitude
        FROM (SELECT 1) one
        LEFT JOIN KeyUsers u ON u.ID = UserId
        LEFT JOIN lockgroups g ON g.id = (SELECT MAX(s.id) FROM lockgroups s WHERE s.siteId = SiteId)
        LEFT JOIN DormeniaX_Tickets t ON t.ID = (SELECT MAX(k.ID) FROM DormeniaX_Tickets k WHERE k.TicketNumber = TicketId OR CAST(k.ID AS CHAR) = TicketId)
        LEFT JOIN locks l ON l.id = (SELECT MAX(k.id) FROM locks k WHERE k.lockGroupId = g.id AND (CAST(k.id AS CHAR) = LockId OR k.lockNumber = LockId OR k.name = LockId))
        LEFT JOIN assettypes ty ON ty.ID = l.assetTypeId
        LEFT JOIN iAMS_Waypoints w ON w.ID = (SELECT MAX(p.ID) FROM iAMS_Waypoints p WHERE p.WaypointName = waypoint AND p.ClientId = IFNULL(g.clientId, 0));
    END IF;
END //

-- GetDateTimeformat: the client's date and time formats (settings DateFormat, TimeFormat; the
-- system's own, client 0, when the client has none; else dd/MM/yyyy and HH:mm)
CREATE OR REPLACE PROCEDURE iams_GetDateTimeformat(IN ClientId INT)
BEGIN
    DECLARE dateFormat NVARCHAR(50) DEFAULT IFNULL((SELECT s.value FROM settings s WHERE s.name = 'DateFormat' AND s.clientId = ClientId),
        IFNULL((SELECT s.value FROM settings s WHERE s.name = 'DateFormat' AND s.clientId = 0), 'dd/MM/yyyy'));
    DECLARE timeFormat NVARCHAR(50) DEFAULT IFNULL((SELECT s.value FROM settings s WHERE s.name = 'TimeFormat' AND s.clientId = ClientId),
        IFNULL((SELECT s.value FROM settings s WHERE s.name = 'TimeFormat' AND s.clientId = 0), 'HH:mm'));
    SELECT ClientId AS ClientId, dateFormat AS DateFormat, timeFormat AS TimeFormat, CONCAT(dateFormat, ' ', timeFormat) AS DateTimeFormat;
END //

-- PushNotifyDetailByKeyId: whom to tell about a user key (an unblock code, 224): the key and its
-- holder's device, then the holder's managers' devices
CREATE OR REPLACE PROCEDURE iams_PushNotifyDetailByKeyId(IN UserKeyId INT)
BEGIN
    DECLARE holder INT DEFAULT (SELECT kk.KeyUserId FROM Keyuser_Keys kk WHERE kk.KeyId = UserKeyId);
    SELECT k.id AS KeyId, k.serialNumber AS KeyNo, holder AS UserId, ufn_iamsFullName(holder) AS User,
           a.RegisterId AS DeviceId, IF(a.RegisterId IS NULL, NULL, ufn_iamsDeviceType(a.RegisterId)) AS DeviceType
    FROM `keys` k LEFT JOIN DormeniaX_AppUsers a ON a.KeyUserId = holder AND a.IsAppUserEnabled = 1 AND IFNULL(a.RegisterId, '') <> ''
    WHERE k.id = UserKeyId AND holder IS NOT NULL;
    SELECT m.ID AS UserId, ufn_iamsFullName(m.ID) AS FullName, a.RegisterId AS DeviceId, ufn_iamsDeviceType(a.RegisterId) AS DeviceType
    FROM KeyUsers m JOIN DormeniaX_AppUsers a ON a.KeyUserId = m.ID
    WHERE ufn_iamsManages(m.ID, holder) AND a.IsAppUserEnabled = 1 AND IFNULL(a.RegisterId, '') <> ''
    ORDER BY m.ID;
END //

-- panic and sites left open ---------------------------------------------------------------------------

-- NotifyPanicAccess: the phone's user (with the PIN of the user's key) raises a panic alert at the
-- user's site siteId (or, with none, the nearest), at the position given: the user's sites within
-- 5 km, then the users told (250): the user's managers and the users who have one of those sites
-- open.
CREATE OR REPLACE PROCEDURE iams_getSitesNearby(IN IMEI NVARCHAR(50), IN PIN NVARCHAR(100), IN latitude NVARCHAR(30),
    IN longi NVARCHAR(30), IN siteId NVARCHAR(50))
BEGIN
    DECLARE lat DOUBLE DEFAULT CAST(NULLIF(latitude, '') AS DOUBLE);
    DECLARE lng DOUBLE DEFAULT CAST(NULLIF(longi, '') AS DOUBLE);
    DECLARE userId INT DEFAULT ufn_iamsUserByImei(IMEI);
    DECLARE grp INT DEFAULT IF(IFNULL(siteId, '') = '',
        (SELECT g.id FROM lockgroups g WHERE ufn_iamsIsUserSite(userId, g.id)
         ORDER BY ufn_iamsSiteDistance(g.id, lat, lng) IS NULL, ufn_iamsSiteDistance(g.id, lat, lng) LIMIT 1),
        ufn_iamsUserSite(userId, siteId));
    DECLARE rc INT DEFAULT CASE WHEN userId IS NULL THEN 101
        WHEN NOT EXISTS (SELECT 1 FROM Keyuser_Keys kk JOIN `keys` k ON k.id = kk.KeyId WHERE kk.KeyUserId = userId AND k.PIN = PIN) THEN 100
        WHEN grp IS NULL THEN 116 ELSE 1 END;
    DECLARE site NVARCHAR(50) DEFAULT (SELECT g.siteId FROM lockgroups g WHERE g.id = grp);
    SELECT rc AS Result, ufn_iamsMessage(rc) AS Description, 250 AS NotificationCode, ufn_iamsFullName(userId) AS User,
           IF(rc = 1, site, siteId) AS SiteId;
    IF rc = 1 THEN
        DROP TEMPORARY TABLE IF EXISTS tmp_iamsNearby;
        CREATE TEMPORARY TABLE tmp_iamsNearby (LockGroupId INT PRIMARY KEY, Distance DOUBLE)
            SELECT g.id AS LockGroupId, ufn_iamsSiteDistance(g.id, lat, lng) AS Distance
            FROM lockgroups g WHERE ufn_iamsIsUserSite(userId, g.id) AND (g.id = grp OR ufn_iamsSiteDistance(g.id, lat, lng) <= 5000);
        SELECT g.siteId AS SiteId, g.name AS SiteName, ROUND(n.Distance) AS Distance
        FROM tmp_iamsNearby n JOIN lockgroups g ON g.id = n.LockGroupId ORDER BY n.Distance;
        CALL usp_iamsNewReceivers();
        INSERT IGNORE INTO tmp_iamsReceivers (KeyUserId)
        SELECT m.ID FROM KeyUsers m WHERE ufn_iamsManages(m.ID, userId);
        INSERT IGNORE INTO tmp_iamsReceivers (KeyUserId, Distance)
        SELECT ufn_iamsSiteOpenUser(n.LockGroupId), ROUND(n.Distance) FROM tmp_iamsNearby n
        WHERE ufn_iamsSiteOpenUser(n.LockGroupId) IS NOT NULL AND ufn_iamsSiteOpenUser(n.LockGroupId) <> userId
        ORDER BY n.Distance;
        CALL usp_iamsNotify(250, JSON_OBJECT('User', ufn_iamsFullName(userId), 'SiteId', site));
        CALL usp_iamsReceivers(250);
        DROP TEMPORARY TABLE tmp_iamsNearby;
    END IF;
END //

-- SiteLeftOpen: the phone's user, at the position given, has left the site open: the user has it open
-- and is away from it. Then the user's managers are told (260).
CREATE OR REPLACE PROCEDURE iams_checkSiteLeftOpen(IN imei NVARCHAR(50), IN SiteId NVARCHAR(50), IN Latitude NVARCHAR(30),
    IN Longitude NVARCHAR(30))
BEGIN
    DECLARE userId INT DEFAULT ufn_iamsUserByImei(imei);
    DECLARE grp INT DEFAULT (SELECT MAX(g.id) FROM lockgroups g WHERE g.siteId = SiteId AND IFNULL(g.statusId, 2) = 2);
    DECLARE distance DOUBLE DEFAULT ufn_iamsSiteDistance(grp, CAST(NULLIF(Latitude, '') AS DOUBLE), CAST(NULLIF(Longitude, '') AS DOUBLE));
    DECLARE rc INT DEFAULT CASE WHEN userId IS NULL THEN 101 WHEN grp IS NULL THEN 116 ELSE 1 END;
    DECLARE leftOpen INT DEFAULT IF(rc = 1 AND ufn_iamsSiteOpenUser(grp) <=> userId AND distance > 150, 1, 0);
    SELECT rc AS Result, ufn_iamsMessage(rc) AS Description, leftOpen AS IsLeftOpen, 260 AS NotificationCode,
           ufn_iamsFullName(userId) AS User, SiteId AS SiteId, ROUND(distance) AS Distance;
    CALL usp_iamsNewReceivers();
    IF leftOpen = 1 THEN
        INSERT IGNORE INTO tmp_iamsReceivers (KeyUserId) SELECT m.ID FROM KeyUsers m WHERE ufn_iamsManages(m.ID, userId);
        CALL usp_iamsNotify(260, JSON_OBJECT('User', ufn_iamsFullName(userId), 'SiteId', SiteId));
    END IF;
    CALL usp_iamsReceivers(260);
END //

-- tickets ---------------------------------------------------------------------------------------------------

-- GetTicketType: the inline SQL reads DormeniaX_TicketType (above).

-- GetMaintenanceList: the tickets of the type (its id or name) at the phone's user's sites that no
-- one has been given yet (MaintenanceId: the ticket to give, AssignTicket)
CREATE OR REPLACE PROCEDURE iams_getMaintenanceList(IN IMEI NVARCHAR(50), IN ticketType NVARCHAR(100))
BEGIN
    DECLARE userId INT DEFAULT ufn_iamsUserByImei(IMEI);
    SELECT IF(userId IS NULL, 101, 1) AS Result, ufn_iamsMessage(IF(userId IS NULL, 101, 1)) AS Description;
    IF userId IS NOT NULL THEN
        SELECT t.ID AS MaintenanceId, t.TicketNumber, y.TicketTypeName, t.Title, t.MissionDescr, g.siteId AS SiteId,
               g.name AS SiteName, t.CreatedTime
        FROM DormeniaX_Tickets t JOIN DormeniaX_TicketType y ON y.TicketTypeid = t.TicketTypeId JOIN lockgroups g ON g.id = t.LockGroupId
        WHERE t.KeyUserId IS NULL AND (CAST(y.TicketTypeid AS CHAR) = ticketType OR y.TicketTypeName = ticketType)
          AND ufn_iamsIsUserSite(userId, g.id)
        ORDER BY t.ID;
    END IF;
END //

-- AssignTicket: the manager gives the tickets MaintenanceIds (comma-separated, of the maintenance
-- list of TicketType) to one of the users the manager manages, from StartDate to EndDate: each is
-- Created again, to be sent to the user's phone, and the user is told (212). One row a ticket.
CREATE OR REPLACE PROCEDURE iams_AssignTicket(IN TicketType NVARCHAR(100), IN IMEI NVARCHAR(50), IN MaintenanceIds NVARCHAR(4000),
    IN StartDate DATETIME, IN EndDate DATETIME, IN UserId INT)
BEGIN
    DECLARE mgr INT DEFAULT ufn_iamsUserByImei(IMEI);
    DECLARE rc INT DEFAULT CASE WHEN mgr IS NULL THEN 101 WHEN NOT ufn_iamsManages(mgr, UserId) OR EndDate < StartDate THEN 113 ELSE 1 END;
    DROP TEMPORARY TABLE IF EXISTS tmp_iamsTickets;
    CREATE TEMPORARY TABLE tmp_iamsTickets (TicketId INT PRIMARY KEY)
        SELECT t.ID AS TicketId FROM DormeniaX_Tickets t JOIN DormeniaX_TicketType y ON y.TicketTypeid = t.TicketTypeId
        WHERE rc = 1 AND FIND_IN_SET(t.ID, REPLACE(MaintenanceIds, ' ', '')) > 0 AND t.KeyUserId IS NULL
          AND (CAST(y.TicketTypeid AS CHAR) = TicketType OR y.TicketTypeName = TicketType) AND ufn_iamsIsUserSite(mgr, t.LockGroupId);
    IF rc = 1 AND NOT EXISTS (SELECT 1 FROM tmp_iamsTickets) THEN
        SET rc = 132;
    END IF;
    CALL usp_iamsNewReceivers();
    IF rc = 1 THEN
        UPDATE DormeniaX_Tickets t JOIN tmp_iamsTickets s ON s.TicketId = t.ID
        SET t.KeyUserId = UserId, t.StartTime = StartDate, t.EndTime = EndDate, t.StatusId = 6, t.CreatedBy = mgr, t.ModifiedTime = NOW();
        INSERT INTO tmp_iamsReceivers (KeyUserId) VALUES (UserId);
        CALL usp_iamsNotify(212, JSON_OBJECT('TicketId', (SELECT GROUP_CONCAT(t.TicketNumber ORDER BY t.ID) FROM DormeniaX_Tickets t
            JOIN tmp_iamsTickets s ON s.TicketId = t.ID), 'DateTime', DATE_FORMAT(StartDate, '%Y-%m-%d %H:%i:%s')));
    END IF;
    SELECT rc AS Result, ufn_iamsMessage(rc) AS Description, t.ID AS TicketId, t.TicketNumber, g.siteId AS SiteId,
           t.KeyUserId AS UserId, ufn_iamsTicketStatus(t.StatusId) AS Status, a.RegisterId AS DeviceId,
           IF(a.RegisterId IS NULL, NULL, ufn_iamsDeviceType(a.RegisterId)) AS DeviceType, r.NotificationId,
           212 AS NotificationCode, DATE_FORMAT(t.StartTime, '%Y-%m-%d %H:%i:%s') AS DateTime
    FROM (SELECT 1) one LEFT JOIN DormeniaX_Tickets t ON rc = 1 AND t.ID IN (SELECT s.TicketId FROM tmp_iamsTickets s)
    LEFT JOIN lockgroups g ON g.id = t.LockGroupId
    LEFT JOIN tmp_iamsReceivers r ON r.KeyUserId = t.KeyUserId
    LEFT JOIN DormeniaX_AppUsers a ON a.KeyUserId = r.KeyUserId AND r.NotificationId IS NOT NULL
    ORDER BY t.ID;
    DROP TEMPORARY TABLE tmp_iamsTickets;
END //

-- the checks of closing and reopening ticketId (its ID or number) by the phone's user, who must be
-- the ticket's user or that user's manager (a reopened ticket given to userAssigned, when not 0, must
-- go to one of the caller's users); the ticket's user and managers, but the caller, are told
CREATE OR REPLACE PROCEDURE usp_iamsTicketChange(IN imei NVARCHAR(50), IN ticketId NVARCHAR(50), IN userAssigned INT,
    IN newStatus INT, IN code INT)
BEGIN
    DECLARE caller INT DEFAULT ufn_iamsUserByImei(imei);
    DECLARE ticket INT DEFAULT (SELECT MAX(t.ID) FROM DormeniaX_Tickets t WHERE t.TicketNumber = ticketId OR CAST(t.ID AS CHAR) = ticketId);
    DECLARE holder INT DEFAULT (SELECT t.KeyUserId FROM DormeniaX_Tickets t WHERE t.ID = ticket);
    DECLARE rc INT DEFAULT CASE WHEN caller IS NULL THEN 101 WHEN ticket IS NULL THEN 134
        WHEN NOT (holder <=> caller OR ufn_iamsManages(caller, holder)) THEN 113
        WHEN IFNULL(userAssigned, 0) <> 0 AND NOT ufn_iamsManages(caller, userAssigned) THEN 113 ELSE 1 END;
    CALL usp_iamsNewReceivers();
    IF rc = 1 THEN
        UPDATE DormeniaX_Tickets t SET t.StatusId = newStatus, t.ModifiedTime = NOW(),
            t.KeyUserId = IF(IFNULL(userAssigned, 0) <> 0, userAssigned, t.KeyUserId)
        WHERE t.ID = ticket;
        SET holder = (SELECT t.KeyUserId FROM DormeniaX_Tickets t WHERE t.ID = ticket);
        INSERT IGNORE INTO tmp_iamsReceivers (KeyUserId) SELECT holder FROM DUAL WHERE holder IS NOT NULL AND holder <> caller;
        INSERT IGNORE INTO tmp_iamsReceivers (KeyUserId) SELECT m.ID FROM KeyUsers m WHERE ufn_iamsManages(m.ID, holder) AND m.ID <> caller;
        CALL usp_iamsNotify(code, JSON_OBJECT('TicketId', (SELECT t.TicketNumber FROM DormeniaX_Tickets t WHERE t.ID = ticket),
            'DateTime', DATE_FORMAT(NOW(), '%Y-%m-%d %H:%i:%s')));
    END IF;
    SELECT rc AS Result, ufn_iamsMessage(rc) AS Description, IF(rc = 1, ticket, NULL) AS TicketId, t.TicketNumber,
           ufn_iamsTicketStatus(t.StatusId) AS Status, t.KeyUserId AS UserId, r.KeyUserId AS NotifyUserId,
           a.RegisterId AS DeviceId, IF(a.RegisterId IS NULL, NULL, ufn_iamsDeviceType(a.RegisterId)) AS DeviceType,
           r.NotificationId, code AS NotificationCode
    FROM (SELECT 1) one LEFT JOIN DormeniaX_Tickets t ON rc = 1 AND t.ID = ticket
    LEFT JOIN tmp_iamsReceivers r ON r.NotificationId IS NOT NULL
    LEFT JOIN DormeniaX_AppUsers a ON a.KeyUserId = r.KeyUserId
    ORDER BY r.KeyUserId;
END //

-- CloseReopenTicket "close": the ticket is Completed (214)
CREATE OR REPLACE PROCEDURE iams_CloseTicket(IN imei NVARCHAR(50), IN ticketId NVARCHAR(50), IN userAssigned INT)
BEGIN
    CALL usp_iamsTicketChange(imei, ticketId, userAssigned, 11, 214);
END //

-- CloseReopenTicket otherwise: the ticket is Created again, to be sent to its user (213)
CREATE OR REPLACE PROCEDURE iams_ReopenTicket(IN imei NVARCHAR(50), IN ticketId NVARCHAR(50), IN userAssigned INT)
BEGIN
    CALL usp_iamsTicketChange(imei, ticketId, userAssigned, 6, 213);
END //

-- getticketList: those tickets, with their site, user and state (TicketStatus: EnumTicketStatus)
CREATE OR REPLACE PROCEDURE iams_getticketList(IN IMEI NVARCHAR(50))
BEGIN
    DECLARE userId INT DEFAULT ufn_iamsUserByImei(IMEI);
    SELECT IF(userId IS NULL, 101, 1) AS Result, ufn_iamsMessage(IF(userId IS NULL, 101, 1)) AS Description;
    IF userId IS NOT NULL THEN
        SELECT t.ID AS TicketId, t.TicketNumber, t.TicketTypeId, y.TicketTypeName, t.Title, g.siteId AS SiteId, g.name AS SiteName,
               t.KeyUserId AS UserId, ufn_iamsFullName(t.KeyUserId) AS FullName, t.StatusId - 6 AS TicketStatus,
               ufn_iamsTicketStatus(t.StatusId) AS Status, t.StartTime, t.EndTime, t.CreatedTime
        FROM DormeniaX_Tickets t LEFT JOIN DormeniaX_TicketType y ON y.TicketTypeid = t.TicketTypeId LEFT JOIN lockgroups g ON g.id = t.LockGroupId
        WHERE ufn_iamsSeesTicket(userId, t.KeyUserId, t.CreatedBy)
        ORDER BY t.ID;
    END IF;
END //

-- GetTicketStatus: each of those tickets with the accesses its user made at its site while it ran
-- (from its start, or its making, to its end or now): the first, the last and how many
CREATE OR REPLACE PROCEDURE iams_getTicketStatus(IN IMEI NVARCHAR(50))
BEGIN
    DECLARE userId INT DEFAULT ufn_iamsUserByImei(IMEI);
    SELECT IF(userId IS NULL, 101, 1) AS Result, ufn_iamsMessage(IF(userId IS NULL, 101, 1)) AS Description;
    IF userId IS NOT NULL THEN
        SELECT t.ID AS TicketId, t.TicketNumber, t.KeyUserId AS UserId, ufn_iamsFullName(t.KeyUserId) AS FullName,
               g.siteId AS SiteId, ufn_iamsTicketStatus(t.StatusId) AS Status,
               MIN(l.EventTime) AS FirstAccess, MAX(l.EventTime) AS LastAccess, COUNT(l.LogId) AS Accesses
        FROM DormeniaX_Tickets t LEFT JOIN lockgroups g ON g.id = t.LockGroupId
        LEFT JOIN Keyuser_Keys kk ON kk.KeyUserId = t.KeyUserId
        LEFT JOIN cgscoderequestlogs l ON l.KeyId = kk.KeyId AND l.LockGroupId = t.LockGroupId AND l.ErrorIndex = 1
            AND l.EventTime BETWEEN IFNULL(t.StartTime, t.CreatedTime) AND IFNULL(t.EndTime, NOW())
        WHERE ufn_iamsSeesTicket(userId, t.KeyUserId, t.CreatedBy)
        GROUP BY t.ID, t.TicketNumber, t.KeyUserId, g.siteId, t.StatusId
        ORDER BY t.ID;
    END IF;
END //

-- GetTicketEffort: the time each of those tickets took at its site: from its user's first site opening
-- there while it ran to the last closing after it (EffortMinutes NULL while the site is still open)
CREATE OR REPLACE PROCEDURE iams_GetTicketEffort(IN IMEI NVARCHAR(50))
BEGIN
    DECLARE userId INT DEFAULT ufn_iamsUserByImei(IMEI);
    SELECT IF(userId IS NULL, 101, 1) AS Result, ufn_iamsMessage(IF(userId IS NULL, 101, 1)) AS Description;
    IF userId IS NOT NULL THEN
        SELECT e.TicketId, e.TicketNumber, e.UserId, ufn_iamsFullName(e.UserId) AS FullName, e.SiteId, e.FirstOpen,
               IF(e.LastClose >= e.FirstOpen, e.LastClose, NULL) AS LastClose,
               IF(e.LastClose >= e.FirstOpen, TIMESTAMPDIFF(MINUTE, e.FirstOpen, e.LastClose), NULL) AS EffortMinutes
        FROM (SELECT t.ID AS TicketId, t.TicketNumber, t.KeyUserId AS UserId, g.siteId AS SiteId,
                     MIN(IF(l.OperationType = 'O', l.EventTime, NULL)) AS FirstOpen, MAX(IF(l.OperationType = 'C', l.EventTime, NULL)) AS LastClose
              FROM DormeniaX_Tickets t LEFT JOIN lockgroups g ON g.id = t.LockGroupId
              LEFT JOIN Keyuser_Keys kk ON kk.KeyUserId = t.KeyUserId
              LEFT JOIN cgscoderequestlogs l ON l.KeyId = kk.KeyId AND l.LockGroupId = t.LockGroupId AND l.ErrorIndex = 1
                  AND ufn_iamsIsSiteRequest(l.AssetTypeName) AND l.EventTime BETWEEN IFNULL(t.StartTime, t.CreatedTime) AND IFNULL(t.EndTime, NOW())
              WHERE ufn_iamsSeesTicket(userId, t.KeyUserId, t.CreatedBy)
              GROUP BY t.ID, t.TicketNumber, t.KeyUserId, g.siteId) e
        ORDER BY e.TicketId;
    END IF;
END //

-- access policy -----------------------------------------------------------------------------------------------

-- GetAccessPolicyInfoForUserId: the rights in force of the user's keys (the phone's user or one the
-- phone's user manages) at the phone's user's sites, one row per right and time slot: the site, the
-- lock and its asset (none for a right on the whole site), the schedule, its dates and slots
CREATE OR REPLACE PROCEDURE GetAccessPolicyInfoForUserId(IN IMEI NVARCHAR(50), IN UserId BIGINT)
BEGIN
    DECLARE caller INT DEFAULT ufn_iamsUserByImei(IMEI);
    SELECT r.id AS AccessRightId, k.serialNumber AS KeySerialNumber, g.siteId AS SiteId, g.name AS SiteName,
           NULLIF(r.lockId, 0) AS LockId, l.name AS LockName, t.ID AS AssetId, t.TypeName AS AssetName,
           r.scheduleType AS ScheduleType, r.startDateTime AS StartDateTime, r.endDateTime AS EndDateTime,
           s.dailyType AS DailyType, s.startTime AS StartTime, s.endTime AS EndTime
    FROM Keyuser_Keys kk JOIN `keys` k ON k.id = kk.KeyId
    JOIN accessrights r ON r.keyId = kk.KeyId AND r.statusId = 1 AND (r.endDateTime IS NULL OR r.endDateTime > NOW())
    JOIN lockgroups g ON g.id = r.lockGroupId
    LEFT JOIN locks l ON l.id = r.lockId LEFT JOIN assettypes t ON t.ID = l.assetTypeId
    LEFT JOIN accessrightslots s ON s.accessRightId = r.id
    WHERE caller IS NOT NULL AND kk.KeyUserId = UserId AND (UserId = caller OR ufn_iamsManages(caller, UserId))
      AND ufn_iamsIsUserSite(caller, g.id)
    ORDER BY g.siteId, t.TypeName, r.id, s.dailyType;
END //

-- GetSiteAssetForUserId: the phone's user's sites, then their assets (the asset types of their
-- locks) with whether the user (one the phone's user manages) has a right in force on them
-- (Assigned). Result 1, 101 an unknown phone, 113 a user the phone's user does not manage.
CREATE OR REPLACE PROCEDURE iams_GetSiteAssetForUserId(IN IMEI NVARCHAR(50), IN UserId BIGINT, OUT Result INT)
BEGIN
    DECLARE mgr INT DEFAULT ufn_iamsUserByImei(IMEI);
    SET Result = CASE WHEN mgr IS NULL THEN 101 WHEN NOT ufn_iamsManages(mgr, UserId) THEN 113 ELSE 1 END;
    IF Result = 1 THEN
        SELECT g.id AS SiteRefId, g.siteId AS SiteId, g.name AS SiteName
        FROM lockgroups g WHERE ufn_iamsIsUserSite(mgr, g.id) ORDER BY g.siteId;
        SELECT g.siteId AS SiteId, t.ID AS AssetId, t.TypeName AS AssetName,
               MAX(EXISTS (SELECT 1 FROM Keyuser_Keys kk JOIN accessrights r ON r.keyId = kk.KeyId
                           WHERE kk.KeyUserId = UserId AND r.statusId = 1 AND (r.endDateTime IS NULL OR r.endDateTime > NOW())
                             AND r.lockGroupId = g.id AND (r.lockId = l.id OR r.lockId = 0))) AS Assigned
        FROM lockgroups g JOIN locks l ON l.lockGroupId = g.id AND IFNULL(l.statusId, 2) <> 3 JOIN assettypes t ON t.ID = l.assetTypeId
        WHERE ufn_iamsIsUserSite(mgr, g.id)
        GROUP BY g.siteId, t.ID, t.TypeName
        ORDER BY g.siteId, t.ID;
    END IF;
END //

-- AssignAccessRightsForUserId: the manager sets the assets (asset type ids, comma-separated; none
-- takes them all away) the user may open at one of the manager's sites: the user's keys get a
-- permanent right from now on each lock of those types there that they have none in force on, and
-- their rights on the site's other locks are deleted (to be taken off the key). Result 1, 101, 113,
-- 116, 150 a user with no key, 125 an asset with no lock at the site.
CREATE OR REPLACE PROCEDURE iams_AssignAccessRightsForUserId(IN IMEI NVARCHAR(50), IN UserId BIGINT, IN SiteId NVARCHAR(50),
    IN AssetId NVARCHAR(1000), OUT Result INT)
BEGIN
    DECLARE mgr INT DEFAULT ufn_iamsUserByImei(IMEI);
    DECLARE grp INT DEFAULT ufn_iamsUserSite(mgr, SiteId);
    DECLARE assets NVARCHAR(1000) DEFAULT REPLACE(IFNULL(AssetId, ''), ' ', '');
    SET Result = CASE WHEN mgr IS NULL THEN 101 WHEN NOT ufn_iamsManages(mgr, UserId) THEN 113 WHEN grp IS NULL THEN 116
        WHEN NOT EXISTS (SELECT 1 FROM Keyuser_Keys kk WHERE kk.KeyUserId = UserId) THEN 150
        WHEN EXISTS (SELECT 1 FROM assettypes t WHERE FIND_IN_SET(t.ID, assets) > 0
                     AND NOT EXISTS (SELECT 1 FROM locks l WHERE l.lockGroupId = grp AND l.assetTypeId = t.ID AND IFNULL(l.statusId, 2) <> 3))
          OR (SELECT COUNT(*) FROM assettypes t WHERE FIND_IN_SET(t.ID, assets) > 0) < LENGTH(assets) - LENGTH(REPLACE(assets, ',', '')) + (assets <> '')
          THEN 125
        ELSE 1 END;
    IF Result = 1 THEN
        UPDATE accessrights r JOIN Keyuser_Keys kk ON kk.KeyId = r.keyId JOIN locks l ON l.id = r.lockId
        SET r.statusId = 2, r.onKey = 0
        WHERE kk.KeyUserId = UserId AND r.lockGroupId = grp AND r.statusId = 1 AND FIND_IN_SET(IFNULL(l.assetTypeId, 0), assets) = 0;
        INSERT INTO accessrights (keyId, lockId, lockGroupId, scheduleType, startDateTime, statusId, onKey)
        SELECT kk.KeyId, l.id, grp, 'permenent', NOW(), 1, 0
        FROM Keyuser_Keys kk JOIN locks l ON l.lockGroupId = grp AND IFNULL(l.statusId, 2) <> 3 AND FIND_IN_SET(l.assetTypeId, assets) > 0
        WHERE kk.KeyUserId = UserId
          AND NOT EXISTS (SELECT 1 FROM accessrights r WHERE r.keyId = kk.KeyId AND r.lockId = l.id AND r.statusId = 1
                          AND (r.endDateTime IS NULL OR r.endDateTime > NOW()));
    END IF;
END //

-- GetDeviceIdForUser: the user's device (none when the user's app has none), with the names of the
-- assets (asset type ids, comma-separated) and of the site, to tell the user of a change of rights
-- (215)
CREATE OR REPLACE PROCEDURE iams_GetDeviceIdForUser(IN UserId INT, IN AssetId NVARCHAR(1000), IN SiteId NVARCHAR(50))
BEGIN
    SELECT a.KeyUserId AS UserId, ufn_iamsFullName(a.KeyUserId) AS FullName, a.RegisterId AS DeviceId,
           ufn_iamsDeviceType(a.RegisterId) AS DeviceType, SiteId AS SiteId,
           (SELECT MAX(g.name) FROM lockgroups g WHERE g.siteId = SiteId) AS SiteName,
           (SELECT GROUP_CONCAT(t.TypeName ORDER BY t.ID) FROM assettypes t WHERE FIND_IN_SET(t.ID, REPLACE(IFNULL(AssetId, ''), ' ', '')) > 0) AS AssetName
    FROM DormeniaX_AppUsers a
    WHERE a.KeyUserId = UserId AND a.IsAppUserEnabled = 1 AND IFNULL(a.RegisterId, '') <> '';
END //


DELIMITER ;
