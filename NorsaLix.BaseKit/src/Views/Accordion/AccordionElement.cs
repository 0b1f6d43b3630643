/*
 * Plain data for one accordion entry: a lookup key and a display name.
 */
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views.Accordion
{
    public class AccordionElement
    {
        public string Key { get; set; }

        public string Name { get; set; }
	}
}
