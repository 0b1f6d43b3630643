/*
 * Builds a map-sharing preview screen: a header above a map, placed in a two-row grid and wrapped
 * in a PopupLayout. The header shows summary labels and a logo. The labels come from the reporting
 * config's selected routes, with distances read out of each route's name text. On iOS the live map
 * fills the lower row; on other platforms the map is still created, but a MapSnapshotView keyed by
 * the reporting container id fills that row. SetHeaderData fills headerData, which only
 * CreateAndSetHeader assigns, so OnCreateUIStructure must have run before the constructor body.
 */
using System;
using System.Globalization;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Layouts;
using NorsaLix.BaseKit.Utils.Tools;
using NorsaLix.BaseKit.Views.GenericReporting;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views
{
    public class MapShareView : MapView
    {
        /// <summary>
        /// Root layout that OnCreateUIStructure returns, kept so other code can reach the popup
        /// host.
        /// </summary>
        public PopupLayout MainContent;

        /// <summary>
        /// Left-hand header grid, built empty in CreateAndSetHeader and given rows, columns and
        /// labels by SetHeaderData.
        /// </summary>
        Grid headerData;

        public MapShareView(MapShareContainer container, Func<string, System.Threading.Tasks.Task> navigationFunc, LandaRialication landaRia, DeviceSelection deviceSelection)
            : base(container, navigationFunc, landaRia, deviceSelection)
        {
            // Needs headerData to be set already; if it is still null, the first row definition
            // added here throws NullReferenceException.
            SetHeaderData();
        }

        protected override View OnCreateUIStructure(MapContainer container)
        {
            Grid content = new Grid()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0
            };

            // Star heights of 1 and 7 give the header one eighth of the height and the map the
            // other seven eighths.
            content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(7, GridUnitType.Star) });

            Grid header = CreateAndSetHeader();

            content.Children.Add(header, 0, 0);
            
            SetPlatformSpecificMapView(content, container);

            MainContent = new PopupLayout();
            MainContent.Content = content;
            return MainContent;
        }

        // Shows the live map on the iOS platform,
        // and uses a picture snapshot on the other platforms
        private void SetPlatformSpecificMapView(Grid content, MapContainer container)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                content.Children.Add(CreateMap(container), 0, 1);
            }
            else
            {
                // The map is still built here but is not added to the grid; the snapshot view
                // takes row 1 instead.
                CreateMap(container);
                content.Children.Add(new MapSnapshotView(Container.GenericReportingContainerId), 0, 1);
            }
        }

        private Grid CreateAndSetHeader()
        {
            Grid headerContainer = new Grid();
            // A null or empty colour string gives a transparent header; otherwise the value must
            // be a hex colour for Color.FromHex.
            headerContainer.BackgroundColor = !String.IsNullOrEmpty(((MapShareContainer)Container).HeaderBackgroundColor) ? Color.FromHex(((MapShareContainer)Container).HeaderBackgroundColor) : Color.Transparent;
            headerContainer.VerticalOptions = LayoutOptions.FillAndExpand;

            headerContainer.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            // Columns of 3 and 1 stars give the summary labels three quarters of the width and the
            // logo one quarter.
            headerContainer.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(3, GridUnitType.Star) });
            headerContainer.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            headerData = new Grid()
            {
                ColumnSpacing = 10,
                RowSpacing = 10,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            FFImageLoading.Forms.CachedImage logo = new FFImageLoading.Forms.CachedImage()
            {
                Source = ImageSource.FromUri(UITools.GetImageUri(((MapShareContainer)Container).HeaderImageUrl)),
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center
            };

            headerContainer.Children.Add(headerData, 0, 0);
            headerContainer.Children.Add(logo, 1, 0);

            return headerContainer;
        }

        /// <summary>
        /// Sets the text of the Header shown on the Report Preview Screen
        /// </summary>
        private void SetHeaderData()
        {
            // If there is no config, headerData gets no rows or labels and the header shows only
            // the logo.
            GenericReportingConfig config = this.Controller.GetConfig(Container.GenericReportingContainerId);

            if (config != null)
            {
                headerData.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                headerData.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                headerData.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                headerData.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

                // Single route is selected (e.g. Next Passing)
                if (config.SelectedRoutes.Count == 1)
                {
                    SelectableMapRoute selectedMapRoute = config.SelectedRoutes[0];

                    // The name must contain "Dist: " followed later by "Dur". For "A Dist: 12.5 NM
                    // Dur: 30" the start is 2+6=8 and the length is 16-(2+7)=7, which gives "12.5
                    // NM" with the unit kept and the space before "Dur" dropped.
                    string distance = selectedMapRoute
                    .Route
                    .Name
                    .Substring(
                    selectedMapRoute.Route.Name.IndexOf("Dist: ") + 6,
                    selectedMapRoute.Route.Name.IndexOf("Dur") - (selectedMapRoute.Route.Name.IndexOf("Dist: ") + 7));

                    // Only the start time is converted to local time, for the date label; both
                    // ends of the duration use the same conversion, so their difference is
                    // unchanged.
                    DateTime startTime = selectedMapRoute.Route.StartTimestamp.UnixTimestampToLocalDateTime();

                    TimeSpan diff = selectedMapRoute.Route.EndTimestamp.UnixTimestampToDateTime() - selectedMapRoute.Route.StartTimestamp.UnixTimestampToDateTime();

                    // Hard-coded units for Distance and Duration
                    headerData.Children.Add(BuildHeaderLabel(distance), 0, 0);
                    // TimeSpan.ToString gives hh:mm:ss, so two timestamps 5400 seconds apart show
                    // as "01:30:00 min".
                    headerData.Children.Add(BuildHeaderLabel(diff.ToString() + " min"), 1, 0);
                    headerData.Children.Add(BuildHeaderLabel(startTime.ToShortDateString()), 0, 1);

                    // Returning here skips the multi-route branch; with zero routes neither branch
                    // runs, and the rows and columns stay empty.
                    return;
                }

                if (config.SelectedRoutes.Count > 1)
                {
                    double totalDistance = 0;
                    TimeSpan totalTime = new TimeSpan(0);

                    foreach (SelectableMapRoute selectedMapRoute in config.SelectedRoutes)
                    {
                        TimeSpan diff = selectedMapRoute.Route.EndTimestamp.UnixTimestampToDateTime() - selectedMapRoute.Route.StartTimestamp.UnixTimestampToDateTime();

                        totalTime += diff;
                        // Each name gives only its number, so routes of 12.5 and 3 NM add up to
                        // 15.5, and the " NM" suffix is added once below.
                        totalDistance += GetNumericDistanceValue(selectedMapRoute.Route.Name);
                    }

                    // Hard-coded units for Distance and Duration
                    headerData.Children.Add(BuildHeaderLabel(totalDistance.ToString() + " NM"), 0, 0);
                    headerData.Children.Add(BuildHeaderLabel(totalTime.ToString() + " min"), 1, 0);

                    // The date comes from the first route in list order, not from the earliest
                    // start.
                    DateTime alignStart = config.SelectedRoutes[0].Route.StartTimestamp.UnixTimestampToLocalDateTime();
                    headerData.Children.Add(BuildHeaderLabel(alignStart.ToShortDateString()), 0, 1);
                }
            }
        }

        private double GetNumericDistanceValue(string name)
        {
            double distance = 0;
            // Cuts between "Dist: " and " NM": "A Dist: 12.5 NM" gives start 8 and length 12-8=4,
            // which is "12.5".
            string distanceString = name.Substring(
                        name.IndexOf("Dist: ") + 6,
                        name.IndexOf(" NM") - (name.IndexOf("Dist: ") + 6));

            // InvariantCulture is read-only, so setting its separator would throw; the clone is a
            // writable copy.
            CultureInfo culture = CultureInfo.InvariantCulture.Clone() as CultureInfo;
            culture.NumberFormat.NumberDecimalSeparator = ".";

            // If parsing fails, distance is 0, so that route adds nothing to the total.
            double.TryParse(distanceString, NumberStyles.Float, culture, out distance);

            return distance;
        }

        /// <summary>
        /// Text colour comes from the container's hex string, with white used when the string is
        /// null or empty.
        /// </summary>
        private Label BuildHeaderLabel(string labelText)
        {
            return new Label
            {
                Text = labelText,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = !String.IsNullOrEmpty(((MapShareContainer)Container).HeaderTextColor) ? Color.FromHex(((MapShareContainer)Container).HeaderTextColor) : Color.White
            };
        }
    }

    /// <summary>
    /// Carries only the snapshot store key given to it and adds no layout or drawing of its own.
    /// </summary>
    public class MapSnapshotView : View
    {
        public string SnapshotStoreKey;

        public MapSnapshotView(string snapshotKey)
        {
            SnapshotStoreKey = snapshotKey;
        }
    }
}
