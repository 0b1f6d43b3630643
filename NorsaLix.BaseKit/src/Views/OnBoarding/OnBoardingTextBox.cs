/*
 * Text input for onboarding forms: a Syncfusion input layout around an Entry styled from the
 * container, with a clear button inside on the right. When IsCRCChecked is on, each edit checks
 * the last character as a check digit of the rest and colours the entry green or red.
 */
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Language;
using NorsaLix.BaseKit.Views.ViewElements;
using Syncfusion.XForms.TextInputLayout;
using System;
using System.Collections.Generic;
using System.Linq;
using NorsaLix.BaseKit.Services;
using Syncfusion.XForms.Buttons;
using NorsaLix.BaseKit.Services.Impl.Responses;
using Xamarin.Forms;
using XLabs.Ioc;
using NorsaLix.BaseKit.Utils.Miscellaneous;

namespace NorsaLix.BaseKit.Views.OnBoarding
{
    public class OnBoardingTextBox : SfTextInputLayout
	{
		ContainerDataAware _container;

        /// <summary>
        /// True by default; the two-argument constructor sets it after the other constructor has
        /// run.
        /// </summary>
        public bool IsCRCChecked { get; set; }

        private Entry _input;

        /// <summary>
        /// The entry this box shows.
        /// </summary>
        public new Entry InputView
        {
            // Throws an invalid cast if the base InputView is not an Entry.
            get => (Entry)base.InputView;
            set => base.InputView = value;
        }
        public OnBoardingTextBox(ContainerDataAware container, bool crcCheck):this(container)
        {
            this.IsCRCChecked = crcCheck;
        }
        public OnBoardingTextBox(ContainerDataAware container) : base()
        {
            this.IsCRCChecked = true; ;
            _input = new Entry { VerticalOptions = LayoutOptions.Center };
			_container = container;
			if (!string.IsNullOrEmpty(container.TextBoxTextColor))
			{
				_input.TextColor = Color.FromHex(container.TextBoxTextColor);
			}
			// A read-only container disables the whole layout, not just the entry.
			if (container.TextBoxReadOnly)
			{
				IsEnabled = !container.TextBoxReadOnly;
			}
            if (!string.IsNullOrEmpty(_container.FontFamily))
            {
                _input.FontFamily = FontService.GetNative(_container.FontFamily);
            }

            InputView = _input;
            _input.TextChanged += OnBoardingTextBox_TextChanged;
            TrailingViewPosition = ViewPosition.Inside;
            // Android loads the icon by file name, other platforms from the "Images/" folder.
            var trailingView = new ImageButton
            {
                Source = Device.RuntimePlatform == Device.Android ? ImageSource.FromFile("Close.png") : ImageSource.FromFile("Images/Close.png"),
            };
            trailingView.Clicked += BtnCancel_Clicked;
            trailingView.VerticalOptions = LayoutOptions.Center;
            TrailingView = trailingView;
        }

        /// <summary>
        /// Clearing raises TextChanged with empty text, which leaves the colour alone, so the
        /// background is reset here.
        /// </summary>
        private void BtnCancel_Clicked(object sender, EventArgs e)
        {
            _input.Text = string.Empty;
            _input.IsEnabled = true;
            _input.BackgroundColor = Color.Transparent;
        }

        private void OnBoardingTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.IsCRCChecked)
            {
                // A disabled entry is shown without colour and not checked.
                if (!((Entry)sender).IsEnabled)
                {
                    ((Entry)sender).BackgroundColor = Color.Transparent;
                    return;
                }
                // Texts of zero or one character are not checked and keep their previous colour.
                if (e.NewTextValue.Length > 1)
                {
                    // The checksum of all but the last character is turned into decimal text and
                    // only its last digit is compared to the typed last character; e.g. for
                    // "12345", if "1234" gave 87, '7' is not '5', so the entry turns red.
                    if (((long)SimpleCRC.GetChecksum_DigitCode128(e.NewTextValue.Remove(e.NewTextValue.Length - 1, 1))).ToString().Last() == e.NewTextValue.Last())
                    {
                        ((Entry)sender).BackgroundColor = Color.Green;
                    }
                    else
                    {
                        ((Entry)sender).BackgroundColor = Color.Red;
                    }
                }
                
            }
        }
    }
}
