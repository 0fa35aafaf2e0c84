-- 003 Dormenia.DataAccess: accounts and sign-in, roles and menus, database and system settings,
-- timezones (CommandsManager.Login, .Accounts, .RolesAndDepartments, .SettingsAndStations,
-- .SystemStatusAndTransKeys). Parameter names as the C# sends them; RETURN values
-- (@errorIndex) are OUT return_value. Table columns are always qualified in the procedures, because
-- a parameter of the same name would win over an unqualified column. A count the C# casts with
-- (int) is selected from an INT variable (MariaDB's COUNT is a BIGINT).
--
-- Account types are the system roles: an account's typeId is the ID of its role (sysroles), the
-- role's menus (sysrolepermissions) are what it may use, and GetAccountTypes reads a role's
-- management flags from its menus. Type 1 is the super administrator, fixed in the C#
-- (CommandsManager.Login/GetAllAccounts); it ships with every menu.
-- Error indexes: 101 Current_Session_Been_Killoff, 102 User_Already_Login_Error_Index,
-- 103 Invalid_Station, 1045 Invalid_UserName_Or_Password, 3081 Duplicate_Account_User_Name,
-- 1000021/1000022 Create/Update_Role_Fail (a role name in use), 1000023 Delete_Role_Fail (role in use).
-- System settings are name/value rows of settings with clientId 0: the names are the columns
-- usp_GetSysSettings returns and backupPath, frequentType, backupDays, backupTime.

-- the machine a station runs on: the CPU and disk ids the desktop sends (CheckCPUHardDisk, Login)
ALTER TABLE stations ADD COLUMN IF NOT EXISTS cpuId NVARCHAR(100) NULL;
ALTER TABLE stations ADD COLUMN IF NOT EXISTS hddId NVARCHAR(100) NULL;

ALTER TABLE accounts ADD COLUMN IF NOT EXISTS typeId INT NULL;
ALTER TABLE accounts ADD COLUMN IF NOT EXISTS fnameLang2 NVARCHAR(50) NULL;
ALTER TABLE accounts ADD COLUMN IF NOT EXISTS lnameLang2 NVARCHAR(50) NULL;
ALTER TABLE accounts ADD COLUMN IF NOT EXISTS jobtitleLang1 NVARCHAR(100) NULL;
ALTER TABLE accounts ADD COLUMN IF NOT EXISTS jobtitleLang2 NVARCHAR(100) NULL;
ALTER TABLE accounts ADD COLUMN IF NOT EXISTS email NVARCHAR(100) NULL;
ALTER TABLE accounts ADD COLUMN IF NOT EXISTS picture LONGBLOB NULL;
ALTER TABLE accounts ADD COLUMN IF NOT EXISTS isLocked TINYINT NOT NULL DEFAULT 0;
ALTER TABLE accounts ADD COLUMN IF NOT EXISTS pwdChangedDate DATETIME NULL;
ALTER TABLE accounts ADD COLUMN IF NOT EXISTS lastLogin DATETIME NULL;

-- the sessions Login hands out; statusId 1 signed in, 2 signed out, 3 killed off by a later login
CREATE TABLE IF NOT EXISTS sessions (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    accountId INT NOT NULL,
    session VARCHAR(50) NOT NULL UNIQUE,
    platformType INT NOT NULL DEFAULT 0,
    cpuId NVARCHAR(100) NULL,
    hddId NVARCHAR(100) NULL,
    timezone VARCHAR(20) NULL,
    loginTime DATETIME NOT NULL,
    logoutTime DATETIME NULL,
    statusId INT NOT NULL DEFAULT 1
);

-- the program's menus: level 1 the main menu (EnumMainMenuOption, ID = option + 1), level 2 the
-- management screens under ManagementOptions, then the Add/Edit/Delete of each screen; MenuKey is
-- the EnumMainMenuOption or EnumUserControlTag name of what the menu opens
CREATE TABLE IF NOT EXISTS sysmenus (
    ID INT PRIMARY KEY,
    ParentID INT NOT NULL DEFAULT 0,
    MenuName NVARCHAR(100) NOT NULL,
    MenuKey VARCHAR(100) NOT NULL,
    LevelID INT NOT NULL,
    StatusId INT NOT NULL DEFAULT 1,
    PlatformType INT NOT NULL DEFAULT 0,
    CDate DATETIME NULL,
    MDate DATETIME NULL
);
INSERT IGNORE INTO sysmenus (ID, ParentID, MenuName, MenuKey, LevelID, CDate, MDate) VALUES
    (1, 0, 'Departments', 'ManageDepartments', 1, NOW(), NOW()),
    (2, 0, 'Accounts', 'ManageAccounts', 1, NOW(), NOW()),
    (3, 0, 'Transfer Keys', 'ManageTransferKeys', 1, NOW(), NOW()),
    (4, 0, 'Programmers', 'ManageProgrammers', 1, NOW(), NOW()),
    (5, 0, 'Lock Groups', 'ManageLockgroups', 1, NOW(), NOW()),
    (6, 0, 'Locks', 'ManageLocks', 1, NOW(), NOW()),
    (7, 0, 'Key Groups', 'ManageKeygroups', 1, NOW(), NOW()),
    (8, 0, 'User Keys', 'ManageKeys', 1, NOW(), NOW()),
    (9, 0, 'Users', 'ManageUsers', 1, NOW(), NOW()),
    (10, 0, 'Management Options', 'ManagementOptions', 1, NOW(), NOW()),
    (11, 10, 'Access Right Profiles', 'AccessRightsProfilesManagement', 2, NOW(), NOW()),
    (12, 10, 'Asset Types', 'AssetTypeManagement', 2, NOW(), NOW()),
    (13, 10, 'Reports', 'ReportsManagement', 2, NOW(), NOW()),
    (14, 10, 'Stations', 'StationsManagement', 2, NOW(), NOW()),
    (15, 10, 'Organization', 'OrganizationManagement', 2, NOW(), NOW()),
    (16, 10, 'Report Groups', 'ReportGroupManagement', 2, NOW(), NOW()),
    (17, 10, 'User Report Groups', 'UserReportGroupsManagement', 2, NOW(), NOW()),
    (18, 10, 'Roles', 'RoleManagement', 2, NOW(), NOW()),
    (19, 10, 'Settings', 'SettingsEditGeneralInformation', 2, NOW(), NOW()),
    (20, 1, 'Add Department', 'DepartmentsAddGeneralInformation', 2, NOW(), NOW()),
    (21, 1, 'Edit Department', 'DepartmentsEditGeneralInformation', 2, NOW(), NOW()),
    (22, 1, 'Delete Department', 'DepartmentsDeleteSelectItem', 2, NOW(), NOW()),
    (23, 2, 'Add Account', 'AccountsAddGeneralInformation', 2, NOW(), NOW()),
    (24, 2, 'Edit Account', 'AccountsEditGeneralInformation', 2, NOW(), NOW()),
    (25, 2, 'Delete Account', 'AccountsDeleteSelectItem', 2, NOW(), NOW()),
    (26, 3, 'Add Transfer Key', 'TransferKeysAddGeneralInformation', 2, NOW(), NOW()),
    (27, 3, 'Edit Transfer Key', 'TransferKeysEditGeneralInformation', 2, NOW(), NOW()),
    (28, 3, 'Delete Transfer Key', 'TransferKeysDeleteSelectItem', 2, NOW(), NOW()),
    (29, 4, 'Add Programmer', 'ProgrammersAddGeneralInformation', 2, NOW(), NOW()),
    (30, 4, 'Edit Programmer', 'ProgrammersEditGeneralInformation', 2, NOW(), NOW()),
    (31, 4, 'Delete Programmer', 'ProgrammersDeleteSelectItem', 2, NOW(), NOW()),
    (32, 5, 'Add Lock Group', 'LockgroupsAddGeneralInformation', 2, NOW(), NOW()),
    (33, 5, 'Edit Lock Group', 'LockgroupsEditGeneralInformation', 2, NOW(), NOW()),
    (34, 5, 'Delete Lock Group', 'LockgroupsDeleteSelectItem', 2, NOW(), NOW()),
    (35, 6, 'Add Lock', 'LocksAddGeneralInformation', 2, NOW(), NOW()),
    (36, 6, 'Edit Lock', 'LocksEditGeneralInformation', 2, NOW(), NOW()),
    (37, 6, 'Delete Lock', 'LocksDeleteSelectItem', 2, NOW(), NOW()),
    (38, 7, 'Add Key Group', 'KeygroupsAddGeneralInformation', 2, NOW(), NOW()),
    (39, 7, 'Edit Key Group', 'KeygroupsEditGeneralInformation', 2, NOW(), NOW()),
    (40, 7, 'Delete Key Group', 'KeygroupsDeleteSelectItem', 2, NOW(), NOW()),
    (41, 8, 'Add User Key', 'UserKeysAddGeneralInformation', 2, NOW(), NOW()),
    (42, 8, 'Edit User Key', 'UserKeysEditGeneralInformation', 2, NOW(), NOW()),
    (43, 8, 'Delete User Key', 'UserKeysDeleteSelectItem', 2, NOW(), NOW()),
    (44, 8, 'Activate User Keys', 'UserKeysActivations', 2, NOW(), NOW()),
    (45, 9, 'Add User', 'UsersAddGeneralInformation', 2, NOW(), NOW()),
    (46, 9, 'Edit User', 'UsersEditGeneralInformation', 2, NOW(), NOW()),
    (47, 9, 'Delete User', 'UsersDeleteSelectItem', 2, NOW(), NOW()),
    (48, 11, 'Add Access Right Profile', 'AccessRightsProfilesAddGeneralInformation', 3, NOW(), NOW()),
    (49, 11, 'Edit Access Right Profile', 'AccessRightsProfilesEditGeneralInformation', 3, NOW(), NOW()),
    (50, 11, 'Delete Access Right Profile', 'AccessRightsProfilesDeleteSelectItem', 3, NOW(), NOW()),
    (51, 12, 'Add Asset Type', 'AssetTypeAddGeneralInformation', 3, NOW(), NOW()),
    (52, 12, 'Edit Asset Type', 'AssetTypeEditGeneralInformation', 3, NOW(), NOW()),
    (53, 12, 'Delete Asset Type', 'AssetTypeDeleteSelectItem', 3, NOW(), NOW()),
    (54, 13, 'User Key List', 'ReportsUserKeyList', 3, NOW(), NOW()),
    (55, 14, 'Add Station', 'StationsAddGeneralInformation', 3, NOW(), NOW()),
    (56, 14, 'Edit Station', 'StationsEditGeneralInformation', 3, NOW(), NOW()),
    (57, 14, 'Delete Station', 'StationsDeleteSelectItem', 3, NOW(), NOW()),
    (58, 16, 'Add Report Group', 'ReportGroupAddGeneralInformation', 3, NOW(), NOW()),
    (59, 16, 'Edit Report Group', 'ReportGroupEditGeneralInformation', 3, NOW(), NOW()),
    (60, 16, 'Delete Report Group', 'ReportGroupDeleteSelectItem', 3, NOW(), NOW()),
    (61, 17, 'Add User Report Group', 'UserReportGroupsAddGeneralInformation', 3, NOW(), NOW()),
    (62, 17, 'Edit User Report Group', 'UserReportGroupsEditGeneralInformation', 3, NOW(), NOW()),
    (63, 17, 'Delete User Report Group', 'UserReportGroupsDeleteSelectItem', 3, NOW(), NOW()),
    (64, 18, 'Add Role', 'RoleAddGeneralInformation', 3, NOW(), NOW()),
    (65, 18, 'Edit Role', 'RoleEditGeneralInformation', 3, NOW(), NOW()),
    (66, 18, 'Delete Role', 'RoleDeleteSelectItem', 3, NOW(), NOW());

CREATE TABLE IF NOT EXISTS sysroles (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    RoleName NVARCHAR(100) NOT NULL UNIQUE,
    Descriptions NVARCHAR(200) NULL,
    CDate DATETIME NULL,
    MDate DATETIME NULL
);
CREATE TABLE IF NOT EXISTS sysrolepermissions (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    RoleID INT NOT NULL,
    MenuID INT NOT NULL,
    UNIQUE KEY (RoleID, MenuID)
);
INSERT IGNORE INTO sysroles (ID, RoleName, Descriptions, CDate, MDate) VALUES (1, 'Administrator', 'Super administrator', NOW(), NOW());
INSERT IGNORE INTO sysrolepermissions (RoleID, MenuID) SELECT 1, m.ID FROM sysmenus m;

-- offset (a reserved word in MariaDB, so `offset`): hours east of UTC, what Slot adds to a UTC
-- time; name: the offset as TimezoneHelper.GetLocalTimezone writes it
CREATE TABLE IF NOT EXISTS timezones (
    id INT AUTO_INCREMENT PRIMARY KEY,
    name VARCHAR(20) NOT NULL UNIQUE,
    `offset` DECIMAL(4,2) NOT NULL
);
INSERT IGNORE INTO timezones (id, name, `offset`) VALUES
    (1, '-12:00', -12), (2, '-11:00', -11), (3, '-10:00', -10), (4, '-09:30', -9.5), (5, '-09:00', -9),
    (6, '-08:00', -8), (7, '-07:00', -7), (8, '-06:00', -6), (9, '-05:00', -5), (10, '-04:00', -4),
    (11, '-03:30', -3.5), (12, '-03:00', -3), (13, '-02:00', -2), (14, '-01:00', -1), (15, '+00:00', 0),
    (16, '+01:00', 1), (17, '+02:00', 2), (18, '+03:00', 3), (19, '+03:30', 3.5), (20, '+04:00', 4),
    (21, '+04:30', 4.5), (22, '+05:00', 5), (23, '+05:30', 5.5), (24, '+05:45', 5.75), (25, '+06:00', 6),
    (26, '+06:30', 6.5), (27, '+07:00', 7), (28, '+08:00', 8), (29, '+08:45', 8.75), (30, '+09:00', 9),
    (31, '+09:30', 9.5), (32, '+10:00', 10), (33, '+10:30', 10.5), (34, '+11:00', 11), (35, '+12:00', 12),
    (36, '+12:45', 12.75), (37, '+13:00', 13), (38, '+14:00', 14);

DELIMITER //

-- a system setting (settings, clientId 0)
CREATE OR REPLACE FUNCTION ufn_GetSysSetting(settingName NVARCHAR(50)) RETURNS NVARCHAR(200) READS SQL DATA
BEGIN
    RETURN (SELECT s.value FROM settings s WHERE s.clientId = 0 AND s.name = settingName);
END //

CREATE OR REPLACE PROCEDURE usp_SetSysSetting(IN settingName NVARCHAR(50), IN settingValue NVARCHAR(200))
BEGIN
    INSERT INTO settings (clientId, name, value) VALUES (0, settingName, settingValue)
    ON DUPLICATE KEY UPDATE value = VALUES(value);
END //

-- accounts and sign-in

-- a row when a station runs on this machine
CREATE OR REPLACE PROCEDURE usp_CheckCPUHardDisk(IN cpuID NVARCHAR(100), IN hddID NVARCHAR(100), OUT return_value BIGINT)
BEGIN
    SELECT s.id FROM stations s WHERE s.cpuId = cpuID AND s.hddId = hddID;
    SET return_value = 0;
END //

-- a new session on a registered machine; an account signed in on the same platform is refused
-- (102) unless kickoff, which kills its session off
CREATE OR REPLACE PROCEDURE usp_login(IN cpuID NVARCHAR(100), IN hddID NVARCHAR(100), IN login NVARCHAR(50),
    IN pwd VARCHAR(32), IN kickoff TINYINT, IN platformType INT, IN timezone VARCHAR(20), OUT return_value BIGINT)
BEGIN
    DECLARE acct INT;
    DECLARE newSession VARCHAR(50) DEFAULT UUID();
    DECLARE previousLogin DATETIME;
    SET acct = (SELECT a.ID FROM accounts a WHERE a.loginName = login AND a.pwdHash = pwd);
    SET previousLogin = (SELECT a.lastLogin FROM accounts a WHERE a.ID = acct);
    IF NOT EXISTS (SELECT 1 FROM stations s WHERE s.cpuId = cpuID AND s.hddId = hddID) THEN
        SET return_value = 103;
    ELSEIF acct IS NULL THEN
        SET return_value = 1045;
    ELSEIF NOT IFNULL(kickoff, 0) AND EXISTS (SELECT 1 FROM sessions x WHERE x.accountId = acct
               AND x.platformType = IFNULL(platformType, 0) AND x.statusId = 1) THEN
        SET return_value = 102;
    ELSE
        UPDATE sessions x SET x.statusId = 3, x.logoutTime = NOW()
        WHERE x.accountId = acct AND x.platformType = IFNULL(platformType, 0) AND x.statusId = 1;
        INSERT INTO sessions (accountId, session, platformType, cpuId, hddId, timezone, loginTime)
        VALUES (acct, newSession, IFNULL(platformType, 0), cpuID, hddID, timezone, NOW());
        UPDATE accounts a SET a.lastLogin = NOW() WHERE a.ID = acct;
        SELECT a.ID AS accountId, newSession AS session, a.typeId, r.RoleName AS typeName, d.nameLang1 AS deptName,
               a.departmentId AS deptId, a.fnameLang1 AS fname, a.lnameLang1 AS lname, a.email, previousLogin AS lastlogin,
               IFNULL((SELECT s.value FROM settings s WHERE s.clientId = a.clientId AND s.name = 'Language'),
                      ufn_GetSysSetting('Language')) AS language
        FROM accounts a LEFT JOIN sysroles r ON r.ID = a.typeId LEFT JOIN departments d ON d.ID = a.departmentId
        WHERE a.ID = acct;
        SET return_value = 0;
    END IF;
END //

-- 0 while the session Login handed out is signed in, else 101
CREATE OR REPLACE PROCEDURE usp_verifySession(IN accountId INT, IN session VARCHAR(50), OUT return_value BIGINT)
BEGIN
    SET return_value = IF(EXISTS (SELECT 1 FROM sessions x WHERE x.accountId = accountId AND x.session = session
                                  AND x.statusId = 1), 0, 101);
END //

CREATE OR REPLACE PROCEDURE usp_logout(IN accountid INT, IN session VARCHAR(50), IN platformType INT, OUT return_value BIGINT)
BEGIN
    UPDATE sessions x SET x.statusId = 2, x.logoutTime = NOW()
    WHERE x.accountId = accountid AND x.session = session AND x.statusId = 1;
    SET return_value = 0;
END //

-- the roles, each management flag set (not null) when the role has that menu
CREATE OR REPLACE PROCEDURE usp_getAccountTypes(IN accountid INT, IN session VARCHAR(50), OUT return_value BIGINT)
BEGIN
    SELECT r.ID AS id, r.RoleName AS name, r.Descriptions AS `desc`,
           MAX(IF(m.MenuKey = 'ManageAccounts', 1, NULL)) AS accountManagement,
           MAX(IF(m.MenuKey = 'ManageTransferKeys', 1, NULL)) AS transKeyManagement,
           MAX(IF(m.MenuKey = 'ManageProgrammers', 1, NULL)) AS dormeniaConnectManagement,
           MAX(IF(m.MenuKey = 'ManageDepartments', 1, NULL)) AS departmentManagement,
           MAX(IF(m.MenuKey = 'SettingsEditGeneralInformation', 1, NULL)) AS systemSettings,
           MAX(IF(m.MenuKey = 'StationsManagement', 1, NULL)) AS clientMachineSettings
    FROM sysroles r LEFT JOIN sysrolepermissions p ON p.RoleID = r.ID LEFT JOIN sysmenus m ON m.ID = p.MenuID
    GROUP BY r.ID, r.RoleName, r.Descriptions ORDER BY r.ID;
    SET return_value = 0;
END //

-- how many other accounts have this login name
CREATE OR REPLACE PROCEDURE usp_CheckAccountUserNameExist(IN accountid INT, IN session VARCHAR(50), IN username NVARCHAR(50),
    IN id INT, OUT return_value BIGINT)
BEGIN
    DECLARE n INT;
    SET n = (SELECT COUNT(*) FROM accounts a WHERE a.loginName = username AND a.ID <> IFNULL(id, 0));
    SELECT n AS result;
    SET return_value = 0;
END //

-- how many other accounts have this first and last name in either language
CREATE OR REPLACE PROCEDURE usp_CheckAccountFirstLastNameExist(IN accountid INT, IN session VARCHAR(50),
    IN fnamelang1 NVARCHAR(50), IN fnamelang2 NVARCHAR(50), IN lnamelang1 NVARCHAR(50), IN lnamelang2 NVARCHAR(50),
    IN id INT, OUT return_value BIGINT)
BEGIN
    DECLARE n INT;
    SET n = (SELECT COUNT(*) FROM accounts a WHERE a.ID <> IFNULL(id, 0)
             AND ((a.fnameLang1 = fnamelang1 AND a.lnameLang1 = lnamelang1)
                  OR (IFNULL(fnamelang2, '') <> '' AND a.fnameLang2 = fnamelang2 AND a.lnameLang2 = lnamelang2)));
    SELECT n AS result;
    SET return_value = 0;
END //

-- an account's password expires PasswordExpiredDays after it was set (never when 0)
CREATE OR REPLACE PROCEDURE usp_GetAccountUserStatus(IN accountid INT, IN session VARCHAR(50), IN accUsrId INT, OUT return_value BIGINT)
BEGIN
    DECLARE days INT DEFAULT IFNULL(ufn_GetSysSetting('PasswordExpiredDays'), 0);
    DECLARE expires DATETIME;
    SET expires = (SELECT IF(days > 0, a.pwdChangedDate + INTERVAL days DAY, NULL) FROM accounts a WHERE a.ID = accUsrId);
    SELECT a.isLocked AS IsLocked, IF(expires <= NOW(), 1, 0) AS IsExpired, expires AS ExpiredDate, days AS ExpiredDays,
           IF(expires IS NULL, 0, GREATEST(DATEDIFF(expires, NOW()), 0)) AS DaysLeftBeforeExp
    FROM accounts a WHERE a.ID = accUsrId;
    SET return_value = 0;
END //

-- 1 when the password is the account's
CREATE OR REPLACE PROCEDURE usp_CheckPasswordByAccountUserId(IN accountid INT, IN session VARCHAR(50), IN accUsrId INT,
    IN password VARCHAR(32), OUT return_value BIGINT)
BEGIN
    DECLARE n INT;
    SET n = (SELECT COUNT(*) FROM accounts a WHERE a.ID = accUsrId AND a.pwdHash = password);
    SELECT n AS result;
    SET return_value = 0;
END //

-- the number of accounts changed
CREATE OR REPLACE PROCEDURE usp_ChangeLoginPasswordById(IN accountid INT, IN session VARCHAR(50), IN accUsrId INT,
    IN newPassword VARCHAR(32), OUT return_value BIGINT)
BEGIN
    DECLARE n INT;
    UPDATE accounts a SET a.pwdHash = newPassword, a.pwdChangedDate = NOW() WHERE a.ID = accUsrId;
    SET n = ROW_COUNT();
    SELECT n AS result;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_createAccount(IN accountid INT, IN session VARCHAR(50), IN typeid INT, IN deptid INT,
    IN login NVARCHAR(50), IN pwd VARCHAR(32), IN picuture LONGBLOB, IN fnameLang1 NVARCHAR(50), IN fnameLang2 NVARCHAR(50),
    IN lnameLang1 NVARCHAR(50), IN lnameLang2 NVARCHAR(50), IN titleLang1 NVARCHAR(100), IN titleLang2 NVARCHAR(100),
    IN email NVARCHAR(100), OUT return_value BIGINT)
BEGIN
    IF EXISTS (SELECT 1 FROM accounts a WHERE a.loginName = login) THEN
        SET return_value = 3081;
    ELSE
        INSERT INTO accounts (loginName, pwdHash, typeId, departmentId, picture, fnameLang1, fnameLang2, lnameLang1,
                              lnameLang2, jobtitleLang1, jobtitleLang2, email, pwdChangedDate)
        VALUES (login, pwd, typeid, NULLIF(deptid, 0), picuture, IFNULL(fnameLang1, ''), fnameLang2,
                IFNULL(lnameLang1, ''), lnameLang2, titleLang1, titleLang2, email, NOW());
        SET return_value = 0;
    END IF;
END //

CREATE OR REPLACE PROCEDURE usp_getAccounts(IN accountid INT, IN session VARCHAR(50), OUT return_value BIGINT)
BEGIN
    SELECT a.ID, a.typeId, r.RoleName AS typeName, a.departmentId AS deptId, d.nameLang1, d.nameLang2,
           a.loginName AS login, a.pwdHash AS pwd, a.picture AS picuture, a.fnameLang1, a.fnameLang2, a.lnameLang1,
           a.lnameLang2, a.jobtitleLang1, a.jobtitleLang2, a.email
    FROM accounts a LEFT JOIN sysroles r ON r.ID = a.typeId LEFT JOIN departments d ON d.ID = a.departmentId
    ORDER BY a.ID;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_updateAccount(IN accountId INT, IN session VARCHAR(50), IN id INT, IN typeid INT,
    IN deptId INT, IN login NVARCHAR(50), IN pwd VARCHAR(32), IN picuture LONGBLOB, IN fnameLang1 NVARCHAR(50),
    IN fnameLang2 NVARCHAR(50), IN lnameLang1 NVARCHAR(50), IN lnameLang2 NVARCHAR(50), IN jobtitleLang1 NVARCHAR(100),
    IN jobtitleLang2 NVARCHAR(100), IN email NVARCHAR(100), OUT return_value BIGINT)
BEGIN
    IF EXISTS (SELECT 1 FROM accounts a WHERE a.loginName = login AND a.ID <> id) THEN
        SET return_value = 3081;
    ELSE
        UPDATE accounts a SET a.typeId = typeid, a.departmentId = NULLIF(deptId, 0), a.loginName = login,
               a.pwdChangedDate = IF(a.pwdHash = pwd, a.pwdChangedDate, NOW()), a.pwdHash = pwd, a.picture = picuture,
               a.fnameLang1 = IFNULL(fnameLang1, ''), a.fnameLang2 = fnameLang2, a.lnameLang1 = IFNULL(lnameLang1, ''),
               a.lnameLang2 = lnameLang2, a.jobtitleLang1 = jobtitleLang1, a.jobtitleLang2 = jobtitleLang2, a.email = email
        WHERE a.ID = id;
        SET return_value = 0;
    END IF;
END //

CREATE OR REPLACE PROCEDURE usp_getAccountPasswordById(IN accountid INT, IN session VARCHAR(50), IN loginUserId INT,
    OUT return_value BIGINT)
BEGIN
    SELECT a.pwdHash AS pwd FROM accounts a WHERE a.ID = loginUserId;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_deleteAccount(IN accountId INT, IN session VARCHAR(50), IN id INT, OUT return_value BIGINT)
BEGIN
    DELETE FROM sessions WHERE sessions.accountId = id;
    DELETE FROM accounts WHERE accounts.ID = id;
    SET return_value = 0;
END //

-- roles and menus

CREATE OR REPLACE PROCEDURE usp_GetSysMenus(IN AccountId INT, IN Session VARCHAR(50), OUT return_value BIGINT)
BEGIN
    SELECT m.ID, m.MenuKey, m.MenuName, m.ParentID, m.LevelID, m.StatusId, m.PlatformType, m.CDate, m.MDate
    FROM sysmenus m ORDER BY m.ID;
    SET return_value = 0;
END //

-- the roles whose name or description holds the keywords (all for none)
CREATE OR REPLACE PROCEDURE usp_GetSysRoles(IN AccountId INT, IN Session VARCHAR(50), IN Keywords NVARCHAR(100), OUT return_value BIGINT)
BEGIN
    SELECT r.ID, r.RoleName, r.Descriptions FROM sysroles r
    WHERE IFNULL(Keywords, '') = '' OR r.RoleName LIKE CONCAT('%', Keywords, '%') OR r.Descriptions LIKE CONCAT('%', Keywords, '%')
    ORDER BY r.ID;
    SET return_value = 0;
END //

-- the menus of a role; RoleId 0: of the signed-in account's role
CREATE OR REPLACE PROCEDURE usp_GetSysRolePermissions(IN AccountId INT, IN Session VARCHAR(50), IN RoleId INT, OUT return_value BIGINT)
BEGIN
    DECLARE rid INT DEFAULT IFNULL(RoleId, 0);
    IF rid = 0 THEN
        SET rid = (SELECT a.typeId FROM accounts a WHERE a.ID = AccountId);
    END IF;
    SELECT p.ID, p.RoleID, p.MenuID, m.MenuName, m.ParentID, m.LevelID, m.PlatformType
    FROM sysrolepermissions p JOIN sysmenus m ON m.ID = p.MenuID
    WHERE p.RoleID = rid ORDER BY m.ID;
    SET return_value = 0;
END //

-- RoleXml: a SysRole as SerializationHelper writes it:
-- <SysRole><ID/><RoleName/><Descriptions/><Permissions><int>menu id</int>...</Permissions></SysRole>
CREATE OR REPLACE PROCEDURE usp_CreateSysRoles(IN AccountId INT, IN Session VARCHAR(50), IN RoleXml LONGTEXT, OUT return_value BIGINT)
BEGIN
    DECLARE vName NVARCHAR(100) DEFAULT ExtractValue(RoleXml, '/SysRole/RoleName');
    DECLARE newId INT;
    DECLARE i INT DEFAULT 1;
    IF EXISTS (SELECT 1 FROM sysroles r WHERE r.RoleName = vName) THEN
        SET return_value = 1000021;
    ELSE
        INSERT INTO sysroles (RoleName, Descriptions, CDate, MDate)
        VALUES (vName, ExtractValue(RoleXml, '/SysRole/Descriptions'), NOW(), NOW());
        SET newId = LAST_INSERT_ID();
        WHILE i <= ExtractValue(RoleXml, 'count(/SysRole/Permissions/int)') DO
            INSERT IGNORE INTO sysrolepermissions (RoleID, MenuID)
            SELECT newId, m.ID FROM sysmenus m WHERE m.ID = ExtractValue(RoleXml, '/SysRole/Permissions/int[$i]');
            SET i = i + 1;
        END WHILE;
        SET return_value = 0;
    END IF;
END //

-- MenuIds: the role's menu ids, comma-separated
CREATE OR REPLACE PROCEDURE usp_UpdateSysRoles(IN AccountId INT, IN Session VARCHAR(50), IN RoleId INT, IN RoleName NVARCHAR(100),
    IN Descriptions NVARCHAR(200), IN MenuIds TEXT, OUT return_value BIGINT)
BEGIN
    IF EXISTS (SELECT 1 FROM sysroles r WHERE r.RoleName = RoleName AND r.ID <> RoleId) THEN
        SET return_value = 1000022;
    ELSE
        UPDATE sysroles r SET r.RoleName = RoleName, r.Descriptions = Descriptions, r.MDate = NOW() WHERE r.ID = RoleId;
        DELETE FROM sysrolepermissions WHERE sysrolepermissions.RoleID = RoleId;
        INSERT INTO sysrolepermissions (RoleID, MenuID)
        SELECT r.ID, m.ID FROM sysroles r JOIN sysmenus m ON FIND_IN_SET(m.ID, REPLACE(IFNULL(MenuIds, ''), ' ', '')) > 0
        WHERE r.ID = RoleId;
        SET return_value = 0;
    END IF;
END //

-- refused (1000023) while an account has the role
CREATE OR REPLACE PROCEDURE usp_DeleteSysRoles(IN AccountId INT, IN Session VARCHAR(50), IN RoleId INT, OUT return_value BIGINT)
BEGIN
    IF EXISTS (SELECT 1 FROM accounts a WHERE a.typeId = RoleId) THEN
        SET return_value = 1000023;
    ELSE
        DELETE FROM sysrolepermissions WHERE sysrolepermissions.RoleID = RoleId;
        DELETE FROM sysroles WHERE sysroles.ID = RoleId;
        SET return_value = 0;
    END IF;
END //

-- a row when a role has the name
CREATE OR REPLACE PROCEDURE usp_CheckIsSysRoleNameExisted(IN AccountId INT, IN Session VARCHAR(50), IN RoleName NVARCHAR(100),
    OUT return_value BIGINT)
BEGIN
    SELECT r.ID FROM sysroles r WHERE r.RoleName = RoleName;
    SET return_value = 0;
END //

-- the accounts that have the role
CREATE OR REPLACE PROCEDURE usp_CheckRole2Accounts(IN AccountId INT, IN Session VARCHAR(50), IN RoleId INT, OUT return_value BIGINT)
BEGIN
    SELECT a.ID FROM accounts a WHERE a.typeId = RoleId;
    SET return_value = 0;
END //

-- database and system settings

-- the database backup the settings describe (no errorIndex: the C# sends no parameters)
CREATE OR REPLACE PROCEDURE usp_GetBackupSettings()
BEGIN
    SELECT ufn_GetSysSetting('backupPath') AS backupPath, ufn_GetSysSetting('frequentType') AS frequentType,
           ufn_GetSysSetting('backupDays') AS backupDays, ufn_GetSysSetting('backupTime') AS backupTime;
END //

-- keeps the backup settings; SQL Server's backup job has no counterpart in MariaDB
CREATE OR REPLACE PROCEDURE usp_ResetBackupSettingsAndJob(IN bkPath NVARCHAR(200), IN freqType NVARCHAR(50), IN bkDay TINYINT,
    IN bkTime INT, OUT return_value BIGINT)
BEGIN
    CALL usp_SetSysSetting('backupPath', bkPath);
    CALL usp_SetSysSetting('frequentType', freqType);
    CALL usp_SetSysSetting('backupDays', bkDay);
    CALL usp_SetSysSetting('backupTime', bkTime);
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_GetSysSettings(IN AccountId INT, IN Session VARCHAR(50), OUT return_value BIGINT)
BEGIN
    SELECT ufn_GetSysSetting('BlacklistUskTimes') AS BlacklistUskTimes, ufn_GetSysSetting('UserKeyExpiredDays') AS UserKeyExpiredDays,
           ufn_GetSysSetting('UnusedDays') AS UnusedDays, ufn_GetSysSetting('UnlockHours') AS UnlockHours,
           ufn_GetSysSetting('PasswordExpiredDays') AS PasswordExpiredDays,
           ufn_GetSysSetting('ResendNoticeMinutes') AS ResendNoticeMinutes;
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_UpdateSysSettings(IN AccountId INT, IN Session VARCHAR(50), IN blacklistUskTimes INT,
    IN unusedDays INT, IN unlockHours INT, IN expDays INT, IN pwdExpDays INT, IN resendMinutes INT, OUT return_value BIGINT)
BEGIN
    CALL usp_SetSysSetting('BlacklistUskTimes', blacklistUskTimes);
    CALL usp_SetSysSetting('UnusedDays', unusedDays);
    CALL usp_SetSysSetting('UnlockHours', unlockHours);
    CALL usp_SetSysSetting('UserKeyExpiredDays', expDays);
    CALL usp_SetSysSetting('PasswordExpiredDays', pwdExpDays);
    CALL usp_SetSysSetting('ResendNoticeMinutes', resendMinutes);
    SET return_value = 0;
END //

CREATE OR REPLACE PROCEDURE usp_getTimezones(OUT return_value BIGINT)
BEGIN
    SELECT t.id, t.name, t.`offset` FROM timezones t ORDER BY t.`offset`;
    SET return_value = 0;
END //

DELIMITER ;
