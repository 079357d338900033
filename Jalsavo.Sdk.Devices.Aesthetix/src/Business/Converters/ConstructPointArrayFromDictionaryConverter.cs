using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Jalsavo.Sdk.Devices.Aesthetix.Business.Converters
{
    /// <summary>
    /// Construct point array from dictionary converter
    /// </summary>
    internal class ConstructPointArrayFromDictionaryConverter : JsonConverter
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
            // The array always has two points: first the d pair (dx, dy), then the u pair (ux,
            // uy). A missing key gives 0 for that coordinate.
            var points = new List<Point>
            {
                new Point((int)(jsonObject.GetValue("dx") ?? 0), (int)(jsonObject.GetValue("dy") ?? 0)),
                new Point((int)(jsonObject.GetValue("ux") ?? 0), (int)(jsonObject.GetValue("uy") ?? 0))
            };
            // The result is a Point[], which matches CanConvert, so the serializer accepts it.
            return points.ToArray();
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
            // This method is read-only, and CanWrite is false, so the serializer does not call it.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Can convert
        /// </summary>
        /// <param name="objectType"></param>
        /// <returns></returns>
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Point[]);
        }
    }
}
