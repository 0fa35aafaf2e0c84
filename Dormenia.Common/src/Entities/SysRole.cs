/*
 * Plain record for a role with its name, description and a list of integer permission values.
 */
using System.Collections.Generic;

namespace Dormenia.Common.Entities
{
    public class SysRole
    {
        private int id;
        private string roleName;
        private string descriptions;
        /// <summary>
        /// Nothing creates this list, so it stays null until a caller assigns one.
        /// </summary>
        private List<int> permissions;

        public int ID
        {
            get => id;
            set => id = value;
        }

        public string RoleName
        {
            get => roleName;
            set => roleName = value;
        }

        public string Descriptions
        {
            get => descriptions;
            set => descriptions = value;
        }

        public List<int> Permissions
        {
            get => permissions;
            set => permissions = value;
        }
    }
}
