-- 001 Dormenia.Common: the database error log. A procedure that fails records the error here and
-- hands its ID back as the error index; Logger.Write(BusinessException) reads the row with
-- usp_getDBErrorLog and appends it to the log.

CREATE TABLE IF NOT EXISTS DBErrorLog (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    ErrorNumber INT NULL,
    ErrorSeverity INT NULL,
    ErrorState INT NULL,
    ErrorProcedure NVARCHAR(128) NULL,
    ErrorMessage NVARCHAR(4000) NULL
);

DELIMITER //

CREATE OR REPLACE PROCEDURE usp_getDBErrorLog(IN errorId INT)
BEGIN
    SELECT l.ErrorNumber, l.ErrorSeverity, l.ErrorState, l.ErrorProcedure, l.ErrorMessage
    FROM DBErrorLog l WHERE l.ID = errorId;
END //

DELIMITER ;
