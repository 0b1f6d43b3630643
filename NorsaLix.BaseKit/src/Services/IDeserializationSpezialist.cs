/*
 * Turns a JSON response into an AbstractResponse using given serializer settings.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services
{
    public interface IDeserializationSpezialist
    {
        AbstractResponse SelfServiceDeserialization(string jsonResponse, JsonSerializerSettings settings);
    }
}
