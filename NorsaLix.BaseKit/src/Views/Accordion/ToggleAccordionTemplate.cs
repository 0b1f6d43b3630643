/*
 * Builds the row view for each accordion element: a horizontal, 50-unit-high strip with the
 * element's name on the left and a switch on the right. The switch's handler recolors it for its
 * on or off state and, only when it turns on, reports the element's key to the owning
 * AccordionView through OnElementTapped. The row, the element and the switch are returned together
 * as an AccordionElementView.
 */
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views.Accordion
{
    /// <summary>
    /// A template for making expansion tiles.
    /// </summary>
    public class ToggleAccordionTemplate : IAccordionTemplate
    {
        /// <summary>
        /// Owning accordion, told which element's switch was turned on.
        /// </summary>
        private AccordionView Parent { get; set; }

        /// <summary>
        /// Creates a new expander template
        /// </summary>
        /// <param name="parent">UI container</param>
        public ToggleAccordionTemplate(AccordionView parent)
        {
            Parent = parent;
        }

        /// <summary>
        /// Creates enclosing visual representation based on element
        /// </summary>
        /// <param name="element">Element for which the enclosing tile should be created</param>
        /// <returns>Returns enclosing element</returns>
        public AccordionElementView CreateView(AccordionElement element)
        {
            var layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,

                Padding = new Thickness(10, 0, 10, 0),
                HeightRequest = 50
            };
            var label = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Text = element.Name,
                TextColor = Color.FromHex(DefaultColors.DeviceSelectionText)
            };
            layout.Children.Add(label);
            

            // The switch is drawn at 60 percent size on iOS and at full size on every other
            // platform.
            var androidScale = 1.0;
            var iOSScale = 0.6;

            // Starts with the off colors; OnColor only shows once the switch is on, so the handler
            // swaps both colors on each change.
            var toggle = new Switch
            {
                HorizontalOptions = LayoutOptions.End,
                Scale = Device.RuntimePlatform == Device.iOS ? iOSScale : androidScale,                
                VerticalOptions = LayoutOptions.CenterAndExpand,
                ThumbColor = Color.FromHex(DefaultColors.ToggleButtonOff),
                OnColor = Color.FromHex(DefaultColors.ToggleButtonBackgroundOff)
            };

            // Turning the switch off only restores the off colors; only turning it on calls
            // Parent.OnElementTapped with this element's key.
            toggle.Toggled += (sender, e) =>
            {  
                if (toggle.IsToggled)
                {
                    toggle.ThumbColor = Color.FromHex(DefaultColors.ToggleButton);
                    toggle.OnColor = Color.FromHex(DefaultColors.ToggleButtonBackground);
                }
                else
                {
                    toggle.ThumbColor = Color.FromHex(DefaultColors.ToggleButtonOff);
                    toggle.OnColor = Color.FromHex(DefaultColors.ToggleButtonBackgroundOff);

                }

                if (e.Value)
                Parent.OnElementTapped(element.Key);                
            };

            // Set after the handler is attached; since the value is false, any Toggled event it
            // raises only reapplies the off colors and never notifies Parent.
            toggle.IsToggled = false
 ;



            layout.Children.Add(toggle);
            return new AccordionElementView(element, layout,toggle);
        }
    }
}
