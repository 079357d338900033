/*
 * Converts measurement DTOs to string-keyed dictionaries by reflection and rebuilds typed objects
 * from such dictionaries. ToDictionaryFromObject walks each public property and writes its value
 * under the ToLowerCamelCase name. Enums become camel-cased names, dates and time spans become
 * strings, lists become List<object>, and nested objects become nested dictionaries.
 * FromDictionary reverses this, parsing each entry according to the property's type. Nested
 * IMeasurementData values carry a "class" entry so the reverse pass can find their concrete type
 * by name.
 */
using System.Collections;
using System.Reflection;
using Jalsavo.DataVault.Entities.Base.Helpers;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Tuples;

namespace Jalsavo.DataVault.Entities.Converters;

public static class GenericDictionaryConverters
{
	public static Dictionary<string, object> ToDictionary(this MeasurementComponentGenericDto dto)
	{
		return ToDictionaryFromObject(dto);
	}

	public static Dictionary<string, object> ToDictionary(this MeasurementComponentMetaTupleGenericDto dto)
	{
		return ToDictionaryFromObject(dto);
	}

	private static Dictionary<string, object> ToDictionaryFromObject(object dto)
	{
		if (dto == null) return null;

		var dict = new Dictionary<string, object>();
		var properties = dto.GetType().GetProperties();

		foreach (var property in properties)
		{
			var value = property.GetValue(dto);
			var propertyType = property.PropertyType;
			// Keys use the ToLowerCamelCase form of the name; FromDictionary falls back to this
			// form when the exact property name is not a key.
			var propertyName = property.Name.ToLowerCamelCase();

			// The checks below run in order. Arrays match before IList, which arrays also
			// implement, so they are stored whole. Dates and time spans match before the general
			// non-primitive branch, which would otherwise turn these structs into dictionaries of
			// their properties.
			if (value == null)
			{
				dict[propertyName] = null;
			}
			else if (propertyType != null && propertyType.IsArray && !propertyType.IsGenericType)
			{
				// Handle single-dimensional and multi-dimensional arrays
				dict[propertyName] = value;
			}
			else if (value is Enum enumValue)
			{
				// Handle enum values
				dict[propertyName] = enumValue.ToString().ToLowerCamelCase();
			}
			else if (value is IList list)
			{
				// Handle collections
				var innerList = new List<object>();
				// Each element becomes a dictionary, and an element that is itself a list becomes a
				// list; numbers and strings are kept as they are.
				foreach (var item in list)
				{
					// Handle arrays and lists within data points
					if (item is IList innerItem)
					{
						innerList.Add(innerItem.Cast<object>().Select(ToDictionaryValue).ToList());
					}
					else
					{
						innerList.Add(ToDictionaryValue(item));
					}
				}
				// The stored list is always a List<object>, whatever the property's list type;
				// FromDictionary casts to exactly that type when reading it back.
				dict[propertyName] = innerList;
			}
			else if (value is IMeasurementData measurementData)
			{
				// Recursively handle nested objects
				var nestedDict = ToDictionaryFromObject(measurementData);
				// Records the runtime type's simple name so FromDictionary can pick the concrete
				// type even when the declared property type is only IMeasurementData.
				nestedDict["class"] = value.GetType().Name;
				dict[propertyName] = nestedDict;
			}
			else if (value is DateTimeOffset dateTimeOffset)
			{
				// Normalize DateTimeOffset to UTC in round-trip format
				dict[propertyName] = dateTimeOffset.ToUniversalTime().ToString("o");
			}
			else if (value is DateTime dateTime)
			{
				// Normalize DateTime to UTC with "Z" format
				dict[propertyName] = dateTime.ToUniversalTime().ToString("o");
			}
			else if (value is TimeSpan timeSpan)
			{
				// Normalize TimeSpan to constant format
				dict[propertyName] = timeSpan.ToString("c");
			}
			else if (!value.GetType().IsPrimitive && !(value is string))
			{
				// Recursively handle nested objects
				dict[propertyName] = ToDictionaryFromObject(value);
			}
			else
			{
				dict[propertyName] = value;
			}
		}

		return dict;
	}

	/// <summary>
	/// A list element: numbers and strings are kept as they are, other objects become dictionaries.
	/// </summary>
	private static object ToDictionaryValue(object item)
	{
		return item is null or string || item.GetType().IsPrimitive ? item : ToDictionaryFromObject(item);
	}

	/// <summary>
	/// Rebuilds a targetType instance from a dictionary keyed either by exact property names or by
	/// the names ToDictionaryFromObject writes. It calls itself for nested dictionaries and list
	/// items, and targetType needs a public parameterless constructor.
	/// </summary>
	public static object FromDictionary(Dictionary<string, object> dict, Type targetType)
	{
		if (dict == null || targetType == null) return null;

		var obj = Activator.CreateInstance(targetType);
		var properties = targetType.GetProperties();

		if(obj is MeasurementComponentGenericDto componentDto)
        {
			// The "type" entry of a component DTO is parsed into MeasurementTypes before the
			// property loop; Enum.Parse throws ArgumentException when the name matches no member.
			if(dict.TryGetValue("type", out var rawType))
            {
				if(rawType is string typeString)
                {
					var parseResult = Enum.Parse(typeof(MeasurementTypes), typeString.ToUpperCamelCase());

					if(parseResult is MeasurementTypes measurementType)
                    {
						componentDto.Type = measurementType;
                    }
                }
            }
        }

		foreach (var property in properties)
		{
			// An exact property name wins; otherwise the lower-camel key is used, so both key
			// styles are read.
			var key = dict.ContainsKey(property.Name) ? property.Name : property.Name.ToLowerCamelCase();

			// Missing keys and null values leave the property as the constructor set it.
			if (dict.TryGetValue(key, out var value) && value != null)
			{
				// A nullable property is read as its underlying type.
				var propertyType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;

				if (propertyType != null && propertyType.IsArray && !propertyType.IsGenericType)
				{
					// Handle single-dimensional and multi-dimensional arrays
					property.SetValue(obj, value);
				}
				else if(propertyType.IsArray)
                {
					var valueAsList = value as IList<object>;

					var propertyMemberType = propertyType.GetElementType();

					if (valueAsList != null && propertyMemberType != null)
					{
						var array = Array.CreateInstance(propertyMemberType, valueAsList.Count);
						for (int i = 0; i < valueAsList.Count; i++)
						{
							array.SetValue(FromDictionary(valueAsList[i] as Dictionary<string, object>, propertyMemberType), i);
						}

						property.SetValue(obj, array);
					}
                }
				else if (typeof(IList).IsAssignableFrom(propertyType))
				{
					var elementType = propertyType.IsGenericType ? propertyType.GetGenericArguments()[0] : propertyType.GetElementType();
					var list = (IList)Activator.CreateInstance(propertyType);
					// The value must be a List<object>, as ToDictionaryFromObject writes; any
					// other list type fails this cast.
					foreach (var item in (List<object>)value)
					{
						if (list != null)
						{
							// Dictionary items become elementType objects, the generic argument of
							// a list such as List<T>; numbers, strings and inner lists are added
							// unchanged.
							list.Add(item is Dictionary<string, object> itemDict ? FromDictionary(itemDict, elementType) : item);
						}
					}
					property.SetValue(obj, list);
				}
				else if (typeof(IMeasurementData).IsAssignableFrom(propertyType))
				{
					var innerDict = value as Dictionary<string, object>;

					// Handle class property — Necessary for deserializing the list class
					var typeDiscriminator = innerDict is not null && innerDict.TryGetValue("class", out var classType) ? classType?.ToString() : null;
					// Searches every type in the assembly holding MeasurementComponentGenericDto
					// for a matching simple name and takes the first match. With no "class" entry
					// or no match the type is null, so the call below returns null and the
					// property is set to null.
					var detailedType = typeof(MeasurementComponentGenericDto).Assembly.GetTypes().FirstOrDefault(dType => dType.Name == typeDiscriminator);

					var data = FromDictionary(innerDict, detailedType);

					property.SetValue(obj, data);
				}
				else if (propertyType.IsEnum)
				{
					// Enum names went out through ToLowerCamelCase; ToUpperCamelCase turns them
					// back before parsing.
					property.SetValue(obj, Enum.Parse(propertyType, value.ToString().ToUpperCamelCase()));
				}
				else if (propertyType == typeof(DateTimeOffset) || propertyType == typeof(DateTimeOffset?))
				{
					property.SetValue(obj, DateTimeOffset.Parse(value.ToString()).ToUniversalTime());
				}
				else if (propertyType == typeof(DateTime) || propertyType == typeof(DateTime?))
				{
					property.SetValue(obj, DateTime.Parse(value.ToString()).ToUniversalTime());
				}
				else if (propertyType == typeof(TimeSpan) || propertyType == typeof(TimeSpan?))
				{
					// Reads the "c" form, e.g. "1.02:03:04" for one day, two hours, three minutes
					// and four seconds.
					property.SetValue(obj, TimeSpan.Parse(value.ToString()));
				}
				else if (propertyType == typeof(object))
				{
					// An untyped value, such as a measurement data value, is kept as it was stored.
					property.SetValue(obj, value);
				}
				else if (!propertyType.IsPrimitive && propertyType != typeof(string))
				{
					// Handle nested dictionary
					var nestedObj = FromDictionary(value as Dictionary<string, object>, propertyType);
					// A value that is not a dictionary arrives as null, so FromDictionary returns
					// null and the property is set to null.
					property.SetValue(obj, nestedObj);
				}
				else
				{
					// Safe conversion with InvalidCastException handling
					try
					{
						// Converts between primitive types, e.g. a long 5 into an int property
						// gives 5; a value outside the target range throws OverflowException,
						// which this catch does not handle.
						var convertedValue = Convert.ChangeType(value, propertyType);
						property.SetValue(obj, convertedValue);
					}
					catch (InvalidCastException)
					{
						throw new InvalidCastException($"Cannot convert value '{value}' of type '{value.GetType()}' to property '{property.Name}' of type '{propertyType}'.");
					}
				}
			}
		}

		return obj;
	}
}
