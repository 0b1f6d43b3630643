/*
 * Adds no members; only fields from AbstractResponse are read from the reply.
 */
namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class SingleRowSelectionResponse : AbstractResponse
    {
       
    }
}
