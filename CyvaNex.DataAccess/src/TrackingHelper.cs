/*
 * Computes great-circle distances between Location points with the spherical law of cosines,
 * scaled so that a full circle measures 40000. The params overload sums the consecutive legs by
 * calling the two-point overload.
 */
using System;
using System.Linq;

using System.Data.SqlClient;

namespace CyvaNex.DataAccess
{
    public static class TrackingHelper
    {
        private static double DegreesToRadians(double degrees)
        {
            return ((degrees * Math.PI) / 180.0);
        }

        public static double CalculateDistance(Location location1, Location location2)  
        {  
            double radius = 40000;
            double distance = 0.0;
         
            //Coordinates Transformation  
            double lat1 = DegreesToRadians(location1.Latitude);
            double lon1 = DegreesToRadians(location1.Longitude);

            double lat2 = DegreesToRadians(location2.Latitude);
            double lon2 = DegreesToRadians(location2.Longitude);

            double dlon = Math.Abs(lon1 - lon2);
            
            // Take the shorter way round the globe, so a 350° longitude gap becomes 10°.
            if (dlon > Math.PI)
            {
                dlon = 2 * Math.PI - dlon;
            }

            double cosAngle = Math.Sin(lat2) * Math.Sin(lat1) + Math.Cos(lat2) * Math.Cos(lat1) * Math.Cos(dlon);
            // Rounding can push cosAngle slightly outside [-1, 1], where Acos returns NaN, so it
            // is clamped first.
            double angle = Math.Acos(Math.Min(1.0, Math.Max(-1.0, cosAngle)));
            
            // The angle as a fraction of a full turn, times 40000: points 90° apart give π/2,
            // which yields 10000.
            distance = radius * angle / (2 * Math.PI);
                   
            return distance;
        }

        public static double CalculateDistance(params Location[] locations)
        {
            double distance = 0.00;

            // With fewer than two locations the loop never runs and the result is 0.
            for(int index = 0; index < locations.Length - 1; index++)
            {
                Location startLocation = locations[index];
                Location endLocation = locations[index + 1];

                double subDistance = CalculateDistance(startLocation, endLocation);

                distance += subDistance;
            }

            return distance;
        }
    }
}
