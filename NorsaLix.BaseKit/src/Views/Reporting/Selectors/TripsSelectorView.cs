using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs.Reporting;
using NorsaLix.BaseKit.Elements.Reporting.Selectors;
using NorsaLix.BaseKit.Reporting;
using NorsaLix.BaseKit.Reporting.Configurations;
using NorsaLix.BaseKit.Reporting.Utils;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.Impl.Responses.Reporting;
using XLabs.Ioc;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views.Reporting.Selectors
{
    /// <summary>
    /// Lists the trips of the current device from the edge-api trip reader and sends the picked
    /// ones, with the datasource, to the reporting messenger under the container's Id, where the
    /// trip renderers (map-reporting-trips) read them.
    /// </summary>
    public class TripsSelectorView : BaseView, IViewLifecycle, IReportingSelector
    {
        private Func<string, Task> NavigationFunc { get; set; }
        private TripsSelectorContainer Container;
        private ITMatixClient NorsaLixClient;
        private ReportingComponentsMessenger ReportingMessenger;
        private ReportingDTOObjectBuilder ReportingDTOObjectBuilder;

        private List<TripSelectorDTO> Trips = new List<TripSelectorDTO>();
        private Label CounterLabel;
        private ListView TripsListView;
        private ActivityIndicator ActivityIndicator;

        public TripsSelectorView(TripsSelectorContainer container, Func<string, Task> navigationFunc)
        {
            NavigationFunc = navigationFunc;
            Container = container;
            // The payload and DTO builders read the column names without a null check.
            Container.TripsSelectionColumns = Container.TripsSelectionColumns ?? new TripSelectionColumnNames();
            NorsaLixClient = Resolver.Resolve<ITMatixClient>();
            ReportingMessenger = Resolver.Resolve<ReportingComponentsMessenger>();
            ReportingDTOObjectBuilder = Resolver.Resolve<ReportingDTOObjectBuilder>();
            CreateUI();
        }

        private void CreateUI()
        {
            CounterLabel = new Label { Margin = new Thickness(10, 2.5), FontAttributes = FontAttributes.Bold };
            ActivityIndicator = new ActivityIndicator { IsVisible = false };
            TripsListView = new ListView
            {
                HasUnevenRows = true,
                SelectionMode = ListViewSelectionMode.None,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10, 2.5),
                ItemTemplate = new DataTemplate(() =>
                {
                    var nameLbl = new Label { FontSize = 14, TextColor = Color.FromHex("#666"), HorizontalOptions = LayoutOptions.StartAndExpand, VerticalTextAlignment = TextAlignment.Center };
                    nameLbl.BindingContextChanged += (sender, e) =>
                    {
                        if (nameLbl.BindingContext is TripSelectorDTO trip)
                        {
                            nameLbl.Text = DescribeTrip(trip);
                        }
                    };
                    var switchIsSelected = new Switch { HorizontalOptions = LayoutOptions.End };
                    // TwoWay writes the row switch back into the trip's IsSelected, which
                    // UpdateReportingConfig reads.
                    switchIsSelected.SetBinding(Switch.IsToggledProperty, nameof(TripSelectorDTO.IsSelected), BindingMode.TwoWay);
                    switchIsSelected.Toggled += (sender, e) => UpdateReportingConfig();
                    var row = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(5, 2) };
                    row.Children.Add(nameLbl);
                    row.Children.Add(switchIsSelected);
                    return new ViewCell { View = row };
                })
            };

            var layout = new StackLayout();
            layout.Children.Add(CounterLabel);
            layout.Children.Add(ActivityIndicator);
            layout.Children.Add(TripsListView);
            Content = layout;
        }

        private static string DescribeTrip(TripSelectorDTO trip)
        {
            string text = DateTimeOffset.FromUnixTimeMilliseconds(trip.StartTimestamp).LocalDateTime.ToString("g")
                + " - " + DateTimeOffset.FromUnixTimeMilliseconds(trip.EndTimestamp).LocalDateTime.ToString("t");
            if (!string.IsNullOrEmpty(trip.Duration))
            {
                text += " (" + trip.Duration + ")";
            }
            if (trip.Mileage.HasValue)
            {
                text += ", " + trip.Mileage.Value.ToString("0.#");
            }
            return text;
        }

        /// <summary>
        /// Loads the trips in the container's time window; with keep-trips-selected the trips of
        /// the last sent configuration stay selected.
        /// </summary>
        private async Task LoadTrips()
        {
            var payload = Resolver.Resolve<ReportingRequestPayloadBuilder>().BuildTripsRequestPayload(Container);
            string url = DefaultSettings.TripsReportingUrl.Replace(DefaultSettings.DefaultPlaceholderDatasourceUid, Container.DatasourceUUID);
            var response = await NorsaLixClient.PerformReportingRequestPost<TripsResponse>(url, payload);
            if (response == null || response.IsError() || response.Data?.ResultItemValueList == null)
            {
                return;
            }

            var keptIds = new HashSet<string>();
            if (Container.KeepTripsSelected && ReportingMessenger.GetConfig(Container.Id) is TripsReportingConfiguration lastConfig && lastConfig.SelectedTrips != null)
            {
                keptIds.UnionWith(lastConfig.SelectedTrips.Select(t => t.TripId));
            }

            var types = response.Data.ResultItemTypes?.ResultItemTypeList ?? new Dictionary<string, string>();
            Trips = response.Data.ResultItemValueList
                .Where(item => item.ResultItemValueList != null)
                .Select(item => ReportingDTOObjectBuilder.BuildTripsSelectorDTOFromDictionary(Container.TripsSelectionColumns, item.ResultItemValueList, types))
                .ToList();
            foreach (var trip in Trips)
            {
                trip.IsSelected = keptIds.Contains(trip.TripId);
            }
            TripsListView.ItemsSource = Trips;
            UpdateReportingConfig();
        }

        private void UpdateReportingConfig()
        {
            var selectedTrips = Trips.Where(t => t.IsSelected).ToList();
            CounterLabel.Text = (string.IsNullOrEmpty(Container.CounterTitle) ? "" : Container.CounterTitle + ": ") + selectedTrips.Count + " / " + Trips.Count;
            if (Container.Id != null)
            {
                ReportingMessenger.SetConfig(Container.Id, new TripsReportingConfiguration
                {
                    SelectedTrips = selectedTrips,
                    DatasourceUUID = Container.DatasourceUUID
                });
            }
        }

        #region IViewLifecycle

        public void OnAppearing()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                ActivityIndicator.IsVisible = ActivityIndicator.IsRunning = true;
                try
                {
                    await LoadTrips();
                }
                catch (Exception)
                {
                }
                finally
                {
                    ActivityIndicator.IsVisible = ActivityIndicator.IsRunning = false;
                }
            });
        }

        public void OnDisappearing()
        {
        }

        #endregion
    }
}
