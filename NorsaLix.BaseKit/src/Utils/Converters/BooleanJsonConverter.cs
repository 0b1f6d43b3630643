/*
 * Json.NET converter that reads lenient boolean values from real booleans, integers and strings,
 * and writes plain JSON booleans.
 */
using System;
using Newtonsoft.Json;
namespace NorsaLix.BaseKit.Utils.Converters
{
    public class BooleanJsonConverter : JsonConverter
    {
        public BooleanJsonConverter()
        {
        }

        /// <summary>
        /// Only non-nullable bool matches, so bool? properties don't use this converter.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Boolean);
        }


        public override object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
        {
            if (reader.Value is Boolean)
            {
                return reader.Value;
            }
            // Numbers are true only when exactly 1; 0, 2 and -1 all read as false.
            if (reader.Value is int || reader.Value is long)
            {
                return (Convert.ToInt64(reader.Value) == 1);
            }
            if (reader.Value is string)
            {
                // Case-insensitive match against "true": "TRUE" gives true, while "yes" or the
                // string "1" give false, as do all other token kinds.
                return reader.Value.ToString().ToLower() == Boolean.TrueString.ToLower();
            }
            return false;
        }


        public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
        {
            writer.WriteValue((Boolean)value);
        }
    }
}
