/*
 * List response specialised to DeviceGroup items; adds no members of its own.
 */
using Newtonsoft.Json;
using NorsaLix.BaseKit.DTOs;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class DeviceGroupsResponse : ListResponse<DeviceGroup> {}
}
