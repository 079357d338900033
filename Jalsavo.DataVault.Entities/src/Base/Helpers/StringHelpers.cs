/*
 * Extension methods that change only the case of a string's first character and keep the rest
 * unchanged.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Jalsavo.DataVault.Entities.Base.Helpers;

/// <summary>
/// String extension class.
/// </summary>
public static class StringHelpers
{
    /// <summary>
    /// Example: "MeasurementType" becomes "measurementType". The range [..1] needs at least one
    /// character, so an empty or null string throws.
    /// </summary>
    public static string ToLowerCamelCase(this string value)
    {
        return string.Concat(value[..1].ToLower(), value.AsSpan(1));
    }

    public static string ToUpperCamelCase(this string value)
    {
        return string.Concat(value[..1].ToUpper(), value.AsSpan(1));
    }
}
