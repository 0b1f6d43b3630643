/*
 * Internal response type declaring no members beyond AbstractResponse.
 */
namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    class HybridResponse : AbstractResponse
    {
    }
}
