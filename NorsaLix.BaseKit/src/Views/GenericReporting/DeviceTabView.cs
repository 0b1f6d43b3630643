/*
 * Builds one device tab of the reporting configuration. A header holds an optional left button, a
 * search entry and a right button, with a one-pixel separator and a scroll area below it. Button
 * presses, search completion and debounced typing are all passed on to the current DeviceTabState
 * object, which ChangeState swaps and Init sets first. CurrentTabState stays null until Init runs,
 * so the header controls and ReloadDataAsync must not be used before then. If the container
 * supplies a DeviceSelectionView, that view replaces the whole layout, and the starting
 * SelectedDevices are copied from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Utils.Tools;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views.GenericReporting
{
    public class DeviceTabView : GenericReportingConfigTabView
    {
        /// <summary>
        /// Used as ALL or SELECTED. Nothing in this class reads it.
        /// </summary>
        public enum Selection
        {
            ALL,
            SELECTED
        }

        /// <summary>
        /// Header height in layout units. The separator sits at this y offset, and the scroll area
        /// starts one unit below it.
        /// </summary>
        const int HEAD_HEIGHT = 60;

        public Button LeftHeadButton { get; private set; }
        public EnhancedEntry SearchTxt { get; private set; }
        public Button RightHeadButton { get; private set; }
        public ScrollView ScrollContent { get; private set; }
        public DeviceTabState CurrentTabState { get; private set; }
        public GenericReportingDevice Config { get; private set; }
        public List<DeviceDto> SelectedDevices { get; set; }
        /// <summary>
        /// One-shot debounce timer for typing, guarded by timerLock. It is null whenever no search
        /// is pending.
        /// </summary>
        System.Threading.Timer timer;
        readonly object timerLock = new object();
        string initialSearchText;
        /// <summary>
        /// Debounce delay in milliseconds. A search fires this long after the last change that
        /// counts.
        /// </summary>
        int textboxChangeTimeout = 500;
        /// <summary>
        /// While set, text changes start no timer. This stops a callback that is already running
        /// from being re-armed.
        /// </summary>
        bool blockTextChangedHandler;

        public DeviceTabView(GenericReportingConfigView parentView, GenericReportingDevice config) : base(parentView)
        {
            Config = config;

            var content = new RelativeLayout();

            var headContainer = new RelativeLayout();

            LeftHeadButton = new Button
            {
                Command = new Command(() =>
                {
                    // CurrentTabState is read only when the button is pressed, so each press goes
                    // to whichever state is current at that moment.
                    CurrentTabState.OnLeftHeadButtonClicked();
                }),
                FontFamily = FontService.GetNative(parentView.Container.FontFamily),
                FontSize = UITools.CalculateFontSize(parentView.Container),
                TextColor = Color.FromHex(parentView.Container.TextColor),
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromHex(parentView.Container.BackgroundColor),
                BorderColor = Color.Transparent
            };
            SearchTxt = new EnhancedEntry
            {
                Placeholder = config.SearchText,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = FontService.GetNative(parentView.Container.FontFamily),
                FontSize = UITools.CalculateFontSize(parentView.Container),
                TextColor = Color.FromHex(parentView.Container.TextColor),
                BackgroundColor = Color.FromHex(parentView.Container.BackgroundColor)
            };
            // Pressing return searches at once through the current state. A debounce timer may
            // still be pending and will search again later.
            SearchTxt.Completed += (sender, evArgs) =>
            {
                CurrentTabState.OnSearchTxtChanged();
            };
            SearchTxt.TextChanged += Entry_TextChanged;
            RightHeadButton = new Button
            {
                Command = new Command(() =>
                {
                    CurrentTabState.OnRightHeadButtonClicked();
                }),
                FontFamily = FontService.GetNative(parentView.Container.FontFamily),
                FontSize = UITools.CalculateFontSize(parentView.Container),
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromHex(parentView.Container.TextColor),
                BackgroundColor = Color.FromHex(parentView.Container.BackgroundColor),
                BorderColor = Color.Transparent
            };
            // With the group selector the header is split 30/40/30 between left button, search and
            // right button. Without it, the search takes 70% and the right button 30%, and the
            // left button is never added.
            if (config.ShowGroupSelector)
            {
                headContainer.Children.Add(
                    LeftHeadButton,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent(parent => parent.Width * 0.30),
                    null
                    );

                headContainer.Children.Add(
                    SearchTxt,
                    Constraint.RelativeToView(
                        LeftHeadButton,
                        (Parent, sibling) => sibling.X + sibling.Width),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent(parent => parent.Width * 0.40),
                    null
                );
                headContainer.Children.Add(
                    RightHeadButton,
                    Constraint.RelativeToView(
                        SearchTxt,
                        (Parent, sibling) => sibling.X + sibling.Width),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent(parent => parent.Width * 0.30),
                    null
                );
            }
            else
            {
                headContainer.Children.Add(
                    SearchTxt,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent(parent => parent.Width * 0.70),
                    null
                    );

                headContainer.Children.Add(
                    RightHeadButton,
                    Constraint.RelativeToView(
                        SearchTxt,
                        (Parent, sibling) => sibling.X + sibling.Width),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent(parent => parent.Width * 0.30),
                    null
                );
            }

            ScrollContent = new ScrollView();

            content.Children.Add(
                headContainer,
                Constraint.Constant(0),
                Constraint.Constant(0),
                null,
                Constraint.Constant(HEAD_HEIGHT)
                );

            content.Children.Add(
                new StackLayout
                {
                    Padding = new Thickness(1, 1),
                    BackgroundColor = Color.FromHex(DefaultColors.Separator)
                },
                Constraint.Constant(0),
                Constraint.Constant(HEAD_HEIGHT),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.Constant(1)
            );

            // The scroll area fills the rest of the height. For a parent 800 high, it starts at y
            // 61 and is 739 high.
            content.Children.Add(
                ScrollContent,
                Constraint.Constant(0),
                Constraint.Constant(HEAD_HEIGHT + 1),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height - HEAD_HEIGHT - 1)
            );

            if (parentView.Container.GenericReportingDeviceContainer.DeviceSelectionView != null)
            {
                // The selection view gets a fresh DeviceSelection and Init(true) before its
                // SelectedDevices are copied. The copy is made by ToList at this point.
                var deviceSelectionView = new DeviceSelectionView(parentView.Container.GenericReportingDeviceContainer.DeviceSelectionView, new DeviceSelection(), null);
                deviceSelectionView.Init(true);
                SelectedDevices = deviceSelectionView.SelectedDevices.ToList();
                Content = deviceSelectionView;
            }
            else
            {
                Content = content;
            }


        }

        /// <summary>
        /// Debounces typing. The first change that counts creates the timer, and later ones push
        /// its due time back to 500 ms.
        /// </summary>
        void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!blockTextChangedHandler)
            {
                string text = e.NewTextValue.Trim();
                // Empty trimmed text is ignored. So is text whose trimmed form equals the old
                // value. Typing "abc " after "abc" gives "abc" again, so the timer is not
                // restarted.
                if (!String.IsNullOrEmpty(text) && e.OldTextValue != text)
                {
                    lock (timerLock)
                    {
                        if (timer == null)
                        {
                            // A period of 0 makes the timer fire only once.
                            timer = new System.Threading.Timer((state) =>
                            {
                                TimerCallback(state);
                            }, text, textboxChangeTimeout, 0);
                        }
                        else
                        {
                            timer.Change(textboxChangeTimeout, 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a timer thread once typing has paused.
        /// </summary>
        void TimerCallback(Object state)
        {
            if (!blockTextChangedHandler)
            {
                // Sets the flag before dropping the timer, so text changes made during the
                // callback are ignored.
                blockTextChangedHandler = true;
                lock (timerLock)
                {
                    // Disposes the timer and clears it under the lock. The next qualifying change
                    // then creates a fresh timer instead of calling Change on a disposed one.
                    timer?.Dispose();
                    timer = null;
                }
                // Reads the entry's current text, not the value captured when the timer was
                // created. Text that is empty or only whitespace starts no search.
                string text = SearchTxt.Text.Trim();
                Console.WriteLine("timeout: '" + text + "'");
                if (!String.IsNullOrWhiteSpace(text))
                {
                    // The state handler is sent to the main thread, because this callback runs off
                    // it.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        CurrentTabState.OnSearchTxtChanged();
                    });
                }
                // Cleared right after the handler is queued, not after it has run.
                blockTextChangedHandler = false;
            }
        }


        /// <summary>
        /// Passes the change on to the parent configuration view that owns this tab.
        /// </summary>
        public async Task HandleDeviceSelectionChanged()
        {
            await GenericReportingConfigView.HandleDeviceSelectionChanged();
        }

        /// <summary>
        /// Must run once before user input. It starts in group mode when the group selector is
        /// shown, and otherwise starts in device mode with a null argument.
        /// </summary>
        public void Init()
        {
            if (Config.ShowGroupSelector)
            {
                ChangeState(new DeviceGroupState(this));
            }
            else
            {
                ChangeState(new DeviceState(this, null));
            }
        }

        /// <summary>
        /// The old state's Leave runs before the new state is stored. Enter runs after, so
        /// CurrentTabState already points to the new state during Enter.
        /// </summary>
        public void ChangeState(DeviceTabState newState)
        {
            if (CurrentTabState != null)
            {
                CurrentTabState.Leave();
            }
            CurrentTabState = newState;
            CurrentTabState.Enter();
        }

        /// <summary>
        /// Reloads through the current state. This needs Init to have run.
        /// </summary>
        public async Task ReloadDataAsync()
        {
            await CurrentTabState.ReloadDataAsync();
        }
    }
}
