/*
 * Lenient conversions that return a default instead of throwing.
 */
using System;

namespace Solredex.CC.DigitalHelper
{
    /// <summary>
    ///     数据转换
    /// </summary>
    public static class DigitalConvert
    {
        /// <summary>
        ///     转为整数，不能转换则返回默认值
        /// </summary>
        public static int ToInt(object value, int defaultValue)
        {
            try
            {
                // Convert.ToInt32 returns 0 for null, not defaultValue, and rounds 2.5 to 2; only
                // values it cannot convert, such as "abc", reach the catch.
                return Convert.ToInt32(value);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        ///     转为字符串，为 null 则返回默认值
        /// </summary>
        public static string ToString(object value, string defaultValue)
        {
            return value == null ? defaultValue : value.ToString();
        }
    }
}
