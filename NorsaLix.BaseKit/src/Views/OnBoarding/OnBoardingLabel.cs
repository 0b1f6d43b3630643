/*
 * Label coloured with the container's TextColor, using the container's font through FontService
 * when FontFamily is not empty.
 */
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Services;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views.OnBoarding
{
	public class OnBoardingLabel : Label
	{
		ContainerDataAware _container;

		public OnBoardingLabel(ContainerDataAware container) : base()
		{
			this._container = container;
			TextColor = Color.FromHex(container.TextColor);
            if (!string.IsNullOrEmpty(_container.FontFamily))
            {
                FontFamily = FontService.GetNative(_container.FontFamily);
            }
		}
	}
}
