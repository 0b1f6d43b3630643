/*
 * Models client-data relations: a single relation by id, identifier and name, and a list response
 * that parses a bare JSON array through SelfServiceDeserialization.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using NorsaLix.BaseKit.DTOs;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class ClientDataRelation : ClientDataGenericResponse
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("identifier")]
        public string UUID { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    public class ClientDataRelationList : ClientDataGenericResponse, IDeserializationSpezialist
    {
        private List<ClientDataRelationList> ClientDataRelations;

        /// <summary>
        /// Never returns null: an unset list yields a new empty one that is not kept on the
        /// instance.
        /// </summary>
        public List<ClientDataRelationList> GetClientDataRelations()
        {
            if (ClientDataRelations == null)
            {
                return new List<ClientDataRelationList>();
            }
            return ClientDataRelations;
        }

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("identifier")]
        public string UUID { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        public AbstractResponse SelfServiceDeserialization(string jsonResponse, JsonSerializerSettings settings)
        {
            // Each array element becomes a ClientDataRelationList carrying its own id, identifier
            // and name, held in a new wrapper instance.
            return new ClientDataRelationList () { ClientDataRelations = JsonConvert.DeserializeObject<List<ClientDataRelationList>>(jsonResponse, settings) };
        }
    }
}
