using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Utils.Converters;
using NorsaLix.BaseKit.Views;
using NorsaLix.BaseKit.Views.GenericReporting;
using Xamarin.Forms;
using static NorsaLix.BaseKit.DTOs.GenericReportingTime;

namespace NorsaLix.BaseKit.ViewModels
{
    /// <summary>
    /// Time and trip filter of the GenericReportingView: a time range (time frame or manual
    /// from/until) and the routes of the chosen trip kind found in it for the selected devices.
    /// Every change ends in GenericReportingView.OnConfigChanged, which reads FromTimeStamp,
    /// UntilTimeStamp, Routes and SelectedTrip.
    /// </summary>
    public class TripFilterViewModel : FilterViewModel
    {
        private GenericReportingTime Config { get; set; }
        private List<string> TimeFrames { get; set; }
        private List<GenericReportingTrip> TripsItems { get; set; }
        private string SelectedTimeFrame { get; set; }

        private Picker TimeFramePicker { get; set; }
        private Picker TripsPicker { get; set; }
        private DatePicker FromDatePicker { get; set; }
        private TimePicker FromTimePicker { get; set; }
        private DatePicker UntilDatePicker { get; set; }
        private TimePicker UntilTimePicker { get; set; }
        private ObservableCollection<Trip> TripRows { get; } = new ObservableCollection<Trip>();

        /// <summary>
        /// Set while controls are changed from code, so their events start no reload.
        /// </summary>
        private bool IsUpdating { get; set; }

        public List<SelectableMapRoute> Routes { get; private set; } = new List<SelectableMapRoute>();

        public GenericReportingTrip SelectedTrip { get; private set; }

        public TripFilterViewModel(GenericReportingView parent, GenericReportingTime config) : base(parent)
        {
            Config = config;
            TimeFrames = config.PossibleTimeFrames != null && config.PossibleTimeFrames.Any()
                ? config.PossibleTimeFrames.ToList() : new List<string> { TimeFrame.Manual.ToString().ToLower() };
            SelectedTimeFrame = TimeFrames.Contains(config.DefaultTimeFrame) ? config.DefaultTimeFrame : TimeFrames[0];
            TripsItems = config.GenericReportingTrips?.Trips ?? new List<GenericReportingTrip>();
            SelectedTrip = TripsItems.FirstOrDefault(t => t.Id == config.GenericReportingTrips.Default) ?? TripsItems.FirstOrDefault();
            CreateLayout();
        }

        public long FromTimeStamp => new DateTimeOffset(GetRange().Item1).ToUnixTimeSeconds();

        public long UntilTimeStamp => new DateTimeOffset(GetRange().Item2).ToUnixTimeSeconds();

        /// <summary>
        /// Local start and end of the range; the relative time frames are evaluated at each read.
        /// </summary>
        private Tuple<DateTime, DateTime> GetRange()
        {
            DateTime now = DateTime.Now;
            Enum.TryParse(SelectedTimeFrame, true, out TimeFrame frame);
            switch (frame)
            {
                case TimeFrame.LastHour:
                    return Tuple.Create(now.AddHours(-1), now);
                case TimeFrame.Today:
                    return Tuple.Create(now.Date, now);
                case TimeFrame.Yesterday:
                    return Tuple.Create(now.Date.AddDays(-1), now.Date);
                default:
                    return Tuple.Create(DateTime.SpecifyKind(FromDatePicker.Date + FromTimePicker.Time, DateTimeKind.Local),
                        DateTime.SpecifyKind(UntilDatePicker.Date + UntilTimePicker.Time, DateTimeKind.Local));
            }
        }

        public override void CreateLayout()
        {
            var layout = new StackLayout { Padding = new Thickness(5), Spacing = 5 };

            TimeFramePicker = new Picker { IsVisible = Config.TimeFrameVisible };
            foreach (var code in TimeFrames)
            {
                TimeFramePicker.Items.Add(Enum.TryParse(code, true, out TimeFrame frame)
                    ? (frame == TimeFrame.LastHour ? "Last Hour" : frame.ToString()) : code);
            }
            TimeFramePicker.SelectedIndex = TimeFrames.IndexOf(SelectedTimeFrame);
            TimeFramePicker.SelectedIndexChanged += (sender, e) =>
            {
                if (IsUpdating || TimeFramePicker.SelectedIndex < 0) return;
                SelectedTimeFrame = TimeFrames[TimeFramePicker.SelectedIndex];
                ApplyTimeFrame();
                Refresh();
            };
            layout.Children.Add(TimeFramePicker);

            DateTime from = string.IsNullOrEmpty(Config.FromTimeStamp) ? DateTime.Now.Date.AddDays(-1) : DateTimeCodeConverter.CodeToDateTime(Config.FromTimeStamp);
            DateTime until = string.IsNullOrEmpty(Config.ToTimeStamp) ? DateTime.Now : DateTimeCodeConverter.CodeToDateTime(Config.ToTimeStamp);
            FromDatePicker = new DatePicker { Date = from.Date, Format = "dd.MM.yyyy" };
            FromTimePicker = new TimePicker { Time = from.TimeOfDay };
            UntilDatePicker = new DatePicker { Date = until.Date, Format = "dd.MM.yyyy" };
            UntilTimePicker = new TimePicker { Time = until.TimeOfDay };
            FromDatePicker.DateSelected += (sender, e) => OnRangeEdited();
            UntilDatePicker.DateSelected += (sender, e) => OnRangeEdited();
            FromTimePicker.Unfocused += (sender, e) => OnRangeEdited();
            UntilTimePicker.Unfocused += (sender, e) => OnRangeEdited();
            var rangeGrid = new Grid { IsVisible = Config.TimeSelectorVisible };
            rangeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            rangeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            rangeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            rangeGrid.Children.Add(new Label { Text = Config.FromLabel, VerticalTextAlignment = TextAlignment.Center }, 0, 0);
            rangeGrid.Children.Add(FromDatePicker, 1, 0);
            rangeGrid.Children.Add(FromTimePicker, 2, 0);
            rangeGrid.Children.Add(new Label { Text = Config.ToLabel, VerticalTextAlignment = TextAlignment.Center }, 0, 1);
            rangeGrid.Children.Add(UntilDatePicker, 1, 1);
            rangeGrid.Children.Add(UntilTimePicker, 2, 1);
            layout.Children.Add(rangeGrid);

            TripsPicker = new Picker { IsVisible = Config.TripsPickerVisible };
            foreach (var trip in TripsItems)
            {
                TripsPicker.Items.Add(trip.Name);
            }
            TripsPicker.SelectedIndex = TripsItems.IndexOf(SelectedTrip);
            TripsPicker.SelectedIndexChanged += (sender, e) =>
            {
                if (IsUpdating || TripsPicker.SelectedIndex < 0) return;
                SelectedTrip = TripsItems[TripsPicker.SelectedIndex];
                Refresh();
            };
            layout.Children.Add(TripsPicker);

            var routesList = new ListView
            {
                HasUnevenRows = true,
                SelectionMode = ListViewSelectionMode.None,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemsSource = TripRows,
                ItemTemplate = new DataTemplate(() =>
                {
                    var name = new Label { VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.StartAndExpand };
                    name.SetBinding(Label.TextProperty, nameof(Trip.TripName));
                    var time = new Label { FontSize = 12, HorizontalOptions = LayoutOptions.StartAndExpand };
                    time.SetBinding(Label.TextProperty, nameof(Trip.StartDate), stringFormat: "{0:g}");
                    var selected = new Switch { VerticalOptions = LayoutOptions.Center };
                    selected.SetBinding(Switch.IsToggledProperty, nameof(Trip.IsSelected), BindingMode.TwoWay);
                    var row = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(5, 2) };
                    row.Children.Add(new StackLayout { Spacing = 0, HorizontalOptions = LayoutOptions.FillAndExpand, Children = { name, time } });
                    row.Children.Add(selected);
                    return new ViewCell { View = row };
                })
            };
            layout.Children.Add(routesList);

            ApplyTimeFrame();
            Layout = layout;
        }

        /// <summary>
        /// Only the manual frame leaves the pickers editable; the others show their range.
        /// </summary>
        private void ApplyTimeFrame()
        {
            IsUpdating = true;
            bool manual = !Enum.TryParse(SelectedTimeFrame, true, out TimeFrame frame) || frame == TimeFrame.Manual;
            if (!manual)
            {
                var range = GetRange();
                FromDatePicker.Date = range.Item1.Date;
                FromTimePicker.Time = range.Item1.TimeOfDay;
                UntilDatePicker.Date = range.Item2.Date;
                UntilTimePicker.Time = range.Item2.TimeOfDay;
            }
            FromDatePicker.IsEnabled = FromTimePicker.IsEnabled = UntilDatePicker.IsEnabled = UntilTimePicker.IsEnabled = manual;
            IsUpdating = false;
        }

        private void OnRangeEdited()
        {
            if (!IsUpdating)
            {
                Refresh();
            }
        }

        /// <summary>
        /// Reloads the routes for the new filter and tells the parent view, whose bound maps and
        /// tables then refresh.
        /// </summary>
        private async void Refresh()
        {
            try
            {
                await ReloadRoutes();
                await GenericReportingView.OnConfigChanged();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Keeps an already loaded route list when the trip options ask to prevent reloads.
        /// </summary>
        public override async Task LoadData()
        {
            if (Routes.Any() && Config.GenericReportingTrips != null && Config.GenericReportingTrips.PreventReload)
            {
                return;
            }
            await ReloadRoutes();
        }

        private async Task ReloadRoutes()
        {
            GenericReportingView.ToggleActivityIndicator(true);
            try
            {
                var routes = new List<SelectableMapRoute>();
                var devices = GenericReportingView.SelectedDevices;
                if (SelectedTrip != null && devices.Any())
                {
                    var response = await GenericReportingView.MapOptionsService.GetMapRoutes(FromTimeStamp, UntilTimeStamp, SelectedTrip.Callback,
                        devices.Select(d => d.Id).ToList(), SelectedTrip.RouteNameFeatureText, SelectedTrip.RouteStartFeature, SelectedTrip.RouteEndFeature);
                    if (!response.IsError() && response.ResultList != null)
                    {
                        bool selectAll = Config.GenericReportingTrips != null && Config.GenericReportingTrips.SelectAllEnabled;
                        routes = response.ResultList.Select(route => new SelectableMapRoute(route, selectAll))
                            .Where(TimeEventListEntry.ValidateRoute)
                            .OrderByDescending(route => route.Route.StartTimestamp).ToList();
                    }
                }
                Routes = routes;
                BuildRows();
            }
            finally
            {
                GenericReportingView.ToggleActivityIndicator(false);
            }
        }

        private void BuildRows()
        {
            foreach (var row in TripRows)
            {
                row.PropertyChanged -= OnRowPropertyChanged;
            }
            TripRows.Clear();
            foreach (var route in Routes)
            {
                var start = DateTimeOffset.FromUnixTimeSeconds(route.Route.StartTimestamp).LocalDateTime;
                var end = DateTimeOffset.FromUnixTimeSeconds(route.Route.EndTimestamp).LocalDateTime;
                var row = new Trip { Route = route, TripName = route.Route.Name.Trim(), StartDate = start, EndDate = end, Duration = end - start };
                row.IsSelected = route.IsSelected;
                row.PropertyChanged += OnRowPropertyChanged;
                TripRows.Add(row);
            }
        }

        private async void OnRowPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Trip.IsSelected))
            {
                await GenericReportingView.OnConfigChanged();
            }
        }
    }
}
