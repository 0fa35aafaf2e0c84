/*
 * Plain record for a named timezone with an ID and a numeric offset.
 */
namespace Dormenia.Common.Entities
{
    public class Timezone
    {
        private int id;
        private string name;
        /// <summary>
        /// Stored as a double, so fractional offsets fit.
        /// </summary>
        private double offset;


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

        public double Offset
        {
            get { return offset; }
            set { offset = value; }
        }


    }
}
