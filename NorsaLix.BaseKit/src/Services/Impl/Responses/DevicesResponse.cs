/*
 * List response specialised to DeviceDto items; adds no members of its own.
 */
using Newtonsoft.Json;
using NorsaLix.BaseKit.DTOs;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class DevicesResponse : ListResponse<DeviceDto> {}
}
