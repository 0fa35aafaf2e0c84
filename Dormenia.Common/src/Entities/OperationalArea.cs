namespace Dormenia.Common.Entities
{
    /// <summary>
    /// An operational area a user key can be assigned to.
    /// </summary>
    public class OperationalArea
    {
        int id;
        string name;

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
    }
}
