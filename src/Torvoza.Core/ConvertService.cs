/*
 * Turns loose database values into string, int and bool, giving empty text or zero in place of an
 * exception.
 */
using System;

namespace Torvoza.Core
{
    public static class ConvertService
    {
        public static string ConvertToString(object value)
        {
            return value == null || value is DBNull ? "" : value.ToString();
        }

        public static int ConvertToInt(object value)
        {
            try
            {
                return Convert.ToInt32(value);
            }
            catch
            {
                // DBNull, text such as "1.5" or "abc", and out-of-range numbers all end here as 0.
                return 0;
            }
        }

        // "True"/"False", or a number: non-zero is true.
        public static bool ConvertToBool(object value)
        {
            try
            {
                return Convert.ToBoolean(value);
            }
            catch
            {
                // "1" fails ToBoolean but converts to 1 here, so it is true; "yes" gives 0, so it
                // is false.
                return ConvertToInt(value) != 0;
            }
        }
    }
}
