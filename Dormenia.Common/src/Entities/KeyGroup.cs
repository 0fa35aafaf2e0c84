using System;
using System.Configuration;
using System.Windows;

namespace Dormenia.Common.Entities
{
    /// <summary>
    /// Key group owned by a department, with names and descriptions in two languages.
    /// </summary>
    public class KeyGroup
    {
        #region Fields

        private int id;
        private int cUserId;
        private int departId;
        private String departmentName;
        private DateTime cDate;
        private String nameLang1;
        private String nameLang2;
        private String descLang1;
        private String descLang2;
        private String sessionID;
        private String name;
        private string departNameLang1;
        private string departNameLang2;
        int keygroupNumber;
        #endregion Fields

        #region Constructors
        public KeyGroup()
        { 
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets the parent ID.
        /// </summary>
        /// <value>The parent ID.</value>
        public int ParentID
        {
            // This read-only alias exposes the owning department as the group's parent.
            get { return this.DepartID; }
        }

        /// <summary>
        /// Gets or sets the depart name lang2.
        /// </summary>
        /// <value>The depart name lang2.</value>
        public string DepartNameLang2
        {
            get { return departNameLang2; }
            set { departNameLang2 = value; }
        }

        /// <summary>
        /// Gets or sets the depart name lang1.
        /// </summary>
        /// <value>The depart name lang1.</value>
        public string DepartNameLang1
        {
            get { return departNameLang1; }
            set { departNameLang1 = value; }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public String Name
        {
            // Rebuilt on every read and written back to the name field, so a value assigned
            // through the setter is never returned.
            get
            {
                // The InputLanguageType setting must exist, because a missing key yields null and
                // the ToLower call then throws.
                String language_type = ConfigurationManager.AppSettings["InputLanguageType"].ToLower().Trim();

                String language = ConfigurationManager.AppSettings["Language"].ToLower().Trim();

                // Only the trimmed, lower-cased value "single" selects single-language mode; any
                // other value, such as "dual", takes the bilingual branch.
                if (language_type == "single")
                {
                    name = this.nameLang1;
                }
                else
                {
                    // With nameLang1 "Vault" and nameLang2 "Tresor" the result is "Vault /
                    // Tresor"; with only "Tresor" it is "Tresor"; with only "Vault" it is "Vault".
                    if (String.IsNullOrEmpty(this.nameLang1))
                        name = this.nameLang2;
                    else
                        name = this.nameLang1 + (String.IsNullOrEmpty(nameLang2) ? String.Empty : " / " + nameLang2);
                }

                return name;
            }
            set { name = value; }
        }
        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        /// <value>The ID.</value>
        public int ID
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Gets or sets the CUser ID.
        /// </summary>
        /// <value>The CUser ID.</value>
        public int CUserID
        {
            get { return cUserId; }
            set { cUserId = value; }
        }

        /// <summary>
        /// Gets or sets the depart ID.
        /// </summary>
        /// <value>The depart ID.</value>
        public int DepartID
        {
            get { return departId; }
            set { departId = value; }
        }

        /// <summary>
        /// Gets or sets the C date.
        /// </summary>
        /// <value>The C date.</value>
        public DateTime CDate
        {
            get { return cDate; }
            set { cDate = value; }
        }

        /// <summary>
        /// Gets or sets the name lang1.
        /// </summary>
        /// <value>The name lang1.</value>
        public String NameLang1
        {
            get { return nameLang1; }
            set { nameLang1 = value; }
        }

        /// <summary>
        /// Gets or sets the desc lang1.
        /// </summary>
        /// <value>The desc lang1.</value>
        public String DescLang1
        {
            get { return descLang1; }
            set { descLang1 = value; }
        }

        /// <summary>
        /// Gets or sets the desc lang2.
        /// </summary>
        /// <value>The desc lang2.</value>
        public String DescLang2
        {
            get { return descLang2; }
            set { descLang2 = value; }
        }

        /// <summary>
        /// Gets or sets the name lang2.
        /// </summary>
        /// <value>The name lang2.</value>
        public String NameLang2
        {
            get { return nameLang2; }
            set { nameLang2 = value; }
        }

        /// <summary>
        /// Gets or sets the name of the department.
        /// </summary>
        /// <value>The name of the department.</value>
        public String DepartmentName
        {
            get { return departmentName; }
            set { departmentName = value; }
        }

        /// <summary>
        /// Gets or sets the ID of the session.
        /// </summary>
        /// <value>The ID of the session.</value>
        public String SessionID
        {
            get { return sessionID; }
            set { sessionID = value; }
        }

        public int KeygroupNumber
        {
            get { return keygroupNumber; }
            set { keygroupNumber = value; }
        }
        /// <summary>
        /// Collapsed rather than Hidden, so a bound element takes no layout space when the second
        /// department name is not shown.
        /// </summary>
        public Visibility IsDept2Visible
        {
            get
            {
                // Compared the same way as in Name, ignoring case and surrounding whitespace, and
                // likewise throws if the key is missing.
                String language_type = ConfigurationManager.AppSettings["InputLanguageType"].ToString().Trim();
                if (language_type.ToLower().Equals("single"))
                {
                    return System.Windows.Visibility.Collapsed;
                }
                else
                {
                    // Shown only in bilingual mode and only when DepartNameLang2 is neither null
                    // nor empty.
                    if (String.IsNullOrEmpty(this.DepartNameLang2))
                        return System.Windows.Visibility.Collapsed;

                    else
                        return System.Windows.Visibility.Visible;
                }
            }

        }
        #endregion Properties
    }
}
