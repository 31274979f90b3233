using System;
using System.Text;

namespace QuadaRo.Update.Utils
{
    public static class Utility
    {
        /// <summary>
        /// Julian day number of the OLE automation date 0 (30 December 1899).
        /// </summary>
        private const double JulianDayOfOleZero = 2415018.5;

        /// <summary>
        /// The text a native call wrote into the buffer, up to its first NUL.
        /// </summary>
        public static string StringFromCharBuffer(char[] buffer)
        {
            int end = Array.IndexOf(buffer, '\0');
            return new string(buffer, 0, end < 0 ? buffer.Length : end);
        }

        public static string EncodeTo64(string toEncode)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(toEncode ?? string.Empty));
        }

        public static double ToJulianDate(DateTime date)
        {
            return date.ToOADate() + JulianDayOfOleZero;
        }

        public static DateTime FromJulianDate(double julianDate)
        {
            return DateTime.FromOADate(julianDate - JulianDayOfOleZero);
        }
    }
}
