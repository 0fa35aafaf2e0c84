/*
 * Holds one row of a user-list report, where each text value is stored once per configured
 * language and a combined display value is worked out on read. The language settings (language,
 * language1, language2, languageType) come from ReportEntity and decide how each pair is merged.
 * When languageType is "single", the value for the current language is used and the other language
 * fills in when it is empty. Otherwise both values are joined with " / ". ListOfUserActions reuses
 * all of this and adds an action time.
 */
using System;

namespace Dormenia.Common.Entities
{
    public class ListOfUsers : ReportEntity
    {
        /// <summary>
        /// Each ...1/...2 pair holds the same value in language1 and language2. The unsuffixed
        /// fields only keep the last result built by their getters.
        /// </summary>
        private string userName1;
        private string userName2;
        private string userName;
        private string serialNumber;
        private string deptName1;
        private string deptName2;
        private string deptName;
        private string groupName1;
        private string groupName2;
        private string groupName;
        private string descLang1;
        private string descLang2;
        private string descLang;
        private string email;
        private string telephone;

        public ListOfUsers()
        {

        }

        public string UserName1
        {
            get
            {
                // When language1 is "Chinese", the getter splits the stored name on commas and
                // swaps the first two parts with no separator, so "A,B" becomes "BA". Any parts
                // after the second are dropped. The result is written back to the field, so later
                // reads see no comma and return it unchanged.
                if (this.language1 == "Chinese" && !String.IsNullOrEmpty(userName1))
                {
                    string[] t = userName1.Split(',');
                    userName1 = t.Length >= 2 ? t[1] + t[0] : t[0];
                }
                return this.userName1;
            }
            set
            {
                this.userName1 = value;
            }
        }

        public string UserName2
        {
            get
            {
                // Applies the same comma swap as UserName1, triggered by language2, and it also
                // overwrites the stored value.
                if (this.language2 == "Chinese" && !String.IsNullOrEmpty(userName2))
                {
                    string[] t = userName2.Split(',');
                    userName2 = t.Length >= 2 ? t[1] + t[0] : t[0];
                }
                return this.userName2;
            }
            set
            {
                this.userName2 = value;
            }
        }

        /// <summary>
        /// Reads through the UserName1 and UserName2 getters, so any Chinese reordering is
        /// always applied here.
        /// </summary>
        public string UserName
        {
            get
            {
                if (this.languageType == "single")
                {
                    // In single mode, if language equals language1 this prefers UserName1 and
                    // falls back to UserName2 only when UserName1 is exactly String.Empty;
                    // otherwise the preference is reversed. A null preferred value is returned as
                    // is, because only "" triggers the fallback.
                    userName = (this.language == this.language1 ? (UserName1 == String.Empty ? UserName2 : UserName1) : (UserName2 == String.Empty ? UserName1 : UserName2));
                }
                else
                {
                    // In bilingual mode, a null or empty first value yields the second alone.
                    // Otherwise the second is appended after " / " unless it is exactly "", so
                    // "Sales" and "Ventes" give "Sales / Ventes".
                    if (String.IsNullOrEmpty(UserName1))
                        userName = UserName2;
                    else
                        userName = UserName1 + (UserName2 == String.Empty ? String.Empty : " / " + UserName2);
                }

                return userName;
            }
            // A value set here lasts only until the next get, which always recomputes it from
            // UserName1 and UserName2.
            set
            {
                this.userName = value;
            }
        }

        public string SerialNumber
        {
            get
            {
                return this.serialNumber;
            }
            set
            {
                this.serialNumber = value;
            }
        }

        public string DeptName1
        {
            get
            {
                return this.deptName1;
            }
            set
            {
                this.deptName1 = value;
            }
        }

        public string DeptName2
        {
            get
            {
                return this.deptName2;
            }
            set
            {
                this.deptName2 = value;
            }
        }

        public string DeptName
        {
            get
            {
                if (this.languageType == "single")
                {
                    // Uses the same selection rules as UserName but reads the raw fields directly,
                    // so no comma reordering applies to department names.
                    deptName = (this.language == this.language1 ? (deptName1 == String.Empty ? deptName2 : deptName1) : (deptName2 == String.Empty ? deptName1 : deptName2));

                }
                else
                {
                    if (String.IsNullOrEmpty(deptName1))
                        deptName = deptName2;
                    else
                        deptName = deptName1 + (deptName2 == String.Empty ? String.Empty : " / " + deptName2);
                }

                return deptName;
            }
            set
            {
                // Overwritten by the next get, as with UserName.
                this.deptName = value;
            }
        }

        public string GroupName1
        {
            get
            {
                return this.groupName1;
            }
            set
            {
                this.groupName1 = value;
            }
        }

        public string GroupName2
        {
            get
            {
                return this.groupName2;
            }
            set
            {
                this.groupName2 = value;
            }
        }

        public string GroupName
        {
            get
            {
                if (this.languageType == "single")
                {
                    // Uses the same single-language rule as DeptName. For example, if language
                    // differs from language1 and GroupName2 is "", GroupName1 is returned.
                    groupName = (this.language == this.language1 ? (groupName1 == String.Empty ? groupName2 : groupName1) : (groupName2 == String.Empty ? groupName1 : groupName2));
                }
                else
                {
                    if (String.IsNullOrEmpty(groupName1))
                        groupName = groupName2;
                    else
                        groupName = groupName1 + (groupName2 == String.Empty ? String.Empty : " / " + groupName2);
                }
                return groupName;
            }
            set
            {
                // Overwritten by the next get, as with UserName.
                this.groupName = value;
            }
        }

        public string DescLang1
        {
            get
            {
                return this.descLang1;
            }
            set
            {
                this.descLang1 = value;
            }
        }

        public string DescLang2
        {
            get
            {
                return this.descLang2;
            }
            set
            {
                this.descLang2 = value;
            }
        }

        public string DescLang
        {
            get
            {
                if (this.languageType == "single")
                {
                    // Uses the same merging rules for the description pair.
                    descLang = (this.language == this.language1 ? (descLang1 == String.Empty ? descLang2 : descLang1) : (descLang2 == String.Empty ? descLang1 : descLang2));
                }
                else
                {
                    if (String.IsNullOrEmpty(descLang1))
                        descLang = descLang2;
                    else
                        descLang = descLang1 + (descLang2 == String.Empty ? String.Empty : " / " + descLang2);
                }
                return descLang;
            }
            set
            {
                // Overwritten by the next get, as with UserName.
                this.descLang = value;
            }
        }

        public string Email
        {
            get
            {
                return this.email;
            }
            set
            {
                this.email = value;
            }
        }

        public string Telephone
        {
            get
            {
                return this.telephone;
            }
            set
            {
                this.telephone = value;
            }
        }
        /// <summary>
        /// The vendor and key-manager values are plain pass-through fields with no language
        /// pairing.
        /// </summary>
        string vendorName;

        public string VendorName { get => vendorName; set => vendorName = value; }

        string keyManagerNumber;
        public string KeyMgrNumber { get => keyManagerNumber; set => keyManagerNumber = value; }

        string keyManagerName;
        public string KeyMgrName { get => keyManagerName; set => keyManagerName = value; }
    }
    /// <summary>
    /// Adds the time of a user action to the user row, stored as text with no parsing or
    /// formatting.
    /// </summary>
    public class ListOfUserActions : ListOfUsers
    {
        string userActionTime;

        public string UserActionTime
        {
            get
            { return userActionTime; }
            set
            { userActionTime = value; }
        }
        public ListOfUserActions()
        {

        }
    }
}
