namespace Dormenia.Common.Entities
{
    /// <summary>
    /// An account type and the management functions it may use.
    /// </summary>
    public class AccountType
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool AccountManagement { get; set; }
        public bool TransKeyManagement { get; set; }
        public bool DormeniaConnectManagement { get; set; }
        public bool DepartmentManagement { get; set; }
        public bool SystemSettings { get; set; }
        public bool ClientMachineSettings { get; set; }
    }
}
