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

-- sites are the lock groups; the columns the site checks read (LockGroup's SiteId, NameLang1,
-- DepartID, Latitude, Longitude)
ALTER TABLE lockgroups ADD COLUMN IF NOT EXISTS siteId NVARCHAR(50) NULL, ADD COLUMN IF NOT EXISTS nameLang1 NVARCHAR(100) NULL,
    ADD COLUMN IF NOT EXISTS deptId INT NULL, ADD COLUMN IF NOT EXISTS latitude VARCHAR(30) NULL,
    ADD COLUMN IF NOT EXISTS longitude VARCHAR(30) NULL;
