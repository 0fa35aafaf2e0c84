namespace CyvaNex.BusinessHandlers.Entities
{
    /// <summary>
    /// One open ("O") or close ("C") step of a site's asset sequence for a key, and whether the
    /// key has done it. AssetParentID is 0 for the front gate.
    /// </summary>
    public class RequestCodeSteps
    {
        public int ID { get; set; }
        public int Step { get; set; }
        public int LockID { get; set; }
        public int AssetTypeID { get; set; }
        public int AssetParentID { get; set; }
        public string AssetTypeName { get; set; }
        public string AssetTypeShortName { get; set; }
        public string Operation { get; set; }
        public bool IsDone { get; set; }
    }
}
