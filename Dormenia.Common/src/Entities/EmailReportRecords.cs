/*
 * Pairs an EmailReport with a list of records of any type T; both properties are plain get/set and
 * stay null until assigned.
 */
namespace Dormenia.Common.Entities
{
    using System.Collections.Generic;

    public class EmailReportRecords<T>
    {
        private EmailReport report;
        private List<T> records;

        public EmailReport Report
        {
            get { return this.report; }
            set { this.report = value; }
        }

        public List<T> Records
        {
            get { return this.records; }
            set { this.records = value; }
        }
    }
}
