/*
 * Holds a width and height in two stored pairs, a relative x/y pair and an absolute
 * x-absolute/y-absolute pair, serialized under those JSON names. isUsingAbsoluteValues chooses
 * which pair the Width and Height properties read and write. Set the flag before assigning Width
 * or Height: switching it afterwards leaves the values in the other pair, and the properties then
 * return the newly selected pair instead.
 */
using Newtonsoft.Json;
using System;

namespace NorsaLix.BaseKit.Elements
{
    public class Size
    {
        [JsonProperty("x")]
        public double width { get; set; }

        [JsonProperty("y")]
        public double height { get; set; }

        [JsonProperty("y-absolute")]
        public double heightAbsolute { get; set; }

        [JsonProperty("x-absolute")]
        public double widthAbsolute { get; set; }

        /// <summary>
        /// Selects the pair, so with it true and widthAbsolute 120 but width 0.5, Width returns
        /// 120.
        /// </summary>
        [JsonProperty("is-using-absolute-values")]
        public Boolean isUsingAbsoluteValues { get; set; }

        public Size() { }

        /// <summary>
        /// Clamps negatives to 0, so (-5, 10) gives 0 by 10; the flag is still false here, so the
        /// values land in width and height.
        /// </summary>
        public Size(double width, double height)
        {
            if (width < 0)
                width = 0;
            if (height < 0)
                height = 0;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Copies the pair that size uses, with its absolute flag; negative values are clamped to
        /// 0 as above.
        /// </summary>
        public Size(Size size)
        {
            // Set before the values so they are written into the same pair they were read from.
            isUsingAbsoluteValues = size.isUsingAbsoluteValues;
            Width = Math.Max(0, size.Width);
            Height = Math.Max(0, size.Height);
        }


        public double Height
        {
            get
            {
                if (isUsingAbsoluteValues)
                {
                    return heightAbsolute;
                }

                return height;
            }

            set
            {

                if (isUsingAbsoluteValues)
                {
                    heightAbsolute = value;
                }
                else
                {
                    height = value;
                }
            }
        }


        public double Width
        {
            get
            {
                if (isUsingAbsoluteValues)
                {
                    return widthAbsolute;
                }

                return width;
            }

            set
            {

                if (isUsingAbsoluteValues)
                {
                    widthAbsolute = value;
                }
                else
                {
                    width = value;
                }
            }
        }

    }

}
