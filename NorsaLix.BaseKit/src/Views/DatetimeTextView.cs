/*
 * Shows a date-time as a styled label that is also a form element and a message subscriber. The
 * constructor builds one date-and-time format, writes the container's initial value and subscribes
 * to three MessagingCenter actions keyed by the container id. "update" writes the current time,
 * "update-if-default" does so only while the label still shows the initial value, and "reset"
 * restores the initial value. The form value is the label text as shown.
 */
using System;
using System.Threading.Tasks;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Elements;


namespace NorsaLix.BaseKit.Views
{
    public class DatetimeTextView : BaseView, IFormElement, ISubscriberElement
    {
        public DatetimeContainer Container;

        const string _setUpdateAction = "update";
        const string _setUpdateIfDefaultAction = "update-if-default";
        const string _setResetAction = "reset";

        public Label DateTimeLabel;


        string _dateFormat = "";
        string _initialValue = "";

        public DatetimeTextView(DatetimeContainer container)
        {
            DateTimeLabel =
                new Label
                {
                    TextColor = Color.FromHex(container.TextColor),
                    BackgroundColor = Color.FromHex(container.BackgroundColor),
                    FontSize = Math.Max(DefaultFonts.Size + container.FontSize, DefaultFonts.MinimumSize),
                    HorizontalTextAlignment = container.TextAlignmentX,
                    VerticalTextAlignment = container.TextAlignmentY,
                    FontFamily = FontService.GetNative(container.FontFamily)
                };

            if (container.IsBold)
            {
                DateTimeLabel.FontAttributes = FontAttributes.Bold;
            }

            // Bold is assigned and italic is OR-ed in, so both flags stay when both are set.
            if (container.IsItalic)
            {
                DateTimeLabel.FontAttributes = DateTimeLabel.FontAttributes | FontAttributes.Italic;
            }

            Container = container;


            // Null or empty formats fall back to the current culture's short patterns, and the
            // date and time parts are joined with a space. For example, "dd.MM.yyyy" and "HH:mm"
            // give "dd.MM.yyyy HH:mm".
            _dateFormat = string.IsNullOrEmpty(Container.DateFormat) ? CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern : Container.DateFormat;
            _dateFormat = _dateFormat + " " + (string.IsNullOrEmpty(Container.TimeFormat) ? CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern : Container.TimeFormat);

            _initialValue = Container.InitialValue;
            // The initial value is shown verbatim, unless it is null or equals UpdateInterval;
            // then the current time is shown instead.
            SetFormattedDateTimeText(_initialValue);

            SubscribeActions();

            this.Content = DateTimeLabel;
        }

        public string GetFormKey()
        {
            return Container.FormKey;
        }

        public string GetFormValue()
        {
            return DateTimeLabel.Text;
        }

        public string GetContainerId()
        {
            return Container.Id;
        }

        public void ResetFormValue()
        {
            // This is the same path as the "reset" message, so both restore the text the view
            // started with.
            SetFormattedDateTimeText(_initialValue);
        }

        public void NotifyListeners(string action)
        {
        }

        public void SubscribeActions()
        {
            // Each message name is the container id, a separator and the action name.
            // Unsubscribing first stops repeated calls from registering the same handler twice.
            var subscriberFullId = Container.Id + DefaultSettings.SubscriberIdActionSeperator;

            MessagingCenter.Unsubscribe<ISubscriberElement>(this, subscriberFullId + _setUpdateAction);
            MessagingCenter.Unsubscribe<ISubscriberElement>(this, subscriberFullId + _setUpdateIfDefaultAction);
            MessagingCenter.Unsubscribe<ISubscriberElement>(this, subscriberFullId + _setResetAction);


            MessagingCenter.Subscribe<ISubscriberElement>(this, subscriberFullId + _setUpdateAction, (sender) =>
            {
                SetFormattedDateTimeText(null);
            });

            MessagingCenter.Subscribe<ISubscriberElement>(this, subscriberFullId + _setUpdateIfDefaultAction, (sender) =>
            {
                // The check compares the label text with the raw initial value. Once the label
                // shows a formatted time, later messages of this kind leave it unchanged.
                if (DateTimeLabel.Text == _initialValue)
                {
                    SetFormattedDateTimeText(null);
                }
            });

            MessagingCenter.Subscribe<ISubscriberElement>(this, subscriberFullId + _setResetAction, (sender) =>
            {
                SetFormattedDateTimeText(_initialValue);
            });
        }

        /// <summary>
        /// A null argument, or one equal to UpdateInterval, shows the current time in _dateFormat.
        /// Any other string is shown exactly as given, without parsing.
        /// </summary>
        private void SetFormattedDateTimeText(string initialValue = null)
        {
            string formattedText = "";

            if (initialValue == null || initialValue == Container.UpdateInterval)
            {
                // "__now__" and any interval that matches none of the tokens below both give the
                // local current time.
                if (Container.UpdateInterval == "__now__")
                {
                    formattedText = DateTime.Now.ToString(_dateFormat);
                }
                else if (Container.UpdateInterval == "__day__")
                {
                    throw new NotSupportedException();
                }
                else if (Container.UpdateInterval == "__hour__")
                {
                    throw new NotSupportedException();
                }
                else if (Container.UpdateInterval == "__minute__")
                {
                    throw new NotSupportedException();
                }
                else if (Container.UpdateInterval == "__second__")
                {
                    throw new NotSupportedException();
                }
                else
                {
                    formattedText = DateTime.Now.ToString(_dateFormat);
                }
            }
            else
            {
                formattedText = initialValue;
            }

            DateTimeLabel.Text = formattedText;
        }

        public Task<bool> IsInputValid()
        {
            return Task.Run(() =>
            {
                return true; // if not formcheck given view is always valid
            });
        }

        public string GetValidationErrorMessage()
        {
            return Container.Formcheck.Message;
        }

        public Task SpecialFormHandling()
        {
            return null;
        }

    }
}
