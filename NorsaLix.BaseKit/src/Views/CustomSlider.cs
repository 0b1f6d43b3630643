/*
 * A Slider with one addition, a public handler field named OnFinshedChange.
 */
using System;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views
{
    public class CustomSlider : Slider
    {
        public CustomSlider()
        {
        }

        public EventHandler OnFinshedChange;
    }
}
