/*
 * Generic list holder; TheList has no JsonProperty attribute, so Json.NET matches it by property
 * name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class BaseListResponse<T> : AbstractResponse
    {
        public List<T> TheList { get; set; }
    }
}
