/*
 * Looks up the key and user tied to a mobile number and copies the first returned row's key and
 * user fields into a new RequesterInfo; when the lookup gives no rows, it returns null.
 */
using System.Data;
using CyvaNex.BusinessHandlers.Entities;
using CyvaNex.DataAccess;

namespace CyvaNex.BusinessHandlers.Managers
{
    public class CgsCommonMgr
    {
        #region CGSPlus-App
        public RequesterInfo GetRequesterInfo(string mobile)
        {
            RequesterInfo info = null;
            CgsUserKeyHelper helper = new CgsUserKeyHelper();
            // The number is trimmed before the lookup, so surrounding spaces don't change the
            // match; a null mobile throws here.
            DataTable pairs = helper.GetCGSPlusKeyInfoByMobile(mobile.Trim());
            // Only the first row is read, and any extra rows are ignored.
            if (pairs != null && pairs.Rows.Count > 0)
            {
                info = new RequesterInfo();
                info.KeyInfo.ID = int.Parse(pairs.Rows[0]["KeyId"].ToString());
                // Firm id and password are cast directly to byte arrays, so a DBNull in either
                // column throws.
                info.KeyInfo.SystemID = (byte[])pairs.Rows[0]["KeyFirmId"];
                info.KeyInfo.SystemPwd = (byte[])pairs.Rows[0]["KeyPassword"];
                info.KeyInfo.FirmVersion = pairs.Rows[0]["FirmVersion"].ToString().Trim();
                info.KeyInfo.Pin = pairs.Rows[0]["PIN"].ToString();
                info.KeyInfo.StatusId = int.Parse(pairs.Rows[0]["statusId"].ToString());
                info.UserInfo.FirstName = pairs.Rows[0]["FirstName"].ToString().Trim();
                info.UserInfo.LastName = pairs.Rows[0]["LastName"].ToString().Trim();
                info.UserInfo.Phone = pairs.Rows[0]["UserPhone"].ToString().Trim();
                info.UserInfo.Department = pairs.Rows[0]["Department"].ToString().Trim();
                // UserType is read only when the result set has that column; otherwise it is left
                // unset here.
                if (pairs.Columns.Contains("UserType"))
                {
                    info.UserInfo.UserType = pairs.Rows[0]["UserType"].ToString().Trim();
                }
            }
            return info;
        }

        #endregion
    }
}
