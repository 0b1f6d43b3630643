/*
 * ComponentContainer that adds a reference-container string and uses DefaultSizes.Container as its
 * default size.
 */
using Newtonsoft.Json;
using System;

namespace NorsaLix.BaseKit.Elements
{
    public class TransferDeviceConatiner : ComponentContainer
    {
        public override Size DefaultSize { get { return DefaultSizes.Container; } }

        [JsonProperty("reference-container")]
        public String ReferenceContainer { get; set; }


    }
}
