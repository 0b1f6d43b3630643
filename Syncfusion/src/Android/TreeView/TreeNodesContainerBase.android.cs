using Android.Content;
using Android.Widget;
using Syncfusion.Android.TreeView.Control.Helpers;
using Syncfusion.GridCommon.ScrollAxis;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace Syncfusion.Android.TreeView
{
    /// <summary>
    /// Base container that owns the row line sizes, the scroll bar model and the pixel scroll axis
    /// used for virtualization.
    /// </summary>
    [global::Android.Runtime.PreserveAttribute(AllMembers = true)]
    internal class TreeNodesContainerBase : FrameLayout
    {
        #region Private Fields
        private IScrollBar scrollBar;
        private ScrollAxisBase scrollRows;
        #endregion

        #region Constructor.

        /// <summary>
        /// Initializes a new instance of the <see cref="TreeNodesContainerBase"/> class.
        /// </summary>
        /// <param name="context">Context passed by sub classes</param>
        internal TreeNodesContainerBase(Context context)
            : base(context)
        {
            // RowHeights must exist before ScrollRows is first read, because the axis is created
            // over this collection.
            this.OnCreateLineSizeCollection();
        }

        #endregion

        #region Properties

        #region Public Properties

        /// <summary>
        /// Gets the ScrollRows instance.
        /// </summary>
        public ScrollAxisBase ScrollRows
        {
            get
            {
                if (this.scrollRows == null)
                {
                    // The axis is created lazily, always in pixel mode. TotalExtent and
                    // GetCumulativeDistance cast to PixelScrollAxis and rely on this.
                    this.scrollRows = this.CreateScrollAxis(true, this.ScrollBar, this.RowHeights);
                    this.scrollRows.Name = "ScrollRows";
                }

                return this.scrollRows;
            }
            
            internal set
            {
                if (value != this.scrollRows)
                {
                    this.scrollRows = value;
                }
            }
        }
        #endregion

        #region Internal Properties

        /// <summary>
        /// Gets/Sets the ScrollOwner.
        /// </summary>
        internal ExtendedScrollView ScrollOwner
        {
            get
            {
                if (this.Parent is ExtendedScrollView)
                {
                    return this.Parent as ExtendedScrollView;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the TreeNodesContainerLayoutManager manager.
        /// </summary>
        internal LayoutBase TreeViewLayoutManager { get; set; }

        /// <summary>
        /// Gets the RowProperties collection
        /// </summary>
        internal LineSizeCollection RowHeights { get; private set; }

        /// <summary>
        /// Gets the ScrollBar instance.
        /// </summary>
        internal IScrollBar ScrollBar
        {
            get { return this.scrollBar ?? (this.scrollBar = new ScrollInfo()); }
        }

        /// <summary>
        /// Gets the TotalExtent value.
        /// </summary>
        internal double TotalExtent
        {
            get { return (this.ScrollRows as PixelScrollAxis).TotalExtent; }
        }

        /// <summary>
        /// Gets/sets the row count.
        /// </summary>
        internal int RowCount
        {
            get
            {
                return this.GetRowCount();
            }

            set
            {
                this.SetRowCount(value);
            }
        }

        /// <summary>
        /// Gets the ScrollOffset to set on scrolling TreeNodesPresenter
        /// </summary>
        internal double ScrollOffset
        {
            get
            {
                // The offset is measured relative to ScrollBar.Minimum. For example, with Minimum
                // 10 and Value 250 the offset is 240.
                return this.ScrollBar.Value - this.ScrollBar.Minimum;
            }

            set
            {
                // Negative offsets are ignored and the current value is kept.
                if (value < 0)
                {
                    return;
                }

                var verticalOffSetToApply = value + this.ScrollBar.Minimum;

                // A relayout is requested only when the value actually changes, so repeated scroll
                // callbacks with the same offset cost nothing more.
                if (this.ScrollBar.Value != verticalOffSetToApply)
                {
                    this.ScrollBar.Value = verticalOffSetToApply;
                    this.InvalidateForceLayout();
                }
                else
                {
                    this.ScrollBar.Value = verticalOffSetToApply;
                }

                verticalOffSetToApply = 0;
            }
        }
        #endregion

        #endregion

        #region Internal Methods
        #region ResetRowHeights

        /// <summary>
        /// Resets the row heights of all lines.
        /// </summary>
        internal void ResetRowHeights()
        {
            this.RowHeights.ResetLines();
        }
        #endregion

        #region UpdateScrollBar

        /// <summary>
        /// Updates the scrolling ranges and viewport of the scrollbar.
        /// </summary>
        internal void UpdateScrollBar()
        {
            this.ScrollRows.UpdateScrollBar();
        }
        #endregion

        #region InsertRows

        /// <summary>
        /// Inserts the row lines and updates the row colection's internal collection.
        /// </summary>
        /// <param name="insertAtRowIndex">
        /// Specifies the index at which the lines will be inserted.
        /// </param>
        /// <param name="count">
        /// Specifies the number of lines to insert.
        /// </param>
        internal void InsertRows(int insertAtRowIndex, int count)
        {
            this.RowHeights.InsertLines(insertAtRowIndex, count, null);
        }
        #endregion

        #region RemoveRols

        /// <summary>
        /// Removes the specified number of row lines and updates the row collection's internal collection.
        /// </summary>
        /// <param name="removeAtRowIndex">
        /// Specifies the index at which the lines should be removed.
        /// </param>
        /// <param name="count">
        /// Specifies the number of lines to remove.
        /// </param>
        internal void RemoveRows(int removeAtRowIndex, int count)
        {
            this.RowHeights.RemoveLines(removeAtRowIndex, count, null);
        }
        #endregion

        #region SetDefaultLineSize

        /// <summary>
        /// Sets the default row height.
        /// </summary>
        /// <param name="size">
        /// Specifies the size to set.
        /// </param>
        internal void SetDefaultLineSize(double size)
        {
            this.RowHeights.DefaultLineSize = size;
        }
        #endregion
        #region Arrange , Measure & Render

        /// <summary>
        /// Updates the availableSize to ScrollAxis
        /// </summary>
        internal void UpdateAxis(Size availableSize)
        {
            // RenderSize is the viewport height that the axis uses to decide which lines are
            // visible.
            if (availableSize.Height != this.ScrollRows.RenderSize)
            {
                this.ScrollRows.RenderSize = availableSize.Height;
            }
        }

        #region EnsureItems

        /// <summary>
        /// Renders BodyCells of TreeNodesPresenter in visible region.
        /// </summary>
        internal void EnsureItems()
        {
            var visibleLines = this.TreeViewLayoutManager.GetVisibleLines();

            if (visibleLines.Count > 0)
            {
                this.TreeViewLayoutManager.EnsureItems(visibleLines);
            }

            visibleLines = null;
        }
        #endregion

        #region GetCumulativeDistance

        /// <summary>
        /// Gets the cumulative distance for the specified item index.
        /// </summary>
        internal double GetCumulativeDistance(int itemIndex)
        {
            double distance = 0;

            // A negative index gives a distance of 0 and does not reach the distance collection.
            if (itemIndex >= 0)
            {
                distance = (this.ScrollRows as PixelScrollAxis).Distances.GetCumulatedDistanceAt(itemIndex);
            }

            else
            {
                distance = 0;
            }

            return distance;
        }

        /// <summary>
        /// Clears the child items present in the control.
        /// </summary>
        internal void ClearChildren()
        {
            this.RemoveChildrens(true);
        }

        /// <summary>
        /// Adds the child in the specified view index.
        /// </summary>
        internal void AddChild(global::Android.Views.View child, int index = 0)
        {
            this.AddChildInView(child, false, index);
        }

        /// <summary>
        /// Arrange the necessary cell and its children.
        /// </summary>
        /// <param name="size">
        /// Specifies the size to arrange.
        /// </param>
        internal void ArrangeItems(Size size)
        {
            this.TreeViewLayoutManager.ArrangeItems(size);
        }
        #endregion
        #endregion
        #endregion

        #region Protected Methods

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            this.scrollBar =  null;

            this.TreeViewLayoutManager = null;
            this.ClearChildren();

            // Disposing the container also disposes its parent scroll view.
            if (this.ScrollOwner != null)
            {
                this.ScrollOwner.Dispose();
            }
           
            // The ScrollRows getter recreates the axis when it is null, so this check never skips.
            // The axis is then disposed once more through the field below.
            if (this.ScrollRows != null)
            {
                this.ScrollRows.Dispose();
            }

            if (this.scrollRows != null)
            {
                this.scrollRows.Dispose();
                this.scrollRows = null;
            }

           this.RowHeights = null;

            base.Dispose(disposing);
        }
        #endregion

        #region CreateScrollAxis

        /// <summary>
        /// Creates an instance of Particular ScrollAxis based on parameters
        /// </summary>
        protected virtual ScrollAxisBase CreateScrollAxis(bool pixelScroll, IScrollBar scrollBar, ILineSizeHost lineSizes)
        {
            if (pixelScroll)
            {
                return new PixelScrollAxis(scrollBar, lineSizes, lineSizes as IDistancesHost);
            }

            return new LineScrollAxis(scrollBar, lineSizes);
        }
        #endregion

        #endregion

        #region Private Methods
        #region SetRowCount
        /// <summary>
        /// Sets the row count.
        /// </summary>
        /// <param name="value">
        /// The new count.
        /// </param>
        private void SetRowCount(int value)
        {
            // Lines are added at the end, or cut from the end, so only the difference changes. For
            // example, going from 5 to 3 removes 2 lines starting at index 3.
            if (value == this.RowCount)
            {
                return;
            }

            if (value > this.RowCount)
            {
                this.InsertRows(this.RowCount, value - this.RowCount);
            }
            else if (value < this.RowCount)
            {
                this.RemoveRows(value, this.RowCount - value);
            }

            // The axis is marked dirty so its distances and scroll range are rebuilt after the
            // line count changes.
            this.ScrollRows.MarkDirty();
        }
        #endregion

        #region GetRowCount

        /// <summary>
        /// Gets the Row line collection count.
        /// </summary>
        private int GetRowCount()
        {
            return this.RowHeights.LineCount;
        }
        #endregion
        #region OnCreateLineSizeCollection

        /// <summary>
        /// Creates the TreeNodesContainer LineSize collection's for Row
        /// </summary>
        private LineSizeCollection OnCreateLineSizeCollection()
        {
            this.RowHeights = new LineSizeCollection();
            return this.RowHeights;
        }
        #endregion
        #endregion
    }
}
