/*
 * Stack layout that leaves room for the container's header with a top margin of HeaderHeight,
 * applied only when it is positive; OnAdded just forwards to the base.
 */
using NorsaLix.BaseKit.Elements;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views.OnBoarding
{
	public class OnBoardingStackLayout : StackLayout
	{
		ComponentContainer _container;

		public OnBoardingStackLayout(ComponentContainer container)
		{
			_container = container;
			if (_container.HeaderHeight > 0)
			{
				Margin = new Thickness(0, _container.HeaderHeight, 0, 0);
			}
		}

        protected override void OnAdded(View view)
        {
            base.OnAdded(view);
        }
    }
}
