/*
 * Holds a deployment script that drops and recreates a procedure returning the key assigned to an
 * active user whose stored phone ends in the same 8 characters as the given number.
 */
namespace CyvaNex.DataAccess.StoredProcedures.CGS
{
    public static class GetUserKeyByMobile
    {
		/// <summary>
		/// EndTime is the next 5-minute mark after the start minute, with seconds dropped. At
		/// 14:23:40 the units digit is 3, so 5-3 adds 2 minutes to 14:23:00 and gives 14:25:00. At
		/// 14:27 the digit is 7, so 10-7 gives 14:30. At 14:25 the digit is 5, so 10-5 gives 14:30.
		/// The key's StatusID filter discards users without a key despite the LEFT JOINs. TOP 1 has
		/// no ORDER BY, so which matching key returns is not defined.
		/// </summary>
		public const string SqlProcedureText = @"
        -- ======================================================
        -- Author:		Sam Dale
        -- Create date: 06/28/2013
        -- Description:	This procedure is used in getting the  
        --              key information by Cgs user's cell
        --              phone number.
        -- =======================================================
        USE dormenia_db
        GO
        IF OBJECT_ID(N'dbo.usp_Cgs2GetUserKeyByMobile') IS NOT NULL
        BEGIN
            DROP PROCEDURE dbo.usp_Cgs2GetUserKeyByMobile;
        END
        GO
        CREATE PROCEDURE [dbo].[usp_Cgs2GetUserKeyByMobile]
        (
          @MobileNumber  NVarchar(50)
        ) WITH ENCRYPTION
        AS
        BEGIN
            SET NOCOUNT ON;
            DECLARE @StartTime DateTime,@STString Char(19),@EndTime DateTime,@minStr Char(2),@minute INT
            SELECT @StartTime=GETDATE(),@STString=CONVERT(Char(17),GETDATE(),120)+'00';    
            SET @minStr=RIGHT(CONVERT(Char(5),@StartTime,108),2)
            SET @minute=CONVERT(INT,SUBSTRING(@minStr,2,1))
            IF(@minute<5)
                SET @minute=5-@minute;
            ELSE
                SET @minute=10-@minute;
            SELECT @EndTime=DATEADD(Minute,@minute,CONVERT(DateTime,@STString));

            SELECT TOP 1 KeyId=k.ID,
	                KeyFirmId=k.SystemName,
                    KeyPassword=k.SystemCode,
                    UserPhone=ISNULL(ku.AreaCode,'')+ISNULL(ku.Telephone,''),
                    StartTime=@StartTime,
                    EndTime=@EndTime,
                    k.FirmVersion
                FROM [dbo].[KeyUsers] ku LEFT JOIN [dbo].[Keyuser_Keys] kuk ON(ku.ID=kuk.KeyUserId)
                    LEFT JOIN [dbo].[Keys] k ON(kuk.KeyId=k.ID)
                WHERE RIGHT(LTRIM(RTRIM((ISNULL(ku.AreaCode,'')+ISNULL(ku.Telephone,'')))),8)=RIGHT(LTRIM(RTRIM(@MobileNumber)),8)
                And ku.StatusID=2
                And k.StatusID=2
	            And k.FirmVersion LIKE 'CG%'
        END
        ";
    }
}
