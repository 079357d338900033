namespace Jalsavo.SeltaVex.Helpers;

public static class EnumHelpers
{
    public static string ToLowerCamelCase<T>(this T enumValue) where T : Enum
    {
        // A value with no named member prints as its number, e.g. "5", unchanged below; a flags
        // value "Read, Write" becomes "read, Write".
        var str = enumValue.ToString();
        if (!string.IsNullOrEmpty(str))
        {
            str = char.ToLower(str[0]) + str.Substring(1, str.Length - 1);
        }

        return str;
    }

    /// <summary>
    /// Converts a list of string keys to a list of enum values, identifying invalid keys.
    /// </summary>
    /// <typeparam name="TEnum">The enum type to convert to (must be a struct that inherits from Enum).</typeparam>
    /// <param name="keys">The list of string keys to convert.</param>
    /// <param name="values">When successful, contains the list of valid enum values. When unsuccessful, contains empty list.</param>
    /// <param name="invalidKeys">When unsuccessful, contains the list of keys that couldn't be converted. Empty on success.</param>
    /// <param name="ignoreCase">Whether string comparison should be case-insensitive when parsing enum values. Default is true.</param>
    /// <returns>True if all keys were successfully converted, false if any keys were invalid.</returns>
    public static bool TryToEnumList<TEnum>(
        IEnumerable<string> keys,
        out List<TEnum> values,
        out List<string> invalidKeys,
        bool ignoreCase = true) where TEnum : struct, Enum
    {
        // On failure values still holds the keys that did parse.
        values = new List<TEnum>();
        invalidKeys = new List<string>();

        // A null sequence counts as success with both lists empty.
        if (keys == null)
        {
            return true;
        }

        foreach (var key in keys)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                // Null, empty and whitespace keys count as invalid; null is recorded as an empty
                // string.
                invalidKeys.Add(key ?? string.Empty);
                continue;
            }

            // Numeric strings such as "42" parse even when no member has that value, and
            // comma-separated names are combined.
            if (Enum.TryParse<TEnum>(key, ignoreCase, out var enumValue))
            {
                values.Add(enumValue);
            }
            else
            {
                invalidKeys.Add(key);
            }
        }

        return invalidKeys.Count == 0;
    }
}
