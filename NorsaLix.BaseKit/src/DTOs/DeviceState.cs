using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace NorsaLix.BaseKit.DTOs
{
    /// <summary>
    /// States maps a system name to its state, for example bridge to Normal. Nothing is set in the
    /// constructor, so the map stays null.
    /// </summary>
    public class DeviceState {

        public string DeviceName { get; set; }
        /// <summary>
        /// Includes MAPPING maybe later called "States" to system, e.g bridge: Normal, Bridge
        /// </summary>
        public Dictionary<string, string> States { get; set; }
        
        public DeviceState() {
           
        }
    }

}
