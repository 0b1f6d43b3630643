/*
 * Adapts Forms buttons on Android: text is never forced to upper case, TouchableButton elements
 * report press and release through their OnStateChanged callback, and a custom font family is
 * applied when one is given.
 */
using System;

using Android.Content;
using Android.Views;
using Android.Widget;
using Xamarin.Forms.Platform.Android;
using NorsaLix.BaseKit.Views;
using NorsaLix.BaseKit.Droid.Services;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Droid.Renderers
{
    public class TouchableButtonRenderer : ButtonRenderer
    {
        public TouchableButtonRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            base.OnElementChanged(e);

            Android.Widget.Button button = Control;

            button.SetAllCaps(false);

            // The handler is attached only on first attachment, so later element changes do not
            // stack duplicate handlers.
            if (e.OldElement == null)
            {
                TouchableButton formsButton = e.NewElement as TouchableButton;
                if (formsButton != null)
                {
                    button.Touch += (sender, args) =>
                    {
                        // Down reports true and Up, Cancel or Outside report false; moves and
                        // other actions report nothing.
                        switch (args.Event.Action)
                        {

                            //touch down
                            case MotionEventActions.Down:
                                if (formsButton.OnStateChanged != null)
                                    formsButton.OnStateChanged(true);
                                break;

                            //touch up, touch cancelled, outside drag motion event cancel
                            case MotionEventActions.Up:
                            case MotionEventActions.Cancel:
                            case MotionEventActions.Outside:

                                if (formsButton.OnStateChanged != null)
                                    formsButton.OnStateChanged(false);
                                break;
                        }

                        // Leaving the event unhandled lets the native button still process it, so
                        // clicks and pressed visuals keep working.
                        args.Handled = false;
                    };
                }
            }

            if (e.NewElement != null)
            {
                if (e.NewElement.FontFamily != null)
                {
                    // If the typeface cannot be loaded, the exception is swallowed and the button
                    // keeps its default font.
                    try
                    {
                        Android.Graphics.Typeface typeFace = AndroidFontService.GetTypeface(e.NewElement.FontFamily, e.NewElement.FontAttributes);
                        this.Control.Typeface = typeFace;
                    }
                    catch (Exception)
                    {
                    }
                } 
            }
        }
    }
}
