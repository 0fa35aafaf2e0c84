/*
 * Reads and updates registered cloud server records through SqlDataHelper. GetServer and
 * UpdateServer both call usp_AmmOperateCloudServer and choose its @ChgFlag from their boolean
 * argument. GetServerIdAndToken instead queries RegisteredServers directly for one row of the
 * given server type. No state is kept between calls.
 */
using System;
using System.Collections.Generic;

namespace CyvaNex.DataAccess
{
    public class CgsCloudHelper
    {
        public static object GetServer(string ServerId, bool isReg, int serverType)
        {
            Dictionary<string, object> intPara = new Dictionary<string, object>();
            // When isReg is true, ServerId is ignored and a fixed ServerID is sent with ChgFlag 0.
            // Otherwise the given id is sent with ChgFlag 1, so GetServer("42", false, t) sends
            // "42" and 1.
            string serverid = isReg ? "-10000" : ServerId;
            intPara.Add("@ServerID", serverid);
            int chgFlag = isReg ? 0 : 1;
            intPara.Add("@ChgFlag", chgFlag);
            // The token is always sent empty here.
            intPara.Add("@ServerToken", "");
            intPara.Add("@ServerType", serverType);
            string procname = "[dbo].[usp_AmmOperateCloudServer]";
            return SqlDataHelper.ExecuteScalar(procname, intPara, true);
        }

        //GetServerIdAndToken
        public static string GetServerIdAndToken(ref string serverToken, int serverType)
        {
            // The id is returned and the token is written through the ref argument. When there is
            // no matching row or an exception occurs, an empty id is returned and serverToken
            // keeps the caller's value.
            string serverId = string.Empty;
            try
            {
                //get ServerId
                string sql = "select top 1 ServerId, ServerToken from RegisteredServers where ServerType=@ServerType";
                Dictionary<string, object> intPara = new Dictionary<string, object>();
                intPara.Add("@ServerType", serverType);
                System.Data.DataTable dt = SqlDataHelper.GetDataSet(sql, intPara, false).Tables[0];
                if (dt != null && dt.Rows.Count > 0)
                {
                    serverId = dt.Rows[0][0].ToString().Trim();
                    serverToken = dt.Rows[0][1].ToString().Trim();
                }
            }
            catch { }
            return serverId;
        }

        public static bool UpdateServer(string ServerId, bool isNew, string serverToken, int serverType)
        {
            //ChgFlag - 2: insert information for first time calling, 3: update information
            int chgFlag = isNew ? 2 : 3;
            Dictionary<string, object> intPara = new Dictionary<string, object>();
            intPara.Add("@ServerID", ServerId);
            intPara.Add("@ChgFlag", chgFlag);
            // When the token is null or empty, @ServerToken is left out of the parameters entirely
            // rather than being sent empty as in GetServer.
            if (!string.IsNullOrEmpty(serverToken))
                intPara.Add("@ServerToken", serverToken);
            intPara.Add("@ServerType", serverType);
            //update sql
            string procname = "[dbo].[usp_AmmOperateCloudServer]";
            return SqlDataHelper.ExecuteCommand(procname, intPara, true);
        }
    }
}
