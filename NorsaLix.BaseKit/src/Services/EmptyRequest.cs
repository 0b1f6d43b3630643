/*
 * Concrete request with no fields, adding nothing to AbstractRequest.
 */
namespace NorsaLix.BaseKit.Services
{
    public class EmptyRequest : AbstractRequest
    {
        public EmptyRequest()
        {
        }
    }
}
