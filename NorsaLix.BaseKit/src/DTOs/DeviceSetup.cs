/*
 * Names a setup and lists countries, with its setup values held as string key-value pairs.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    public class DeviceSetup
    {
        public string Identifier { get; set; }

        public List<string> Countries { get; set; }


        public Dictionary<string, string> Setup { get; set; }
    }
}
