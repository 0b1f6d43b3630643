/*
 * Four integer padding sides, serialized under top, bottom, right and left.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    public class TableColumnPadding
    {
        /// <summary>
        /// The argument order is top, bottom, right, left, not clockwise.
        /// </summary>
        public TableColumnPadding(int top,int bottom,int right, int left)
        {
            this.Top = top;
            this.Bottom = bottom;
            this.Right = right;
            this.Left = left;
        }

        /// <summary>
        /// Horizontal fills Right and Left, and vertical fills Top and Bottom. For example, (4, 2)
        /// gives Top 2, Bottom 2, Right 4 and Left 4.
        /// </summary>
        public TableColumnPadding(int horizontal, int vertical)
        {
            this.Top = vertical;
            this.Bottom = vertical;
            this.Right = horizontal;
            this.Left = horizontal;
        }

        [JsonProperty("top")]
        public int Top { get; set; }
        [JsonProperty("bottom")]
        public int Bottom { get; set; }
        [JsonProperty("right")]
        public int Right { get; set; }
        [JsonProperty("left")]
        public int Left { get; set; }
    }
}
