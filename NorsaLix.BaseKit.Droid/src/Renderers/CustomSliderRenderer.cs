using System;
using System.ComponentModel;
using Android.Content;
using NorsaLix.BaseKit.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace NorsaLix.BaseKit.Droid.Renderers
{
    public class CustomSliderRenderer : SliderRenderer
    {
        public CustomSliderRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Slider> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                Control.StopTrackingTouch += Control_StopTrackingTouch;
            }
        }

        /// <summary>
        /// Value is written only when the finger lifts, and OnFinshedChange then fires. Progress is
        /// counted in thousandths of the range, so 250 gives a quarter of the way from Minimum to
        /// Maximum. The element must be a CustomSlider or the
        /// cast throws.
        /// </summary>
        private void Control_StopTrackingTouch(object sender, Android.Widget.SeekBar.StopTrackingTouchEventArgs e)
        {
            var slider = (CustomSlider) Element;
            slider.Value = slider.Minimum + (slider.Maximum - slider.Minimum) * (e.SeekBar.Progress / 1000.0);

            if (slider.OnFinshedChange != null)
            {
                slider.OnFinshedChange.Invoke(slider, EventArgs.Empty);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            var element = Element;
            switch (e.PropertyName)
            {
                case nameof(element.Value):
                    // The cast truncates, so Value 0.2505 gives Progress 250. The Value written on
                    // touch release comes back here unchanged.
                    Control.Progress = (int) ((element.Value - element.Minimum) / (element.Maximum - element.Minimum) * 1000);
                    break;
            }
        }
    }
}
