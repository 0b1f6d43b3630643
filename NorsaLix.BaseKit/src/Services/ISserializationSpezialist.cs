/*
 * Serializes an object of type T, returning an AbstractResponse.
 */
namespace NorsaLix.BaseKit.Services
{
    public interface ISserializationSpezialist<T>
    {
        AbstractResponse SelfServiceSerialization(T objectToSerialize);
    }
}
