/*
 * Builds a Xamarin.Forms settings tab for generic reporting where the user picks a time window and
 * switches between an event mode (a scrollable route list) and a time mode (a slider across the
 * range). The constructor builds a header of up to four rows of LINE_HEIGHT (toggles, date range,
 * switches, trip picker) and a content area that holds both the route list and the slider, then
 * shows one of them. Control events pass through the shared ChangeChainStarted flag, so only the
 * first event of a burst runs its handler. Handlers that end a change call ResetChangeChain and
 * then GenericReportingConfigView.OnConfigChanged. FromTimeStamp and UntilTimeStamp turn the time
 * frame, pickers and slider into Unix timestamps that ReloadRoutes passes to GetMapRoutes before
 * BuildRouteList fills the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.DTOs.MapOptions;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.Utils.Converters;
using NorsaLix.BaseKit.Utils.Tools;
using XLabs.Forms.Controls;
using Xamarin.Forms;
using static NorsaLix.BaseKit.DTOs.GenericReportingTime;

namespace NorsaLix.BaseKit.Views.GenericReporting
{
    /// <summary>
    /// Tab view built on GenericReportingConfigTabView. Fonts, colors, selected devices, the
    /// options service, the activity indicator and change notifications are all reached through
    /// GenericReportingConfigView.
    /// </summary>
    public class TimeTabView : GenericReportingConfigTabView
    {
        /// <summary>
        /// Height of one header row. Header offsets are multiples of it, so three visible sections
        /// put the content area at y = 150.
        /// </summary>
        const int LINE_HEIGHT = 50;

        private Picker TimeFramePicker { get; set; }
        /// <summary>
        /// Holds the raw time frame code such as "manual" or "lasthour", not the display text. The
        /// timestamp code compares it with lowercased TimeFrame enum names.
        /// </summary>
        private string SelectedTimeFrame { get; set; }

        /// <summary>
        /// Codes in the same order as the TimeFramePicker items, so a picker index maps straight to
        /// a code.
        /// </summary>
        private List<string> TimePickerItems = new List<string>();

        public Switch EventRadioButton { get; private set; }
        public Switch TimeRadioButton { get; private set; }

        public Picker TripsPicker { get; set; }
        /// <summary>
        /// Set by ReloadRoutes from the TripsPicker index. Its callback and feature values shape
        /// the route request.
        /// </summary>
        public GenericReportingTrip SelectedTrip { get; private set; }
        private ExtendedDatePicker FromDatePicker { get; set; }
        private TimePicker FromTimePicker { get; set; }
        private ExtendedDatePicker UntilDatePicker { get; set; }
        private TimePicker UntilTimePicker { get; set; }
        public Switch ShowTracksCheckBox { get; private set; }
        public Switch UpdateLastPositionCheckBox { get; private set; }

        private ScrollView EventScrollView { get; set; }
        private StackLayout RoutesView { get; set; }

        private Label TimeSliderLbl { get; set; }
        private CustomSlider TimeSlider { get; set; }

        /// <summary>
        /// Every route from the last load, each wrapped as a SelectableMapRoute.
        /// </summary>
        public List<SelectableMapRoute> Routes { get; private set; } = new List<SelectableMapRoute>();
        /// <summary>
        /// A lazy ordering over Routes. Each Count() or ElementAt() call in BuildRouteList
        /// evaluates the sort again.
        /// </summary>
        public IOrderedEnumerable<SelectableMapRoute> SortedRoutes { get; private set; }

        /// <summary>
        /// Recent ScrollY values from the route list. The scroll handler uses them to spot a
        /// repeated position.
        /// </summary>
        private List<double> ScrollPoints { get; set; } = new List<double>();

        /// <summary>
        /// Compared with Config.DefaultToggle to decide which switch starts on.
        /// </summary>
        private static readonly string TimeToggle = "time-toggle";

        private GenericReportingTime Config { get; set; }

        /// <summary>
        /// Trips in the same order as the TripsPicker items, so SelectedIndex indexes this list
        /// directly.
        /// </summary>
        private List<GenericReportingTrip> TripsItems = new List<GenericReportingTrip>();

        /// <summary>
        /// True while a change is being handled. Toggle and picker events that see it set skip
        /// their handlers until ResetChangeChain clears it.
        /// </summary>
        private bool ChangeChainStarted { get; set; }
        /// <summary>
        /// Set by the date and time change handlers and read when the matching picker loses focus.
        /// The work waits for unfocus rather than running on every value change.
        /// </summary>
        private bool FromDateChanged { get; set; }
        private bool UntilDateChanged { get; set; }

        /// <summary>
        /// The config is stored and its lists copied before BuildHeadContent runs, because the
        /// header reads TimePickerItems and TripsItems.
        /// </summary>
        public TimeTabView(GenericReportingConfigView mapOptionsView, GenericReportingTime config) : base(mapOptionsView)
        {
            Config = config;
            TimePickerItems = Config.PossibleTimeFrames.ToList();
            // Without a trips config, TripsItems stays empty and the default toggle is forced to
            // time mode, since event mode needs a trip to load routes.
            if (Config.GenericReportingTrips != null)
            {
                TripsItems = Config.GenericReportingTrips.Trips;
            }
            else
            {
                Config.DefaultToggle = "time-toggle";
            }

            RelativeLayout mainLayout = new RelativeLayout();
            RelativeLayout headLayout = new RelativeLayout();
            // Returns how many header sections are visible, from 0 to 4. That count decides the
            // separator and content positions.
            int headLinesUsed = BuildHeadContent(headLayout);

            int seperatorOffset = 0;
            RelativeLayout contentLayout = new RelativeLayout();
            // Runs before HandleContent, which needs EventScrollView, TimeSlider and TimeSliderLbl
            // to exist.
            BuildContent(contentLayout);
            // With no header section visible, the header and separator are not added and the
            // content area starts at y = 0.
            if (headLinesUsed > 0)
            {
                // The header gets a fixed height of 200, enough for four LINE_HEIGHT rows. Only
                // the visible sections are placed inside it.
                mainLayout.Children.Add(headLayout, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent(parent => { return parent.Width; }), Constraint.Constant(200));
                StackLayout seperator = new StackLayout() { Padding = new Thickness(1, 1) } ;
                seperator.BackgroundColor = Color.FromHex(DefaultColors.Separator);
                // The separator sits at the bottom of the last visible header row. For example,
                // two rows place it at y = 100.
                mainLayout.Children.Add(seperator, Constraint.Constant(0), Constraint.RelativeToParent(parent => LINE_HEIGHT * headLinesUsed), Constraint.RelativeToParent(parent => { return parent.Width; }), Constraint.Constant(1));
                seperatorOffset = 1;
            }
            // Content height is parent height minus (LINE_HEIGHT * rows - seperatorOffset). For
            // example, a 600 high parent with two rows and a separator gives 600 - (100 - 1) =
            // 501.
            mainLayout.Children.Add(contentLayout, Constraint.Constant(0), Constraint.RelativeToParent(parent => { return LINE_HEIGHT * headLinesUsed; }), Constraint.RelativeToParent(parent => { return parent.Width; }), Constraint.RelativeToParent(parent => { return (parent.Height - (LINE_HEIGHT * headLinesUsed - seperatorOffset)); }));

            Content = mainLayout;

            // Makes the visible content match the toggle chosen in BuildHeadContent.
            HandleContent();


        }

        /// <summary>
        /// The route list and the slider share the same content area. HandleContent makes exactly
        /// one of them visible at a time.
        /// </summary>
        private void BuildContent(RelativeLayout contentLayout)
        {
            EventScrollView = new ScrollView();
            RoutesView = new StackLayout { Orientation = StackOrientation.Vertical };
            EventScrollView.Content = RoutesView;
            EventScrollView.Scrolled += async (sender, e) =>
            {
                // FindAll runs before the current offset is stored. If this offset is already
                // recorded more than once and lies past 10, BuildRouteList appends any routes not
                // yet shown and the recorded points are dropped.
                if (ScrollPoints.FindAll(x => x.CompareTo(e.ScrollY) == 0).Count > 1 && e.ScrollY > 10)
                {
                    await BuildRouteList();
                    ScrollPoints.Clear();
                }
                //Until the second half of a whole list element has been scrolled, we save the scroll points
                if (ScrollPoints.Count < Math.Round(((ScrollView)sender).ContentSize.Height / RoutesView.Children.Count))
                {
                    // The limit is the content height divided by the child count, rounded. For
                    // example, a height of 1000 with 20 entries allows 50 recorded points before
                    // the list is cleared. With no children the division is a double division, so
                    // no exception is thrown.
                    ScrollPoints.Add(e.ScrollY);
                }
                else
                {
                    //If we scrolled for a full list element size, we clear all scrollpoints to not cause a double list progress
                    ScrollPoints.Clear();
                }
            };
            contentLayout.Children.Add(EventScrollView, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent(parent => { return parent.Width; }), Constraint.RelativeToParent(parent => { return parent.Height; }));

            // Hidden until HandleContent switches to time mode.
            TimeSliderLbl = new Label() { Text = "Slide to see the positions in the selected time range" };
            TimeSliderLbl.IsVisible = false;
            TimeSliderLbl.HorizontalTextAlignment = TextAlignment.Center;
            TimeSliderLbl.FontFamily = FontService.GetNative(GenericReportingConfigView.Container.FontFamily);
            TimeSliderLbl.FontSize = UITools.CalculateFontSize(GenericReportingConfigView.Container);
            TimeSliderLbl.TextColor = Color.FromHex(GenericReportingConfigView.Container.TextColor);

            // The slider runs from 0 to 1 and starts at 1. In manual mode UntilTimeStamp scales
            // the until time by this value, so 1 means the full range.
            TimeSlider = new CustomSlider() { IsVisible = false, Minimum = 0, Maximum = 1, Value = 1 };
            // iOS reports every ValueChanged, while Android reports only when a drag ends through
            // OnFinshedChange. Other platforms get no slider handler. Neither path checks the
            // change chain.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    TimeSlider.OnFinshedChange += (sender, e) =>
                    {
                        //To prevent the value from bouncing back, the value must be checked here, but onValueChange alone did not work on ios
                    };
                    TimeSlider.ValueChanged += async (sender, e) =>
                    {
                        await GenericReportingConfigView.OnConfigChanged();
                    };
                    break;
                case Device.Android:
                    TimeSlider.OnFinshedChange += async (sender, e) =>
                    {
                        //To prevent the value from bouncing back, the value must be checked here, but onValueChange alone did not work on ios
                        await GenericReportingConfigView.OnConfigChanged();
                    };
                    break;
            }

            // The label fills a 20 high row at the top, and the slider sits in the next 20 high
            // row below it.
            contentLayout.Children.Add(TimeSliderLbl, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent(parent => { return parent.Width; }), Constraint.Constant(20));
            contentLayout.Children.Add(TimeSlider, Constraint.Constant(0), Constraint.Constant(20), Constraint.RelativeToParent(parent => { return parent.Width; }), Constraint.Constant(20));
        }

        /// <summary>
        /// Builds the four header rows, hides parts according to the Config visibility flags, and
        /// stacks the visible rows top to bottom. It returns the row count.
        /// </summary>
        private int BuildHeadContent(RelativeLayout headLayout)
        {
            RelativeLayout radioButtonLayout = new RelativeLayout();

            TimeFramePicker = new Picker() { VerticalOptions = LayoutOptions.Center };
            TimeFramePicker.WidthRequest = 120;
            TimeFramePicker.TextColor = Color.FromHex(GenericReportingConfigView.Container.TextColor);
            TimeFramePicker.Scale = 0.8;

            foreach (string option in TimePickerItems)
            {
                TimeFramePicker.Items.Add(TimeFrameCodeToText(option));
            }
            // IndexOf gives -1 when the default code is not in the list, so the first entry is
            // used instead. With an empty list, the ElementAt call below throws.
            TimeFramePicker.SelectedIndex = TimePickerItems.IndexOf(Config.DefaultTimeFrame);
            if (TimeFramePicker.SelectedIndex == -1)
            {
                TimeFramePicker.SelectedIndex = 0;
            }
            SelectedTimeFrame = TimePickerItems.ElementAt(TimeFramePicker.SelectedIndex);
            // If a change chain is already running, this event belongs to it and the handler is
            // skipped.
            TimeFramePicker.SelectedIndexChanged += async (sender, e) =>
            {
                if (StartChangeChain() == false)
                {
                    await HandleTimeFramePickerChanged();
                }
            };
            if (!Config.TimeFrameVisible)
            {
                TimeFramePicker.IsVisible = false;
            }

            RadioButtonCtrl radioButtons = new RadioButtonCtrl();
            // The scale factor is shared by every Switch in the header. On iOS they are drawn at
            // 60 percent size.
            var scaling = Device.RuntimePlatform == "iOS" ? 0.6 : 1.0;
            EventRadioButton = new Switch() { VerticalOptions = LayoutOptions.Center, Scale = scaling };
            radioButtons.Add(EventRadioButton);
            Label eventLbl = new Label() { Text = Config.EventToggleText, HorizontalOptions = LayoutOptions.Start, VerticalTextAlignment = TextAlignment.Center };
            eventLbl.FontFamily = FontService.GetNative(GenericReportingConfigView.Container.FontFamily);
            eventLbl.FontSize = UITools.CalculateFontSize(GenericReportingConfigView.Container);
            eventLbl.TextColor = Color.FromHex(GenericReportingConfigView.Container.TextColor);
            TimeRadioButton = new Switch() { VerticalOptions = LayoutOptions.Center, Scale = scaling };
            radioButtons.Add(TimeRadioButton);
            Label timeLbl = new Label() { Text = Config.TimeToggleText, HorizontalOptions = LayoutOptions.Start, VerticalTextAlignment = TextAlignment.Center };
            timeLbl.FontFamily = FontService.GetNative(GenericReportingConfigView.Container.FontFamily);
            timeLbl.FontSize = UITools.CalculateFontSize(GenericReportingConfigView.Container);
            timeLbl.TextColor = Color.FromHex(GenericReportingConfigView.Container.TextColor);
            // The row is split by width: picker 0 to 30 percent, event switch 30 to 45, its label
            // 45 to 65, time switch 65 to 80, its label 80 to 100.
            radioButtonLayout.Children.Add(TimeFramePicker, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent(parent => { return parent.Width * 0.3; }), Constraint.RelativeToParent(parent => { return parent.Height; }));
            radioButtonLayout.Children.Add(EventRadioButton, Constraint.RelativeToParent(parent => { return parent.Width * 0.30; }), Constraint.Constant(0), Constraint.RelativeToParent(parent => { return parent.Width * 0.15; }), Constraint.RelativeToParent(parent => { return parent.Height; }));
            radioButtonLayout.Children.Add(eventLbl, Constraint.RelativeToParent(parent => { return parent.Width * 0.45; }), Constraint.Constant(0), Constraint.RelativeToParent(parent => { return parent.Width * 0.20; }), Constraint.RelativeToParent(parent => { return parent.Height; }));
            radioButtonLayout.Children.Add(TimeRadioButton, Constraint.RelativeToParent(parent => { return parent.Width * 0.65; }), Constraint.Constant(0), Constraint.RelativeToParent(parent => { return parent.Width * 0.15; }), Constraint.RelativeToParent(parent => { return parent.Height; }));
            radioButtonLayout.Children.Add(timeLbl, Constraint.RelativeToParent(parent => { return parent.Width * 0.80; }), Constraint.Constant(0), Constraint.RelativeToParent(parent => { return parent.Width * 0.20; }), Constraint.RelativeToParent(parent => { return parent.Height; }));

            if (!Config.TogglesVisible)
            {
                EventRadioButton.IsVisible = false;
                eventLbl.IsVisible = false;
                TimeRadioButton.IsVisible = false;
                timeLbl.IsVisible = false;
            }

            // The first toggle is set before any Toggled handler is attached, so this step runs no
            // handler.
            if (TimeToggle == Config.DefaultToggle)
            {
                TimeRadioButton.IsToggled = true;
            }
            else
            {
                EventRadioButton.IsToggled = true;
            }
            // Both switches lead to the same handler. The chain flag lets only the first of their
            // events run it until HandleRadioButtonChanged resets the flag.
            TimeRadioButton.Toggled += async (sender, e) =>
            {
                if (!StartChangeChain())
                {
                    await HandleRadioButtonChanged();
                }
            };
            EventRadioButton.Toggled += async (sender, e) =>
            {
                if (!StartChangeChain())
                {
                    await HandleRadioButtonChanged();
                }
            };

            // This runs after the handlers are attached, so a state change here goes through
            // StartChangeChain and HandleRadioButtonChanged. Any value other than "time-toggle"
            // selects the event toggle.
            if (TimeToggle != Config.DefaultToggle)
            {
                EventRadioButton.IsToggled = true;
            }
            else
            {
                TimeRadioButton.IsToggled = true;
            }

            RelativeLayout timeSelectLayout = new RelativeLayout();
            Label fromLbl = new Label() { Text = Config.FromLabel, VerticalTextAlignment = TextAlignment.Center };
            fromLbl.FontFamily = FontService.GetNative(GenericReportingConfigView.Container.FontFamily);
            fromLbl.FontSize = UITools.CalculateFontSize(GenericReportingConfigView.Container);
            fromLbl.TextColor = Color.FromHex(GenericReportingConfigView.Container.TextColor);
            Label toLbl = new Label() { Text = Config.ToLabel, VerticalTextAlignment = TextAlignment.Center };
            toLbl.FontFamily = FontService.GetNative(GenericReportingConfigView.Container.FontFamily);
            toLbl.FontSize = UITools.CalculateFontSize(GenericReportingConfigView.Container);
            toLbl.TextColor = Color.FromHex(GenericReportingConfigView.Container.TextColor);
            Label untilLbl = new Label() { Text = Config.ToDisabledText, VerticalTextAlignment = TextAlignment.Center, IsVisible = false };
            untilLbl.FontFamily = FontService.GetNative(GenericReportingConfigView.Container.FontFamily);
            untilLbl.FontSize = UITools.CalculateFontSize(GenericReportingConfigView.Container);
            untilLbl.TextColor = Color.FromHex(GenericReportingConfigView.Container.TextColor);

            // The configured start code becomes a DateTime. The date part goes to the date picker
            // and the time of day to the time picker.
            DateTime fromDate = DateTimeCodeConverter.CodeToDateTime(Config.FromTimeStamp);
            FromDatePicker = new ExtendedDatePicker() { WidthRequest = 100, Scale = 0.75, TextColor = Color.FromHex(GenericReportingConfigView.Container.TextColor), Format = "dd.MM.yyyy" };
            FromDatePicker.Date = fromDate;
            // A date change only sets FromDateChanged. Routes are reloaded when the picker loses
            // focus.
            FromDatePicker.Unfocused += async (sender, e) =>
            {
                await HandleFromDateUnfocused();
            };
            FromDatePicker.DateSelected += async (sender, e) =>
            {
                await HandleFromDateChanged();
            };
            FromTimePicker = new TimePicker() { WidthRequest = 100, HeightRequest = 45, TextColor = Color.FromHex(GenericReportingConfigView.Container.TextColor) };
            FromTimePicker.Time = fromDate.TimeOfDay;
            // The time picker is watched through PropertyChanged, filtered to the Time property,
            // to catch value changes.
            FromTimePicker.PropertyChanged += async (sender, e) =>
            {
                if (e.PropertyName == TimePicker.TimeProperty.PropertyName)
                {
                    await HandleFromTimeChanged();
                }
            };
            FromTimePicker.Unfocused += async (sender, e) =>
            {
                await HandleFromTimeUnfocused();
            };
            ShowTracksCheckBox = new Switch() { VerticalOptions = LayoutOptions.Center, Scale = scaling };
            ShowTracksCheckBox.Toggled += async (sender, e) =>
            {
                if (!StartChangeChain())
                {
                    await HandleShowTracksCheckboxChanged();
                }
            };
            // The until code is split the same way as the from code.
            DateTime untilDate = DateTimeCodeConverter.CodeToDateTime(Config.ToTimeStamp);
            UntilDatePicker = new ExtendedDatePicker() { WidthRequest = 120, Scale = 0.75, TextColor = Color.FromHex(GenericReportingConfigView.Container.TextColor), Format = "dd.MM.yyyy" };
            UntilDatePicker.Date = untilDate;
            UntilDatePicker.Unfocused += async (sender, e) =>
            {
                await HandleUntilDateUnfocused();
            };
            UntilDatePicker.DateSelected += async (sender, e) =>
            {
                await HandleUntilDateChanged();
            };
            // UntilTimePicker, like FromTimePicker, gets zero-size constraints. Its time is never
            // visible but still feeds UntilTimeStamp.
            UntilTimePicker = new TimePicker() { WidthRequest = 0, HeightRequest = 0, TextColor = Color.FromHex(GenericReportingConfigView.Container.TextColor) };
            UntilTimePicker.Time = untilDate.TimeOfDay;
            UntilTimePicker.PropertyChanged += async (sender, e) =>
            {
                if (e.PropertyName == TimePicker.TimeProperty.PropertyName)
                {
                    await HandleUntilTimeChanged();
                }
            };
            UntilTimePicker.Unfocused += async (sender, e) =>
            {
                await HandleUntilTimeUnfocused();
            };
            // Date pickers take 40 percent of the width each, from 15 and 65 percent, with toLbl
            // between them at 55 percent.
            timeSelectLayout.Children.Add(FromDatePicker, Constraint.RelativeToParent(parent => { return parent.Width * 0.15; }), null, Constraint.RelativeToParent(parent => { return parent.Width * 0.4; }), Constraint.RelativeToParent(parent => { return parent.Height - 15; }));
            timeSelectLayout.Children.Add(FromTimePicker, Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(0));
            timeSelectLayout.Children.Add(toLbl, Constraint.RelativeToParent(parent => { return parent.Width * 0.55; }), null, Constraint.RelativeToParent(parent => { return parent.Width * 0.10; }), Constraint.RelativeToParent(parent => { return parent.Height; }));
            timeSelectLayout.Children.Add(UntilDatePicker, Constraint.RelativeToParent(parent => { return parent.Width * 0.65; }), null, Constraint.RelativeToParent(parent => { return parent.Width * 0.4; }), Constraint.RelativeToParent(parent => { return parent.Height - 15; }));
            timeSelectLayout.Children.Add(UntilTimePicker, Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(0));
            timeSelectLayout.Children.Add(untilLbl, Constraint.RelativeToParent(parent => { return parent.Width * 0.15; }), null, Constraint.RelativeToParent(parent => { return parent.Width * 0.35; }), Constraint.RelativeToParent(parent => { return parent.Height; }));

            // One flag hides the whole date range row. BuildHeadContent also leaves the row out of
            // the header when this flag is false.
            if (!Config.TimeSelectorVisible)
            {
                fromLbl.IsVisible = false;
                FromDatePicker.IsVisible = false;
                FromTimePicker.IsVisible = false;
                toLbl.IsVisible = false;
                UntilDatePicker.IsVisible = false;
                UntilTimePicker.IsVisible = false;
                untilLbl.IsVisible = false;
            }

            RelativeLayout switchLayout = new RelativeLayout();
            UpdateLastPositionCheckBox = new Switch() { VerticalOptions = LayoutOptions.Center, Scale = scaling };
            // Goes through the change chain like the other switches, so the programmatic IsToggled
            // writes in HandleTimeFramePickerChanged do not run this handler.
            UpdateLastPositionCheckBox.Toggled += async (sender, e) =>
            {
                if (!StartChangeChain()) {
                    await HandleUpdateLastPositionChanged();
                }
            };
            Label autoUpdateLbl = new Label() { LineBreakMode = LineBreakMode.WordWrap, Text = "Update Last Position", VerticalOptions = LayoutOptions.FillAndExpand, VerticalTextAlignment = TextAlignment.Center};
            autoUpdateLbl.FontFamily = FontService.GetNative(GenericReportingConfigView.Container.FontFamily);
            autoUpdateLbl.FontSize = UITools.CalculateFontSize(GenericReportingConfigView.Container);
            autoUpdateLbl.TextColor = Color.FromHex(GenericReportingConfigView.Container.TextColor);
            Label showTrackLbl = new Label() { LineBreakMode = LineBreakMode.WordWrap, Text = "Show Tracks", VerticalOptions = LayoutOptions.FillAndExpand, VerticalTextAlignment = TextAlignment.Center };
            showTrackLbl.FontFamily = FontService.GetNative(GenericReportingConfigView.Container.FontFamily);
            showTrackLbl.FontSize = UITools.CalculateFontSize(GenericReportingConfigView.Container);
            showTrackLbl.TextColor = Color.FromHex(GenericReportingConfigView.Container.TextColor);
            // The update-last-position pair and the show-tracks pair are given the same positions.
            // The visibility flags below decide which pair is seen.
            switchLayout.Children.Add(UpdateLastPositionCheckBox, Constraint.RelativeToParent(parent => { return parent.Width * 0.45; }), null, Constraint.RelativeToParent(parent => { return parent.Width * 0.15; }), Constraint.RelativeToParent(parent => { return parent.Height; }));
            switchLayout.Children.Add(autoUpdateLbl, Constraint.RelativeToParent(parent => { return parent.Width * 0.6; }), null, Constraint.RelativeToParent(parent => { return parent.Width * 0.4; }), Constraint.RelativeToParent(parent => { return parent.Height; }));
            switchLayout.Children.Add(ShowTracksCheckBox, Constraint.RelativeToParent(parent => { return parent.Width * 0.45; }), null, Constraint.RelativeToParent(parent => { return parent.Width * 0.15; }), Constraint.RelativeToParent(parent => { return parent.Height; }));
            switchLayout.Children.Add(showTrackLbl, Constraint.RelativeToParent(parent => { return parent.Width * 0.6; }), null, Constraint.RelativeToParent(parent => { return parent.Width * 0.4; }), Constraint.RelativeToParent(parent => { return parent.Height; }));

            if (!Config.ShowTracksVisible) {
                ShowTracksCheckBox.IsVisible = false;
                showTrackLbl.IsVisible = false;
            }
            if (!Config.AutoUpdateVisible) {
                UpdateLastPositionCheckBox.IsVisible = false;
                autoUpdateLbl.IsVisible = false;
            }

            StackLayout tripSelectLayout = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
            TripsPicker = new Picker() { VerticalOptions = LayoutOptions.FillAndExpand };
            TripsPicker.WidthRequest = 150;
            TripsPicker.TextColor = Color.FromHex(GenericReportingConfigView.Container.TextColor);
            // Finds the picker index of the trip whose Id matches the configured default, or stays
            // 0 if none matches. The loop reads Config.GenericReportingTrips only when TripsItems
            // is not empty, which needs that config to exist.
            int index = 0, SelectedIndex = 0;
            foreach (GenericReportingTrip trip in TripsItems)
            {
                TripsPicker.Items.Add(trip.Name);
                if (trip.Id == Config.GenericReportingTrips.Default)
                {
                    SelectedIndex = index;
                }
                index++;
            }
            TripsPicker.SelectedIndex = SelectedIndex;

            // A trip change reloads routes through HandleTripChanged, unless a chain is already
            // running.
            TripsPicker.SelectedIndexChanged += async (sender, e) =>
            {
                if (StartChangeChain() == false)
                {
                    await HandleTripChanged();
                }
            };
            tripSelectLayout.Children.Add(TripsPicker);

            // Each visible section is placed at LINE_HEIGHT * sectionsUsed, so hidden sections
            // leave no gap. For example, hidden toggles with a visible date row and trip picker
            // put the date row at 0 and the trips at 50, and return 2.
            int sectionsUsed = 0;
            if (Config.TogglesVisible)
            {
                headLayout.Children.Add(radioButtonLayout, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent(parent => { return parent.Width; }), Constraint.Constant(LINE_HEIGHT));
                sectionsUsed++;
            }
            if (Config.TimeSelectorVisible)
            {
                headLayout.Children.Add(timeSelectLayout, Constraint.Constant(0), Constraint.Constant(LINE_HEIGHT * sectionsUsed), Constraint.RelativeToParent(parent => { return parent.Width; }), Constraint.Constant(LINE_HEIGHT));
                sectionsUsed++;
            }
            // The switch row appears if either of its two switches is enabled by config.
            if (Config.ShowTracksVisible || Config.AutoUpdateVisible)
            {
                headLayout.Children.Add(switchLayout, Constraint.Constant(0), Constraint.Constant(LINE_HEIGHT * sectionsUsed), Constraint.RelativeToParent(parent => { return parent.Width; }), Constraint.Constant(LINE_HEIGHT));
                sectionsUsed++;
            }
            if (Config.TripsPickerVisible)
            {
                headLayout.Children.Add(tripSelectLayout, Constraint.Constant(0), Constraint.Constant(LINE_HEIGHT * sectionsUsed), Constraint.RelativeToParent(parent => { return parent.Width; }), Constraint.Constant(LINE_HEIGHT));
                sectionsUsed++;
            }
            return sectionsUsed;

        }

        /// <summary>
        /// Returns true when a chain is already running, meaning the caller must skip its work.
        /// Otherwise it marks the chain started and returns false so the caller goes ahead.
        /// </summary>
        private bool StartChangeChain()
        {
            if (ChangeChainStarted)
            {
                return true;
            }
            ChangeChainStarted = true;
            return false;
        }

        /// <summary>
        /// Maps a time frame code to picker text. Unknown codes become an empty entry but still
        /// take a slot, so picker indexes stay aligned with TimePickerItems.
        /// </summary>
        private string TimeFrameCodeToText(string code)
        {
            switch (code)
            {
                case "manual":
                    return "Manual";
                case "lasthour":
                    return "Last Hour";
                case "today":
                    return "Today";
                case "yesterday":
                     return "Yesterday";
                default:
                    return "";
            }
        }


        /// <summary>
        /// Loads routes only in event mode. If routes are already loaded and the trips config sets
        /// PreventReload, the existing list is kept.
        /// </summary>
        public async Task InitData()
        {
            if (EventRadioButton.IsToggled)
            {
                if (Routes != null && Routes.Any() && Config.GenericReportingTrips.PreventReload == true)
                {
                    return;
                }
                await ReloadRoutes();
            }
        }

        /// <summary>
        /// Starts at the current child count, so only routes not already in RoutesView are
        /// appended. Routes that fail TimeEventListEntry.ValidateRoute are skipped, and the
        /// activity indicator is turned off in finally whatever happens.
        /// </summary>
        public async Task BuildRouteList() {
            GenericReportingConfigView.ToggleActivityIndicator(true);
            try {
                int buildFrom = RoutesView.Children.Count;
                // Each loop check calls SortedRoutes.Count(), which evaluates the lazy ordering
                // again.
                for (int i = buildFrom; i < SortedRoutes.Count(); i++) {
                    if(SortedRoutes.Count() < i) {
                        break;
                    }
                    if (TimeEventListEntry.ValidateRoute(SortedRoutes.ElementAt(i)))
                    {
                        await Task.Yield();//needed for ios to actually refresh the list
                        RoutesView.Children.Add(new TimeEventListEntry(SortedRoutes.ElementAt(i), this));
                    }
                }
            }
            catch (Exception e) {
                string message = e.Message;
                string stack = e.StackTrace;
            }
            finally {
                GenericReportingConfigView.ToggleActivityIndicator(false);
            }
        }

        /// <summary>
        /// Loads routes for the selected devices, trip and time window, then rebuilds the list from
        /// scratch.
        /// </summary>
        private async Task ReloadRoutes()
        {


            GenericReportingConfigView.ToggleActivityIndicator(true);
            try
            {
                // With no devices or no trip selected, it returns before clearing, so the current
                // list stays. The finally block still hides the indicator.
                if (GenericReportingConfigView.SelectedDevices == null || GenericReportingConfigView.SelectedDevices.Count <= 0 || TripsPicker.SelectedIndex < 0)
                {
                    return;
                }
                // The list is cleared first so BuildRouteList, which appends from the current
                // child count, starts at index 0.
                RoutesView.Children.Clear();
                await Task.Yield(); //Needed for ios to actually refresh the list
                List<long> deviceIds = GenericReportingConfigView.SelectedDevices.Select(device => device.Id).ToList();
                // The trip is read by picker index, which matches TripsItems order.
                SelectedTrip = TripsItems.ElementAt(TripsPicker.SelectedIndex);
                // Called without updateLastPosition, so in manual mode the end depends on the
                // slider position.
                long until = UntilTimeStamp();
                BaseListResponse<GenericReportingRoute> routesResponse = await GenericReportingConfigView.GenericReportOptionsService.GetMapRoutes(FromTimeStamp, until, SelectedTrip.Callback, deviceIds, 
                    SelectedTrip.RouteNameFeature.Value, SelectedTrip.RouteStartFeature, SelectedTrip.RouteEndFeature);
                // Each route is wrapped for selection. The trips config's SelectAllEnabled value
                // is passed to every wrapper.
                Routes = routesResponse.TheList.Select(route => {
                    return new SelectableMapRoute(route, Config.GenericReportingTrips.SelectAllEnabled);
                }).ToList();
                if (Routes != null)
                {
                    // Newest first by numeric id. A null entry or null route sorts with key 0, and
                    // a non-numeric id makes long.Parse throw when the ordering is evaluated.
                    SortedRoutes = Routes.OrderByDescending(x => x != null && x.Route != null ? long.Parse(x.Route.Id) : default);
                    await BuildRouteList();
                }
            }
            catch (Exception e)
            {
                string message = e.Message;
                string stack = e.StackTrace;
            }
            finally
            {
                GenericReportingConfigView.ToggleActivityIndicator(false);
            }
        }

        /// <summary>
        /// Start of the reporting window. Manual uses the local picker values converted to UTC.
        /// Today and yesterday use UTC midnight, and last hour uses UTC now minus one hour. For
        /// example, at 14:30 UTC last hour gives 13:30 UTC.
        /// </summary>
        public long FromTimeStamp
        {
            get
            {
                long stamp = 0;
                DateTime dateTime;
                if (TimeFrame.Manual.ToString().ToLower() == SelectedTimeFrame)
                {
                    dateTime = FromDatePicker.Date + FromTimePicker.Time;
                    stamp = DateTimeTools.DateTimeToUnixTimeStamp(dateTime.ToUniversalTime());
                }
                else if (TimeFrame.Today.ToString().ToLower() == SelectedTimeFrame)
                {
                    dateTime = DateTime.UtcNow;
                    stamp = DateTimeTools.DateTimeToUnixTimeStamp(dateTime.Date);
                }
                else if (TimeFrame.Yesterday.ToString().ToLower() == SelectedTimeFrame)
                {
                    dateTime = DateTime.UtcNow;
                    dateTime = dateTime.AddDays(-1);
                    stamp = DateTimeTools.DateTimeToUnixTimeStamp(dateTime.Date);
                }
                else if (TimeFrame.LastHour.ToString().ToLower() == SelectedTimeFrame)
                {
                    dateTime = DateTime.UtcNow;
                    stamp = DateTimeTools.DateTimeToUnixTimeStamp(dateTime.AddHours(-1));
                }
                else
                {
                    // For a code that matches no known time frame, the start is set 500 years
                    // after now.
                    dateTime = DateTime.UtcNow;
                    stamp = DateTimeTools.DateTimeToUnixTimeStamp(dateTime.AddYears(500));
                }
                return stamp;
            }
        }

        /// <summary>
        /// End of the reporting window. Passing updateLastPosition forces the current UTC time
        /// whatever the time frame.
        /// </summary>
        public long UntilTimeStamp(bool updateLastPosition = false)
        {
            long stamp = 0;
            if (updateLastPosition || TimeFrame.Today.ToString().ToLower() == SelectedTimeFrame || TimeFrame.LastHour.ToString().ToLower() == SelectedTimeFrame)
            {
                stamp = DateTimeTools.DateTimeToUnixTimeStamp(DateTime.UtcNow); //now
            }
            else if (TimeFrame.Yesterday.ToString().ToLower() == SelectedTimeFrame)
            {
                // Yesterday ends at today's UTC midnight, where the today frame begins.
                stamp = DateTimeTools.DateTimeToUnixTimeStamp(DateTime.UtcNow.Date); //today midnight
            }
            else if (TimeFrame.Manual.ToString().ToLower() == SelectedTimeFrame)
            {
                long fromStamp = DateTimeTools.DateTimeToUnixTimeStamp((FromDatePicker.Date + FromTimePicker.Time).ToUniversalTime()); //From
                long untilStamp = DateTimeTools.DateTimeToUnixTimeStamp((UntilDatePicker.Date + UntilTimePicker.Time).ToUniversalTime());
                // The end is interpolated between the from and until stamps by the slider. For
                // example, from 1000 to 5000 with the slider at 0.25 gives 1000 + 4000 * 0.25 =
                // 2000. Convert.ToInt64 rounds the result to the nearest whole number.
                stamp = Convert.ToInt64(fromStamp + ((untilStamp - fromStamp) * TimeSlider.Value)); //Between From and To depending on the Slider
            }
            else
            {
                // An unknown time frame gives an end stamp of 0.
                stamp = 0;
            }
            return stamp;
        }

        /// <summary>
        /// Applies a new time frame. It fills the pickers with local times for display, sets which
        /// controls are enabled, and resets the slider. The chain started by the picker event stays
        /// set during these writes, so the switch handlers fired by them are skipped.
        /// </summary>
        private async Task HandleTimeFramePickerChanged()
        {
            SelectedTimeFrame = TimePickerItems.ElementAt(TimeFramePicker.SelectedIndex);
            DateTime time = DateTime.Now;

            //Enables or disables the time selection row based on the selected time frame and sets initial times
            if(TimeFrame.Manual.ToString().ToLower() == SelectedTimeFrame) {
                DateTime date = time.AddDays(-1);
                FromDatePicker.IsEnabled = true;
                FromDatePicker.Date = date.Date;
                FromTimePicker.Time = TimeSpan.Zero;
                UntilDatePicker.IsEnabled = true;
                UntilDatePicker.Date = time.Date;
                UntilTimePicker.Time = TimeSpan.Zero;
                ShowTracksCheckBox.IsEnabled = true;
                ShowTracksCheckBox.IsToggled = true;
                UpdateLastPositionCheckBox.IsEnabled = false;
                UpdateLastPositionCheckBox.IsToggled = false;
                TimeSlider.IsEnabled = true;
            } else if (TimeFrame.LastHour.ToString().ToLower() == SelectedTimeFrame) {
                DateTime date = time.AddHours(-1);
                FromDatePicker.IsEnabled = false;
                FromDatePicker.Date = date.Date;
                FromTimePicker.Time = date.TimeOfDay;
                UntilDatePicker.IsEnabled = false;
                UntilDatePicker.Date = time.Date;
                UntilTimePicker.Time = time.TimeOfDay;
                ShowTracksCheckBox.IsEnabled = true;
                ShowTracksCheckBox.IsToggled = true;
                UpdateLastPositionCheckBox.IsEnabled = true;
                UpdateLastPositionCheckBox.IsToggled = false;
                TimeSlider.IsEnabled = true;
            } else if (TimeFrame.Today.ToString().ToLower() == SelectedTimeFrame) {
                FromDatePicker.IsEnabled = false;
                FromDatePicker.Date = time.Date;
                FromTimePicker.Time = TimeSpan.Zero;
                UntilDatePicker.IsEnabled = false;
                UntilDatePicker.Date = time.Date;
                UntilTimePicker.Time = time.TimeOfDay;
                ShowTracksCheckBox.IsEnabled = true;
                ShowTracksCheckBox.IsToggled = true;
                UpdateLastPositionCheckBox.IsEnabled = true;
                UpdateLastPositionCheckBox.IsToggled = false;
                TimeSlider.IsEnabled = true;
            } else if (TimeFrame.Yesterday.ToString().ToLower() == SelectedTimeFrame) {
                DateTime date = time.AddDays(-1);
                FromDatePicker.IsEnabled = false;
                FromDatePicker.Date = date.Date;
                FromTimePicker.Time = TimeSpan.Zero;
                UntilDatePicker.IsEnabled = false;
                UntilDatePicker.Date = time.Date;
                UntilTimePicker.Time = TimeSpan.Zero;
                ShowTracksCheckBox.IsEnabled = true;
                ShowTracksCheckBox.IsToggled = true;
                UpdateLastPositionCheckBox.IsEnabled = false;
                UpdateLastPositionCheckBox.IsToggled = false;
                TimeSlider.IsEnabled = true;
            }

            TimeSlider.Value = 1; //Reset the slider
            await Task.Yield();

            // The reset comes after the value writes and the yield. Flags set by date or time
            // events during these updates are cleared, and switch events from them were already
            // ignored.
            ResetChangeChain();
            await GenericReportingConfigView.OnConfigChanged();
        }

        /// <summary>
        /// Swaps the visible content first, then adjusts controls for the chosen mode. In event
        /// mode it reloads routes before the chain resets, so control events raised meanwhile are
        /// ignored.
        /// </summary>
        private async Task HandleRadioButtonChanged()
        {
            HandleContent();

            //For the event toggle, the trips list is needed so the routes can be loaded
            if (EventRadioButton.IsToggled)
            {
                TripsPicker.IsVisible = true;
                // In event mode the show-tracks switch is disabled while the trips picker is
                // shown. Time mode does the opposite.
                ShowTracksCheckBox.IsEnabled = false;
                await ReloadRoutes();
            }
            else
            {
                TripsPicker.IsVisible = false;
                ShowTracksCheckBox.IsEnabled = true;
            }

            ResetChangeChain();
            await GenericReportingConfigView.OnConfigChanged();
        }

        /// <summary>
        /// Only records the change. HandleFromDateUnfocused decides whether to reload.
        /// </summary>
        private async Task HandleFromDateChanged() {
            FromDateChanged = true;
            await Task.Yield();
        }

        /// <summary>
        /// A changed start date reloads routes and notifies the config view through
        /// HandleTripChanged. The finally block clears the chain and both change flags even when
        /// nothing changed.
        /// </summary>
        private async Task HandleFromDateUnfocused() {
            try {
                if (FromDateChanged) {
                    await HandleTripChanged();
                }
            }
            finally {
                ResetChangeChain();
            }
        }

        private async Task HandleFromTimeChanged() {
            //No need to reload as the timer must be better than a second to do something
            FromDateChanged = true;
            await Task.Yield();
        }

        /// <summary>
        /// A time change only notifies the config view and does not reload routes. Flags are
        /// cleared in finally.
        /// </summary>
        private async Task HandleFromTimeUnfocused() {
            try
            {
                if (FromDateChanged)
                {
                    await GenericReportingConfigView.OnConfigChanged();
                }
            }
            finally
            {
                ResetChangeChain();
            }
        }

        /// <summary>
        /// Records an end date change for HandleUntilDateUnfocused.
        /// </summary>
        private async Task HandleUntilDateChanged() {
            UntilDateChanged = true;
            await Task.Yield();
        }

        /// <summary>
        /// Same path as the start date: a recorded change reloads routes on unfocus, and the flags
        /// are always cleared.
        /// </summary>
        private async Task HandleUntilDateUnfocused() {
            try {
                if (UntilDateChanged) {
                    await HandleTripChanged();
                }
            }
            finally {
                ResetChangeChain();
            }
        }

        private async Task HandleUntilTimeChanged() {
            //No need to reload as the timer must be better than a second to do something
            UntilDateChanged = true;
            await Task.Yield();
        }

        /// <summary>
        /// An end time change only notifies the config view on unfocus.
        /// </summary>
        private async Task HandleUntilTimeUnfocused() {
            try
            {
                if (UntilDateChanged)
                {
                    await GenericReportingConfigView.OnConfigChanged();
                }
            }
            finally
            {
                ResetChangeChain();
            }
        }

        /// <summary>
        /// The chain is reset before notifying, since this switch changes no other control.
        /// </summary>
        private async Task HandleUpdateLastPositionChanged()
        {
            ResetChangeChain();
            await GenericReportingConfigView.OnConfigChanged();
        }

        private async Task HandleShowTracksCheckboxChanged()
        {
            ResetChangeChain();
            await GenericReportingConfigView.OnConfigChanged();
        }

        /// <summary>
        /// Routes are reloaded before the chain resets, so events from controls touched during the
        /// reload are ignored. The config view is notified after the new routes are in place.
        /// </summary>
        private async Task HandleTripChanged()
        {
            await ReloadRoutes();
            ResetChangeChain();
            await GenericReportingConfigView.OnConfigChanged();
        }

        /// <summary>
        /// Public, so code holding this view can report a route selection change. It clears the
        /// chain and notifies the config view.
        /// </summary>
        public async Task HandleRouteSelectionChanged()
        {
            ResetChangeChain();
            await GenericReportingConfigView.OnConfigChanged();
        }

        // Hides either the route list or the slider based on the selected toggle
        private void HandleContent()
        {
            if (EventRadioButton.IsToggled)
            {
                EventScrollView.IsVisible = true;
                TimeSlider.IsVisible = false;
                TimeSliderLbl.IsVisible = false;
            }
            else
            {
                EventScrollView.IsVisible = false;
                TimeSlider.IsVisible = true;
                TimeSliderLbl.IsVisible = true;
            }
        }

        // Resets the chain of calls caused by the dependencies of the config elements (eg. choosing route also calls time frame change)
        private void ResetChangeChain()
        {
            ChangeChainStarted = false;
            FromDateChanged = false;
            UntilDateChanged = false;
        }

        /// <summary>
        /// Reloads routes only in event mode, but always notifies the config view. It neither reads
        /// nor resets the change chain.
        /// </summary>
        public async Task HandleDeviceSelectionChanged()
        {
            if (EventRadioButton.IsToggled)
            {
                await ReloadRoutes();
            }
            await GenericReportingConfigView.OnConfigChanged();
        }
    }
}
