using System.Collections.Generic;

using Dormenia.Common.Enums;

namespace Dormenia.Common.Entities
{
    /// <summary>
    /// A group of report mails: the reports it holds, where they go and how often.
    /// </summary>
    public class EmailGroup
    {
        int groupId;
        string groupName;
        string groupEmailAddress;
        string description;
        EnumEmailScheduleType scheduleType;
        List<EmailReport> reports = new List<EmailReport>();

        public int GroupId
        {
            get { return groupId; }
            set { groupId = value; }
        }
        public string GroupName
        {
            get { return groupName; }
            set { groupName = value; }
        }
        public string GroupEmailAddress
        {
            get { return groupEmailAddress; }
            set { groupEmailAddress = value; }
        }
        public string Description
        {
            get { return description; }
            set { description = value; }
        }
        public EnumEmailScheduleType ScheduleType
        {
            get { return scheduleType; }
            set { scheduleType = value; }
        }
        public List<EmailReport> Reports
        {
            get { return reports; }
        }

        /// <summary>
        /// The ids of the reports, comma separated: "3,7".
        /// </summary>
        public string ReportIds
        {
            get
            {
                List<string> ids = new List<string>();
                foreach (EmailReport report in reports)
                    ids.Add(report.ReportID.ToString());
                return string.Join(",", ids);
            }
        }
    }
}
