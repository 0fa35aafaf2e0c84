/*
 * Reads on/off switches from the application's appSettings. The three key checks return true only
 * when the key exists and its value, trimmed of surrounding whitespace, is exactly "1"; a missing
 * key, "0", "true" or anything else gives false. IsLorviVel applies the same pattern to the
 * ReportLogo text. Each call reads the configuration again; nothing is cached.
 */
using System;
using System.Configuration;

namespace Dormenia.Common
{
    public static class SystemConfigHelper
    {
        /// <summary>
        /// need 2 activate key users?
        /// </summary>
        /// <returns></returns>
        public static bool IsNeed2ActivateKeyUsers()
        {
            // The key is looked up twice, once for the null check and once for the value.
            if (ConfigurationManager.AppSettings["IsNeed2ActivateKeyUsers"] != null)
            {
                string isNeed2ActivateKeyUser = ConfigurationManager.AppSettings["IsNeed2ActivateKeyUsers"].Trim();
                if (isNeed2ActivateKeyUser.Equals("1"))
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Same rule for the IsNeed2CheckPassword key; for example " 1 " trims to "1" and gives
        /// true.
        /// </summary>
        public static bool IsNeed2CheckPassword()
        {
            if (ConfigurationManager.AppSettings["IsNeed2CheckPassword"] != null)
            {
                string isNeed2ActivateKeyUser = ConfigurationManager.AppSettings["IsNeed2CheckPassword"].Trim();
                if (isNeed2ActivateKeyUser.Equals("1"))
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Reads the key IsUserDefinedRoles, whose name differs from the method's, under the same
        /// exact-"1" rule.
        /// </summary>
        public static bool IsAllowUser2DefineRoles()
        {
            if (ConfigurationManager.AppSettings["IsUserDefinedRoles"] != null)
            {
                string configVal = ConfigurationManager.AppSettings["IsUserDefinedRoles"].Trim();
                if (configVal.Equals("1"))
                {
                    return true;
                }
            }

            return false;

        }
        /// <summary>
        /// True only when ReportLogo is exactly "LorviVel" after trimming; the match is
        /// case-sensitive.
        /// </summary>
        public static bool IsLorviVel()
        {
            if (ConfigurationManager.AppSettings["ReportLogo"] != null)
            {
                string configVal = ConfigurationManager.AppSettings["ReportLogo"].Trim();
                if (configVal.Equals("LorviVel"))
                {
                    return true;
                }
            }

            return false;

        }
    }
}
