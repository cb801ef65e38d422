/*
 * Conversion helpers that turn any object into an int, a trimmed string or a byte, and return the
 * given default instead of throwing.
 */
using System;

namespace BrivoRia.Class
{
    public static class Utils
    {
        public static int GetInt(object value, int def = 0)
        {
            try
            {
                return Convert.ToInt32(value);
            }
            catch (Exception)
            {

                // Reached for text that does not parse or is out of range, such as "abc" or
                // "3000000000". A null value never gets here, because Convert returns 0 for it.
                return def;
            }
        }
        public static string GetString(object value, string def = "")
        {
            try
            {
                return value.ToString().Trim();
            }
            catch (Exception)
            {

                // A null value throws on ToString, so null yields def.
                return def;
            }
        }
        public static byte GetByte(object value, byte def = 0)
        {
            try
            {
                return Convert.ToByte(value);
            }
            catch (Exception)
            {

                // Values such as 300 or -1 overflow a byte and give def.
                return def;
            }
        }
    }
}
