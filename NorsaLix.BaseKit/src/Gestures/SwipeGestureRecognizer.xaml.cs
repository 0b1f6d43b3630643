/*
 * Enumerates the four directions a swipe gesture can take.
 */
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Gestures
{
    public enum SwipeGestureRecognizerDirection
    {
        Down,
        Up,
        Right,
        Left,
    }
}
