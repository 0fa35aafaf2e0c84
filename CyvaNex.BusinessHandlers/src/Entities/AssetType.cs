using CyvaNex.BusinessHandlers.Enumerators;

namespace CyvaNex.BusinessHandlers.Entities
{
    /// <summary>
    /// The asset type of a synced lock.
    /// </summary>
    public class AssetType
    {
        public int AssetTypeID { get; set; }
        public string AssetTypeName { get; set; }
        public string AssetTypeDesc { get; set; }
        public EnumEntityStatus AssetTypeStatus { get; set; }
        public int AssetParent { get; set; }
    }
}
