/*
 * Shows a tab button with three images, default, pressed and active, and keeps exactly one visible
 * based on the pressed state and the active flag. The control is sized from the constructor's
 * size. LoadImages builds the tab images only when the image config is TabButtonImages. Press
 * handling and SetActive then switch which image is visible, and SetActive stores the flag that a
 * later release reads.
 */
using System;
using System.Threading.Tasks;
using NorsaLix.BaseKit.Elements;
using Xamarin.Forms;
using Size = NorsaLix.BaseKit.Elements.Size;

namespace NorsaLix.BaseKit.Views
{
	public class TabButtonView : ButtonView
	{
		/// <summary>
		/// Set only when ImagesConfig is TabButtonImages and stays null otherwise, so
		/// OnPropertyChanged and SetActive check it before use.
		/// </summary>
		View ImageActive { get; set; }
		/// <summary>
		/// Changed only by SetActive; it decides which image shows when a press ends.
		/// </summary>
		bool IsActive { get; set; }

        public TabButtonView(int fontSize, string textColor, string backgroundColor, string fontFamily, ButtonImages imagesConfig, TextInfo textInfo, Func<string, Task> navigationFunc, Size size, string callbackId, Aspect aspect) : base(fontSize, textColor, backgroundColor, fontFamily, imagesConfig, textInfo, navigationFunc, size, callbackId, aspect)
        {
            WidthRequest = size.Width;
            HeightRequest = size.Height;
        }

        protected override void LoadImages(RelativeLayout layoutButtons)
        {
            base.LoadImages(layoutButtons);

            if (ImagesConfig is TabButtonImages tabImgContainer)
            {
                // These replace any ImageDefault and ImagePressed the base call may have set, so
                // the tab controls all three images.
                ImageActive = LoadButtonImageAndAddToLayout(layoutButtons, tabImgContainer.Active, _aspect);
                ImageDefault = LoadButtonImageAndAddToLayout(layoutButtons, ImagesConfig.Default, _aspect);
                ImagePressed = LoadButtonImageAndAddToLayout(layoutButtons, ImagesConfig.Default, _aspect);

				// The active image starts hidden, so the tab looks inactive until SetActive(true).
				if (ImageActive != null)
				{
					ImageActive.IsVisible = false;
				}
			}
		}

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

			if (propertyName == IsEnabledProperty.PropertyName || propertyName == IsEnabledProperty.PropertyName || propertyName == "IsEnabled")
			{
				// Enabling shows the active image and disabling hides it, whatever IsActive holds.
				if (ImageActive != null)
				{
					ImageActive.IsVisible = IsEnabled;
				}
			}
        }

        protected override void HandleImagesButtonPressed(bool isPressed)
        {
            if (isPressed)
            {
                ImageDefault.IsVisible = false;
                ImageActive.IsVisible = false;
                ImagePressed.IsVisible = true;
            }
            else
            {
                // On release with IsActive true only the active image shows; with false only the
                // default one does.
                if (IsActive) 
                {
                    ImageDefault.IsVisible = false;
                    ImageActive.IsVisible = true;
                    ImagePressed.IsVisible = false;
                }
                else
                {
                    ImageDefault.IsVisible = true;
                    ImageActive.IsVisible = false;
                    ImagePressed.IsVisible = false;
                }
            }
        }

		public void SetActive(bool value)
		{
			IsActive = value;

			// IsActive is stored even when the images are not loaded yet, so a later release still
			// uses it.
			if (ImageDefault != null && ImageActive != null && ImagePressed != null)
			{
                ImagePressed.IsVisible = !IsActive;
                ImageDefault.IsVisible = !IsActive;
                ImageActive.IsVisible = IsActive;
			}
		}
	}
}
