namespace Dormenia.Common.Entities
{
    /// <summary>
    /// A recipient of report mails. GroupIds holds the ids of its report groups.
    /// </summary>
    public class EmailUser
    {
        int userId;
        string firstName;
        string lastName;
        string emailAddress;
        string groupIds;

        public int UserId
        {
            get { return userId; }
            set { userId = value; }
        }
        public string FirstName
        {
            get { return firstName; }
            set { firstName = value; }
        }
        public string LastName
        {
            get { return lastName; }
            set { lastName = value; }
        }
        public string EmailAddress
        {
            get { return emailAddress; }
            set { emailAddress = value; }
        }
        public string GroupIds
        {
            get { return groupIds; }
            set { groupIds = value; }
        }
    }
}
