using System;
using System.Collections;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using Size = System.Drawing.Size;

namespace Syncfusion.Android.TreeView.Control.Helpers
{
    [global::Android.Runtime.PreserveAttribute(AllMembers = true)]
    internal static class TreeViewHelper
    {
        #region InvalidateForceLayout

        /// <summary>
        /// Request to layout the view.
        /// </summary>
        /// <param name="view">The view to layout.</param>
        internal static void InvalidateForceLayout(this View view)
        {
            view.RequestLayout();
        }
        #endregion

        #region AddChildInView

        /// <summary>
        /// Add a child in the specified view.
        /// </summary>
        /// <param name="element">The view with child.</param>
        /// <param name="child">The child which is to be added to view.</param>
        internal static void AddChildInView(this ViewGroup element, View child, bool needtorefreshchild = false, int index = 0)
        {
            if (child == null)
            {
                return;
            }

            // A child that is already present is never added a second time.
            if (element.IndexOfChild(child) == -1)
            {
                // In refresh mode the child at the index is replaced rather than appended. If the
                // index is past the end, the view is only inserted.
                if (needtorefreshchild && element.ChildCount > 0)
                {
                    if (index < element.ChildCount)
                    {
                        element.RemoveViewAt(index);
                    }

                    element.Measure(0, 0);
                    element.AddView(child, index);
                }
                else
                {
                    element.AddView(child);
                }
            }
        }
        #endregion
        #region RemoveChildrens

        /// <summary>
        /// Remove the existing child if present in a view.
        /// </summary>
        /// <param name="element">The view.</param>
        internal static void RemoveChildrens(this ViewGroup element, bool needToRefresh = false)
        {
            if (element.ChildCount > 0)
            {
                element.RemoveAllViews();
            }
        }
        #endregion

        #region CheckItemVisibility

        /// <summary>
        /// Checks visiblity of the control.
        /// </summary>
        /// <param name="element">The view.</param>
        internal static bool CheckItemVisibility(this View element)
        {
            // Returns true when the view is hidden, meaning not Visible. This is the opposite of
            // what the name might suggest.
            if (element.Visibility != ViewStates.Visible)
            {
                return true;
            }

            return false;
        }
        #endregion
        #region SetItemVisibility

        /// <summary>
        /// Sets visiblity to the control.
        /// </summary>
        /// <param name="element">The view.</param>
        /// <param name="isVisible">Visibile state of the view.</param>
        internal static void SetItemVisibility(this View element, bool isVisible)
        {
            // Hidden items use Gone, not Invisible, so they take up no layout space.
            element.Visibility = isVisible ? ViewStates.Visible : ViewStates.Gone;
        }
        #endregion
        #region LayoutItem

        /// <summary>
        /// Layouts the control(measure and arrange).
        /// </summary>
        /// <param name="element">The view.</param>
        /// <param name="x">The left side of the view.</param>
        /// <param name="y">The top side of the view.</param>
        /// <param name="width">Exact width of the view.</param>
        /// <param name="height">Exact height of the view.</param>
        internal static void LayoutItem(this View element, double x, double y, double width, double height)
        {
            // Layout takes edges, not a size, so width plus x is passed as the right edge and height plus
            // y as the bottom edge. For example, y=40 and height=30 gives a bottom of 70.
            element.Layout((int)x, (int)y, (int)(width + x), (int)(height + y));
        }
        #endregion
        #region ContainsChildren

        /// <summary>
        /// Verifies whether the view contains any children
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        internal static bool ContainsChildren(this ViewGroup element)
        {
            return element.ChildCount > 0;
        }
        #endregion
        #region ToList

        /// <summary>
        /// Converts the specified string into list of specified type.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Verified. Suppression is  OK here.")]
        internal static IEnumerable<T> ToList<T>(this IEnumerable items)
        {
            foreach (var item in items)
            {
                yield return (T)item;
            }
        }
        #endregion

        #region UpdateScrollPosition

        /// <summary>
        /// Clamps the target so the viewport never runs past the content. For example, with an
        /// extent of 1000 and a view of 400, a request for 800 becomes 600; a result below 0
        /// becomes 0.
        /// </summary>
        internal static void UpdateScrollPosition(this SfTreeView treeView, double position, bool disableAnimation)
        {
            double res = position;
      
            if (res + treeView.ExtendedScrollView.Height > treeView.TreeNodeContainer.TotalExtent)
            {
                res = (int)treeView.TreeNodeContainer.TotalExtent - treeView.ExtendedScrollView.Height;
            }

            position = res < 0 ? 0 : res;
            if (disableAnimation)
            {
                // The scroll without animation is posted, so it runs after any pending layout. It
                // is skipped if the scroll view or its scroller has gone away by then.
                treeView.Post(new Java.Lang.Runnable(() =>
                {
                    if (treeView.ExtendedScrollView != null && treeView.ExtendedScrollView.Scroller != null)
                    {
                        treeView.ExtendedScrollView.ScrollTo(0, (int)position);
                    }
                }));
            }
            else
            {
                treeView.ExtendedScrollView.SmoothScrollTo(0, (int)position);
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Verified. Suppression is  OK here.")]
        internal static double GetNativeScrollOffset(this ExtendedScrollView nativeScrollView)
        {
            return nativeScrollView.ScrollY;
        }
        #endregion

        #region ValidateExpanderView

        /// <summary>
        /// Flags the expander for a reload when its view type does not match ShowExpanderAnimation:
        /// a ProgressBar is needed when the expander is animated, and another view when it is not.
        /// </summary>
        internal static void ValidateExpanderView(this SfTreeView treeView, TreeViewItemInfoBase itemInfoBase)
        {
            //// If the NodeView is not loaded, No need to perform any ExpanderView related actions here.
            if (itemInfoBase.TreeNodeView == null)
            {
                return;
            }

            //// Boolean variable to track whether the expander view should be animated or not.
            bool isExpanderAnimated = itemInfoBase.Node.ShowExpanderAnimation;

            //// We have taken the reference of expander view as progress bar. If the ExpanderView is not a type of progress bar, we wil be accessing it as other view. 
            var progressBarView = itemInfoBase.TreeNodeView.ExpanderView as ProgressBar;

            //// Marks the expander view for reloading, when its current type does not match the ShowExpanderAnimation property of the node.
            if (isExpanderAnimated && !(progressBarView != null) || ((!isExpanderAnimated && progressBarView != null) && !itemInfoBase.NeedToReloadExpanderView))
            {
                itemInfoBase.NeedToReloadExpanderView = true;
            }
        }
        #endregion

    }
}
