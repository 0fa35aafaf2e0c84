/*
 * Calls ticket-related stored procedures, each time building a parameter list that ends with a
 * BigInt @errorIndex parameter whose direction is ReturnValue. GetErrorIndexOfTickets hands back
 * an unread data reader from usp_CheckTicketAccessInfo. InsertFootprintsTickets turns the
 * procedure's return value into a success flag. The two update methods send sync identifiers and
 * do not read the return value. The methods keep no shared state, so they can be called in any
 * order.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

#region usings (Custom usings will be added under)
#endregion

namespace CyvaNex.DataAccess
{
    public class FootPrintTicketHelper
    {
        #region Public Methods (Write custom code between Begin/End Custom code tags)
        // Begin Custom code: Namespaces
        // End Custom code: Namespaces

        public SqlDataReader GetErrorIndexOfTickets(string connectString, int accountID, string xmlTicketAccessInfo)
        {
            SqlDataReader dataReader = null;

            SqlParameter parameterErrorIndex = new SqlParameter("@errorIndex", SqlDbType.BigInt);
            // A ReturnValue parameter receives the integer from the procedure's RETURN statement
            // rather than supplying an input.
            parameterErrorIndex.Direction = ParameterDirection.ReturnValue;

            List<SqlParameter> sqlParameterList = new List<SqlParameter>();

            sqlParameterList.Add(new SqlParameter("@AccountId", accountID));
            // The ticket access info travels as one XML string under the parameter name
            // @TickeAccessInfo.
            sqlParameterList.Add(new SqlParameter("@TickeAccessInfo", xmlTicketAccessInfo));
            sqlParameterList.Add(parameterErrorIndex);

            // The connection is not disposed here, because the returned reader still reads through
            // it after this method exits.
            SqlConnection connect = new SqlConnection(connectString);
            dataReader = SqlDataHelper.ExecuteDataReader(connect, "usp_CheckTicketAccessInfo", CommandType.StoredProcedure, sqlParameterList);
            return dataReader;
        }

        public bool InsertFootprintsTickets(string connectString, int accountID, string xmlTicketAccessInfo)
        {
            bool insertSucceed = true;

            SqlParameter parameterErrorIndex = new SqlParameter("@errorIndex", SqlDbType.BigInt);
            parameterErrorIndex.Direction = ParameterDirection.ReturnValue;

            List<SqlParameter> sqlParameterList = new List<SqlParameter>();

            sqlParameterList.Add(new SqlParameter("@AccountId", accountID));
            sqlParameterList.Add(new SqlParameter("@TickeAccessInfo", xmlTicketAccessInfo));
            sqlParameterList.Add(parameterErrorIndex);


            //No need to return DataReader
            SqlDataHelper.ExecuteCommand("usp_ImportTicketAccessInfo", sqlParameterList, true);

            // The return value is read only after ExecuteCommand has run; for example a return of
            // 5 gives true, while 0 or a negative value gives false. Because it goes through
            // int.Parse, a value outside the int range throws OverflowException, and a DBNull
            // value, whose ToString is empty, throws FormatException.
            insertSucceed = int.Parse(parameterErrorIndex.Value.ToString()) > 0 ? true : false;
            return insertSucceed;
        }

        /// <summary>
        /// Sends the ticket number and footPrintsTicketId to usp_UpdateFootprintsTicketSyncInfo;
        /// the return value parameter is attached but never read, so no outcome reaches the caller.
        /// </summary>
        public void UpdateFootprintsTicketSyncInfo(string connectString, string ticketNumber, int footPrintsTicketId)
        {
            SqlParameter parameterErrorIndex = new SqlParameter("@errorIndex", SqlDbType.BigInt);
            parameterErrorIndex.Direction = ParameterDirection.ReturnValue;

            List<SqlParameter> sqlParameterList = new List<SqlParameter>();

            sqlParameterList.Add(new SqlParameter("@ticketNumber", ticketNumber));
            sqlParameterList.Add(new SqlParameter("@footPrintsTicketId", footPrintsTicketId));
            sqlParameterList.Add(parameterErrorIndex);

            //No need to return DataReader
            SqlDataHelper.ExecuteCommand("usp_UpdateFootprintsTicketSyncInfo", sqlParameterList, true);
        }

        public void UpdateRoutineTicketSyncInfo(string connectString, string ticketNumber, int footPrintsTicketId, int dormeniaTicketID)
        {
            SqlParameter parameterErrorIndex = new SqlParameter("@errorIndex", SqlDbType.BigInt);
            parameterErrorIndex.Direction = ParameterDirection.ReturnValue;

            List<SqlParameter> sqlParameterList = new List<SqlParameter>();

            // Same as UpdateFootprintsTicketSyncInfo, but also passes dormeniaTicketID to
            // usp_UpdateRoutineTicketSyncInfo.
            sqlParameterList.Add(new SqlParameter("@ticketNumber", ticketNumber));
            // This parameter name differs in case from the @footPrintsTicketId used by
            // UpdateFootprintsTicketSyncInfo.
            sqlParameterList.Add(new SqlParameter("@footPrintsTicketID", footPrintsTicketId));
            sqlParameterList.Add(new SqlParameter("@dormeniaTicketID", dormeniaTicketID));
            sqlParameterList.Add(parameterErrorIndex);

            //No need to return DataReader
            SqlDataHelper.ExecuteCommand("usp_UpdateRoutineTicketSyncInfo", sqlParameterList, true);
        }



        #endregion


    }
}
