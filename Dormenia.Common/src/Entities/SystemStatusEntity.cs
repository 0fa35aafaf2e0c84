/*
 * Plain record naming one status entry, with its kind taken from EnumSystemStatus, a description
 * and a sync status.
 */
using Dormenia.Common.Enums;

namespace Dormenia.Common.Entities
{
    public class SystemStatusEntity
    {
        private int id;
        private string name;
        private EnumSystemStatus entityType;
        private string description;
        /// <summary>
        /// Kept as free text, so no set of allowed values is enforced here.
        /// </summary>
        private string syncStatus;

        public int ID
        {
            get => id;
            set => id = value;
        }

        public string Name
        {
            get => name;
            set => name = value;
        }

        public EnumSystemStatus EntityType
        {
            get => entityType;
            set => entityType = value;
        }

        public string Description
        {
            get => description;
            set => description = value;
        }

        public string SyncStatus
        {
            get => syncStatus;
            set => syncStatus = value;
        }
    }
}
