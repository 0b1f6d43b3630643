/*
 * Text input that fills itself with the device's current position, shown either as latitude and
 * longitude or as a reverse-geocoded address. Building the UI puts a refresh button beside the
 * inherited entry, lays a centered activity indicator over them, and starts one lookup in the
 * background at once. The button runs the same lookup again. Each lookup shows the indicator and
 * disables the button until it ends, and every control change is posted to the main thread because
 * the first lookup runs through Task.Run.
 */
using System;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Services.Impl;
using NorsaLix.BaseKit.Utils.Tools;
using NorsaLix.BaseKit.Views.Builders;
using XLabs.Platform.Services.GeoLocation;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views

{
    public class InputTextLocationView : InputTextView
    {
        /// <summary>
        /// Created in OnCreateUIStructure, so lookups can only run once the UI has been built.
        /// </summary>
        private BackgroundSenderLocationService locationService;

        private ActivityIndicator ActivityIndicator { get; set; }

        private Button button;
        
        /// <summary>
        /// Becomes false only when the data type's LocationDisplayMode is "address", in any letter
        /// case; any other mode shows coordinates.
        /// </summary>
        private bool showAsCoordinates = true;
        
        public InputTextLocationView(InputContainer container) : base(container)
        {
            CheckLocationDisplayMode();
        }

        private void CheckLocationDisplayMode()
        {
            showAsCoordinates = Container.DataType.LocationDisplayMode.ToLower() == "address" ? false : true;
        }

        protected override View OnCreateUIStructure(InputContainer container)
        {
            CreateEntry(container);
            var panel = new StackLayout() {Orientation = StackOrientation.Horizontal};
            this.locationService = new BackgroundSenderLocationService(new BackgroundSenderConfig());
            

            var entrySize = UITools.CalculateAbsoluteSize(container.Size, true);

            
            // The entry gets the absolute width minus 64, so the 64-wide refresh button fits
            // beside it on the same row.
            Entry.WidthRequest =  entrySize.Width - 64;
            Entry.HeightRequest = entrySize.Height;

            button = new Button {WidthRequest = 64, HeightRequest = 64};

            // The builder wraps the button with the embedded refresh image, and the panel holds
            // that wrapper rather than the bare button.
            View backgroundLayout = new BackgroundImageViewBuilder(button,
                "NorsaLix.BaseKit.Resources.refresh_button.png",
                Aspect.AspectFit).Build();
            panel.Children.Add(backgroundLayout);
            panel.Children.Add(Entry);
             ActivityIndicator = new ActivityIndicator
             {
                 IsVisible = false,
                 Color = Color.FromHex(DefaultColors.ActivityIndicator),
             };

             var myLayout = new RelativeLayout();
             myLayout.Children.Add(panel,
                 Constraint.Constant(0),
                 Constraint.Constant(0),
                 Constraint.RelativeToParent((parent) => { return parent.Width; }),
                 Constraint.RelativeToParent((parent) => { return parent.Height; })
             );
             // The indicator is a square whose side is the parent height, placed in the horizontal
             // middle: for a 300 by 64 parent it sits at x 118 with size 64.
             myLayout.Children.Add(ActivityIndicator,
                 Constraint.RelativeToParent((parent) => { return parent.Width/2 - parent.Height/2; }),
                 Constraint.Constant(0),
                 Constraint.RelativeToParent((parent) => { return parent.Height; }),
                 Constraint.RelativeToParent((parent) => { return parent.Height; })
             );
             this.button.Command =  new Command(async ()=>await GetAndDisplayLocation());
             // Starts the first lookup off the UI thread, so the field is filled without a tap.
             Task.Run(()=>GetAndDisplayLocation());
            return myLayout;
        }
        
        private async Task GetAndDisplayLocation()
        {
            try
            {
                // Stays empty when the address comes back blank, so in that case the entry is
                // cleared.
                string entryResultText = "";
  
                this.SetActivityIndicator(true);

                Position position = await this.locationService.GetPosition();

                if (showAsCoordinates)
                {
                    // Produces text such as "Lat: 12.5 Long:3.25".
                    entryResultText = string.Format("Lat: {0} Long:{1}", position.Latitude, position.Longitude);
                }
                else{
                    var address = await NorsaLixClient.GetReverseGeocodeAsync(position.Latitude, position.Longitude, false);
                    // The localized LOCATION_LABEL text is passed to GetAddress, and the result is
                    // trimmed before the empty check.
                    var addressString = address.GetAddress(NorsaLix.BaseKit.Language.Language.Instance.GetText("LOCATION_LABEL")).Trim();
                    if(!string.IsNullOrEmpty(addressString))
                    {
                        entryResultText = @addressString;
                    }
                }
                
                Device.BeginInvokeOnMainThread(() =>
                {
                    Entry.Text = @entryResultText;
                });
            }
            catch (Exception )
            {

            }
            finally {
                // Runs on success and on failure, so the indicator always hides and the button is
                // enabled again.
                this.SetActivityIndicator(false);
                Device.BeginInvokeOnMainThread(() => this.button.IsEnabled = true);
            }
        }
        /// <summary>
        /// Posts to the main thread and changes nothing, not even the button, while the indicator
        /// is still null; the button is disabled while the indicator runs and enabled when it
        /// stops.
        /// </summary>
        private void SetActivityIndicator(bool value){
            Device.BeginInvokeOnMainThread(() =>
                {
                    if(this.ActivityIndicator != null){
                        this.ActivityIndicator.IsVisible = value;
                        this.ActivityIndicator.IsRunning = value;
                        if(value){
                            this.button.IsEnabled = false;    
                        }
                        else{
                            this.button.IsEnabled = true;
                        }
                    }
                    
                }
            );
        }
        /// <summary>
        /// Centers the indicator over the given content in an AbsoluteLayout, using proportional
        /// position 0.5, 0.5 and automatic size.
        /// </summary>
        private View PutActivityIndicatorOnTop(StackLayout content)
        {
             var absoluteLayout = new AbsoluteLayout();
             AbsoluteLayout.SetLayoutFlags(ActivityIndicator, AbsoluteLayoutFlags.PositionProportional);
             AbsoluteLayout.SetLayoutBounds(ActivityIndicator, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
             absoluteLayout.Children.Add(ActivityIndicator);
             absoluteLayout.Children.Add(content);
             return absoluteLayout;
        }
    }
}
