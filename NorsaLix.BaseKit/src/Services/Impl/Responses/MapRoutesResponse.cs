/*
 * Empty class with no base type and no members.
 */
using NorsaLix.BaseKit.DTOs;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class MapRoutesResponse
    {
    }
}
