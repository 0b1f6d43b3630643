/*
 * Button that, when constructed, takes DefaultColors.Prim as its background and the matching
 * on-primary color for its text.
 */
using Syncfusion.XForms.Buttons;
using NorsaLix.BaseKit.Settings;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views.ViewElements
{
    public class BrandedButton : SfButton
    {
        public BrandedButton():base()
        {
            this.BackgroundColor = Color.FromHex(DefaultColors.Prim); 
            this.TextColor = Color.FromHex(DefaultColors.TextColorOnPrim);
        }
    }
}
