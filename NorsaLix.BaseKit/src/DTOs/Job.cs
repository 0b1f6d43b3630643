/*
 * Push payload whose Title simply returns the payload's Message value.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using NorsaLix.BaseKit.Push;

namespace NorsaLix.BaseKit.DTOs
{
    public class Job : PushPayload
    {
        public string Title { get { return this.Message; } }
    }
}
