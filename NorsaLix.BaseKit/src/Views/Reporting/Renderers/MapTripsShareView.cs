/*
 * Builds a shareable trip map screen with a colored header of trip summary text and an image above
 * a map that fills the rest. CreateUI lays out a two-row grid, fills the top row through
 * CreateAndSetHeader and then SetHeaderData, and places the map below through
 * SetPlatformSpecificMapView. The header's colors and image come from the MapTripsShareContainer,
 * while the trip values come from the configuration the reporting messenger holds for the selector
 * container id. The finished grid is wrapped in a PopupLayout, which becomes the view's Content.
 */
using System;
using FFImageLoading.Forms;
using NorsaLix.BaseKit.DTOs.Reporting;
using NorsaLix.BaseKit.Elements.Reporting.Renderers;
using NorsaLix.BaseKit.Reporting;
using NorsaLix.BaseKit.Reporting.Configurations;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Utils.Tools;
using XLabs.Ioc;
using Xamarin.Forms;
using static NorsaLix.BaseKit.Layouts.PopupLayout;
using Grid = Xamarin.Forms.Grid;
using RowDefinition = Xamarin.Forms.RowDefinition;
using NorsaLix.BaseKit.Layouts;

namespace NorsaLix.BaseKit.Views.Reporting.Renderers
{
    public class MapTripsShareView : MapTripsView
    {
        /// <summary>
        /// Exposes the PopupLayout that wraps the whole view; it stays null until CreateUI runs.
        /// </summary>
        public PopupLayout MainContent;
        /// <summary>
        /// The left-hand header grid that holds the summary labels, created in CreateAndSetHeader
        /// and filled in SetHeaderData.
        /// </summary>
        private Grid headerData;
        public MapTripsShareView(MapTripsShareContainer container): base(container)
        {  }

        public override void CreateUI(MapTripsContainer container)
        {
            Grid content = new Grid()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0
            };

            // start row defs
            content.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(1, GridUnitType.Star)
            });

            // Star heights of 1 and 7 give the header one eighth of the height and the map the
            // other seven eighths.
            content.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(7, GridUnitType.Star)
            });

            Grid header = CreateAndSetHeader();
            // This must follow CreateAndSetHeader, which creates the headerData grid that this
            // call fills.
            SetHeaderData();

            content.Children.Add(header, 0, 0);

            SetPlatformSpecificMapView(content, container);

            // setup popup layout
            MainContent = new PopupLayout();
            MainContent.Content = content;
            Content = MainContent;
        }

        private void SetPlatformSpecificMapView(Grid content, MapTripsContainer container)
        {
            // On iOS the live map goes into row 1. On other platforms CreateMap is still called
            // but its returned view is discarded, and a MapSnapshotView for the same selector
            // container id takes row 1.
            if (Device.RuntimePlatform == Device.iOS)
            {
                // add map service view (for iOS)
                content.Children.Add(CreateMap(), 0, 1);
            }
            else
            {
                // hack this will cache the bundled console html file, this is required for captureview (for android)
                CreateMap();

                // add map snapshot view (for android), instead of the map service view
                content.Children.Add(new MapSnapshotView(Container.SelectorContainerId), 0, 1);
            }
        }

        private Grid CreateAndSetHeader()
        {
            var header = new Grid();
            // A null or empty HeaderBackgroundColor leaves the header transparent; otherwise the
            // value is parsed as hex.
            header.BackgroundColor = !string.IsNullOrEmpty(((MapTripsShareContainer)Container).HeaderBackgroundColor) 
                ? Color.FromHex(((MapTripsShareContainer)Container).HeaderBackgroundColor) : Color.Transparent;
            header.VerticalOptions = LayoutOptions.FillAndExpand;

            // row def
            header.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });

            // column defs
            header.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(3, GridUnitType.Star)
            });

            // Widths of 3 and 1 give the summary grid three quarters of the header and the image
            // one quarter.
            header.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Star)
            });

            headerData = new Grid()
            {
                ColumnSpacing = 10,
                RowSpacing = 10,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };

            // header image
            var image = new CachedImage { Source = ImageSource.FromUri(UITools.GetImageUri(((MapTripsShareContainer)Container).HeaderImageUrl)), Aspect = Aspect.AspectFit, HorizontalOptions= LayoutOptions.Center };

            header.Children.Add(headerData, 0, 0);
            header.Children.Add(image, 1, 0);

            return header;
        }

        private void SetHeaderData()
        {
            ReportingMessenger = Resolver.Resolve<ReportingComponentsMessenger>();

            // The as cast yields null when the stored configuration is missing or of another type,
            // and the header grid then stays empty.
            var tripsConfig = ReportingMessenger.GetConfig(Container.SelectorContainerId) as TripsReportingConfiguration;

            if (tripsConfig != null)
            {
                // start row defs
                headerData.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(1, GridUnitType.Auto)
                });

                headerData.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(1, GridUnitType.Auto)
                });

                // column defs
                headerData.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new GridLength(1, GridUnitType.Star)
                });

                headerData.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new GridLength(1, GridUnitType.Star)
                });
                // end row defs
                if (tripsConfig.SelectedTrips.Count == 1) // when only one trip is selected
                {
                    var trip = tripsConfig.SelectedTrips[0];

                    string distance = trip.Mileage.ToString();

                    DateTime start = DateTimeTools.UnixMilisecondsTimeStampToDateTime(trip.StartTimestamp);

                    string duration = trip.Duration;

                    headerData.Children.Add(BuildHeaderLabel(start.ToShortDateString()), 0, 0);
                    headerData.Children.Add(BuildHeaderLabel(duration), 1, 0);
                    headerData.Children.Add(BuildHeaderLabel(distance), 0, 1);
                }
                else if (tripsConfig.SelectedTrips.Count > 1)  // when multiple trips are selected
                {
                    // The total sums each trip's end timestamp minus its start timestamp rather
                    // than the Duration strings. For example, trips of 1h30m and 45m20s give
                    // 2h15m20s.
                    TimeSpan totalDuration = new TimeSpan(0);

                    foreach (var trip in tripsConfig.SelectedTrips)
                    {
                        DateTime tripStart = DateTimeTools.UnixMilisecondsTimeStampToDateTime(trip.StartTimestamp);
                        DateTime tripEnd = DateTimeTools.UnixMilisecondsTimeStampToDateTime(trip.EndTimestamp);

                        TimeSpan tripDuration = tripEnd - tripStart;

                        totalDuration += tripDuration;
                    }

                    // Only the Hours, Minutes and Seconds components are printed, giving text like
                    // 2h 15m 20s. No distance label is added when several trips are selected.
                    headerData.Children.Add(BuildHeaderLabel(totalDuration.Hours + "h " + totalDuration.Minutes + "m " + totalDuration.Seconds + "s"), 1, 0);

                    // The date shown belongs to the first trip in selection order, which is not
                    // necessarily the earliest trip.
                    DateTime start = DateTimeTools.UnixMilisecondsTimeStampToDateTime(tripsConfig.SelectedTrips[0].StartTimestamp);
                    headerData.Children.Add(BuildHeaderLabel(start.ToShortDateString()), 0, 0);
                }
            }
        }

        private Label BuildHeaderLabel(string labelText)
        {
            // The text color falls back to white when HeaderTextColor is null or empty.
            return new Label
            {
                Text = labelText,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = !string.IsNullOrEmpty(((MapTripsShareContainer)Container).HeaderTextColor) ? 
                    Color.FromHex(((MapTripsShareContainer)Container).HeaderTextColor) : Color.White
            };
        }
    }
}
