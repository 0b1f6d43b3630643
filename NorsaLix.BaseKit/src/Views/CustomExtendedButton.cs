/*
 * An ExtendedButton subclass that adds no behaviour and only calls the base constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using XLabs.Forms.Controls;

namespace NorsaLix.BaseKit.Views
{
    public class CustomExtendedButton : ExtendedButton
    {
        public CustomExtendedButton() : base()
        {
        }
    }
}
