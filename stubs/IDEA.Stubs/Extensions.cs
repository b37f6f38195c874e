// Stand-in for IDEA.Extensions, the maker's extension methods library (not available here).
// Only the methods that IDEA.TestExecutive.Core calls.
using System.Globalization;
using IDEA.Utilities.Models;

namespace IDEA.Extensions
{
    /// <summary>
    /// Holds dictionary extension methods.
    /// </summary>
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Adds the value under the key, replacing any value already there.
        /// </summary>
        public static void AddOrReplace<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
            => dictionary[key] = value;
    }

    /// <summary>
    /// Holds text parsing extension methods (invariant culture).
    /// </summary>
    public static class ParsingExtensions
    {
        /// <summary>
        /// Parses the text to <typeparamref name="T"/>.
        /// </summary>
        /// <exception cref="FormatException">The text can't be parsed to <typeparamref name="T"/>.</exception>
        public static T Parse<T>(this string? value)
            => value.TryParse<T>(out var result) ? result : throw new FormatException($"Could not parse '{value}' to {typeof(T).Name}.");

        /// <summary>
        /// Tries to parse the text to int, short, byte, bool, double, string or an enum; false on null or on text it can't parse.
        /// </summary>
        public static bool TryParse<T>(this string? value, out T result)
        {
            result = default!;
            if (value is null)
                return false;

            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            var culture = CultureInfo.InvariantCulture;
            object? parsed = type switch
            {
                _ when type == typeof(string) => value,
                _ when type.IsEnum => Enum.TryParse(type, value, true, out var enumValue) ? enumValue : null,
                _ when type == typeof(int) => int.TryParse(value, NumberStyles.Integer, culture, out var i) ? i : null,
                _ when type == typeof(short) => short.TryParse(value, NumberStyles.Integer, culture, out var s) ? s : null,
                _ when type == typeof(byte) => byte.TryParse(value, NumberStyles.Integer, culture, out var b) ? b : null,
                _ when type == typeof(bool) => bool.TryParse(value, out var flag) ? flag : null,
                _ when type == typeof(double) => double.TryParse(value, NumberStyles.Float, culture, out var d) ? d : null,
                _ => null
            };
            if (parsed is null)
                return false;

            result = (T)parsed;
            return true;
        }

        /// <summary>
        /// Parses "1" as true and "0" as false.
        /// </summary>
        /// <exception cref="FormatException">The text is neither "1" nor "0".</exception>
        public static bool ParseIntToBool(this string value) => value.Trim() switch
        {
            "1" => true,
            "0" => false,
            _ => throw new FormatException($"'{value}' is neither 1 nor 0.")
        };
    }

    /// <summary>
    /// Holds hex text extension methods.
    /// </summary>
    public static class HexExtensions
    {
        /// <summary>
        /// Converts hex text, with or without spaces, to its bytes; null on blank text.
        /// </summary>
        /// <param name="hex">The hex text.</param>
        /// <param name="allowOffSetList">Kept for the callers, which all pass false: plain hex text is read.</param>
        /// <exception cref="FormatException">The text is not hex or has an odd number of digits.</exception>
        public static byte[]? HexStringToByteArray(this string? hex, bool allowOffSetList)
        {
            if (string.IsNullOrWhiteSpace(hex))
                return null;
            return Convert.FromHexString(string.Concat(hex.Where(character => !char.IsWhiteSpace(character))));
        }

        /// <summary>
        /// Writes the bytes as upper-case hex text, a space between bytes when <paramref name="withSpaces"/>.
        /// </summary>
        public static string ByteArrayToHexString(this byte[] bytes, bool withSpaces)
            => withSpaces ? string.Join(' ', bytes.Select(b => b.ToString("X2", CultureInfo.InvariantCulture))) : Convert.ToHexString(bytes);

        /// <summary>
        /// Normalises hex text to upper-case byte pairs; an odd length is padded as <paramref name="oddLengthAction"/> says.
        /// </summary>
        public static string ConvertToHexFormatString(this string hex, bool withSpaces, HexOddLengthAction oddLengthAction)
        {
            var digits = string.Concat(hex.Where(character => !char.IsWhiteSpace(character)));
            if (digits.Length % 2 == 1 && oddLengthAction == HexOddLengthAction.PrefixZero)
                digits = "0" + digits;
            return Convert.FromHexString(digits).ByteArrayToHexString(withSpaces);
        }
    }
}
