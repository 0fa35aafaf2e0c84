/*
 * Holds one row of a report on key operations as plain string values, most of them in pairs for a
 * first and a second language. Each pair has a read-only combined property that picks one language
 * or joins both, based on the languageType, language and language1 values inherited from
 * ReportEntity. The person-name pair also rewrites comma-separated names when its language is
 * "Chinese", and the combined name reads through those rewriting getters. Nothing here loads or
 * validates the values.
 */
using System;

namespace Dormenia.Common.Entities
{
    /// <summary>
    /// Every combined property below depends on the inherited languageType, language and language1
    /// values, so those must be set for display names to come out in the wanted language.
    /// </summary>
    public class ListOfTransferKeyOperations: ReportEntity
    {
        public ListOfTransferKeyOperations()
        {

        }

        /// <summary>
        /// Kept as text exactly as given; no date parsing or formatting happens here.
        /// </summary>
        private string date = null;
        public string Date
        {
            get
            {
                return date;
            }
            set
            {
                date = value;
            }
        }

        /// <summary>
        /// Stored unchanged; the language rules are applied only in TransKeyName.
        /// </summary>
        private string tKeyNameLang1 = null;
        /// <summary>
        /// (第一语言)操作员钥匙名
        /// </summary>
        public string TransKeyNameLang1
        {
            get
            {
                return tKeyNameLang1;
            }
            set
            {
                tKeyNameLang1 = value;
            }
        }

        private string tKeyNameLang2 = null;
        /// <summary>
        /// (第二语言)操作员钥匙名
        /// </summary>
        public string TransKeyNameLang2
        {
            get
            {
                return tKeyNameLang2;
            }
            set
            {
                tKeyNameLang2 = value;
            }
        }

        /// <summary>
        /// Display name of the operator key, built from the two language fields with the same rule
        /// that DepartName, TargetUserKeyName and TargetLockName use.
        /// </summary>
        public string TransKeyName
        {
            get
            {
                string transKeyName = string.Empty;
                // In "single" mode only one name is shown: the one for the current language,
                // falling back to the other when it is the empty string. For example, with
                // language equal to language1, Lang1 "" and Lang2 "B" give "B". A null value is
                // not treated as empty and is returned as is.
                if (this.languageType == "single")
                {
                    transKeyName = (this.language == this.language1 ? (this.tKeyNameLang1 == string.Empty ? this.tKeyNameLang2 : this.tKeyNameLang1) : (this.tKeyNameLang2 == string.Empty ? this.tKeyNameLang1 : this.tKeyNameLang2));
                }
                else
                {
                    // In any other mode both names are shown. Lang1 "A" and Lang2 "B" give "A /
                    // B", an empty Lang2 gives just "A", and an empty Lang1 gives Lang2 alone with
                    // no separator.
                    if (this.tKeyNameLang1 == string.Empty)
                        transKeyName = tKeyNameLang2;
                    else
                        transKeyName = tKeyNameLang1 + (this.tKeyNameLang2 == string.Empty ? string.Empty : " / " + this.tKeyNameLang2);
                }

                return transKeyName;
            }
        }

        private string departNameLang1 = null;
        /// <summary>
        /// (第一语言)所属部门
        /// </summary>
        public string DepartNameLang1
        {
            get
            {
                return departNameLang1;
            }
            set
            {
                departNameLang1 = value;
            }
        }

        private string departNameLang2 = null;
        /// <summary>
        /// (第二语言)所属部门
        /// </summary>
        public string DepartNameLang2
        {
            get
            {
                return departNameLang2;
            }
            set
            {
                departNameLang2 = value;
            }
        }

        /// <summary>
        /// 所属部门
        /// </summary>
        public string DepartName
        {
            get
            {
                string departName = string.Empty;
                // Same selection as TransKeyName, applied to the department pair.
                if (this.languageType == "single")
                {
                    departName = (this.language == this.language1 ? (this.departNameLang1 == string.Empty ? this.departNameLang2 : this.departNameLang1) : (this.departNameLang2 == string.Empty ? this.departNameLang1 : this.departNameLang2));
                }
                else
                {
                    if (this.departNameLang1 == string.Empty)
                        departName = departNameLang2;
                    else
                        departName = departNameLang1 + (this.departNameLang2 == string.Empty ? string.Empty : " / " + this.departNameLang2);
                }

                return departName;
            }
        }

        private string accountNameLang1 = null;
        /// <summary>
        /// (第一语言)人员姓名
        /// </summary>
        public string AccountNameLang1
        {
            get
            {
                // The getter rewrites the stored field, not just the returned value. "A,B" becomes
                // "BA", any parts after the second are dropped, and a value without a comma is
                // kept whole. Because the result has no commas, later reads return it unchanged,
                // while a new value from the setter is rewritten again on its next read.
                if (this.language1 == "Chinese" && !string.IsNullOrEmpty(accountNameLang1))
                {
                    // The check above skips null and empty values, so Split yields at least one
                    // element here.
                    string[] accountNames = accountNameLang1.Split(new char[] { ',' });

                    accountNameLang1 = accountNames.Length >= 2 ? accountNames[1]+accountNames[0] : accountNames[0];
                }
                return accountNameLang1;
            }
            set
            {
                accountNameLang1 = value;
            }
        }

        private string accountNameLang2 = null;
        /// <summary>
        /// (第二语言)人员姓名
        /// </summary>
        public string AccountNameLang2
        {
            get
            {
                // Same comma rewrite as AccountNameLang1, but switched by language2, so each half
                // is reordered only when its own language is "Chinese".
                if (this.language2 == "Chinese"&&!string.IsNullOrEmpty(accountNameLang2))
                {
                    string[] accountNames = accountNameLang2.Split(new char[] { ',' });

                    accountNameLang2 = accountNames.Length >= 2 ? accountNames[1] + accountNames[0] : accountNames[0];
                }

                return accountNameLang2;
            }
            set
            {
                accountNameLang2 = value;
            }
        }

        /// <summary>
        /// 人员姓名
        /// </summary>
        public string AccountName
        {
            get
            {
                string accountName = string.Empty;
                // Reads through the AccountNameLang1 and AccountNameLang2 properties rather than
                // the fields, so the comma rewrite takes effect here and changes the stored fields
                // on first read. Otherwise the single-language and joined rules match
                // TransKeyName.
                if (this.languageType == "single")
                {
                    accountName = (this.language == this.language1 ? (this.AccountNameLang1 == string.Empty ? this.AccountNameLang2 : this.AccountNameLang1) : (this.AccountNameLang2 == string.Empty ? this.AccountNameLang1 : this.AccountNameLang2));
                }
                else
                {
                    if (this.AccountNameLang1 == string.Empty)
                        accountName = AccountNameLang2;
                    else
                        accountName = AccountNameLang1 + (this.AccountNameLang2 == string.Empty ? string.Empty : " / " + this.AccountNameLang2);
                }

                return accountName;
            }
        }

        /// <summary>
        /// Raw text as given; nothing here checks it against a fixed set of values, and it has no
        /// language pair.
        /// </summary>
        private string action = null;
        /// <summary>
        /// 操作类型
        /// </summary>
        public string Action
        {
            get
            {
                return action;
            }
            set
            {
                action = value;
            }
        }

        private string targetKeyLang1 = null;
        /// <summary>
        /// (第一语言)目标钥匙名
        /// </summary>
        public string TargetKeyNameLang1
        {
            get
            {
                return targetKeyLang1;
            }
            set
            {
                targetKeyLang1 = value;
            }
        }

        private string targetKeyLang2 = null;
        /// <summary>
        /// (第二语言)目标钥匙名
        /// </summary>
        public string TargetKeyNameLang2
        {
            get
            {
                return targetKeyLang2;
            }
            set
            {
                targetKeyLang2 = value;
            }
        }

        /// <summary>
        /// Combined target key name, using the same single or joined rule as TransKeyName over the
        /// target key pair.
        /// </summary>
        public string TargetUserKeyName
        {
            get {
                string targetUserKeyName = string.Empty;
                if (this.languageType == "single")
                {
                    targetUserKeyName = (this.language == this.language1 ? (this.targetKeyLang1 == string.Empty ? this.targetKeyLang2 : this.targetKeyLang1) : (this.targetKeyLang2 == string.Empty ? this.targetKeyLang1 : this.targetKeyLang2));
                }
                else
                {
                    if (this.targetKeyLang1 == string.Empty)
                        targetUserKeyName = targetKeyLang2;
                    else
                        targetUserKeyName = targetKeyLang1 + (this.targetKeyLang2 == string.Empty ? string.Empty : " / " + this.targetKeyLang2);
                }

                return targetUserKeyName;
            }
        }

        private string targetLockLang1 = null;
        /// <summary>
        /// (第一语言)目标锁名
        /// </summary>
        public string TargetLockNameLang1
        {
            get
            {
                return targetLockLang1;
            }
            set
            {
                targetLockLang1 = value;
            }
        }

        private string targetLockLang2 = null;
        /// <summary>
        /// (第二语言)目标锁名
        /// </summary>
        public string TargetLockNameLang2
        {
            get
            {
                return targetLockLang2;
            }
            set
            {
                targetLockLang2 = value;
            }
        }

        /// <summary>
        /// Combined target lock name, using the same single or joined rule over the target lock
        /// pair.
        /// </summary>
        public string TargetLockName
        {
            get
            {
                string targetLockName = string.Empty;
                if (this.languageType == "single")
                {
                    targetLockName = (this.language == this.language1 ? (this.targetLockLang1 == string.Empty ? this.targetLockLang2 : this.targetLockLang1) : (this.targetLockLang2 == string.Empty ? this.targetLockLang1 : this.targetLockLang2));
                }
                else
                {
                    if (this.targetLockLang1 == string.Empty)
                        targetLockName = targetLockLang2;
                    else
                        targetLockName = targetLockLang1 + (this.targetLockLang2 == string.Empty ? string.Empty : " / " + this.targetLockLang2);
                }

                return targetLockName;
            }
        }

        /// <summary>
        /// Result of the operation as given text, returned unchanged and not language-paired.
        /// </summary>
        private string actionResult = null;
        /// <summary>
        /// 操作结果
        /// </summary>
        public string ActionResult
        {
            get
            {
                return actionResult;
            }
            set
            {
                actionResult = value;
            }
        }
    }
}
