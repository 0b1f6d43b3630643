/*
 * Text input layout styled from DefaultColors. The constructor sets the focus and container
 * colors, and a DescendantAdded handler gives any Entry placed inside it the on-surface text
 * color.
 */
using Syncfusion.XForms.TextInputLayout;
using NorsaLix.BaseKit.Settings;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views.ViewElements
{
    public class BrandedTextInput : SfTextInputLayout
    {
        public BrandedTextInput() : base()
        {
            FocusedColor = Color.FromHex(DefaultColors.PrimVariant);
            ContainerBackgroundColor = Color.FromHex(DefaultColors.SurfaceColor);
            this.DescendantAdded += BrandedTextInput_DescendantAdded;

            // The floating label is turned off whenever the page background and surface colors
            // differ.
            if (DefaultColors.BackgroundColor != DefaultColors.SurfaceColor) {
                this.EnableFloating = false;
            }
        }

        private void BrandedTextInput_DescendantAdded(object sender, ElementEventArgs e)
        {
            if (e.Element is Entry)
            {
                ((Entry)e.Element).TextColor = Color.FromHex(DefaultColors.ContextOnSurface);
            }
        }
    }
}
