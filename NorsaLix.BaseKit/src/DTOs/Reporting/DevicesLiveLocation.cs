/*
 * StreamData subtype that adds no members of its own.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs.Reporting
{    
    public class DevicesLiveLocation : StreamData
    {

    }
}
