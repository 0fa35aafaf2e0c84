/*
 * Report rows for access rights, account operations, detailed access logs and per-site lock
 * counts. ListOfAccessRightOfUserKey and ListOfAccountOperations store each name in two language
 * variants. Their computed getters pick a display value from the languageType, language, language1
 * and language2 settings: "single" mode chooses one variant and falls back to the other, and any
 * other mode joins both with " / ". Values arrive through setters and are combined only when a
 * getter runs, with localized labels such as "All", "Start" and "EndPeriod" taken from
 * Messages.GetMessageByKey. The language settings and raw fields must therefore be filled before a
 * report reads the display properties.
 */
using System;
using System.Collections.Generic;
using Dormenia.Common.Enums;

namespace Dormenia.Common.Entities
{
    /// <summary>
    /// UserKey에 등록된 접근권한 목록
    /// </summary>
    public class ListOfAccessRightOfUserKey :ReportEntity
    {
        #region 생성자
        /// <summary>
        /// ListOfAccessRightOfUserKey 클래스의 인스턴스를 초기화 합니다.
        /// </summary>
        public ListOfAccessRightOfUserKey()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// 언어 설정
        /// </summary>
        public string Language
        {
            // Read-only view of the current display language, which the computed name getters
            // compare with language1 to choose a variant.
            get { return language; }
        }

        /// <summary>
        /// 언어설정 타입 single/dual
        /// </summary>
        public string InputLanguageType
        {
            // Every computed getter treats the exact text "single" as one-language mode and any
            // other value, including null, as two-language mode.
            get { return this.languageType; }
        }

        /// <summary>
        /// 접근권한 ID
        /// </summary>
        public int ARID
        {
            // A zero ARId makes RenewableDate, StartDate and EndDate return empty text and stops
            // LockName from falling back to the "All" label, so set it before reading those.
            get { return this.ARId; }
            set { this.ARId = value; }
        }

        /// <summary>
        /// 부서명 언어1
        /// </summary>
        public string DepartNameLang1
        {
            get { return this.departNameLang1; }
            set { this.departNameLang1 = value; }
        }

        /// <summary>
        /// 부서명 언어2
        /// </summary>
        public string DepartNameLang2
        {
            get { return this.departNameLang2; }
            set { this.departNameLang2 = value; }
        }

        /// <summary>
        /// 열쇠ID
        /// </summary>
        public int KeyID
        {
            get { return this.keyId; }
            set { this.keyId = value; }
        }

        /// <summary>
        /// 부서명
        /// </summary>
        public string DepartName
        {
            get
            {
                string name = string.Empty;
                // Single mode: when language equals language1 the first variant is preferred and
                // the second is used only if the first is exactly string.Empty; for any other
                // language the preference is reversed. Only string.Empty triggers the fallback, so
                // a null or whitespace variant is returned as is.
                if (languageType == "single")
                {
                    name = language == language1
                               ? (departNameLang1 == string.Empty ? departNameLang2 : departNameLang1)
                               : (departNameLang2 == string.Empty ? departNameLang1 : departNameLang2);
                }
                else
                {
                    // Two-language mode: a blank first variant yields the second alone, otherwise
                    // the second is appended after " / " unless blank, e.g. "Sales" and "Ventas"
                    // give "Sales / Ventas" while "Sales" and "  " give "Sales". Both variants
                    // must be non-null here, because Trim is called on them.
                    if (string.IsNullOrEmpty(departNameLang1.Trim()))
                        name = departNameLang2;
                    else
                        name = departNameLang1 + (departNameLang2.Trim() == string.Empty ? string.Empty : " / " + departNameLang2);
                }
                return name;
            }
        }

        /// <summary>
        /// 열쇠명 언어1
        /// </summary>
        public string KeyNameLang1
        {
            get { return this.keyNameLang1; }
            set { this.keyNameLang1 = value; }
        }

        /// <summary>
        /// 열쇠명 언어2
        /// </summary>
        public string KeyNameLang2
        {
            get { return this.keyNameLang2; }
            set { this.keyNameLang2 = value; }
        }

        /// <summary>
        /// 열쇠명
        /// </summary>
        public string UserKeyName
        {
            get
            {
                string name = string.Empty;
                // Same selection rule as DepartName, applied to the key name variants.
                if (languageType == "single")
                {
                    name = language == language1
                               ? (keyNameLang1 == string.Empty ? keyNameLang2 : keyNameLang1)
                               : (keyNameLang2 == string.Empty ? keyNameLang1 : keyNameLang2);
                }
                else
                {
                    // Both key name variants must be non-null in two-language mode, since Trim is
                    // called on each before the " / " join.
                    if (string.IsNullOrEmpty(keyNameLang1.Trim()))
                        name = keyNameLang2;
                    else
                        name = keyNameLang1 + (keyNameLang2.Trim() == string.Empty ? string.Empty : " / " + keyNameLang2);
                }

                return name;

            }
        }

        /// <summary>
        /// 일련번호
        /// </summary>
        public string KeySerialNumber
        {
            get { return this.keySerialNumber; }
            set { this.keySerialNumber = value; }
        }

        /// <summary>
        /// 잠금장치그룹명 언어1
        /// </summary>
        public string LockGroupNameLang1
        {
            get { return this.lockGroupNameLang1; }
            set { this.lockGroupNameLang1 = value; }
        }

        /// <summary>
        /// 잠금장치그룹명 언어2
        /// </summary>
        public string LockGroupNameLang2
        {
            get { return this.lockGroupNameLang2; }
            set { this.lockGroupNameLang2 = value; }
        }

        /// <summary>
        /// 잠금장치그룹명
        /// </summary>
        public string LockgroupName
        {
            get
            {
                string name = string.Empty;
                // Unlike the other name getters, this one ignores languageType and always uses the
                // two-language join, so even single mode shows "A / B" when both group names are
                // present. Both fields must be non-null.
                if (string.IsNullOrEmpty(lockGroupNameLang1.Trim()))
                    name = lockGroupNameLang2;
                else
                    name = lockGroupNameLang1 + (lockGroupNameLang2.Trim() == string.Empty ? string.Empty : " / " + lockGroupNameLang2);
                return name;
            }
        }

        /// <summary>
        /// 잠금장치명 Lang1
        /// </summary>
        public string LockNameLang1
        {
            get { return this.lockNameLang1; }
            set { this.lockNameLang1 = value; }
        }

        /// <summary>
        /// 잠금장치명 Lang2
        /// </summary>
        public string LockNameLang2
        {
            get { return this.lockNameLang2; }
            set { this.lockNameLang2 = value; }
        }

        /// <summary>
        /// 잠금장치명
        /// </summary>
        public string LockName
        {
            get
            {
                // A key whose firmware text is exactly "CP5000" bypasses all language handling and
                // gets the raw first lock name. KeyFirmVersion must be non-null, since Equals is
                // called on it.
                if (KeyFirmVersion.Equals("CP5000"))
                {
                    return this.lockNameLang1;
                }

                string name = string.Empty;
                // Same selection and join rules as DepartName, applied to the lock name variants.
                if (languageType == "single")
                {
                    name = language == language1
                               ? (lockNameLang1 == string.Empty ? lockNameLang2 : lockNameLang1)
                               : (lockNameLang2 == string.Empty ? lockNameLang1 : lockNameLang2);
                }
                else
                {
                    if (string.IsNullOrEmpty(lockNameLang1.Trim()))
                        name = lockNameLang2;
                    else
                        name = lockNameLang1 + (lockNameLang2.Trim() == string.Empty ? string.Empty : " / " + lockNameLang2);
                }

                // An empty result means no lock name was stored. With ARId zero the cell stays
                // empty; otherwise the localized "All" message is shown in parentheses, e.g. "(x)"
                // in single mode or "(x/y)" in two-language mode.
                if (string.IsNullOrEmpty(name))
                {
                    if (this.ARId == 0)
                        name = string.Empty;
                    else
                    {
                        if (languageType == "single")
                        {
                            // Single mode takes the "All" message from whichever of language1 or
                            // language2 matches the current language.
                            name = language == language1
                                ? string.Format("({0})", Messages.GetMessageByKey(language1, "All"))
                                : string.Format("({0})", Messages.GetMessageByKey(language2, "All"));
                        }
                        else
                        {
                            name = string.Format("({0}/{1})", Messages.GetMessageByKey(language1, "All"), Messages.GetMessageByKey(language2, "All"));
                        }
                    }
                }
                return name;
            }
        }

        /// <summary>
        /// 접근권한 종류
        /// </summary>
        public string AccessRightType
        {
            get { return this.accessRightType; }
            set { this.accessRightType = value; }
        }

        /// <summary>
        /// 갱신 방식
        /// </summary>
        public string RenewableType
        {
            get
            {
                // A blank or whitespace-only renewableType is returned unchanged, which also keeps
                // the later Substring(0,1) from running on an empty name. A null renewableType
                // fails here, because Trim is called on it.
                if (string.IsNullOrEmpty(this.renewableType.Trim()))
                    return this.renewableType;

                string name = string.Empty;
                if (languageType == "single")
                {
                    // Single mode shows the raw stored type for language1 and otherwise the
                    // language2 message for it. Any value other than "daily" or "weekly" maps to
                    // the "monthly" message.
                    name = language == language1
                               ? this.renewableType
                               : this.renewableType == "daily"
                                     ? Messages.GetMessageByKey(language2, "daily")
                                     : this.renewableType == "weekly"
                                           ? Messages.GetMessageByKey(language2, "weekly")
                                           : Messages.GetMessageByKey(language2, "monthly");
                }
                else
                {
                    // Two-language mode joins the raw type and its language2 message with "/",
                    // e.g. "weekly" becomes "weekly/" followed by the weekly message.
                    name = this.renewableType + (this.renewableType.Trim() == string.Empty ? string.Empty : "/" + (this.renewableType == "daily"
                                    ? Messages.GetMessageByKey(language2, "daily")
                                    : this.renewableType == "weekly"
                                          ? Messages.GetMessageByKey(language2, "weekly")
                                          : Messages.GetMessageByKey(language2, "monthly")));
                }
                // Only a leading lowercase w, m or d is capitalized, so "daily" becomes "Daily"
                // and "weekly/x" becomes "Weekly/x". A translated value that starts with another
                // character is left as it is.
                string firstName = name.Substring(0,1);
                if (firstName == "w" || firstName == "m" || firstName == "d")
                {
                    firstName = firstName.ToUpper();
                    name = firstName + name.Substring(1);
                }
                return name;
            }
            // RenewableType, RenewableDate and RenewableSpec branch on the values "daily",
            // "weekly", "monthly" and empty.
            set { this.renewableType = value; }
        }
       
        /// <summary>
        /// 갱신 일자
        /// </summary>
        public string RenewableDate
        {
            get
            {
                string rdate = string.Empty;
                // CP5000 keys and a zero ARId get empty text before the renewal type is looked at.
                if (KeyFirmVersion.Equals("CP5000"))
                    return rdate;

                if (this.ARId == 0)
                    return rdate;
                // Any renewableType other than exactly string.Empty, null included, delegates to
                // RenewableSpec. Only an empty type yields the localized "NotExist" text, joined
                // as "x/y" in two-language mode.
                if (renewableType != string.Empty)
                    return RenewableSpec;
                else
                {
                    if (languageType == "single")
                    {
                        rdate = language == language1
                                    ? Messages.GetMessageByKey(language1, "NotExist")
                                    : Messages.GetMessageByKey(language2, "NotExist");
                    }
                    else
                    {
                        rdate = string.Format("{0}/{1}", Messages.GetMessageByKey(language1, "NotExist"), Messages.GetMessageByKey(language2, "NotExist"));
                    }
                    return rdate;
                }

            }
            set { this.renewableDate = value; }
        }

        /// <summary>
        /// 시작일자
        /// </summary>
        public string StartDate
        {
            get
            {
                if (this.ARId == 0)
                    return string.Empty;

                // When either configured language is Arabic, the date and label are placed
                // differently: with Arabic as the current language the date comes first, then ":"
                // and the label; otherwise the label precedes the date.
                if (language1.ToLower() == "arabic" || language2.ToLower() == "arabic")
                {
                    // Two-language Arabic output is the date, ":", the "Start" message looked up
                    // under the literal key "Arabic", and "/S", e.g. "D:x/S".
                    if (languageType == "single")
                    {
                        if (language.ToLower().Trim() == "arabic")
                            return startDate + string.Format(":{0}", Messages.GetMessageByKey(language1, "Start"));
                        else
                            return string.Format("{0}: ", Messages.GetMessageByKey(language2, "Start")) + startDate;
                    }
                    else
                        return startDate + string.Format(":{0}/S", Messages.GetMessageByKey("Arabic", "Start"));

                }
                else
                {
                    // Non-Arabic single mode compares the lowercased, trimmed language with
                    // lowercased language1, which is looser than the exact comparison the name
                    // getters use. Two-language mode gives "S/" plus the language2 label, ": " and
                    // the date.
                    if (languageType == "single")
                    {
                        if (language.ToLower().Trim() == language1.ToLower())
                            return string.Format("{0}: ", Messages.GetMessageByKey(language1, "Start")) + startDate;
                        else
                            return string.Format("{0}: ", Messages.GetMessageByKey(language2, "Start")) + startDate;
                    }
                    else
                        return string.Format("S/{0}: ", Messages.GetMessageByKey(language2, "Start")) + startDate;
                }
            }
            set { this.startDate = value; }
        }

        /// <summary>
        /// 종료일자
        /// </summary>
        public string EndDate
        {
            get
            {
                if (this.ARId == 0)
                    return string.Empty;

                // An endDate of exactly "0" is shown as the localized "NoLimited" text paired with
                // the "EndPeriod" label; any other value is shown as the date itself. In Arabic
                // layouts the order flips as in StartDate, and a dated two-language end becomes
                // ":" + date + label + "/E ".
                if (language1.ToLower() == "arabic" || language2.ToLower() == "arabic")
                {
                    return endDate == "0"
                                  ? languageType == "single"
                                        ? language.ToLower().Trim() == "arabic"
                                           ? string.Format("{1}: {0}", Messages.GetMessageByKey(language1, "EndPeriod"), Messages.GetMessageByKey(language1, "NoLimited"))
                                           : string.Format("{0}: {1}", Messages.GetMessageByKey(language2, "EndPeriod"), Messages.GetMessageByKey(language2, "NoLimited"))
                                        : string.Format("{2}/{1}:{0}/E ", Messages.GetMessageByKey(language2, "EndPeriod"), Messages.GetMessageByKey(language1, "NoLimited"), Messages.GetMessageByKey(language2, "NoLimited"))
                                  : languageType == "single"
                                        ? language.ToLower().Trim() == "arabic"
                                            ? endDate + string.Format(":{0} ", Messages.GetMessageByKey(language1, "EndPeriod"))
                                            : string.Format("{0}: ", Messages.GetMessageByKey(language2, "EndPeriod")) + endDate
                                        : string.Format(":{0}/E ", endDate + Messages.GetMessageByKey(language2, "EndPeriod"));
                }
                else
                {
                    // The non-Arabic path looks up all four messages first and then picks: single
                    // mode uses the pair for the current language, while two-language mode gives
                    // "p1/p2: n1/n2" for an unlimited end or "p1/p2: " followed by the date
                    // otherwise.
                    string endPeriod1 = Messages.GetMessageByKey(language1, "EndPeriod");
                    string endPeriod2 = Messages.GetMessageByKey(language2, "EndPeriod");
                    string noLimited1 = Messages.GetMessageByKey(language1, "NoLimited");
                    string noLimited2 = Messages.GetMessageByKey(language2, "NoLimited");
                    return endDate == "0"
                                  ? languageType == "single"
                                        ? language == language1
                                            ? string.Format("{0}: {1}", endPeriod1, noLimited1)
                                            : string.Format("{0}: {1}", endPeriod2, noLimited2)
                                        : string.Format("{0}/{1}: {2}/{3}", endPeriod1, endPeriod2, noLimited1, noLimited2)
                                  : languageType == "single"
                                        ? language == language1
                                            ? endPeriod1 + ": " + endDate
                                            : string.Format("{0}: ", endPeriod2) + endDate
                                        : string.Format("{0}/{1}: ", endPeriod1, endPeriod2) + endDate;
                }
            }
            set { this.endDate = value; }
        }

        /// <summary>
        /// 보정계수
        /// </summary>
        public int DayNumber
        {
            // Read by RenewableSpec. Weekly renewal casts it to EnumWeek to choose the weekday
            // message; monthly renewal treats 1 and -1 as first and last day and prints any other
            // value as a day number.
            get { return this.dayNumber; }
            set
            {
                dayNumber = value;
            }
        }
        /// <summary>
        /// 갱신 주기, 일 수
        /// </summary>
        public int NumberInterval
        {
            // Passed as argument {0} to the renewDaysAt, renewWeeksAt and renewMonthsAt message
            // templates.
            get { return this.numberInterval; }
            set { this.numberInterval = value; }
        }

        /// <summary>
        /// 갱신 방법
        /// </summary>
        public string RenewableSpec
        {
            get
            {
                string name1 = string.Empty;
                string name2 = string.Empty;
                // Daily text uses the three-argument Messages overload with languageType and
                // language, formatting {0} with numberInterval and {1} with renewTime.
                if (renewableType == "daily")
                {
                    name2 = string.Format(Messages.GetMessageByKey(languageType, language, "renewDaysAt"), numberInterval, renewTime);
                }
                else if (renewableType == "weekly")
                {
                    // The lowercased EnumWeek name of dayNumber is the message key for the weekday
                    // in each language; both are looked up even when only one is used.
                    string week1 = Messages.GetMessageByKey(language1, ((EnumWeek)this.dayNumber).ToString().ToLower());
                    string week2 = Messages.GetMessageByKey(language2, ((EnumWeek)this.dayNumber).ToString().ToLower());
                    if (languageType == "single")
                    {
                        // Format arguments are {0} interval, {1} weekday text and {2} renewTime,
                        // and the template comes from the current language.
                        name2 = string.Format(Messages.GetMessageByKey(language, "renewWeeksAt"), numberInterval, language == language1 ? week1 : week2, renewTime);
                    }
                    else
                    {
                        // Two-language mode formats each language with its own template and
                        // weekday text and joins them as "first / second".
                        name1 = string.Format(Messages.GetMessageByKey(language1, "renewWeeksAt"), numberInterval, week1, renewTime);
                        name2 = string.Format(Messages.GetMessageByKey(language2, "renewWeeksAt"), numberInterval, week2, renewTime);
                        name2 = name1 + " / " + name2;
                    }
                }
                else if (renewableType == "monthly")
                {
                    string day1 = string.Empty;
                    string day2 = string.Empty;
                    // Monthly day text: 1 gives the firstDay message and -1 the lastDay message.
                    // Any other value, such as 15, gives "15#" for language1 and "15" plus the
                    // language2 DayUnit message for language2.
                    if (dayNumber == 1)
                    {
                        day1 = Messages.GetMessageByKey(language1, "firstDay");
                        day2 = Messages.GetMessageByKey(language2, "firstDay");
                    }
                    else if (dayNumber == -1)
                    {
                        day1 = Messages.GetMessageByKey(language1, "lastDay");
                        day2 = Messages.GetMessageByKey(language2, "lastDay");
                    }
                    else
                    {
                        day1 = dayNumber.ToString() + "#";
                        day2 = string.Format("{0}{1}", dayNumber, Messages.GetMessageByKey(language2, "DayUnit"));
                    }
                    if (languageType == "single")
                    {
                        // Same argument order as the weekly case, with the day text in place of
                        // the weekday.
                        name2 = string.Format(Messages.GetMessageByKey(language, "renewMonthsAt"), numberInterval, language == language1 ? day1 : day2, renewTime);
                    }
                    else
                    {
                        name1 = string.Format(Messages.GetMessageByKey(language1, "renewMonthsAt"), numberInterval, day1, renewTime);
                        name2 = string.Format(Messages.GetMessageByKey(language2, "renewMonthsAt"), numberInterval, day2, renewTime);
                        name2 = name1 + " / " + name2;
                    }
                }

                // Only name2 is returned, so a renewableType outside daily, weekly and monthly
                // yields empty text.
                return name2;
            }
        }

        /// <summary>
        /// 사용자명 언어1
        /// </summary>
        public string KeyUserNameLang1
        {
            get
            {
                // For a Chinese first language the stored value is split on commas. With two or
                // more parts, the field is rewritten as the second part followed by the first,
                // e.g. "A,B" becomes "BA", and parts after the second are dropped. The field must
                // be non-null, since Split is called on it.
                if (language1 == "Chinese")
                {
                    string[] str = keyUserNameLang1.Split(',');
                    keyUserNameLang1 = str.Length >= 2 ? str[1] + str[0] : str[0];
                }
                return this.keyUserNameLang1;
            }
            set { this.keyUserNameLang1 = value; }
        }

        /// <summary>
        /// 사용자명 언어2
        /// </summary>
        public string KeyUserNameLang2
        {
            get
            {
                // Same comma reordering for the second variant when language2 is Chinese.
                if (language2 == "Chinese")
                {
                    string[] str = keyUserNameLang2.Split(',');
                    keyUserNameLang2 = str.Length >= 2 ? str[1] + str[0] : str[0];
                }
                return this.keyUserNameLang2;
            }
            set { this.keyUserNameLang2 = value; }
        }

        /// <summary>
        /// 사용자그룹명 언어1
        /// </summary>
        public string KGNameLang1
        {
            get { return this.keyGroupNameLang1; }
            set { this.keyGroupNameLang1 = value; }
        }

        /// <summary>
        /// 사용자그룹명 언어2
        /// </summary>
        public string KGNameLang2
        {
            get { return this.keyGroupNameLang2; }
            set { this.keyGroupNameLang2 = value; }
        }

        /// <summary>
        /// 사용자부서명 언어1
        /// </summary>
        public string KeyUserDepartNameLang1
        {
            get { return this.keyUserDepartNameLang1; }
            set { this.keyUserDepartNameLang1 = value; }
        }

        /// <summary>
        /// 사용자부서명 언어2
        /// </summary>
        public string KeyUserDepartNameLang2
        {
            get { return this.keyUserDepartNameLang2; }
            set { this.keyUserDepartNameLang2 = value; }
        }

        /// <summary>
        /// 사용자명
        /// </summary>
        public string KeyUserName
        {
            get
            {
                string name = string.Empty;
                // Reads through the KeyUserNameLang1 and KeyUserNameLang2 properties instead of
                // the fields, so any Chinese reordering is applied before a variant is selected or
                // joined.
                if (languageType == "single")
                {
                    name = language == language1
                               ? (KeyUserNameLang1 == string.Empty ? KeyUserNameLang2 : KeyUserNameLang1)
                               : (KeyUserNameLang2 == string.Empty ? KeyUserNameLang1 : KeyUserNameLang2);
                }
                else
                {
                    // The first variant is checked with IsNullOrWhiteSpace, so a null first name
                    // falls back to the second. When the first is present, the second must still
                    // be non-null for the Trim in the join.
                    if (string.IsNullOrWhiteSpace(KeyUserNameLang1))
                        name = KeyUserNameLang2;
                    else
                        name = KeyUserNameLang1 + (KeyUserNameLang2.Trim() == string.Empty ? string.Empty : " / " + KeyUserNameLang2);
                }

                return name;
            }
        }

        /// <summary>
        /// 사용자그룹명
        /// </summary>
        public string KeyGroupName
        {
            get
            {

                string name = string.Empty;
                // Same selection and join rules as DepartName, applied to the user group name
                // variants.
                if (languageType == "single")
                {
                    name = language == language1
                               ? (keyGroupNameLang1 == string.Empty ? keyGroupNameLang2 : keyGroupNameLang1)
                               : (keyGroupNameLang2 == string.Empty ? keyGroupNameLang1 : keyGroupNameLang2);
                }
                else
                {
                    if (string.IsNullOrEmpty(keyGroupNameLang1.Trim()))
                        name = keyGroupNameLang2;
                    else
                        name = keyGroupNameLang1 + (keyGroupNameLang2.Trim() == string.Empty ? string.Empty : " / " + keyGroupNameLang2);
                }

                return name;

            }
        }

        /// <summary>
        /// 사용자부서명
        /// </summary>
        public string KeyUserDepart
        {
            get
            {
                string name = string.Empty;
                // Same selection and join rules as DepartName, applied to the user department name
                // variants.
                if (languageType == "single")
                {
                    name = language == language1
                               ? (keyUserDepartNameLang1 == string.Empty ? keyUserDepartNameLang2 : keyUserDepartNameLang1)
                               : (keyUserDepartNameLang2 == string.Empty ? keyUserDepartNameLang1 : keyUserDepartNameLang2);
                }
                else
                {
                    if (string.IsNullOrEmpty(keyUserDepartNameLang1.Trim()))
                        name = keyUserDepartNameLang2;
                    else
                        name = keyUserDepartNameLang1 + (keyUserDepartNameLang2.Trim() == string.Empty ? string.Empty : " / " + keyUserDepartNameLang2);

                }
                return name;
            }
        }

        /// <summary>
        /// 갱신시각
        /// </summary>
        public string RenewTime
        {
            // Last argument of every RenewableSpec template, after the interval and the day text.
            get { return this.renewTime; }
            set { this.renewTime = value; }
        }

        /// <summary>
        /// 사용자 연락처
        /// </summary>
        public string KeyUsrMobile
        {
            get { return this.keyUserMobile; }
            set { this.keyUserMobile = value; }
        }
        /// <summary>
        /// 설비업체명
        /// </summary>
        public string VendorName
        {
            get { return this.vendorName; }
            set { this.vendorName = value; }
        }

        /// <summary>
        /// 자산유형명
        /// </summary>
        public string AssetType
        {
            get { return this.assetType; }
            set { this.assetType = value; }
        }
        /// <summary>
        /// 사용자 소속업체명
        /// </summary>
        public string KeyCmpName
        {
            get { return this.keyCompanyName; }
            set { this.keyCompanyName = value; }
        }

        /// <summary>
        /// 사용자 관리자 연락처
        /// </summary>
        public string KeyMgrNumber
        {
            get { return this.keyManagerNumber; }
            set { this.keyManagerNumber = value; }
        }

        /// <summary>
        /// 사용자 관리자 명
        /// </summary>
        public string KeyMgrName
        {
            get { return this.keyManagerName; }
            set { this.keyManagerName = value; }
        }

        /// <summary>
        /// 펌웨어 버전(CV2000, )
        /// </summary>
        public string KeyFirmVersion
        {
            // Compared with "CP5000" in LockName and RenewableDate, so it must be set to a
            // non-null value before either is read.
            get { return this.keyFirmVersion; }
            set { this.keyFirmVersion = value; }
        }

        #endregion

        #region 멤버변수
        private int ARId;
        private string departNameLang1;
        private string departNameLang2;

        private int keyId;//열쇠ID
        private string keyNameLang1;
        private string keyNameLang2;


        private string lockGroupNameLang1;
        private string lockGroupNameLang2;

        private string lockNameLang1;
        private string lockNameLang2;

        private string accessRightType;

        /// <summary>
        /// Renewal kind text; "daily", "weekly", "monthly" or empty decide what RenewableType,
        /// RenewableDate and RenewableSpec produce.
        /// </summary>
        private string renewableType;
        private string renewableDate;

        private string startDate;
        /// <summary>
        /// The text "0" marks an unlimited end and is rendered by EndDate as the NoLimited message.
        /// </summary>
        private string endDate;
        private int numberInterval;
        /// <summary>
        /// Weekday index for weekly renewal, or day of month for monthly renewal with 1 and -1
        /// treated specially.
        /// </summary>
        private int dayNumber;

        private string renewTime;//갱신시각

        private string keyUserNameLang1;
        private string keyUserNameLang2;
        private string keyGroupNameLang1;
        private string keyGroupNameLang2;
        private string keyUserDepartNameLang1;
        private string keyUserDepartNameLang2;
        private string vendorName;//설비업체명
        private string keySerialNumber;
        private string keyUserMobile;
        private string assetType;
        private string keyCompanyName;
        private string keyManagerNumber;
        private string keyManagerName;
        private string keyFirmVersion;
        #endregion
    }

    /// <summary>
    /// One account operation: which position, department and account performed an action on which
    /// key or lock, and with what result. Display getters follow the single and two-language rules
    /// of ListOfAccessRightOfUserKey, but test for emptiness with exact string.Empty comparisons
    /// instead of Trim.
    /// </summary>
    public class ListOfAccountOperations : ReportEntity
    {
        #region Properties
        /// <summary>
        /// 시간
        /// </summary>
        public string Date
        {
            get { return this.date; }
            set { this.date = value; }
        }

        /// <summary>
        /// 직책 (영문)
        /// </summary>
        public string EnglishPosition
        {
            get { return this.englishPosition; }
            set { this.englishPosition = value; }
        }

        /// <summary>
        /// 직책
        /// </summary>
        public string Position
        {
            get
            {
                string english = this.englishPosition;
                // englishPosition "super_admin" and "admin" map to their messages and any other
                // value, including null, maps to the guest message. This overload takes no
                // language argument.
                string translated = english == "super_admin" ? Messages.GetMessageByKey(MessageKeys.super_admin)
                    : english == "admin" ? Messages.GetMessageByKey(MessageKeys.admin)
                    : Messages.GetMessageByKey(MessageKeys.guest);
                string position = string.Empty;

                // Single mode shows the raw English value when language equals language1 and the
                // translation otherwise; two-language mode gives e.g. "admin / x".
                if (languageType == "single")
                {
                    position = language == language1 ? english : translated;
                }
                else
                {
                    position = english + " / " + translated;
                }

                return position;
            }
        }

        /// <summary>
        /// 부서명 언어1
        /// </summary>
        public string DepartNameLang1
        {
            get { return this.departNameLang1; }
            set { this.departNameLang1 = value; }
        }

        /// <summary>
        /// 부서명 언어2
        /// </summary>
        public string DepartNameLang2
        {
            get { return this.departNameLang2; }
            set { this.departNameLang2 = value; }
        }


        /// <summary>
        /// 부서명
        /// </summary>
        public string DepartName
        {
            get
            {
                string name = string.Empty;
                if (languageType == "single")
                {
                    name = language == language1
                               ? (departNameLang1 == string.Empty ? departNameLang2 : departNameLang1)
                               : (departNameLang2 == string.Empty ? departNameLang1 : departNameLang2);
                }
                else
                {
                    // Emptiness checks here are exact, so a whitespace-only first variant counts
                    // as present and is joined as it is.
                    if (departNameLang1 == string.Empty)
                        name = departNameLang2;
                    else
                        name = departNameLang1 + (departNameLang2 == string.Empty ? string.Empty : " / " + departNameLang2);
                }
                return name;
            }
        }

        /// <summary>
        /// 계정명 언어1
        /// </summary>
        public string AccountNameLang1
        {
            get
            {
                // Same comma reordering as KeyUserNameLang1, e.g. "A,B" becomes "BA", so the
                // stored value must be non-null when language1 is Chinese.
                if (language1 == "Chinese")
                {
                    string[] str = accountNameLang1.Split(',');
                    accountNameLang1 = str.Length >= 2 ? str[1] + str[0] : str[0];
                }
                return this.accountNameLang1;
            }
            set { this.accountNameLang1 = value; }
        }

        /// <summary>
        /// 계정명 언어2
        /// </summary>
        public string AccountNameLang2
        {
            get
            {
                // Unlike the first variant, the reordering is skipped when the second variant is
                // null or empty.
                if (language2 == "Chinese" && !string.IsNullOrEmpty(accountNameLang2))
                {
                    string[] str = accountNameLang2.Split(',');
                    accountNameLang2 = str.Length >= 2 ? str[1] + str[0] : str[0];
                }
                return this.accountNameLang2;
            }
            set { this.accountNameLang2 = value; }
        }


        /// <summary>
        /// 계정명
        /// </summary>
        public string AccountName
        {
            get
            {
                string name = string.Empty;
                if (languageType == "single")
                {
                    // Reads the account name properties, so any Chinese reordering is done before
                    // a variant is selected or joined.
                    name = language == language1
                               ? (AccountNameLang1 == string.Empty ? AccountNameLang2 : AccountNameLang1)
                               : (AccountNameLang2 == string.Empty ? AccountNameLang1 : AccountNameLang2);
                }
                else
                {
                    if (AccountNameLang1 == string.Empty)
                        name = AccountNameLang2;
                    else
                        name = AccountNameLang1 + (AccountNameLang2 == string.Empty ? string.Empty : " / " + AccountNameLang2);
                }
                return name;
            }
        }

        /// <summary>
        /// 동작
        /// </summary>
        public string Action
        {
            get { return this.action; }
            set { this.action = value; }
        }

        /// <summary>
        /// 대상 열쇠 이름 언어1
        /// </summary>
        public string TargetKeyNameLang1
        {
            get { return this.targetKeyLang1; }
            set { this.targetKeyLang1 = value; }
        }

        /// <summary>
        /// 대상 열쇠 이름 언어2
        /// </summary>
        public string TargetKeyNameLang2
        {
            get { return this.targetKeyLang2; }
            set { this.targetKeyLang2 = value; }
        }

        /// <summary>
        /// 열쇠 종류
        /// </summary>
        public string KeyType
        {
            get { return this.keyType; }
            set { this.keyType = value; }
        }
        /// <summary>
        /// 대상 열쇠 이름
        /// </summary>
        public string TargetUserKeyName
        {
            get
            {
                string name = string.Empty;
                if (languageType == "single")
                {
                    // Same selection and exact-empty join rules as DepartName in this class,
                    // applied to the target key names.
                    name = language == language1
                               ? (targetKeyLang1 == string.Empty ? targetKeyLang2 : targetKeyLang1)
                               : (targetKeyLang2 == string.Empty ? targetKeyLang1 : targetKeyLang2);
                }
                else
                {
                    if (targetKeyLang1 == string.Empty)
                        name = targetKeyLang2;
                    else
                        name = targetKeyLang1 + (targetKeyLang2 == string.Empty ? string.Empty : " / " + targetKeyLang2);
                }
                return name;
            }
        }

        //대상 잠금장치 이름
        public string TargetLockNameLang1
        {
            get { return this.targetLockLang1; }
            set { this.targetLockLang1 = value; }
        }

        public string TargetLockNameLang2
        {
            get { return this.targetLockLang2; }
            set { this.targetLockLang2 = value; }
        }





        public string TargetLockName
        {
            get
            {
                string name = string.Empty;

                if (languageType == "single")
                {
                    // Same selection and exact-empty join rules, applied to the target lock names.
                    name = language == language1
                               ? (targetLockLang1 == string.Empty ? targetLockLang2 : targetLockLang1)
                               : (targetLockLang2 == string.Empty ? targetLockLang1 : targetLockLang2);
                }
                else
                {
                    if (targetLockLang1 == string.Empty)
                        name = targetLockLang2;
                    else
                        name = targetLockLang1 + (targetLockLang2 == string.Empty ? string.Empty : " / " + targetLockLang2);
                }
                return name;
            }
        }



        /// <summary>
        /// 작업 수행 결과
        /// </summary>
        public string ActionResult
        {
            get { return this.actionResult; }
            set { this.actionResult = value; }
        }


        #endregion
        #region 멤버 변수
        private string date;
        /// <summary>
        /// Matched literally against "super_admin" and "admin" by Position; any other value is
        /// displayed as a guest.
        /// </summary>
        private string englishPosition;
        private string departNameLang1;
        private string departNameLang2;
        private string accountNameLang1;
        private string accountNameLang2;
        private string action;
        private string targetKeyLang1;
        private string targetKeyLang2;
        private string targetLockLang1;
        private string targetLockLang2;
        private string actionResult;
        private string keyType;


        #endregion
    }

    /// <summary>
    /// Pairs the detailed user access logs with the auxiliary-device access logs. It does not
    /// derive from ReportEntity, and both lists stay null until they are assigned.
    /// </summary>
    public class ListOfDetailedAccessLog
    {
        #region 속성
        /// <summary>
        /// ListOfDetailedAccessLog 사용자통행이력
        /// </summary>
        public List<ListOfDetailedUserAccessLogs> UserAccessLogs { get => userAccessLogs; set => userAccessLogs = value; }
        /// <summary>
        /// ListOfDetailedAccessLog 보조장치 이력
        /// </summary>
        public List<ListOfSubAccessLog> SubAccessLogs { get => subAccessLogs; set => subAccessLogs = value; }

        #endregion
        #region 멤버 변수
        /// <summary>
        /// Null until assigned, since the field has no initializer.
        /// </summary>
        private List<ListOfDetailedUserAccessLogs> userAccessLogs;
        private List<ListOfSubAccessLog> subAccessLogs;
        #endregion
    }

    /// <summary>
    /// Flat row of ready-made strings for spreadsheet export. Unlike the other ReportEntity rows it
    /// has no language-dependent getters, so every value is shown exactly as it was set.
    /// </summary>
    public class ListOfDetailedAccessLog_Excel: ReportEntity
    {
        #region 속성

        /// <summary>
        /// ListOfDetailedAccessLog_Excel 사용자명
        /// </summary>
        public string KeyUserName { get => keyUserName; set => keyUserName = value; }
        /// <summary>
        /// ListOfDetailedAccessLog_Excel 일련번호
        /// </summary>
        public string KeySerialNumber { get => keySerialNumber; set => keySerialNumber = value; }
        /// <summary>
        /// ListOfDetailedAccessLog_Excel 사용자 연락처
        /// </summary>
        public string KeyUsrMobile { get => keyUserMobile; set => keyUserMobile = value; }
        /// <summary>
        /// ListOfDetailedAccessLog_Excel 설비업체명
        /// </summary>
        public string VendorName { get => vendorName; set => vendorName = value; }
        /// <summary>
        /// ListOfDetailedAccessLog_Excel 자산유형명
        /// </summary>
        public string AssetType { get => assetType; set => assetType = value; }
        /// <summary>
        /// ListOfDetailedAccessLog_Excel 사용자 소속업체명
        /// </summary>
        public string KeyCmpName { get => keyCompanyName; set => keyCompanyName = value; }
        /// <summary>
        /// ListOfDetailedAccessLog_Excel 사용자 관리자 명
        /// </summary>
        public string KeyMgrName { get => keyManagerName; set => keyManagerName = value; }
        /// <summary>
        /// ListOfDetailedAccessLog_Excel 사용자 관리자 연락처
        /// </summary>
        public string KeyMgrNumber { get => keyManagerNumber; set => keyManagerNumber = value; }
        /// <summary>
        /// ListOfDetailedAccessLog_Excel 사업장 ID
        /// </summary>
        public string SiteLabel { get => siteLabel; set => siteLabel = value; }
        /// <summary>
        /// ListOfDetailedAccessLog_Excel 관리자 부서명
        /// </summary>
        public string Organization { get => organization; set => organization = value; }
        /// <summary>
        /// ListOfDetailedAccessLog_Excel 통행시간
        /// </summary>
        public string TimeIn { get => timeIn; set => timeIn = value; }
        /// <summary>
        /// ListOfDetailedAccessLog_Excel 통행종료시간
        /// </summary>
        public string TimeOut { get => timeOut; set => timeOut = value; }
        /// <summary>
        /// ListOfDetailedAccessLog_Excel 사업장 잠금장치 통행시간
        /// </summary>
        public string Duration { get => duration; set => duration = value; }
        /// <summary>
        /// ListOfDetailedAccessLog_Excel 결과
        /// </summary>
        public string AccessResult { get => accessResult; set => accessResult = value; }
        /// <summary>
        /// ListOfDetailedAccessLog_Excel 잠금장치ID
        /// </summary>
        public string LockLabel { get => lockLabel; set => lockLabel = value; }
        /// <summary>
        /// ListOfDetailedAccessLog_Excel 전체 작업시간
        /// </summary>
        public string ActionTime { get => actionTime; set => actionTime = value; }
        /// <summary>
        /// ListOfDetailedAccessLog_Excel 컨텍스트유형
        /// </summary>
        public string ActionType { get => actionType; set => actionType = value; }
        /// <summary>
        /// ListOfDetailedAccessLog_Excel 결과
        /// </summary>
        public string ActionResult { get => actionResult; set => actionResult = value; }
        #endregion
        #region 멤버 변수
        private string keyUserName;
        private string keySerialNumber;
        private string keyUserMobile;
        private string vendorName;
        private string assetType;
        private string keyCompanyName;
        private string keyManagerName;
        private string keyManagerNumber;
        /// <summary>
        /// Holds the site text as given; it is not combined from an id and a name here, unlike
        /// ListOfLocksInSites.SiteLabel.
        /// </summary>
        private string siteLabel;
        private string organization;
        private string timeIn;
        private string timeOut;
        private string duration;
        private string accessResult;
        private string lockLabel;
        private string actionTime;
        private string actionType;
        private string actionResult;
        #endregion


    }

    /// <summary>
    /// Lock count for one site, with SiteLabel and LockCountDesc deriving display text from the
    /// stored fields.
    /// </summary>
    public class ListOfLocksInSites
    {
        #region 속성
        /// <summary>
        /// ListOfLocksInSites 사업장 ID
        /// </summary>
        public string SiteId { get => siteId; set => siteId = value; }
        /// <summary>
        /// ListOfLocksInSites 사업장 명
        /// </summary>
        public string SiteName { get => siteName; set => siteName = value; }
        /// <summary>
        /// ListOfLocksInSites 사업장 ID/명
        /// </summary>
        public string SiteLabel { get { if (!string.IsNullOrEmpty(SiteId) && !string.IsNullOrEmpty(SiteName)) return SiteId + "/" + SiteName; else if (string.IsNullOrEmpty(SiteId)) return SiteName; else return SiteId; } }
        /// <summary>
        /// ListOfLocksInSites 사업장관리부서명
        /// </summary>
        public string Organization { get => organization; set => organization = value; }
        /// <summary>
        /// ListOfLocksInSites 사업장 잠금장치 개수
        /// </summary>
        public int LockCount { get => lockCount; set => lockCount = value; }
        /// <summary>
        /// ListOfLocksInSites 사업장 잠금장치 개수 명
        /// </summary>
        public string LockCountDesc { get { var retStr = string.IsNullOrEmpty(this.lockCountDescription) ? this.LockCount.ToString() : this.lockCountDescription; return retStr; } set { this.lockCountDescription = value; } }
        #endregion
        #region 멤버 변수
        /// <summary>
        /// When non-empty, replaces the numeric text in LockCountDesc; otherwise LockCountDesc
        /// shows lockCount, e.g. 12 becomes "12".
        /// </summary>
        private string lockCountDescription;//사업장의 잠금장치 개수 상세
        /// <summary>
        /// siteId and siteName feed SiteLabel: both present gives "S01/Plant", a missing id gives
        /// the name alone (which may itself be null or empty), and otherwise the id alone is shown.
        /// </summary>
        private string siteId;
        private string siteName;
        private string organization;
        /// <summary>
        /// Used by LockCountDesc only when no description text has been set.
        /// </summary>
        private int lockCount;
        #endregion
    }

}
