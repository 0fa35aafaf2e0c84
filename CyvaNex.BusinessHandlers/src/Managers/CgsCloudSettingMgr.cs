using System;
using CyvaNex.DataAccess;

namespace CyvaNex.BusinessHandlers.Managers
{
    public class CgsCloudSettingMgr
    {
        #region Methods

        /// <summary>
        /// get cloud server id
        /// </summary>
        /// <returns>server id</returns>
        public static string GetCloudServerId()
        {
            // The sentinel "-10000" and slot 1 pick the single stored cloud registration; the same
            // slot 1 is written by AddServer and RemoveServer.
            object result = CgsCloudHelper.GetServer("-10000", true, 1);

            // A missing row yields an empty string rather than null, so callers can test with
            // string.IsNullOrEmpty.
            if (result == null)
            {
                return string.Empty;
            }
            else
            {
                return Convert.ToString(result).Trim();
            }
        }

        /// <summary>
        /// add server
        /// </summary>
        /// <param name="ServerId"></param>
        /// <param name="serverToken"></param>
        /// <returns></returns>
        public static bool AddServer(string ServerId, string serverToken)
        {
            // The flag true marks the registration as present and stores the token with it.
            return CgsCloudHelper.UpdateServer(ServerId, true, serverToken, 1);
        }

        /// <summary>
        /// remove server
        /// </summary>
        /// <param name="ServerId"></param>
        /// <returns></returns>
        public static bool RemoveServer(string ServerId)
        {
            // Removal passes false with a null token, so the token is cleared along with the
            // registration in slot 1.
            return CgsCloudHelper.UpdateServer(ServerId, false, null, 1);
        }

        /// <summary>
        /// get server token
        /// </summary>
        /// <returns>server ID</returns>
        public static string GetServerIdAndToken(ref string serverToken)
        {
            return CgsCloudHelper.GetServerIdAndToken(ref serverToken, 1);
        }
        #endregion
    }
}
