/*
 * A component container with no settings of its own; its only override reports the shared
 * container default size from DefaultSizes.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using NorsaLix.BaseKit.Utils;
using NorsaLix.BaseKit.DTOs;

namespace NorsaLix.BaseKit.Elements
{
    public class GroupManagementContainer : ComponentContainer
    {
        
        public override Size DefaultSize {
            get {
                return DefaultSizes.Container;
            }
        }

    }
}
