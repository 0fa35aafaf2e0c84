namespace Dormenia.Common.Entities
{
    /// <summary>
    /// Report row for the programmer list.
    /// </summary>
    public class ListOfProgrammers
    {
        string name1;
        string name2;
        string description1;
        string description2;
        string location1;
        string location2;
        string station;

        public string Name1
        {
            get { return name1; }
            set { name1 = value; }
        }
        public string Name2
        {
            get { return name2; }
            set { name2 = value; }
        }
        public string Description1
        {
            get { return description1; }
            set { description1 = value; }
        }
        public string Description2
        {
            get { return description2; }
            set { description2 = value; }
        }
        public string Location1
        {
            get { return location1; }
            set { location1 = value; }
        }
        public string Location2
        {
            get { return location2; }
            set { location2 = value; }
        }
        public string Station
        {
            get { return station; }
            set { station = value; }
        }
    }
}
