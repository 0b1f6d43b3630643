/*
 * Empty abstract base for request types, with no fields or behavior.
 */
namespace NorsaLix.BaseKit.Services
{
    public abstract class AbstractRequest
    {
        protected AbstractRequest()
        {
        }
    }
}
