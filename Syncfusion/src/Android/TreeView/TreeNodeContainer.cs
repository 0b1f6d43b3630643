/*
 * Sits as the first child of the ExtendedScrollView and lays out the tree's rows. Each measure
 * pass refreshes the row count and scroll axis, resets the offset or item heights when the
 * viewport or width changed, realizes the visible items and reports the rows' total extent as its
 * height so the scroll view can scroll over all of them. Layout hands the final size to the layout
 * manager.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Syncfusion.GridCommon.ScrollAxis;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;
using Syncfusion.Android.TreeView.Control.Helpers;

namespace Syncfusion.Android.TreeView
{
    [global::Android.Runtime.PreserveAttribute(AllMembers = true)]
    internal class TreeNodeContainer : TreeNodesContainerBase
    {
        #region Private Fields

        /// <summary>
        /// Raised while the re-layout branch of OnMeasureTreeNodeContainer runs and lowered before
        /// that branch returns.
        /// </summary>
        private bool needtoRefresh;
        /// <summary>
        /// Holds the raw width measure spec of the last pass, so a change of mode as well as of
        /// size counts as a width change.
        /// </summary>
        private double previousSize;
        private double previousScrollviewSize;
        #endregion

        #region Constructor

        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "Reviewed. Suppression is OK here.")]
        public TreeNodeContainer(Context context)
            : base(context)
        {
            SetBackgroundColor(Color.Transparent);
        }
        #endregion

        #region Internal Methods
        #region ExtendedScrollView_Scrolled

        internal void ExtendedScrollView_Scrolled(int l, int t, int oldl, int oldt)
        {
            // The horizontal and old offsets are unused; the ScrollOffset setter ignores negative
            // values and relays out only when the offset actually changes.
            this.ScrollOffset = t;
        }
        #endregion
        #endregion

        #region Override Methods
        #region OnMeasure

        protected override void OnMeasure(int width, int height)
        {
            this.OnMeasureTreeNodeContainer(width, height);
        }
        #endregion

        #region OnLayout

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            this.ArrangeItems(new Size(right - left, bottom - top));
        }
        #endregion

        #endregion

        #region Private Methods
        #region OnMeasureTreeNodeContainer

        private void OnMeasureTreeNodeContainer(double width, double height)
        {
            this.TreeViewLayoutManager.UpdateRowCount();

            var viewPortRect = new Size(((View)this.ScrollOwner).Width, (int)this.TotalExtent);

            var size = new Size(MeasureSpec.GetSize((int)width), MeasureSpec.GetSize((int)height));
            var scrollViewHeight = ((View)this.ScrollOwner).Height;

            this.UpdateAxis(size);

            // Resets to the top when the scroll view has shrunk below its recorded height and that
            // height exceeds the content; for example a recorded 800, a current 600 and a total
            // extent of 500 reset the offset to 0.
            if (!this.needtoRefresh && this.previousScrollviewSize > 0 && this.previousScrollviewSize > scrollViewHeight && this.previousScrollviewSize > this.TotalExtent)
            {
                this.ScrollOffset = 0;
            }

            if (this.previousSize != width)
            {
                /////// Updation of selectedItem when Layout is changed. ///////
                /////// Reset the height, if we have any change in width of Layout ///////
                this.TreeViewLayoutManager.RefreshTreeViewItems(-1);

                this.TreeViewLayoutManager.UpdateSelectedItems();
            }

            this.EnsureItems();

            this.previousSize = width;

            // Width and height here are the measure specs handed on by OnMeasure; in this branch
            // the measured height is at least the tree view's height, so an extent of 300 in an
            // 800 tall tree view gives 800.
            if (height > 0 && width > 0 && !this.needtoRefresh && height != this.TotalExtent)
            {
                this.needtoRefresh = true;
                this.ScrollOwner.InvalidateForceLayout();
                if (this.Height != this.TotalExtent)
                {
                    this.ScrollOwner.InvalidateForceLayout();
                }

                this.SetMeasuredDimension((int)width, (int)(this.TotalExtent < TreeViewLayoutManager.TreeView.Height ? TreeViewLayoutManager.TreeView.Height : (int)(this.ScrollRows as PixelScrollAxis).TotalExtent));
                this.needtoRefresh = false;
                size = new Size();
                return;
            }
            else
            {
                this.previousScrollviewSize = ((View)this.ScrollOwner).Height;
            }

            this.SetMeasuredDimension((int)width, (int)(this.ScrollRows as PixelScrollAxis).TotalExtent);
            size = new Size();
        }
        #endregion
        #endregion
    }
}
