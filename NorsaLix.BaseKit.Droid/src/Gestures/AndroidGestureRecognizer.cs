/*
 * Turns raw Android touch events into swipe notifications. A Down event records the start point
 * and pointer count and restarts a shared stopwatch; the next Up event then measures the elapsed
 * time and the displacement. A swipe goes to SwipeGestureHandler.OnSwipe only if it ended within
 * 500 ms with one pointer, and only if its dominant-axis displacement divided by Density is above
 * 100. Before reporting, the start and end points are converted from screen pixels to Forms page
 * units. All state is static, so every caller shares one start point and one timer, and Density
 * must be set before an Up event is handled.
 */
using System.Diagnostics;

using Android.App;

using NorsaLix.BaseKit.Gestures;
using NorsaLix.BaseKit.Enums;

using NorsaLix.BaseKit;
using NorsaLix.BaseKit.Repositories;

using Xamarin.Forms;

namespace NorsaLix.BaseKit.Droid.Gestures
{
    public class AndroidGestureRecognizer
    {
        static Point FirstTouchPoint;
        static int MinimumSwipeDistance = 100;

        static int MaxSwipeDuration = 500;

        public static double Density { private get; set; }

        static int PointerCount { get; set; }

        private static Stopwatch StopWatch { get; set; } = new Stopwatch();

        public static void HandleTouchEvent(Android.Views.MotionEvent ev)
        {
            if (ev.Action == Android.Views.MotionEventActions.Down)
            {
                PointerCount = ev.PointerCount;
                FirstTouchPoint = new Point(ev.RawX, ev.RawY);
                StopWatch.Reset();
                StopWatch.Start();
            }
            else if (ev.Action == Android.Views.MotionEventActions.Up)
            {
                StopWatch.Stop();
                // The pointer count tested here is the one on the Up event, not the count stored
                // at Down.
                if (StopWatch.ElapsedMilliseconds > MaxSwipeDuration || ev.PointerCount != 1)
                    return;

                var currentPoint = new Point(ev.RawX, ev.RawY);
                // Despite the names these are pixel displacements, not rates; a move from
                // (100,500) to (400,520) gives 300 and 20, so it is horizontal and Right.
                var velocityX = currentPoint.X - FirstTouchPoint.X;
                var velocityY = currentPoint.Y - FirstTouchPoint.Y;

                var direction = GetSwipeDirection(velocityX, velocityY);
                if ((direction == SwipeGestureRecognizerDirection.Up || direction == SwipeGestureRecognizerDirection.Down) && IsVelocityInSwipeRange(System.Math.Abs(velocityY)) ||
                   (direction == SwipeGestureRecognizerDirection.Left || direction == SwipeGestureRecognizerDirection.Right) && IsVelocityInSwipeRange(System.Math.Abs(velocityX)))
                {
                    SwipeGestureHandler.OnSwipe(direction, new Point(GetFdpWidth(FirstTouchPoint.X), GetFdpHeight(FirstTouchPoint.Y)), new Point(GetFdpWidth(currentPoint.X), GetFdpHeight(currentPoint.Y)));
                }
            }

        }

        private static int GetFdpWidth(double pixel)
        {
            double screenPixel = Android.App.Application.Context.Resources.DisplayMetrics.WidthPixels;
            var screenDP = Xamarin.Forms.Application.Current.MainPage.Width;
            // Pixels per page unit: 1080 px across a 360-wide page gives 3, so raw pixel 540 maps
            // to 180.
            var ratio = screenPixel / screenDP;
            return (int)(pixel / ratio);
        }


        private static int GetFdpHeight(double pixel)
        {
            double screenPixel = Android.App.Application.Context.Resources.DisplayMetrics.HeightPixels;
            var screenDP = Xamarin.Forms.Application.Current.MainPage.Height;
            var ratio = screenPixel / screenDP;
            return (int)(pixel / ratio);
        }


        private static bool IsVelocityInSwipeRange(double velocity)
        {

            // Converts pixels to density-independent units; with Density 3, a 300 px move gives
            // exactly 100, which is not above 100, so it is rejected.
            if (velocity / Density > MinimumSwipeDistance)
                return true;
            return false;
        }

        static SwipeGestureRecognizerDirection GetSwipeDirection(double velocityX, double velocityY)
        {
            // Equal magnitudes count as vertical, so a zero move yields Up.
            bool IsHorizontalGesture = System.Math.Abs(velocityX) > System.Math.Abs(velocityY);
            if (IsHorizontalGesture)
            {
                return velocityX > 0 ? SwipeGestureRecognizerDirection.Right : SwipeGestureRecognizerDirection.Left;
            }
            else
            {

                return velocityY > 0 ? SwipeGestureRecognizerDirection.Down : SwipeGestureRecognizerDirection.Up;
            }

        }
    }
}
