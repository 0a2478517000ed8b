// Stand-in support, not part of the app: distances on the earth for the stand-ins that place things.
using System;

namespace Stubs
{
    public static class Geo
    {
        /// <summary>Great-circle (haversine) distance in metres on a sphere of radius 6371008.8 m.</summary>
        public static double Meters(double latitude1, double longitude1, double latitude2, double longitude2)
        {
            double R(double d) => d * Math.PI / 180;
            var h = Math.Pow(Math.Sin(R(latitude2 - latitude1) / 2), 2)
                    + Math.Cos(R(latitude1)) * Math.Cos(R(latitude2)) * Math.Pow(Math.Sin(R(longitude2 - longitude1) / 2), 2);
            return 2 * 6371008.8 * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }
    }
}
