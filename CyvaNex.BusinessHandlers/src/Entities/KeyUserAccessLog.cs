using CyvaNex.BusinessHandlers.Enumerators;

namespace CyvaNex.BusinessHandlers.Entities
{
    /// <summary>
    /// One access of a key user at a lock.
    /// </summary>
    public class KeyUserAccessLog
    {
        public int ID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string LockName { get; set; }
        public string LockGroupName { get; set; }
        public string LockDescription { get; set; }
        public string AccessDateTime { get; set; }
        public EnumKeyAccessResult AccessResult { get; set; }
        public string AccessResultDescription { get; set; }
    }
}
