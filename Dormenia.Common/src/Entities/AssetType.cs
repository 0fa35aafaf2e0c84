namespace Dormenia.Common.Entities
{
    /// <summary>
    /// A kind of asset a lock is fitted to; asset types form a tree through ParentId.
    /// </summary>
    public class AssetType
    {
        int id;
        string name;
        string shortName;
        string descriptions;
        int parentId;
        string parentName;
        int levelNumber;

        public int ID
        {
            get { return id; }
            set { id = value; }
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public string ShortName
        {
            get { return shortName; }
            set { shortName = value; }
        }
        public string Descriptions
        {
            get { return descriptions; }
            set { descriptions = value; }
        }
        public int ParentId
        {
            get { return parentId; }
            set { parentId = value; }
        }
        public string ParentName
        {
            get { return parentName; }
            set { parentName = value; }
        }
        public int LevelNumber
        {
            get { return levelNumber; }
            set { levelNumber = value; }
        }

        /// <summary>
        /// The asset type id, the same value as ID.
        /// </summary>
        public int AssetTypeID
        {
            get { return id; }
        }
    }
}
