/*
 * Lists the value types a schema can declare, each scalar paired with an array form, and ties each
 * one to the lowercase text that stands for it in JSON.
 */
using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Schema
{
    /// <summary>
    /// The converter reads and writes members by their EnumMember text, so "decimal-array" maps to
    /// DecimalArray; changing a Value changes which JSON is accepted.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumMemberConverter))]
    public enum DataTypes
    {
        [EnumMember(Value = "decimal")]
        Decimal,
        [EnumMember(Value = "string")]
        String,
        [EnumMember(Value = "integer")]
        Integer,
        [EnumMember(Value = "boolean")]
        Boolean,
        [EnumMember(Value = "binary")]
        Binary,
        [EnumMember(Value = "byte")]
        Byte,
        [EnumMember(Value = "point")]
        Point,
        [EnumMember(Value = "decimal-array")]
        DecimalArray,
        [EnumMember(Value = "string-array")]
        StringArray,
        [EnumMember(Value = "integer-array")]
        IntegerArray,
        [EnumMember(Value = "boolean-array")]
        BooleanArray,
        [EnumMember(Value = "binary-array")]
        BinaryArray,
        [EnumMember(Value = "byte-array")]
        ByteArray,
        [EnumMember(Value = "point-array")]
        PointArray
    }
}
