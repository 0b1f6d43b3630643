/*
 * Shows one route as a horizontal row with its trimmed name and a styled Switch that reflects
 * whether the route is selected. Toggling the switch recolors it, writes the new state into the
 * route and then awaits the parent TimeTabView's handler. ValidateRoute is a static check that
 * callers can use before building a row.
 */
namespace NorsaLix.BaseKit.Views.GenericReporting
{
	using System;
	using Xamarin.Forms;

	public class TimeEventListEntry : StackLayout
	{
		public Switch CheckBox { get; private set; }

		public SelectableMapRoute SelectableRoute { get; private set; }

		TimeTabView ParentTab { get; set; }

		/// <summary>
		/// Returns false for a null route, a null inner route, or an empty name or device id, and
		/// true otherwise.
		/// </summary>
		public static bool ValidateRoute(SelectableMapRoute route)
		{
			if (route == null)
				return false;
			if (route.Route == null)
				return false;
			if (route.Route.Name == null) 
				return false;
			if (string.IsNullOrEmpty(route.Route.Name)) 
				return false;
			if (string.IsNullOrEmpty(route.Route.DeviceId))
				return false;
			return true;
		}

		public TimeEventListEntry(SelectableMapRoute route, TimeTabView parentTab) 
		{
			this.ParentTab = parentTab;
			this.Padding = new Thickness(5, 0, 5, 0);
			this.Orientation = StackOrientation.Horizontal;
			SelectableRoute = route;

			Label nameLabel = new Label() 
			{
				Text = string.IsNullOrEmpty(route.Route.Name)? "" : SelectableRoute.Route.Name.Trim(),
				FontSize = DefaultFonts.Size,
				TextColor = Color.FromHex(DefaultColors.TripDetails),
				VerticalTextAlignment = TextAlignment.Center,
				
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center
			};
			this.Children.Add(nameLabel);

			Switch checkBox = new Switch();
			// Device.OnPlatform takes iOS, Android and Windows Phone values in that order, so the
			// switch is shrunk to 0.6 only on iOS.
			checkBox.Scale = Device.OnPlatform<double>(.6, 1.0, 1.0);
			checkBox.HorizontalOptions = LayoutOptions.Center;
			checkBox.VerticalOptions = LayoutOptions.Center;
			// This is set before the Toggled handler is attached, so building the row does not
			// call back into the parent tab.
			checkBox.IsToggled = route.IsSelected;
			checkBox.ThumbColor = Color.FromHex(DefaultColors.ToggleButtonOff);
			checkBox.OnColor = Color.FromHex(DefaultColors.ToggleButtonBackgroundOff);

			CheckBox = checkBox;
			CheckBox.Effects.Add(Effect.Resolve("Norsalix.SwitchEffect"));

			CheckBox.Toggled += async delegate (Object sender, ToggledEventArgs evArgs) 
			{
				if (CheckBox.IsToggled)
				{
					CheckBox.ThumbColor = Color.FromHex(DefaultColors.ToggleButton);
					CheckBox.OnColor = Color.FromHex(DefaultColors.ToggleButtonBackground);
				}
				else
				{
					CheckBox.ThumbColor = Color.FromHex(DefaultColors.ToggleButtonOff);
					CheckBox.OnColor = Color.FromHex(DefaultColors.ToggleButtonBackgroundOff);
				}
				// The flag is written before awaiting the parent, so the parent's handler sees the
				// new state.
				SelectableRoute.IsSelected = evArgs.Value;
				await ParentTab.HandleRouteSelectionChanged();
			};

			// Apply the coloring used above for the initial toggle state
			if (CheckBox.IsToggled)
			{
				CheckBox.ThumbColor = Color.FromHex(DefaultColors.ToggleButton);
				CheckBox.OnColor = Color.FromHex(DefaultColors.ToggleButtonBackground);
			}

			this.Children.Add(CheckBox);
		}
	}
}
