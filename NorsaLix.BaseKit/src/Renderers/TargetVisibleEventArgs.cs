/*
 * Carries a trackable's name and a pair of floats for its position as plain event data.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace NorsaLix.BaseKit.Renderers
{
    public class TargetVisibleEventArgs
    {
        public string TrackableName { get; set; }
        public KeyValuePair<float, float> Position { get; set; }
        public TargetVisibleEventArgs()
        {
        }
    }
}
