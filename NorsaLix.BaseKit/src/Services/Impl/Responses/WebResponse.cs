/*
 * Adds no members to AbstractResponse; the reply is read through that base alone.
 */
namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class WebResponse : AbstractResponse
    {
    }
}
