namespace CyvaNex.BusinessHandlers.Entities
{
    /// <summary>
    /// The key user a ticket is sent to.
    /// </summary>
    public class TelecomUserInfo
    {
        public int UserId { get; set; }
        public KeyUserName UserName { get; set; }
        public string Telephone { get; set; }
        public string IMEI { get; set; }
    }
}
