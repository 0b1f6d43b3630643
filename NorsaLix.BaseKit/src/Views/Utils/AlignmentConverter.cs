/*
 * Maps a RelativePosition to one Xamarin.Forms alignment per axis, so that an element can be
 * pinned to the left, right, top or bottom edge of its container, or centred.
 */
using NorsaLix.BaseKit.Elements;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views.Utils
{
    public class AlignmentConverter
    {
        /// <summary>
        /// Only Left and Right change the horizontal alignment, to Start and End. Top, Bottom and
        /// any other value give Center.
        /// </summary>
        public static LayoutAlignment GetAlignmentHorizontal(RelativePosition relPosition)
        {
            switch (relPosition)
            {
                case RelativePosition.Bottom:
                    return LayoutAlignment.Center;
                case RelativePosition.Left:
                    return LayoutAlignment.Start;
                case RelativePosition.Right:
                    return LayoutAlignment.End;
                case RelativePosition.Top:
                    return LayoutAlignment.Center;
                default:
                    return LayoutAlignment.Center;
            }
        }

        /// <summary>
        /// Top gives Start and Bottom gives End. Left, Right and any other value give Center, so
        /// Left resolves to Start horizontally and Center vertically.
        /// </summary>
        public static LayoutAlignment GetAlignmentVertical(RelativePosition relPosition)
        {
            switch (relPosition)
            {
                case RelativePosition.Bottom:
                    return LayoutAlignment.End;
                case RelativePosition.Left:
                    return LayoutAlignment.Center;
                case RelativePosition.Right:
                    return LayoutAlignment.Center;
                case RelativePosition.Top:
                    return LayoutAlignment.Start;
                default:
                    return LayoutAlignment.Center;
            }
        }
    }
}
