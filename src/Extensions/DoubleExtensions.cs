using System;

namespace TelraLia.Extensions
{
    public static class DoubleExtensions
    {
        /// <summary>
        /// The value kept between min and max.
        /// </summary>
        public static double Clamp(this double self, double min, double max)
        {
            return Math.Min(max, Math.Max(self, min));
        }
    }
}
