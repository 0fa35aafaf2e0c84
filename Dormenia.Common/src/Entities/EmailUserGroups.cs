using System.Collections.Generic;

namespace Dormenia.Common.Entities
{
    /// <summary>
    /// A report mail recipient with the report groups it receives.
    /// </summary>
    public class EmailUserGroups
    {
        EmailUser user = new EmailUser();
        List<EmailGroup> groups = new List<EmailGroup>();

        public EmailUser User
        {
            get { return user; }
            set { user = value; }
        }
        public List<EmailGroup> Groups
        {
            get { return groups; }
            set { groups = value; }
        }
    }
}
