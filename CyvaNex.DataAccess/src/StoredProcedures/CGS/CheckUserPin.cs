/*
 * Holds a deployment script, split by GO lines into batches, that drops and recreates a procedure
 * counting keys rows whose ID equals @KeyId and whose PIN, with NULL read as '0000', equals
 * @PinCode.
 */
namespace CyvaNex.DataAccess.StoredProcedures.CGS
{
	public static class CheckUserPin
	{
		public const string SqlProcedureText = @"
        -- ====================================================
        -- Author:		Sam Dale
        -- Last Modified:06/21/2013
        -- Description:	This is used in checking the PIN 
        --              of a CGS key user .
        -- ====================================================
        USE dormenia_db
        GO
        IF OBJECT_ID(N'dbo.usp_Cgs2CheckUserPin') IS NOT NULL
        BEGIN
            DROP PROCEDURE dbo.usp_Cgs2CheckUserPin;
        END
        GO
        CREATE PROCEDURE [dbo].[usp_Cgs2CheckUserPin]
        (
         @KeyId    INT,
         @PinCode  VARCHAR(50)='0000'
        ) WITH ENCRYPTION
        AS
         BEGIN
          SELECT PinCount=COUNT(*) 
            FROM [dbo].[keys] 
           WHERE ID=@KeyId 
             And ISNULL(PIN,'0000')=@PinCode
         END
        ";

	}
}
