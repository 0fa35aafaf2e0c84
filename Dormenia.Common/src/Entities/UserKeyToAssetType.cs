using System.Runtime.Serialization;

namespace Dormenia.Common.Entities
{
    /// <summary>
    /// An asset type a user key may open.
    /// </summary>
    [DataContract]
    public class UserKeyToAssetType
    {
        int keyId;
        int assetTypeId;
        string assetTypeName;

        [DataMember]
        public int KeyId
        {
            get { return keyId; }
            set { keyId = value; }
        }
        [DataMember]
        public int AssetTypeId
        {
            get { return assetTypeId; }
            set { assetTypeId = value; }
        }
        [DataMember]
        public string AssetTypeName
        {
            get { return assetTypeName; }
            set { assetTypeName = value; }
        }
    }
}
