/*
 * Counts elapsed time in a Label that other elements drive through MessagingCenter messages to
 * start, pause and stop it, and exposes the shown text as a form value. Start launches a
 * long-running loop that redraws the label every UpdateRate seconds. Pause and stop both cancel it
 * through the shared CancellationTokenSource. The loop's finally block then keeps the elapsed
 * milliseconds for the next run on pause, or clears them on stop. The shown value is the
 * container's Offset plus all kept and current elapsed time, in seconds.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs.Reporting;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Services;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views
{
    public class TimerView : BaseView, IFormElement, ISubscriberElement
    {
        /// <summary>
        /// Replaced on every start; pause and stop cancel the current one to end the running loop.
        /// </summary>
        private CancellationTokenSource CancelToken { get; set; }

        private Stopwatch _stopwatch;
        private string _dateFormat;

        /// <summary>
        /// Offset in seconds added to every shown value.
        /// </summary>
        private long _initialValue;
        /// <summary>
        /// Milliseconds kept from earlier runs; the loop adds it to its own elapsed time and writes
        /// the total back in its finally block.
        /// </summary>
        private long _lastTimerValue;

        /// <summary>
        /// Set by stop and cleared by pause and start; the loop's finally block reads it to decide
        /// whether to keep elapsed time. It is written by the message handlers and read by the
        /// background loop.
        /// </summary>
        private volatile bool _isReset;
        private volatile bool _isRunning;

        private int _updateRate = 1; // seconds

        public TimerContainer Container;
        public Label TimeLabel;

        public TimerView(TimerContainer container)
        {
            _stopwatch = new Stopwatch();
            _initialValue = container.Offset;
            _isReset = false;
            // Rates below 1 are raised to 1 second, so the loop never runs with a zero delay.
            _updateRate = container.UpdateRate < 1 ? 1 : container.UpdateRate;
            _dateFormat = string.IsNullOrEmpty(container.DateFormat) ? "hh:mm:ss" : container.DateFormat;
            Container = container;

            TimeLabel = new Label
            {
                TextColor = Color.FromHex(container.TextColor),
                FontSize = Math.Max(DefaultFonts.Size + container.FontSize, DefaultFonts.MinimumSize)
            };

            TimeLabel.BackgroundColor = Color.FromHex(container.BackgroundColor);

            TimeLabel.HorizontalTextAlignment = container.TextAlignmentX;

            TimeLabel.VerticalTextAlignment = container.TextAlignmentY;

            TimeLabel.FontFamily = FontService.GetNative(container.FontFamily);

            if (container.IsBold)
            {
                TimeLabel.FontAttributes = FontAttributes.Bold;
            }
            if (container.IsItalic)
            {
                TimeLabel.FontAttributes |= FontAttributes.Italic;
            }

            // Shows the offset alone until the timer is started.
            TimeLabel.Text = GetFormattedTimeText(_initialValue, _dateFormat);

            SubscribeActions();

            Content = TimeLabel;
        }

        /// <summary>
        /// Ignored while already running, so repeated start messages don't launch a second loop.
        /// </summary>
        private void StartTimer()
        {
            if(_isRunning == false)
            {
                _isRunning = true;
                _isReset = false;
                //allow cancellation of tasks that stop listening to timer events
                CancelToken = new CancellationTokenSource();
                Task.Factory.StartNew(Run, TaskCreationOptions.LongRunning, CancelToken.Token);
            }
        }

        /// <summary>
        /// Loops until cancellation, posting each label update to the main thread and then waiting
        /// _updateRate seconds. Cancelling during the delay throws TaskCanceledException and ends
        /// the method, while cancelling between delays ends the loop normally. The finally block
        /// runs in both cases.
        /// </summary>
        public async Task Run(Object source)
        {
            Stopwatch stopWatch = Stopwatch.StartNew();
            try
            {
                stopWatch.Start();

                while (!CancelToken.IsCancellationRequested)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The shown time is the offset plus elapsed time of this run plus time kept
                        // from earlier pauses, in whole seconds; e.g. with no offset, 2500 ms now
                        // plus 4000 ms kept shows 6 seconds.
                        TimeLabel.Text = GetFormattedTimeText(_initialValue + (stopWatch.ElapsedMilliseconds + _lastTimerValue) / 1000, _dateFormat);
                    });

                    await Task.Delay(_updateRate * 1000, CancelToken.Token);
                }
            }
            catch (TaskCanceledException) // Stopping task
            {
                return;
            }
            finally // Pausing task
            {
                // On pause the elapsed time is added to the kept total; e.g. after a 7300 ms run,
                // a later run at 2000 ms shows (2000 + 7300) / 1000 = 9 seconds plus the offset.
                // On stop the total is set to 0.
                _lastTimerValue = _isReset ? 0 : (stopWatch.ElapsedMilliseconds + _lastTimerValue);
                stopWatch.Stop();
            }
        }

        /// <summary>
        /// Marks the reset before cancelling, so the loop's finally block clears the kept time; the
        /// label and kept time are also reset here right away.
        /// </summary>
        private void StopTimer()
        {
            _isRunning = false;
            _isReset = true;
            if (CancelToken != null)
            {
                CancelToken.Cancel();
            }
            ResetFormValue();
        }

        /// <summary>
        /// Cancels the loop with reset off, so the elapsed time is kept and the label keeps showing
        /// the last value.
        /// </summary>
        private void PauseTimer()
        {
            _isRunning = false;
            _isReset = false;
            if (CancelToken != null)
            {
                CancelToken.Cancel();
            }
        }

        public string GetFormKey()
        {
            return Container.FormKey;
        }

        /// <summary>
        /// The form value is the formatted label text, not the raw count.
        /// </summary>
        public string GetFormValue()
        {
            return TimeLabel.Text;
        }

        public string GetContainerId()
        {
            return Container.Id;
        }

        public void ResetFormValue()
        {
            _lastTimerValue = 0;
            TimeLabel.Text = GetFormattedTimeText(_initialValue, _dateFormat);
        }

        public string GetValidationErrorMessage()
        {
            return Container.Formcheck.Message;
        }

        /// <summary>
        /// Seconds print in TimeSpan's default form; e.g. 3725 gives 01:02:05, and a day or more
        /// adds a day prefix such as 1.00:00:05.
        /// </summary>
        private string GetFormattedTimeText(long valInSeconds, string format)
        {
            return TimeSpan.FromSeconds(valInSeconds).ToString();
        }

        /// <summary>
        /// Messages are named by the container Id, a separator and an action suffix. Existing
        /// subscriptions are removed first, so calling this again does not register duplicate
        /// handlers.
        /// </summary>
        public void SubscribeActions()
        {
            string actionIdentifier = Container.Id + DefaultSettings.SubscriberIdActionSeperator;
            MessagingCenter.Unsubscribe<ISubscriberElement>(this, actionIdentifier + "timer_start");
            MessagingCenter.Unsubscribe<ISubscriberElement>(this, actionIdentifier + "timer_stop");
            MessagingCenter.Unsubscribe<ISubscriberElement>(this, actionIdentifier + "timer_pause");

            MessagingCenter.Subscribe<ISubscriberElement>(this, actionIdentifier + "timer_start", (sender) =>
            {
                StartTimer();
            });
            MessagingCenter.Subscribe<ISubscriberElement>(this, actionIdentifier + "timer_stop", (sender) =>
            {
                StopTimer();
            });
            MessagingCenter.Subscribe<ISubscriberElement>(this, actionIdentifier + "timer_pause", (sender) =>
            {
                PauseTimer();
            });
        }

        public void NotifyListeners(string action)
        {

        }

        /// <summary>
        /// Always reports the input as valid.
        /// </summary>
        public async Task<bool> IsInputValid()
        {
            return await Task.Run(() => true);
        }

        public Task SpecialFormHandling()
        {
            return null;
        }

    }
}
