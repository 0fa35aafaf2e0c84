/*
 * Plain record for one menu entry, with its ID, ParentID, level, status, platform and dates as
 * strings. DisplayName is not stored: it is looked up from Messages by MenuKey on each read.
 * IsSelected is a nullable flag that starts at false.
 */
namespace Dormenia.Common.Entities
{
    public class SysMenu
    {
        private int id;
        private int parentID;
        private string menuName;
        private string menuKey;
        private int levelID;
        private int statusId;
        private int platformType;
        private string createdDate;
        private string modifiedDate;

        public int ID
        {
            get => id;
            set => id = value;
        }

        public int ParentID
        {
            get => parentID;
            set => parentID = value;
        }

        public string MenuName
        {
            get => menuName;
            set => menuName = value;
        }

        public string MenuKey
        {
            get => menuKey;
            set => menuKey = value;
        }

        /// <summary>
        /// Returns an empty string, without a lookup, when MenuKey is null, empty or whitespace.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this.MenuKey))
                {
                    return string.Empty;
                }
                return Messages.GetMessageByKey(this.MenuKey);
            }
        }

        public int LevelID
        {
            get => levelID;
            set => levelID = value;
        }

        public int StatusId
        {
            get => statusId;
            set => statusId = value;
        }

        public int PlatformType
        {
            get => platformType;
            set => platformType = value;
        }

        public string CreatedDate
        {
            get => createdDate;
            set => createdDate = value;
        }

        public string ModifiedDate
        {
            get => modifiedDate;
            set => modifiedDate = value;
        }

        /// <summary>
        /// Starts as false rather than null, so null appears only when a caller assigns it.
        /// </summary>
        private bool? isSelected = false;

        public bool? IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; }
        }
    }
}
