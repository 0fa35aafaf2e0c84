namespace CyvaNex.BusinessHandlers.Entities
{
    /// <summary>
    /// One CGS+ code and the asset type of the lock it opens.
    /// </summary>
    public class LockCodePair
    {
        public string CGSCode { get; set; }
        public string AssetType { get; set; }
    }
}
