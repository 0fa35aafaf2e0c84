-- Stations, programmers, email settings, report groups and email users (003 Dormenia.DataAccess,
-- CommandsManager's station, programmer and email jobs; 002's StationManagerAlter.InsertNewIP), each
-- procedure written from its caller: parameter names as the C# sends them, the @errorIndex return
-- value as OUT return_value. Table columns are always qualified in the procedures, because a
-- parameter of the same name would win over an unqualified column.
-- A station (006's stations) belongs to the account that made it (userId, which GarvaRix's
-- CheckSystemIP looks for together with an address) and to that account's client (clientId).
-- A programmer is a USB encoder of 002's usbprogrammers, known by its program id (the Programmer's
-- ID); the encoder's own connect may have made the row before it is registered with a name.
-- The XML the create procedures take holds one element per entity, named after its class, with a
-- child element per property (what XmlSerializer writes for a List<T>):
-- <ArrayOfProgrammer><Programmer><ID>..</ID><NameLang1>..</NameLang1>..</Programmer></ArrayOfProgrammer>.

ALTER TABLE stations
    ADD COLUMN IF NOT EXISTS domainName NVARCHAR(100) NULL,
    ADD COLUMN IF NOT EXISTS descLang1 NVARCHAR(200) NULL,
    ADD COLUMN IF NOT EXISTS descLang2 NVARCHAR(200) NULL,
    ADD COLUMN IF NOT EXISTS clientId INT NULL;

ALTER TABLE usbprogrammers
    ADD COLUMN IF NOT EXISTS nameLang1 NVARCHAR(100) NULL,
    ADD COLUMN IF NOT EXISTS nameLang2 NVARCHAR(100) NULL,
    ADD COLUMN IF NOT EXISTS descLang1 NVARCHAR(200) NULL,
    ADD COLUMN IF NOT EXISTS descLang2 NVARCHAR(200) NULL,
    ADD COLUMN IF NOT EXISTS stationId INT NULL;

-- The email settings are the system's settings rows (clientId 0), named as GetEmailSettings reads
-- them; the reply content needs more room than 200 characters.
ALTER TABLE settings MODIFY value NVARCHAR(4000) NULL;

-- The reports a report group can mail: the program's own list (001's ReportCollection, EmailReport:
-- id, key name, layout file).
CREATE TABLE IF NOT EXISTS emailreports (
    id INT PRIMARY KEY,
    keyName NVARCHAR(100) NOT NULL,
    rptFile NVARCHAR(100) NULL
);
INSERT IGNORE INTO emailreports (id, keyName, rptFile) VALUES
    (1, 'ListOfAccessLogsOfUserKeys', 'UsersAccessLogsReport.rpt'),
    (2, 'ListOfUnauthorizedLogs', ''),
    (3, 'ListOfAccessLogsOfLocks', 'LocksAccessLogsReport.rpt'),
    (4, 'ListOfUsers', 'UserKeysReport.rpt'),
    (5, 'ListOfLocks', 'LocksReport.rpt'),
    (6, 'ListOfDeletedUserKeys', 'UserKeysDeletedReport.rpt'),
    (7, 'ListOfBlacklistedUserKeys', ''),
    (8, 'ListOfDeletedLocks', 'LocksDeletedReport.rpt'),
    (9, 'ListOfTransferKeyOperations', 'TransferKeyOperationsReport.rpt'),
    (10, 'ListOfAccountOperations', 'AccountOperationsReport.rpt'),
    (11, 'ListOfLowBatteryKey', ''),
    (12, 'ListOfExpiredUserKeys', ''),
    (13, 'ListOfUnusedUserKeys', ''),
    (14, 'ListOfUnlockedPadlocks', ''),
    (21, 'CgsCodeRequestLog', 'UserCodeRequestLog.rpt'),
    (22, 'CgsAULog', 'AccountUserLog.rpt'),
    (23, 'AuthorizedAccessLog', 'AuthorizedAccessLogs.rpt');

-- scheduleType: the EnumEmailScheduleType name (Daily, Weekly, Monthly, Now, Today)
CREATE TABLE IF NOT EXISTS reportgroups (
    id INT AUTO_INCREMENT PRIMARY KEY,
    groupName NVARCHAR(100) NOT NULL,
    emailAddress NVARCHAR(200) NULL,
    groupDescription NVARCHAR(400) NULL,
    scheduleType VARCHAR(20) NOT NULL
);

CREATE TABLE IF NOT EXISTS reportgroupreports (
    groupId INT NOT NULL,
    reportId INT NOT NULL,
    PRIMARY KEY (groupId, reportId)
);

CREATE TABLE IF NOT EXISTS emailusers (
    id INT AUTO_INCREMENT PRIMARY KEY,
    firstName NVARCHAR(100) NOT NULL,
    lastName NVARCHAR(100) NULL,
    emailAddress NVARCHAR(200) NULL
);

CREATE TABLE IF NOT EXISTS emailusergroups (
    userId INT NOT NULL,
    groupId INT NOT NULL,
    PRIMARY KEY (userId, groupId)
);

DELIMITER //

-- stations
CREATE OR REPLACE PROCEDURE usp_getStations(IN accountid INT, IN session NVARCHAR(100), OUT return_value BIGINT)
BEGIN
    SELECT s.id AS ID, s.IPv4, s.macAddress AS MacAddress, s.domainName, s.hostName AS hostname, s.descLang1, s.descLang2
    FROM stations s ORDER BY s.id;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_createStations(IN accountid INT, IN session NVARCHAR(100), IN hostname NVARCHAR(100),
    IN domainName NVARCHAR(100), IN IPv4 VARCHAR(50), IN MacAddress VARCHAR(50), IN desclang1 NVARCHAR(200),
    IN desclang2 NVARCHAR(200), OUT return_value BIGINT)
BEGIN
    INSERT INTO stations (hostName, domainName, IPv4, macAddress, descLang1, descLang2, userId, clientId)
    VALUES (hostname, domainName, IPv4, MacAddress, desclang1, desclang2, accountid,
            (SELECT a.clientId FROM accounts a WHERE a.ID = accountid));
    SET return_value = 0;
END //

-- the checks count the other stations (not stationid) with the same host name, address or MAC
CREATE OR REPLACE PROCEDURE usp_CheckStationHostNameExist(IN accountid INT, IN session NVARCHAR(100), IN hostname NVARCHAR(100),
    IN stationid INT, OUT return_value BIGINT)
BEGIN
    DECLARE n INT;
    SET n = (SELECT COUNT(*) FROM stations s WHERE s.hostName = hostname AND s.id <> stationid);
    SELECT n AS result;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_CheckStationIPAddressExist(IN accountid INT, IN session NVARCHAR(100), IN ipAddress VARCHAR(50),
    IN stationid INT, OUT return_value BIGINT)
BEGIN
    DECLARE n INT;
    SET n = (SELECT COUNT(*) FROM stations s WHERE s.IPv4 = ipAddress AND s.id <> stationid);
    SELECT n AS result;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_CheckStationMACAddressExist(IN accountid INT, IN session NVARCHAR(100), IN macAddress VARCHAR(50),
    IN stationid INT, OUT return_value BIGINT)
BEGIN
    DECLARE n INT;
    SET n = (SELECT COUNT(*) FROM stations s WHERE s.macAddress = macAddress AND s.id <> stationid);
    SELECT n AS result;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_updateStation(IN accountid INT, IN session NVARCHAR(100), IN stationid INT,
    IN hostname NVARCHAR(100), IN domainName NVARCHAR(100), IN IPv4 VARCHAR(50), IN MacAddress VARCHAR(50),
    IN desclang1 NVARCHAR(200), IN desclang2 NVARCHAR(200), OUT return_value BIGINT)
BEGIN
    UPDATE stations s SET s.hostName = hostname, s.domainName = domainName, s.IPv4 = IPv4, s.macAddress = MacAddress,
           s.descLang1 = desclang1, s.descLang2 = desclang2
    WHERE s.id = stationid;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_deleteStation(IN accountId INT, IN session NVARCHAR(100), IN stationid INT, OUT return_value BIGINT)
BEGIN
    DELETE FROM stations WHERE stations.id = stationid;
    SET return_value = 0;
END //

-- a station of the client known by its address alone, added once
CREATE OR REPLACE PROCEDURE DormeniaX_NewIpEntry(IN ClientId INT, IN IPAddr VARCHAR(50))
BEGIN
    IF NOT EXISTS (SELECT 1 FROM stations s WHERE s.clientId = ClientId AND s.IPv4 = IPAddr) THEN
        INSERT INTO stations (IPv4, clientId) VALUES (IPAddr, ClientId);
    END IF;
END //

-- programmers: the encoders registered with a name, and the station each stands at
CREATE OR REPLACE PROCEDURE usp_getProgrammers(IN accountid INT, IN session NVARCHAR(100), OUT return_value BIGINT)
BEGIN
    SELECT p.programmerId AS ID, p.nameLang1, p.nameLang2, p.descLang1, p.descLang2, p.stationId, s.hostName AS hostname
    FROM usbprogrammers p LEFT JOIN stations s ON s.id = p.stationId
    WHERE p.nameLang1 IS NOT NULL ORDER BY p.programmerId;
    SET return_value = 0;
END //

-- the id of another registered programmer carrying one of the two names, or 0
CREATE OR REPLACE PROCEDURE usp_CheckProgrammerNameExist(IN accountid INT, IN session NVARCHAR(100), IN namelang1 NVARCHAR(100),
    IN namelang2 NVARCHAR(100), IN programmerid BIGINT, OUT return_value BIGINT)
BEGIN
    DECLARE n INT;
    SET n = IFNULL((SELECT p.programmerId FROM usbprogrammers p WHERE p.programmerId <> programmerid
                    AND (p.nameLang1 = namelang1 OR p.nameLang2 = namelang2) ORDER BY p.programmerId LIMIT 1), 0);
    SELECT n AS result;
    SET return_value = 0;
END //

-- All or none: the first programmer whose id is registered already or whose name another one
-- carries is refused (errorProgrammerID, Duplicate_Programmer_Name 3056); an encoder that
-- connected before it was registered gets its names and station.
CREATE OR REPLACE PROCEDURE usp_createProgrammers(IN accountid INT, IN session NVARCHAR(100), IN programmers LONGTEXT,
    OUT errorProgrammerID INT, OUT return_value BIGINT)
BEGIN
    DECLARE i INT DEFAULT 1;
    DECLARE n INT DEFAULT ExtractValue(programmers, 'count(//Programmer)');
    DECLARE pid BIGINT;
    DECLARE name1, name2 NVARCHAR(100);
    SET errorProgrammerID = 0, return_value = 0;
    DROP TEMPORARY TABLE IF EXISTS newProgrammers;
    CREATE TEMPORARY TABLE newProgrammers (programmerId BIGINT, nameLang1 NVARCHAR(100), nameLang2 NVARCHAR(100),
        descLang1 NVARCHAR(200), descLang2 NVARCHAR(200), stationId INT);
    WHILE i <= n DO
        SET pid = ExtractValue(programmers, '//Programmer[$i]/ID');
        SET name1 = ExtractValue(programmers, '//Programmer[$i]/NameLang1');
        SET name2 = NULLIF(ExtractValue(programmers, '//Programmer[$i]/NameLang2'), '');
        IF return_value = 0 AND (EXISTS (SELECT 1 FROM usbprogrammers p WHERE p.programmerId = pid AND p.nameLang1 IS NOT NULL)
            OR EXISTS (SELECT 1 FROM usbprogrammers p WHERE p.programmerId <> pid AND (p.nameLang1 = name1 OR p.nameLang2 = name2))
            OR EXISTS (SELECT 1 FROM newProgrammers t WHERE t.programmerId = pid OR t.nameLang1 = name1 OR t.nameLang2 = name2)) THEN
            SET errorProgrammerID = pid, return_value = 3056;
        END IF;
        INSERT INTO newProgrammers VALUES (pid, name1, name2,
            NULLIF(ExtractValue(programmers, '//Programmer[$i]/DescLang1'), ''),
            NULLIF(ExtractValue(programmers, '//Programmer[$i]/DescLang2'), ''),
            NULLIF(NULLIF(ExtractValue(programmers, '//Programmer[$i]/StationId'), ''), '0'));
        SET i = i + 1;
    END WHILE;
    IF return_value = 0 THEN
        INSERT INTO usbprogrammers (programmerId, nameLang1, nameLang2, descLang1, descLang2, stationId, updatedDate)
        SELECT t.programmerId, t.nameLang1, t.nameLang2, t.descLang1, t.descLang2, t.stationId, NOW() FROM newProgrammers t
        ON DUPLICATE KEY UPDATE nameLang1 = VALUES(nameLang1), nameLang2 = VALUES(nameLang2), descLang1 = VALUES(descLang1),
            descLang2 = VALUES(descLang2), stationId = VALUES(stationId), updatedDate = NOW();
    END IF;
    DROP TEMPORARY TABLE newProgrammers;
END //

CREATE OR REPLACE PROCEDURE usp_updateProgrammer(IN accountId INT, IN session NVARCHAR(100), IN programmerid BIGINT,
    IN stationid INT, IN namelang1 NVARCHAR(100), IN namelang2 NVARCHAR(100), IN desclang1 NVARCHAR(200),
    IN desclang2 NVARCHAR(200), OUT return_value BIGINT)
BEGIN
    UPDATE usbprogrammers p SET p.stationId = NULLIF(stationid, 0), p.nameLang1 = namelang1, p.nameLang2 = namelang2,
           p.descLang1 = desclang1, p.descLang2 = desclang2, p.updatedDate = NOW()
    WHERE p.programmerId = programmerid;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_deleteProgrammer(IN accountId INT, IN session NVARCHAR(100), IN programmerid BIGINT, OUT return_value BIGINT)
BEGIN
    DELETE FROM usbprogrammers WHERE usbprogrammers.programmerId = programmerid;
    SET return_value = 0;
END //

-- email settings: the system's settings rows of these names; the bools as 1/0, read back as
-- True/False (the text NullToFalse parses)
CREATE OR REPLACE PROCEDURE usp_UpdateEmailSettings(IN emailServerName NVARCHAR(200), IN emailServerPort INT,
    IN emailAccountName NVARCHAR(200), IN emailAccountPwd NVARCHAR(200), IN enableSsl INT, IN emailFrom NVARCHAR(200),
    IN replyContent NVARCHAR(4000), IN smsGatewayIP NVARCHAR(50), IN isEnableEmailServer TINYINT,
    IN isEnableSMSGateway TINYINT, OUT return_value BIGINT)
BEGIN
    INSERT INTO settings (clientId, name, value) VALUES
        (0, 'emailServer', emailServerName), (0, 'emailServerPort', emailServerPort),
        (0, 'emailLogonAccount', emailAccountName), (0, 'emailLogonPassword', emailAccountPwd),
        (0, 'isEnableSsl', IF(enableSsl <> 0, 1, 0)), (0, 'emailServerFrom', emailFrom),
        (0, 'emailServerContent', replyContent), (0, 'smsGatewayIP', smsGatewayIP),
        (0, 'isEnableEmailServer', IF(isEnableEmailServer <> 0, 1, 0)),
        (0, 'isEnableSMSGateway', IF(isEnableSMSGateway <> 0, 1, 0))
    ON DUPLICATE KEY UPDATE value = VALUES(value);
    SET return_value = 0;
END //

-- one row once the settings were stored, none before
CREATE OR REPLACE PROCEDURE usp_GetEmailSettings(OUT return_value BIGINT)
BEGIN
    SELECT MAX(IF(s.name = 'emailServer', s.value, NULL)) AS emailServer,
           MAX(IF(s.name = 'emailServerPort', s.value, NULL)) AS emailServerPort,
           MAX(IF(s.name = 'emailLogonAccount', s.value, NULL)) AS emailLogonAccount,
           MAX(IF(s.name = 'emailLogonPassword', s.value, NULL)) AS emailLogonPassword,
           IF(MAX(s.name = 'isEnableSsl' AND s.value = '1'), 'True', 'False') AS isEnableSsl,
           MAX(IF(s.name = 'emailServerFrom', s.value, NULL)) AS emailServerFrom,
           MAX(IF(s.name = 'emailServerContent', s.value, NULL)) AS emailServerContent,
           MAX(IF(s.name = 'emailServerTriggerTime', s.value, NULL)) AS emailServerTriggerTime,
           MAX(IF(s.name = 'emailServerNotificationTime', s.value, NULL)) AS emailServerNotificationTime,
           MAX(IF(s.name = 'smsGatewayIP', s.value, NULL)) AS smsGatewayIP,
           MAX(IF(s.name = 'smsGatewayMobile', s.value, NULL)) AS smsGatewayMobile,
           MAX(IF(s.name = 'ResendNoticeMinutes', s.value, NULL)) AS resendNoticeMinutes,
           IF(MAX(s.name = 'isEnableEmailServer' AND s.value = '1'), 'True', 'False') AS isEnableEmailServer,
           IF(MAX(s.name = 'isEnableSMSGateway' AND s.value = '1'), 'True', 'False') AS isEnableSMSGateway
    FROM settings s WHERE s.clientId = 0
    HAVING MAX(s.name = 'emailServer');
    SET return_value = 0;
END //

-- report groups
CREATE OR REPLACE PROCEDURE usp_CheckReportGroupNameExist(IN accountid INT, IN session NVARCHAR(100), IN groupName NVARCHAR(100),
    OUT return_value BIGINT)
BEGIN
    DECLARE n INT;
    SET n = (SELECT COUNT(*) FROM reportgroups g WHERE g.groupName = groupName);
    SELECT n AS result;
    SET return_value = 0;
END //

-- a group's reports: those of the comma-separated ids that are in the report list
CREATE OR REPLACE PROCEDURE usp_setReportGroupReports(IN groupId INT, IN reportIds VARCHAR(4000))
BEGIN
    DELETE FROM reportgroupreports WHERE reportgroupreports.groupId = groupId;
    INSERT INTO reportgroupreports (groupId, reportId)
    SELECT groupId, r.id FROM emailreports r WHERE FIND_IN_SET(r.id, REPLACE(reportIds, ' ', ''));
END //

-- <EmailGroup> elements: GroupName, GroupEmailAddress, Description, ScheduleType, ReportIds
CREATE OR REPLACE PROCEDURE usp_createEmailgroups(IN accountid INT, IN session NVARCHAR(100), IN reportgroups LONGTEXT)
BEGIN
    DECLARE i INT DEFAULT 1;
    WHILE i <= ExtractValue(reportgroups, 'count(//EmailGroup)') DO
        INSERT INTO reportgroups (groupName, emailAddress, groupDescription, scheduleType)
        VALUES (ExtractValue(reportgroups, '//EmailGroup[$i]/GroupName'),
                ExtractValue(reportgroups, '//EmailGroup[$i]/GroupEmailAddress'),
                ExtractValue(reportgroups, '//EmailGroup[$i]/Description'),
                ExtractValue(reportgroups, '//EmailGroup[$i]/ScheduleType'));
        CALL usp_setReportGroupReports(LAST_INSERT_ID(), ExtractValue(reportgroups, '//EmailGroup[$i]/ReportIds'));
        SET i = i + 1;
    END WHILE;
END //

CREATE OR REPLACE PROCEDURE usp_getReportGroups(IN accountid INT, IN session NVARCHAR(100), IN keyword NVARCHAR(100),
    OUT return_value BIGINT)
BEGIN
    SELECT g.id, g.groupName, g.emailAddress, g.groupDescription, g.scheduleType FROM reportgroups g
    WHERE IFNULL(keyword, '') = '' OR g.groupName LIKE CONCAT('%', keyword, '%')
       OR g.emailAddress LIKE CONCAT('%', keyword, '%') OR g.groupDescription LIKE CONCAT('%', keyword, '%')
    ORDER BY g.id;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_getReportGroupsByUserId(IN accountid INT, IN session NVARCHAR(100), IN userId INT,
    OUT return_value BIGINT)
BEGIN
    SELECT g.id, g.groupName, g.emailAddress, g.groupDescription, g.scheduleType
    FROM emailusergroups u JOIN reportgroups g ON g.id = u.groupId
    WHERE u.userId = userId ORDER BY g.id;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_getReportIdsByGroupId(IN accountid INT, IN session NVARCHAR(100), IN groupId INT,
    OUT return_value BIGINT)
BEGIN
    SELECT r.reportId FROM reportgroupreports r WHERE r.groupId = groupId ORDER BY r.reportId;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_UpdateEmailGroup(IN accountid INT, IN session NVARCHAR(100), IN groupId INT,
    IN groupName NVARCHAR(100), IN groupEmail NVARCHAR(200), IN scheduleType VARCHAR(20), IN description NVARCHAR(400),
    IN reportIds VARCHAR(4000), OUT return_value BIGINT)
BEGIN
    UPDATE reportgroups g SET g.groupName = groupName, g.emailAddress = groupEmail, g.scheduleType = scheduleType,
           g.groupDescription = description
    WHERE g.id = groupId;
    IF EXISTS (SELECT 1 FROM reportgroups g WHERE g.id = groupId) THEN
        CALL usp_setReportGroupReports(groupId, reportIds);
    END IF;
    SET return_value = 0;
END //

-- how many email users receive the group
CREATE OR REPLACE PROCEDURE usp_getGroupUsers(IN accountid INT, IN session NVARCHAR(100), IN groupId INT, OUT return_value BIGINT)
BEGIN
    SELECT COUNT(*) AS users FROM emailusergroups u WHERE u.groupId = groupId;
    SET return_value = 0;
END //

-- groupIds: comma separated; the groups leave their users and reports too
CREATE OR REPLACE PROCEDURE usp_deleteReportGroups(IN accountid INT, IN session NVARCHAR(100), IN groupIds VARCHAR(4000),
    OUT return_value BIGINT)
BEGIN
    DELETE FROM emailusergroups WHERE FIND_IN_SET(emailusergroups.groupId, groupIds);
    DELETE FROM reportgroupreports WHERE FIND_IN_SET(reportgroupreports.groupId, groupIds);
    DELETE FROM reportgroups WHERE FIND_IN_SET(reportgroups.id, groupIds);
    SET return_value = 0;
END //

-- what the scheduled mails of a schedule type go out with: one row per user, group and report,
-- in user, group, report order (GetUserGroupReports groups adjacent rows)
CREATE OR REPLACE PROCEDURE usp_GetGroupUserReports(IN scheduleType VARCHAR(20), OUT return_value BIGINT)
BEGIN
    SELECT u.id AS userId, u.firstName, u.lastName, u.emailAddress, g.id AS groupId, g.groupName, r.reportId
    FROM emailusers u JOIN emailusergroups ug ON ug.userId = u.id JOIN reportgroups g ON g.id = ug.groupId
         JOIN reportgroupreports r ON r.groupId = g.id
    WHERE g.scheduleType = scheduleType
    ORDER BY u.id, g.id, r.reportId;
    SET return_value = 0;
END //

-- email users
-- isCheckName: how many users carry the first and last name; else how many carry the address
CREATE OR REPLACE PROCEDURE usp_CheckEmailUserNameAndEmailExist(IN accountid INT, IN session NVARCHAR(100),
    IN firstName NVARCHAR(100), IN lastName NVARCHAR(100), IN email NVARCHAR(200), IN isCheckName TINYINT,
    OUT return_value BIGINT)
BEGIN
    DECLARE n INT;
    IF isCheckName THEN
        SET n = (SELECT COUNT(*) FROM emailusers u WHERE u.firstName = firstName AND IFNULL(u.lastName, '') = IFNULL(lastName, ''));
    ELSE
        SET n = (SELECT COUNT(*) FROM emailusers u WHERE u.emailAddress = email);
    END IF;
    SELECT n AS result;
    SET return_value = 0;
END //

-- a user's groups: those of the comma-separated ids that exist
CREATE OR REPLACE PROCEDURE usp_setEmailUserGroups(IN userId INT, IN groupIds VARCHAR(4000))
BEGIN
    DELETE FROM emailusergroups WHERE emailusergroups.userId = userId;
    INSERT INTO emailusergroups (userId, groupId)
    SELECT userId, g.id FROM reportgroups g WHERE FIND_IN_SET(g.id, REPLACE(groupIds, ' ', ''));
END //

-- <EmailUser> elements: FirstName, LastName, EmailAddress, GroupIds
CREATE OR REPLACE PROCEDURE usp_createEmailUsers(IN accountid INT, IN session NVARCHAR(100), IN emailUserGroups LONGTEXT)
BEGIN
    DECLARE i INT DEFAULT 1;
    WHILE i <= ExtractValue(emailUserGroups, 'count(//EmailUser)') DO
        INSERT INTO emailusers (firstName, lastName, emailAddress)
        VALUES (ExtractValue(emailUserGroups, '//EmailUser[$i]/FirstName'),
                ExtractValue(emailUserGroups, '//EmailUser[$i]/LastName'),
                ExtractValue(emailUserGroups, '//EmailUser[$i]/EmailAddress'));
        CALL usp_setEmailUserGroups(LAST_INSERT_ID(), ExtractValue(emailUserGroups, '//EmailUser[$i]/GroupIds'));
        SET i = i + 1;
    END WHILE;
END //

CREATE OR REPLACE PROCEDURE usp_UpdateEmailUser(IN accountid INT, IN session NVARCHAR(100), IN userId INT,
    IN firstName NVARCHAR(100), IN lastName NVARCHAR(100), IN emailAddress NVARCHAR(200), IN groupIds VARCHAR(4000),
    OUT return_value BIGINT)
BEGIN
    UPDATE emailusers u SET u.firstName = firstName, u.lastName = lastName, u.emailAddress = emailAddress
    WHERE u.id = userId;
    IF EXISTS (SELECT 1 FROM emailusers u WHERE u.id = userId) THEN
        CALL usp_setEmailUserGroups(userId, groupIds);
    END IF;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_deleteEmailUsers(IN accountid INT, IN session NVARCHAR(100), IN userIds VARCHAR(4000),
    OUT return_value BIGINT)
BEGIN
    DELETE FROM emailusergroups WHERE FIND_IN_SET(emailusergroups.userId, userIds);
    DELETE FROM emailusers WHERE FIND_IN_SET(emailusers.id, userIds);
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_getGroupIdsByUserId(IN accountid INT, IN session NVARCHAR(100), IN userId INT,
    OUT return_value BIGINT)
BEGIN
    SELECT u.groupId FROM emailusergroups u WHERE u.userId = userId ORDER BY u.groupId;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_getEmailUsers(IN accountid INT, IN session NVARCHAR(100), IN keyword NVARCHAR(100),
    OUT return_value BIGINT)
BEGIN
    SELECT u.id, u.firstName, u.lastName, u.emailAddress FROM emailusers u
    WHERE IFNULL(keyword, '') = '' OR u.firstName LIKE CONCAT('%', keyword, '%')
       OR u.lastName LIKE CONCAT('%', keyword, '%') OR u.emailAddress LIKE CONCAT('%', keyword, '%')
    ORDER BY u.id;
    SET return_value = 0;
END //

DELIMITER ;
