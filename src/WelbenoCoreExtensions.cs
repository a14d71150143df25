/*
 * Turns bytes into hyphenated hex text and parses numbers leniently with a fallback value.
 */
using System;
using System.Globalization;

namespace Welbeno
{
    public static class WelbenoCoreExtensions
    {
        /// <summary>
        /// 字节转十六进制文本，如 0C-00
        /// </summary>
        public static string ByteToString(this byte[] bytes)
        {
            return BitConverter.ToString(bytes);
        }

        /// <summary>
        /// 按固定区域格式转换，失败时返回默认值
        /// </summary>
        public static double ToDouble(this string value, double defaultValue)
        {
            double result;
            // With the invariant culture, "1,234.5" gives 1234.5 on any machine, while null or
            // "abc" gives defaultValue.
            return double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }
    }
}
