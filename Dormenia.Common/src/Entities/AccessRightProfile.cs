namespace Dormenia.Common.Entities
{
    /// <summary>
    /// A named set of access rights that can be given to keys as a whole.
    /// </summary>
    public class AccessRightProfile
    {
        int id;
        string nameLang1;
        string nameLang2;
        string descLang1;
        string descLang2;
        AccessRights accessRightList;

        public int ID
        {
            get { return id; }
            set { id = value; }
        }
        public string NameLang1
        {
            get { return nameLang1; }
            set { nameLang1 = value; }
        }
        public string NameLang2
        {
            get { return nameLang2; }
            set { nameLang2 = value; }
        }
        public string DescLang1
        {
            get { return descLang1; }
            set { descLang1 = value; }
        }
        public string DescLang2
        {
            get { return descLang2; }
            set { descLang2 = value; }
        }
        public AccessRights AccessRightList
        {
            get { return accessRightList; }
            set { accessRightList = value; }
        }
    }
}
