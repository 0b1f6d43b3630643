/*
 * Dispatches swipes to actions registered per view, held in one static dictionary shared by all
 * callers. Views are added with AddView and taken out with RemoveView. The one-argument OnSwipe
 * fires every registered action. The point-based OnSwipe fires an action only when the view's
 * bounds hold both swipe ends, and skips it when both ends also lie inside that view's excluded
 * view.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Gestures
{
    public class SwipeGestureHandler
    {
        /// <summary>
        /// Keyed by view, so AddView throws for a view that is already registered, as
        /// Dictionary.Add does for a duplicate key.
        /// </summary>
        private static Dictionary<View, SwipeWrapper> OnSwipeActions { get; set; } = new Dictionary<View, SwipeWrapper>();

        public static void OnSwipe(SwipeGestureRecognizerDirection direction)
        {
            if (OnSwipeActions == null)
                return;

            foreach (KeyValuePair<View, SwipeWrapper> onSwipeAction in OnSwipeActions)
            {
                onSwipeAction.Value.Action(direction);
            }
        }

        /// <summary>
        /// Bounds come from each view's X, Y, Width and Height, which are relative to its parent,
        /// so the points must be in that same space. Edges count as inside.
        /// </summary>
        public static void OnSwipe(SwipeGestureRecognizerDirection direction, Point startPoint, Point endPoint)
        {
            if (OnSwipeActions == null)
                return;

            foreach (KeyValuePair<View, SwipeWrapper> onSwipeAction in OnSwipeActions)
            {
                // For example, a view at X 0 with Width 100 accepts a start at 0 and an end at
                // 100, but not an end at 101.
                if (startPoint.X >= onSwipeAction.Key.X
                    && startPoint.X <= (onSwipeAction.Key.X + onSwipeAction.Key.Width)
                    && startPoint.Y >= onSwipeAction.Key.Y
                    && startPoint.Y <= (onSwipeAction.Key.Y + onSwipeAction.Key.Height)
                    && endPoint.X >= onSwipeAction.Key.X
                    && endPoint.X <= (onSwipeAction.Key.X + onSwipeAction.Key.Width)
                    && endPoint.Y >= onSwipeAction.Key.Y
                    && endPoint.Y <= (onSwipeAction.Key.Y + onSwipeAction.Key.Height))
                {
                    if (onSwipeAction.Value.Excluded == null)
                    {
                        onSwipeAction.Value.Action(direction);
                    }
                    else
                    {
                        // The action is skipped only when both points lie in the excluded view.
                        // With one end inside it and one outside, the action still fires.
                        if (startPoint.X >= onSwipeAction.Value.Excluded.X
                        && startPoint.X <= (onSwipeAction.Value.Excluded.X + onSwipeAction.Value.Excluded.Width)
                        && startPoint.Y >= onSwipeAction.Value.Excluded.Y
                        && startPoint.Y <= (onSwipeAction.Value.Excluded.Y + onSwipeAction.Value.Excluded.Height)
                        && endPoint.X >= onSwipeAction.Value.Excluded.X
                        && endPoint.X <= (onSwipeAction.Value.Excluded.X + onSwipeAction.Value.Excluded.Width)
                        && endPoint.Y >= onSwipeAction.Value.Excluded.Y
                        && endPoint.Y <= (onSwipeAction.Value.Excluded.Y + onSwipeAction.Value.Excluded.Height))
                        {
                            //should be excluded
                        }
                        else
                        {
                            onSwipeAction.Value.Action(direction);
                        }
                    }
                }
            }
        }

        public static void AddView(View view, Action<SwipeGestureRecognizerDirection> action, View excluded = null)
        {
            OnSwipeActions.Add(view, new SwipeWrapper { Action = action, Excluded = excluded });
        }

        public static void RemoveView(View view)
        {
            OnSwipeActions.Remove(view);
        }

        private class SwipeWrapper
        {
            public Action<SwipeGestureRecognizerDirection> Action { get; set; }
            public View Excluded { get; set; }
        }

    }
}
