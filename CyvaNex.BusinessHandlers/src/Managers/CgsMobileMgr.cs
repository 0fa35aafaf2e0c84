using System.Configuration;
using System.Data.SqlClient;
using CyvaNex.DataAccess;
using Dormenia.Common;

namespace CyvaNex.BusinessHandlers.Managers
{
    public class CgsMobileMgr
    {
        /// <summary>
        /// Reads the last code request logged for the phone: its IMEI, its operation ("O" or
        /// "C"), its description and its status. With no logged request, the ref values stay as
        /// they were.
        /// </summary>
        public void GetLastRequestSiteByImei(string imei, ref string lastLogIMEI, ref string lastLogOpType, ref string lastLogDesc, ref int status)
        {
            string connectString = ConfigurationManager.AppSettings["ConnectString"];
            using (SqlConnection conn = new SqlConnection(connectString))
            {
                CgsMobileHelper helper = new CgsMobileHelper();
                SqlDataReader reader = helper.GetLastRequestSiteByImei(conn, imei);
                if (reader != null && reader.Read())
                {
                    lastLogIMEI = FunctionFactory.NullToEmpty(reader["IMEI"]);
                    lastLogOpType = FunctionFactory.NullToEmpty(reader["OperationType"]);
                    lastLogDesc = FunctionFactory.NullToEmpty(reader["Description"]);
                    status = FunctionFactory.NullToZero(reader["Status"]);
                }
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }
    }
}
