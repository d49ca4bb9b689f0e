using System;
using System.Globalization;

namespace Evmeto.BMC.Atrium.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Removes characters in the string that represent Remedy wildcards
        /// </summary>
        public static string TrimWildcards(this string source) => source != null ? source.Trim("%".ToCharArray()) : throw new ArgumentNullException("source");

        /// <summary>
        /// Removes characters from the start of the string that represent Remedy wildcards
        /// </summary>
        public static string TrimLeadingWildcards(this string source) => source != null ? source.TrimStart("%".ToCharArray()) : throw new ArgumentNullException("source");

        /// <summary>
        /// Removes characters from the end of the string that represent Remedy wildcards
        /// </summary>
        public static string TrimTrailingWildcards(this string source) => source != null ? source.TrimEnd("%".ToCharArray()) : throw new ArgumentNullException("source");

        /// <summary>
        /// Doubles each double quote, so a"b becomes a""b.
        /// </summary>
        public static string EscapeQuotes(this string value) => value != null ? value.Replace("\"", "\"\"") : throw new ArgumentNullException("value");

        /// <summary>
        /// Always formats with the invariant culture, so 1.5 gives "1.5" whatever the thread
        /// culture. A null receiver throws NullReferenceException.
        /// </summary>
        public static string Invariant(this IFormattable formattable) => formattable.ToString(null, CultureInfo.InvariantCulture);

        /// <summary>
        /// Unlike its neighbours, a null value throws NullReferenceException rather than
        /// ArgumentNullException.
        /// </summary>
        public static string EscapeWildcards(this string value)
        {
            // "[" must be replaced first, or the brackets added for "%" and "_" would be escaped
            // again. Example: 50%_a becomes 50[%][_]a.
            return value.Replace("[", "[[]").Replace("%", "[%]").Replace("_", "[_]");
        }
    }
}
