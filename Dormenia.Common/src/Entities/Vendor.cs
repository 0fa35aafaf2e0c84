namespace Dormenia.Common.Entities
{
    /// <summary>
    /// A vendor (contractor company) key users can belong to.
    /// </summary>
    public class Vendor
    {
        string vendorName;
        int isActive;

        public string VendorName
        {
            get { return vendorName; }
            set { vendorName = value; }
        }
        public int IsActive
        {
            get { return isActive; }
            set { isActive = value; }
        }
    }
}
