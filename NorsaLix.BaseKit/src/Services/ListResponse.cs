/*
 * Response carrying a typed result list beside the inherited error fields.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using NorsaLix.BaseKit.Elements;

namespace NorsaLix.BaseKit.Services
{
    public class ListResponse<T> : AbstractResponse
    {
        public List<T> ResultList { get; set; }
    }
}
