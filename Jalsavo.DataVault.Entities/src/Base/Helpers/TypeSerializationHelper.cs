/*
 * Converts values to and from strings, with a registry of per-type custom converters that is
 * checked before Json.NET. Each converter is stored twice: under the exact type name and under a
 * shortened name with assembly details removed. Lookups try the exact name first and the shortened
 * name second, so a name that was registered with one assembly version still matches after the
 * version changes. Converters must be registered before any SerializeValue or DeserializeValue
 * call that should use them.
 */
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace Jalsavo.DataVault.Entities.Base.Helpers;

public static class TypeSerializationHelper
{
    /// <summary>
    /// These four registries are shared process-wide. Each serializer and deserializer pair is
    /// added to all four together.
    /// </summary>
    private static readonly Dictionary<string, Func<object, string>> _customSerializers = new();
    private static readonly Dictionary<string, Func<object, string>> _customSerializersShortNames = new();
    private static readonly Dictionary<string, Func<string, object>> _customDeserializers = new();
    private static readonly Dictionary<string, Func<string, object>> _customDeserializersShortNames = new();
    /// <summary>
    /// Set by the first registration through AddCustomSerialization, so the type touching below
    /// runs only once.
    /// </summary>
    private static bool _initialized;

    private static void Initialize()
    {
        if (_initialized)
            return;
        _initialized = true;

        // Touch some types to ensure that Json.NET has loaded the assemblies...
        new List<double> { }.Touch();
        new Dictionary<string, object>().Touch();
    }

    public static void AddCustomSerialization<TValue>(Func<object, string> serializeFunction, Func<string, object> deserializeFunction)
    {
        Initialize();
        // Open generic types have no FullName, so they fall back to Name.
        var typeName = typeof(TValue).FullName ?? typeof(TValue).Name;
        var cleanedTypeName = CleanTypeString(typeName);
        // Dictionary.Add throws ArgumentException when the type name is already registered, so
        // each type can be registered only once.
        _customSerializers.Add(typeName, serializeFunction);
        _customDeserializers.Add(typeName, deserializeFunction);
        _customSerializersShortNames.Add(cleanedTypeName, serializeFunction);
        _customDeserializersShortNames.Add(cleanedTypeName, deserializeFunction);
    }

    /// <summary>
    /// Like AddCustomSerialization, but takes the type name as text. This covers types that cannot
    /// be named as a generic argument at the call site.
    /// </summary>
    public static void AddCustomSerializationByTypeName(string typeName, Func<object, string> serializeFunction,
        Func<string, object> deserializeFunction)
    {
        var cleanedTypeName = CleanTypeString(typeName);
        _customSerializers.Add(typeName, serializeFunction);
        _customDeserializers.Add(typeName, deserializeFunction);
        _customSerializersShortNames.Add(cleanedTypeName, serializeFunction);
        _customDeserializersShortNames.Add(cleanedTypeName, deserializeFunction);
    }

    /// <summary>
    /// Checks the exact full name first, then the shortened form, in the same order SerializeValue
    /// uses.
    /// </summary>
    public static bool HasCustomSerialization(Type type)
    {
        var fullTypeName = type.FullName ?? type.Name;
        if (_customSerializers.ContainsKey(fullTypeName))
            return true;

        var typeName = CleanTypeString(fullTypeName);
        return _customSerializersShortNames.ContainsKey(typeName);
    }

    public static bool HasCustomDeserialization(Type type)
    {
        var fullTypeName = type.FullName ?? type.Name;
        if (_customDeserializers.ContainsKey(fullTypeName))
            return true;

        var typeName = CleanTypeString(fullTypeName);
        return _customDeserializersShortNames.ContainsKey(typeName);
    }

    /// <summary>
    /// Both steps use only text patterns and never load the type. The shortened name is used as the
    /// key for matching between assembly versions.
    /// </summary>
    private static string CleanTypeString(string input)
    {
        var previousResult = input;
        // Strips assembly, version, culture and token from each generic argument. For example,
        // "Dictionary`2[[System.String, System.Private.CoreLib, Version=..., Culture=neutral,
        // PublicKeyToken=...],[System.Double, ...]]" becomes "Dictionary`2[[System.String],[System.Double]]".
        string pattern = @"(, [^\[\],]+, Version=[^\[\],]+)(, Culture=[^\[\],]+)(, PublicKeyToken=[^\[\],]+)?(?=\])";
        string newResult = Regex.Replace(previousResult, pattern, "");

        // Arguments written "[[A]], [[B]]" are joined without the space, as "[[A]],[[B]]".
        pattern = @"(\[\[.*?\]\]), (\[\[.*?\]\])";
        // Regex matches do not overlap, so with three arguments "[[A]], [[B]], [[C]]" one pass
        // leaves ", [[C]]" unjoined. The loop repeats until no ", " remains between bracket
        // groups.
        while (Regex.IsMatch(newResult, pattern))
            newResult = Regex.Replace(newResult, pattern, "$1,$2");

        return newResult;
    }

    /// <summary>
    /// Returns null for null input. Otherwise it uses an exact-name custom serializer, then a
    /// shortened-name one, and falls back to Json.NET with the caller's settings.
    /// </summary>
    public static string? SerializeValue(object? value, JsonSerializerSettings serializerSettings)
    {
        if (value == null)
            return null;

        var fullTypeName = value.GetType().FullName ?? value.GetType().Name;
        if (_customSerializers.TryGetValue(fullTypeName, out var serializer))
            return serializer(value);

        fullTypeName = CleanTypeString(fullTypeName);
        if (_customSerializersShortNames.TryGetValue(fullTypeName, out serializer))
            return serializer(value);

        return JsonConvert.SerializeObject(value, serializerSettings);
    }

    /// <summary>
    /// typeString is expected to be the same name that was used at registration or that
    /// Type.GetType can resolve.
    /// </summary>
    public static object? DeserializeValue(string? serializedValue, string typeString)
    {
        if (serializedValue == null)
            return null;

        if (typeString != null)
        {
            if (_customDeserializers.TryGetValue(typeString, out var deserializer))
                return deserializer(serializedValue);

            var typeName = CleanTypeString(typeString);
            if (_customDeserializersShortNames.TryGetValue(typeName, out deserializer))
                return deserializer(serializedValue);
        }

        // Type.GetType returns null when the name cannot be resolved, and the untyped fallback
        // below is then used.
        var type = string.IsNullOrEmpty(typeString) ? null : Type.GetType(typeString);
        // Int16, Int32 and Int64 names go through the generic overload, and the result is boxed as
        // that exact integer type.
        var value = typeString switch
        {
            "System.Int16" => (object)JsonConvert.DeserializeObject<Int16>(serializedValue),
            "System.Int32" => JsonConvert.DeserializeObject<Int32>(serializedValue),
            "System.Int64" => JsonConvert.DeserializeObject<Int64>(serializedValue),
            _ => null
        };

        // An unresolved type name means Json.NET infers the result type from the JSON text itself,
        // for example a JToken for an object.
        value ??= type != null
            ? JsonConvert.DeserializeObject(serializedValue, type)
            : JsonConvert.DeserializeObject(serializedValue);

        return value;
    }
}
