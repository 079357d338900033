using System.Reflection;

namespace Jalsavo.SeltaVex.Helpers;

public static class PropertyHelpers
{
    /// <summary>
    /// Finds a public instance property by name in any casing; null when there is none.
    /// </summary>
    public static PropertyInfo? GetPropertyCaseInsensitive(this Type type, string propertyName)
    {
        return type.GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
    }
}
