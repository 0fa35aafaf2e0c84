namespace CyvaNex.BusinessHandlers.Entities
{
    /// <summary>
    /// A lock added, changed or deleted in a time range, for the outside system.
    /// </summary>
    public class SyncLock
    {
        public int OperateType { get; set; }
        public int DormeniaLockID { get; set; }
        public string LockID { get; set; }
        public string LockName { get; set; }
        public string LockDescription { get; set; }
        public AssetType AssetType { get; set; }
        public int iTOCSiteID { get; set; }
    }
}
