using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NorsaLix.BaseKit.Utils.Converters
{
    /// <summary>
    /// Reads a collection that the server sends either as a JSON array or as a string holding one,
    /// e.g. "[\"a\",\"b\"]". A plain string or scalar becomes a one-element collection. Writing
    /// uses the default array form.
    /// </summary>
    public class JsonStringToArrayConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return true;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JToken token = JToken.Load(reader);
            if (token.Type == JTokenType.Null || token.Type == JTokenType.Undefined)
            {
                return null;
            }
            if (token.Type == JTokenType.String)
            {
                string text = ((string)token).Trim();
                token = text.StartsWith("[") ? JToken.Parse(text) : new JArray(text);
            }
            else if (token.Type != JTokenType.Array)
            {
                token = new JArray(token);
            }
            return token.ToObject(objectType, serializer);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
