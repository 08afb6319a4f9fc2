/*
 * Lenient conversions built on ConvertToString, which maps null and DBNull to an empty string.
 */
using System;

namespace CommonExtend
{
    /// <summary>
    /// 类型转换：转换失败时给出缺省值，不抛异常
    /// </summary>
    public class ConvertService
    {
        public static string ConvertToString(object value)
        {
            return value == null || value == DBNull.Value ? "" : value.ToString();
        }

        public static int ConvertToInt(object value)
        {
            // A failed parse leaves 0: "12.5", "" and "abc" all give 0. Parsing uses the current
            // culture.
            int.TryParse(ConvertToString(value), out int result);
            return result;
        }

        public static decimal ConvertToDecimal(object value)
        {
            decimal.TryParse(ConvertToString(value), out decimal result);
            return result;
        }

        public static bool ConvertToBool(object value)
        {
            string text = ConvertToString(value).Trim();
            // Only "1" or "true" in any letter case, after trimming, gives true; "yes" or "2" give
            // false.
            return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
