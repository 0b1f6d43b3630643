/*
 * Fixed default Size values for each element kind, plus font sizes for text, all set once when the
 * type initializes. Most sizes use numbers between 0.01 and 1.0; ActivityIndicator, at 70 by 70,
 * is the only entry above 1.0. DefaultFonts keeps a normal size, a larger size for errors, and a
 * minimum.
 */
using NorsaLix.BaseKit.Elements;

namespace NorsaLix.BaseKit
{
    public static class DefaultSizes
    {
        /// <summary>
        /// Container is the only entry at 0.5 by 0.5; Text also uses 0.5 as its second number.
        /// </summary>
        public static readonly Size Container = new Size(0.5, 0.5);
        public static readonly Size Form = new Size(1.0, 1.0);
        public static readonly Size Image = new Size(1.0, 0.1);
        public static readonly Size Button = new Size(1.0, 0.1);
        public static readonly Size Toggle = new Size(1.0, 0.1);
        public static readonly Size Select = new Size(1.0, 0.1);
        public static readonly Size Table = new Size(1.0, 1.0);
        public static readonly Size Map = new Size(1.0,1.0);
        public static readonly Size Grid = new Size(1.0, 1.0);
        public static readonly Size Histogram = new Size(1.0, 1.0);
        public static readonly Size Text = new Size(1.0, 0.5);
        public static readonly Size Invalid = new Size(1.0, 0.1);
        public static readonly Size Input = new Size(1.0, 0.1);
        /// <summary>
        /// Box has the smallest second number, 0.01.
        /// </summary>
        public static readonly Size Box = new Size(1.0, 0.01);

        public static readonly Size ARContainer = new Size(1.0, 1.0);
        public static readonly Size ActivityIndicator = new Size(70, 70);

        public static readonly Size TabButton = new Size(1.0, 0.15);

        public static readonly Size LinearGauge = new Size(1.0, 1.0);

        public static readonly Size MapOptions = new Size(1.0, 1.0);
        public static readonly Size MapOptionsRoutes = new Size(1.0, 1.0);
        public static readonly Size MapOptionsEvents = new Size(1.0, 1.0);

        public static readonly Size CircularGauge = new Size(1.0, 1.0);

        public static readonly Size UserContainer = new Size(1.0, 1.0);
        public static readonly Size DeviceContainer = new Size(1.0, 1.0);
        public static readonly Size ReplaceDevicesContainer = new Size(1.0, 1.0);
        public static readonly Size AppGrep = new Size(1.0, 1.0);
        public static readonly Size SelectorContainer = new Size(1.0, 1.0);


        /// <summary>
        /// A plain double, not a Size.
        /// </summary>
        public static readonly double ContextMenuBorderSize = 2.0;


    }
    public static class DefaultFonts
    {
        public static readonly int Size = 12;
        public static readonly int SizeError = 16;
        public static readonly int MinimumSize = 2;
    }
}
