using System.ComponentModel;
using Newtonsoft.Json;
using NorsaLix.BaseKit.Utils;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.DataAccess.DataSources;
using NorsaLix.BaseKit.DataAccess;

namespace NorsaLix.BaseKit.Elements
{
    /// <summary>
    /// Component container that always reports the shared container default size.
    /// </summary>
    public class ReplaceDevicesContainer : ComponentContainer
    {
        
        public override Size DefaultSize {
            get {
                return DefaultSizes.Container;
            }
        }

    }
}
