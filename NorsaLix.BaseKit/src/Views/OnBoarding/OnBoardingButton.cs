/*
 * Button whose text and background colours come from the container's ButtonStyle, with the
 * container's font mapped through FontService when one is given.
 */
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Services;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views.OnBoarding
{
	public class OnBoardingButton : Button
	{
		ContainerDataAware _container;

		public OnBoardingButton(ContainerDataAware container) : base()
		{
			this._container = container;
			TextColor = Color.FromHex(container.ButtonStyle.ContextColor);
            BackgroundColor = Color.FromHex(container.ButtonStyle.BackgroundColor);
            if (!string.IsNullOrEmpty(_container.FontFamily))
            {
                FontFamily = FontService.GetNative(_container.FontFamily);
            }
        }
	}
}
