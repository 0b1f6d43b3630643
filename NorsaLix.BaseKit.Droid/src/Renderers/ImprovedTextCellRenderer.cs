/*
 * Hides list rows whose TextCell has no text by collapsing the native row to nothing: it is set to
 * Gone, stripped of children, and given zero height and padding.
 */
using Xamarin.Forms.Platform.Android;

using NorsaLix.BaseKit.Views;
using Xamarin.Forms;
using Android.Widget;
using Android.Content;
using Android.Views;


namespace NorsaLix.BaseKit.Droid.Renderers
{
    public class ImprovedTextCellRenderer : TextCellRenderer
    {
        protected override Android.Views.View GetCellCore(Cell item, Android.Views.View convertView, ViewGroup parent, Context context)
        {
            // A recycled view that was collapsed has lost its children, so it is not reused, and
            // passing null makes the base build a fresh row.
            var nativeCell = base.GetCellCore(item, convertView != null && convertView.Visibility == ViewStates.Gone ? null : convertView, parent, context) as ViewGroup;
            var textCell = item as TextCell;
            if (string.IsNullOrEmpty(textCell.Text))
            {
                nativeCell.Visibility = ViewStates.Gone;

                while (nativeCell.ChildCount > 0)
                {
                    nativeCell.RemoveViewAt(0);
                }
                nativeCell.SetMinimumHeight(0);
                nativeCell.SetPadding(0, 0, 0, 0);
            }
            return nativeCell;
        }
    }
}
