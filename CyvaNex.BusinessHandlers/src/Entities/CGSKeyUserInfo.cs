namespace CyvaNex.BusinessHandlers.Entities
{
    /// <summary>
    /// An active user of a CGS key.
    /// </summary>
    public class CGSKeyUserInfo
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
