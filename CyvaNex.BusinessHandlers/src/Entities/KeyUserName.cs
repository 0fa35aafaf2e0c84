namespace CyvaNex.BusinessHandlers.Entities
{
    /// <summary>
    /// A key user's first and last name.
    /// </summary>
    public class KeyUserName
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
