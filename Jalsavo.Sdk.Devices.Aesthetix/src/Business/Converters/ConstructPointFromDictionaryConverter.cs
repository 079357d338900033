using System;
using System.Drawing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Jalsavo.Sdk.Devices.Aesthetix.Business.Converters
{
    /// <summary>
    /// Construct point from dictionary converter
    /// </summary>
    internal class ConstructPointFromDictionaryConverter : JsonConverter
    {
        /// <summary>
        /// Read json
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="objectType"></param>
        /// <param name="existingValue"></param>
        /// <param name="serializer"></param>
        /// <returns></returns>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            var jsonObject = JObject.Load(reader);
            // A missing x or y becomes 0. A present value that cannot be cast to int, such as a
            // non-numeric string, throws while reading.
            return new Point(
                (int)(jsonObject.GetValue("x") ?? 0),
                (int)(jsonObject.GetValue("y") ?? 0)
            );
        }

        /// <summary>
        /// Can write
        /// </summary>
        public override bool CanWrite => false;

        /// <summary>
        /// Write json
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="value"></param>
        /// <param name="serializer"></param>
        /// <exception cref="NotSupportedException"></exception>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Can convert
        /// </summary>
        /// <param name="objectType"></param>
        /// <returns></returns>
        public override bool CanConvert(Type objectType)
        {
            // Only System.Drawing.Point matches this converter; WPF's System.Windows.Point does
            // not.
            return objectType == typeof(Point);
        }
    }
}
