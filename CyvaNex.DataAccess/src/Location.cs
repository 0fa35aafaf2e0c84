using System;

#region usings (Custom usings will be added under)
#endregion

namespace CyvaNex.DataAccess
{
    /// <summary>
    /// Holds a coordinate pair as doubles. Nothing here checks the range, and a new instance reads
    /// 0, 0 until both properties are set.
    /// </summary>
    public class Location
    {

        #region Fields (Write custom code between Begin/End Custom code tags)
        // Begin Custom code: Single Member Variables
        // End Custom code: Single Member Variables
        #endregion

        #region Constructors (Write custom code between Begin/End Custom code tags)
        // Begin Custom code: Constructors
        // End Custom code: Constructors
        #endregion

        #region Properties: Public (Write custom code between Begin/End Custom code tags)
        // Begin Custom code: Properties
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        // End Custom code: Properties
        #endregion

        #region Methods: Public (Write custom code between Begin/End Custom code tags)
        // Begin Custom code: Methods
        // End Custom code: Methods
        #endregion

    }
}
