/*
 * Declares no members beyond those inherited from AbstractResponse.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class PushRegisterResponse : AbstractResponse
    {

    }
}
