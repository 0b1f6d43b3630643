/*
 * Image formats a builder distinguishes: normal, GIF or SVG.
 */
namespace NorsaLix.BaseKit.Views.Builders
{
    public enum ImageType
    {
        Normal,
        Gif,
        Svg
    }
}
