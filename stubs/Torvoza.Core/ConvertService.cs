// 替代品: Torvoza.Core 是另一家的库, 没有包源提供它; 此处只写本项目调用的成员。
using System;
using System.Globalization;

namespace Torvoza.Core
{
    /// <summary>
    /// 类型转换: null、DBNull 或不能转换的值返回该类型的默认值。
    /// </summary>
    public static class ConvertService
    {
        /// <summary>
        /// 转换为字符串。
        /// </summary>
        public static string ConvertToString(object value)
        {
            return value == null || value == DBNull.Value ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 转换为整数。
        /// </summary>
        public static int ConvertToInt(object value)
        {
            return ConvertTo<int>(value);
        }

        /// <summary>
        /// 转换为数值。
        /// </summary>
        public static decimal ConvertToDecimal(object value)
        {
            return ConvertTo<decimal>(value);
        }

        /// <summary>
        /// 转换为布尔值("1"、"0" 及数字也可)。
        /// </summary>
        public static bool ConvertToBool(object value)
        {
            decimal number;
            if (decimal.TryParse(ConvertToString(value), NumberStyles.Number, CultureInfo.InvariantCulture, out number))
                return number != 0;
            return ConvertTo<bool>(value);
        }

        /// <summary>
        /// 转换为日期。
        /// </summary>
        public static DateTime ConvertToDateTime(object value)
        {
            return ConvertTo<DateTime>(value);
        }

        private static T ConvertTo<T>(object value)
        {
            try
            {
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return default(T);
            }
        }
    }
}
