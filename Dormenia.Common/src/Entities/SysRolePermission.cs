/*
 * Links a role to a menu by RoleID and MenuID, and also carries copies of the menu's name, parent,
 * level and platform. These copies are plain fields with no reference to a SysMenu object.
 */
namespace Dormenia.Common.Entities
{
    public class SysRolePermission
    {
        private int id;
        private int roleID;
        private int menuID;
        /// <summary>
        /// These values are independent of any SysMenu, so changing a menu does not update them
        /// here.
        /// </summary>
        private string menuName;
        private int menuParentID;
        private int menuLevelID;
        private int menuPlatformType;

        public int ID
        {
            get => id;
            set => id = value;
        }

        public int RoleID
        {
            get => roleID;
            set => roleID = value;
        }

        public int MenuID
        {
            get => menuID;
            set => menuID = value;
        }

        public string MenuName
        {
            get => menuName;
            set => menuName = value;
        }

        public int MenuParentID
        {
            get => menuParentID;
            set => menuParentID = value;
        }

        public int MenuLevelID
        {
            get => menuLevelID;
            set => menuLevelID = value;
        }

        public int MenuPlatformType
        {
            get => menuPlatformType;
            set => menuPlatformType = value;
        }
    }
}
