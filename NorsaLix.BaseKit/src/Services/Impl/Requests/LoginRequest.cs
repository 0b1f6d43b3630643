/*
 * Adds no members, so its JSON holds only what AbstractRequest defines.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.Impl.Requests
{
    public class LoginRequest : AbstractRequest
    {
    }
}
