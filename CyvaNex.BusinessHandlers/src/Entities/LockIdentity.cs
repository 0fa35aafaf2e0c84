namespace CyvaNex.BusinessHandlers.Entities
{
    /// <summary>
    /// A CGS+ lock, or a lock group when IsLock is false. SystemName and SystemCode are the lock's
    /// (or the group's) own, the inputs of its codes.
    /// </summary>
    public class LockIdentity
    {
        public int LockId { get; set; }
        public int LockGroupId { get; set; }
        public bool IsLock { get; set; }
        public string LockNumber { get; set; }
        public string AssetTypeName { get; set; }
        public string AssetTypeShortName { get; set; }
        public byte[] SystemName { get; set; }
        public byte[] SystemCode { get; set; }
    }
}
