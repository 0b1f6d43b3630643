/*
 * Models client-data fields, raw rows and a paged result. The two list responses implement
 * IDeserializationSpezialist: SelfServiceDeserialization parses the body as a bare JSON array and
 * wraps it in a fresh instance, and their getters never hand back null. ClientDataResponse instead
 * maps a JSON object with paging, meta, results and data keys.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using NorsaLix.BaseKit.DTOs;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class ClientDataField : ClientDataGenericResponse
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("relation_id")]
        public int RelationId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("position")]
        public int Position { get; set; }
    }

    public class ClientDataData
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("row_data")]
        public List<string> RowData { get; set; }
    }

    public class ClientDataFieldResponse : ClientDataGenericResponse, IDeserializationSpezialist
    {
        private List<ClientDataField> ClientDataFields;
        /// <summary>
        /// Returns a new empty list when nothing was parsed; adding to that list does not store it
        /// in the response.
        /// </summary>
        public List<ClientDataField> GetClientDataFields()
        {
            if (ClientDataFields == null)
            {
                return new List<ClientDataField>();
            }
            return ClientDataFields;
        }

        public AbstractResponse SelfServiceDeserialization(string jsonResponse, JsonSerializerSettings settings)
        {
            // Builds and returns a new instance rather than filling this one; the field is
            // private, so this is the only place it gets set.
            return new ClientDataFieldResponse() { ClientDataFields = JsonConvert.DeserializeObject<List<ClientDataField>>(jsonResponse, settings) };
        }
    }

    public class ClientDataDataResponse : ClientDataGenericResponse, IDeserializationSpezialist
    {
        private List<ClientDataData> ClientDataData;
        public List<ClientDataData> GetClientDataData()
        {
            if (ClientDataData == null)
            {
                return new List<ClientDataData>();
            }
            return ClientDataData;
        }

        public AbstractResponse SelfServiceDeserialization(string jsonResponse, JsonSerializerSettings settings)
        {
            return new ClientDataDataResponse() { ClientDataData = JsonConvert.DeserializeObject<List<ClientDataData>>(jsonResponse, settings) };
        }
    }

    public class ClientDataResponse : ClientDataGenericResponse
    {
        [JsonProperty("paging")]
        public Paging Paging { get; set; }

        [JsonProperty("meta")]
        public Meta Infos { get; set; }

        [JsonProperty("results")]
        public List<Dictionary<string, string>> Results { get; set; }

        /// <summary>
        /// Typed as object, so Json.NET leaves the data value as a JToken (JObject, JArray or
        /// JValue) for the caller to interpret.
        /// </summary>
        [JsonProperty("data")]

        public object Value { get; set; }

    }
}
