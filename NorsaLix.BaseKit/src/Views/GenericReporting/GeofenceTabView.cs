/*
 * Builds a geofence selection tab with three parts: a 60-unit header holding a left button, a
 * search entry and a mode toggle, then a 1-unit separator, then a scrolling list of geofence rows.
 * The geofences are fetched once on the main thread through the parent view's report options
 * service, stored, and then drawn. Each redraw clears the list and rebuilds rows only for
 * geofences that match both the search text and the ALL/SELECTED mode. Rows report switch changes
 * back through OnGeofenceEnabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using NorsaLix.BaseKit.DTOs.MapOptions;

namespace NorsaLix.BaseKit.Views.GenericReporting
{
	public class GeofenceTabView : GenericReportingConfigTabView
	{
		public Button LeftHeadButton { get; private set; }
		public EnhancedEntry SearchTxt { get; private set; }
		public Button RightHeadButton { get; private set; }
		public ScrollView ScrollContent { get; private set; }

		const Int32 HEAD_HEIGHT = 60;

		private RelativeLayout ContentStack { get; set; }
		private List<Geofence> Geofences { get; set; } = new List<Geofence>();

		public enum Selection
		{
			ALL,
			SELECTED,
		}

		private Selection SelectionState { get; set; }

		public GeofenceTabView(GenericReportingConfigView parentView): base(parentView)
		{
			RelativeLayout content = new RelativeLayout();
			RelativeLayout header = new RelativeLayout();
			LeftHeadButton = new Button() 
				{
					Text = "New",
					Command = new Command(() => OnLeftHeadButtonClicked())
				};
			SearchTxt = new EnhancedEntry()
				{
					Placeholder = "Search",
					VerticalTextAlignment = TextAlignment.Center,
					VerticalOptions = LayoutOptions.Center,
				};
			SearchTxt.Completed += delegate (object sender, EventArgs evArgs) { OnSearchTxtChanged(); };
			RightHeadButton = new Button() 
				{
					Command = new Command(() => OnRightHeadButtonClicked())
				};
			// The header splits its width 30/40/30 percent, and each child's x is tied to the
			// previous sibling's right edge, so the three stay adjacent when the parent resizes.
			header.Children.Add(LeftHeadButton, 
				Constraint.Constant(0),
				Constraint.Constant(0),
				Constraint.RelativeToParent((parent) => parent.Width * 0.3));
			header.Children.Add(SearchTxt, 
				Constraint.RelativeToView(LeftHeadButton, (Parent, sibling) => sibling.X + sibling.Width),
				Constraint.Constant(0),
				Constraint.RelativeToParent((parent) => parent.Width * 0.4));
			header.Children.Add(RightHeadButton, 
				Constraint.RelativeToView(SearchTxt, (Parent, sibling) => sibling.X + sibling.Width),
				Constraint.Constant(0),
				Constraint.RelativeToParent((parent) => parent.Width * 0.3));

			ScrollContent = new ScrollView();

			content.Children.Add(header, 
				Constraint.Constant(0), 
				Constraint.Constant(0), 
				null, Constraint.Constant(HEAD_HEIGHT));
			// A 1-unit separator sits at y=60, so the scroll view starts at 61 and takes the
			// parent height minus 61.
			content.Children.Add(
				new StackLayout() 
				{ 
					Padding = new Thickness(1, 1), 
					BackgroundColor = Color.FromHex(DefaultColors.Separator)
				}, 
				Constraint.Constant(0), 
				Constraint.Constant(HEAD_HEIGHT),
				Constraint.RelativeToParent( (parent) => parent.Width),
				Constraint.Constant(1));
			content.Children.Add(ScrollContent, 
				Constraint.Constant(0), 
				Constraint.Constant(HEAD_HEIGHT + 1),
				Constraint.RelativeToParent((parent)=>parent.Width),
				Constraint.RelativeToParent((parent) => parent.Height-HEAD_HEIGHT-1));

			Content = content;
			// ContentStack must exist before UpdateState below, because that call redraws the list
			// into it.
			ContentStack = new RelativeLayout() { Padding = new Thickness(0) };
			ScrollContent.Content = ContentStack;
			UpdateState(Selection.ALL);
			// Until the fetch completes, Geofences is still the empty initial list, so the first
			// redraw shows no rows.
			Device.BeginInvokeOnMainThread(async () =>
			{
				var geofences = await parentView.GenericReportOptionsService.GetGeofences();
				Geofences = geofences;
				UpdateGeofenceListView();
			});
		}

		private void UpdateGeofenceListView()
		{
			ContentStack.Children.Clear();
			Int32 offset = 0;
			foreach(var geofence in Geofences)
			{
				// Contains is case-sensitive, and this filter reruns only when the entry raises
				// Completed, not on every keystroke.
				if(string.IsNullOrWhiteSpace(SearchTxt.Text) || geofence.Text.Contains(SearchTxt.Text))
				{
					if(SelectionState == Selection.ALL || geofence.IsSelected)
					{
						// offset counts only the rows actually shown, so rows stack 40 units apart
						// with no gaps; the third shown row sits at y=80.
						ContentStack.Children.Add(new GeofenceListEntry(geofence, this), 
							Constraint.Constant(0), 
							Constraint.Constant(offset * 40),
							Constraint.RelativeToParent((parent) => parent.Width),
							Constraint.Constant(40));
						offset++;
					}				
				}
			}
		}

		/// <summary>
		/// Only the flag changes and nothing is redrawn, so in SELECTED mode a row switched off
		/// stays visible until the next refresh.
		/// </summary>
		public void OnGeofenceEnabled(Geofence geofence, Boolean enabled)
		{
			geofence.IsSelected = enabled;
		}

		private void OnLeftHeadButtonClicked()
		{
		}

		private void OnSearchTxtChanged()
		{
			UpdateGeofenceListView();
		}

		private void OnRightHeadButtonClicked()
		{
			switch(SelectionState)
			{
				case Selection.ALL: 
					UpdateState(Selection.SELECTED);
					break;
				case Selection.SELECTED:
					UpdateState(Selection.ALL);
					break;
			}
		}

		private void UpdateState(Selection newState)
		{
			switch (newState)
			{
				case Selection.ALL:
					// The button label names the mode a click would switch to, not the current
					// mode.
					RightHeadButton.Text = "Selected";
					break;
				case Selection.SELECTED:
					RightHeadButton.Text = "All";
					break;
			}
			SelectionState = newState;
			UpdateGeofenceListView();
		}
	}
}
