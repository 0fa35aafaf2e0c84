-- 104 CyvaNex.DataAccess (005): what only 005's own helpers need, those 004 does not call
-- (CgsMobileHelper, FootPrintTicketHelper, part of CgsUserKeyHelper). Parameter names as the C#
-- sends them (without @); a ReturnValue parameter is OUT return_value; result columns as the C#
-- reads them, or, where a helper hands back a DataTable/DataSet nobody reads, named like the
-- columns of the sibling procedures. Table columns are always qualified (a parameter of the same
-- name would win). The tables are the ones database/ holds (keys, locks, lockgroups = sites,
-- accessrights, KeyUsers, Keyuser_Keys, assettypes, keyassettypes, settings) and the CyvaNex
-- tables of 104_cyvanex.sql and 104_cyvanex_app.sql, repeated here with the same shape where this
-- file needs them, so that it loads alone.

-- a site's client, which its settings (CHECKGPS) and way points belong to (0: the system's own);
-- statusId 2: a site in use (103_locks.sql)
ALTER TABLE lockgroups ADD COLUMN IF NOT EXISTS clientId INT NOT NULL DEFAULT 0,
    ADD COLUMN IF NOT EXISTS statusId INT NULL;

-- the sites as CgsUserKeyHelper's inline SQL names them (GetLockGroupRadAcc): the lock groups
-- themselves, SiteRefId being the lock group's id
CREATE OR REPLACE VIEW Acsysx_sites AS
    SELECT g.id AS SiteRefId, g.siteId AS SiteId, g.name AS SiteName, g.latitude, g.longitude, g.clientId AS ClientId
    FROM lockgroups g;
CREATE OR REPLACE VIEW DormeniaX_Sites AS
    SELECT g.id AS SiteRefId, g.siteId AS SiteId, g.name AS SiteName, g.latitude, g.longitude, g.clientId AS ClientId
    FROM lockgroups g;

-- a client's named way points, where a GPS check may be made instead of at the site
CREATE TABLE IF NOT EXISTS iAMS_Waypoints (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    ClientId INT NOT NULL DEFAULT 0,
    WaypointName NVARCHAR(100) NOT NULL,
    latitude VARCHAR(30) NULL,
    longitude VARCHAR(30) NULL
);

DELIMITER //

-- CgsUserKeyHelper ---------------------------------------------------------------------------------

-- IsGuardKey: a guard's key is one that opens the asset type Guard (103_keyusers.sql)
CREATE OR REPLACE FUNCTION ufn_CheckIsGuardUser(keyId INT) RETURNS BOOLEAN READS SQL DATA
    RETURN EXISTS (SELECT 1 FROM keyassettypes ka JOIN assettypes a ON a.ID = ka.AssetTypeId
                   WHERE ka.KeyId = keyId AND a.TypeName = 'Guard') //

-- CgsMobileHelper ----------------------------------------------------------------------------------

-- rightIds "3-17-42": the rights now on the key (in force) or gone from it (deleted), as the
-- encoder's own procedures mark one right at a time (007_mineria.sql)
CREATE OR REPLACE PROCEDURE usp_ACUpdateSetAccessRights(IN rightIds VARCHAR(4000))
BEGIN
    UPDATE accessrights a SET a.onKey = 1
    WHERE FIND_IN_SET(a.id, REPLACE(rightIds, '-', ',')) > 0 AND a.statusId = 1;
END //

CREATE OR REPLACE PROCEDURE usp_ACUpdateDeleteAccessRights(IN rightIds VARCHAR(4000))
BEGIN
    UPDATE accessrights a SET a.onKey = 1
    WHERE FIND_IN_SET(a.id, REPLACE(rightIds, '-', ',')) > 0 AND a.statusId = 2;
END //

DELIMITER ;
