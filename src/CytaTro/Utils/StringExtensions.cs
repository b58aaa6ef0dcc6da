using System.Globalization;

namespace CytaTro.Utils
{
    public static class StringExtensions
    {
        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        public static string FormatWith(this string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        /// <summary>
        /// Trims the string; null gives an empty string.
        /// </summary>
        public static string NullTrim(this string value)
        {
            return value?.Trim() ?? string.Empty;
        }
    }
}
