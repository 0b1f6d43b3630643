/*
 * Attaches to an SfListView and switches it between no selection and multiple selection, keeping
 * each Trip item's IsSelected flag in step with the list's own selection. The handlers call
 * UpdateSelectionTempate, which picks the mode from the current selection count and the edit
 * image's visibility. Every handler reads the ListView field, so they can only run between
 * OnAttachedTo and OnDetachingFrom.
 */
using Syncfusion.ListView.XForms;
using NorsaLix.BaseKit.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using SelectionMode = Syncfusion.ListView.XForms.SelectionMode;

namespace NorsaLix.BaseKit.Behaviors
{
	[Preserve(AllMembers = true)]
	public class SfListViewSelectionBehavior : Behavior<SfListView>
	{
		#region Fields
		SfListView ListView;
		Grid selectionCancelImageParent;
		Grid selectionEditImageParent;
		Grid headerGrid;

		#endregion

		#region Overrides
		/// <summary>
		/// The list is kept in a field because the handlers read its SelectionMode and
		/// SelectedItems rather than their sender.
		/// </summary>
		protected override void OnAttachedTo(SfListView bindable)
		{
			ListView = bindable;
			ListView.ItemHolding += ListView_ItemHolding;
			ListView.SelectionChanged += ListView_SelectionChanged;
			base.OnAttachedTo(bindable);
		}

		/// <summary>
		/// Unsubscribing comes before the fields are cleared, so no handler can run against a null
		/// ListView; the null check covers a detach without an earlier attach.
		/// </summary>
		protected override void OnDetachingFrom(SfListView bindable)
		{
			if (ListView != null)
			{
				ListView.ItemHolding -= ListView_ItemHolding;
				ListView.SelectionChanged -= ListView_SelectionChanged;
			}
			ListView = null;
			selectionCancelImageParent = null;
			selectionEditImageParent = null;
			headerGrid = null;
			base.OnDetachingFrom(bindable);
		}


		/// <summary>
		/// Flags change only in multiple mode: every added item becomes true and every removed item
		/// false, so in None mode the flags keep their values.
		/// </summary>
		private void ListView_SelectionChanged(object sender, ItemSelectionChangedEventArgs e)
		{
			if (ListView.SelectionMode == SelectionMode.Multiple)
			{
				for (int i = 0; i < e.AddedItems.Count; i++)
				{
					(e.AddedItems[i] as Trip).IsSelected = true;
				}
				for (int i = 0; i < e.RemovedItems.Count; i++)
				{
					(e.RemovedItems[i] as Trip).IsSelected = false;
				}
			}
		}

		private void SelectionEditImageTapped_Tapped()
		{
			UpdateSelectionTempate();
		}

		/// <summary>
		/// The flags are reset before Clear because after it the items can no longer be reached
		/// through SelectedItems.
		/// </summary>
		private void selectionCancelImageTapped_Tapped()
		{
			for (int i = 0; i < ListView.SelectedItems.Count; i++)
			{
				(ListView.SelectedItems[i] as Trip).IsSelected = false;
			}
			ListView.SelectedItems.Clear();
			UpdateSelectionTempate();
		}

		#endregion

		#region Event Handlers
		/// <summary>
		/// A long-press acts only outside multiple mode, so holding an item while already selecting
		/// does not switch the mode back.
		/// </summary>
		private void ListView_ItemHolding(object sender, ItemHoldingEventArgs e)
		{
			if (ListView.SelectionMode != SelectionMode.Multiple)
				UpdateSelectionTempate();
		}

		

		#endregion

		#region Methods
		/// <summary>
		/// A selection or a visible edit image switches the list to multiple mode, clears the
		/// selection and hides the image. Otherwise it goes back to no selection with a grey
		/// highlight. Needs ListView to be set first. Without an edit image, a long-press switches
		/// to multiple mode.
		/// </summary>
		public void UpdateSelectionTempate()
		{
			if (ListView.SelectedItems.Count > 0 || selectionEditImageParent?.IsVisible != false)
			{
				ListView.SelectionMode = SelectionMode.Multiple;
				ListView.SelectionBackgroundColor = Color.Transparent;
                ListView.SelectedItems.Clear();
                if (selectionEditImageParent != null) selectionEditImageParent.IsVisible = false;
			}
			else
			{
                ListView.SelectionMode = SelectionMode.None;
				ListView.SelectionBackgroundColor = Color.FromRgb(228, 228, 228);
				if (selectionEditImageParent != null) selectionEditImageParent.IsVisible = true;
			}
		}
		#endregion
	}
}
