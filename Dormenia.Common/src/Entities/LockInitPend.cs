/*
 * Carries just a lock id through the Lockid property.
 */
namespace Dormenia.Common.Entities
{
    public class LockInitPend
    {
        int lockid;

        public int Lockid
        {
            get { return lockid; }
            set { lockid = value; }
        }
    }
}
