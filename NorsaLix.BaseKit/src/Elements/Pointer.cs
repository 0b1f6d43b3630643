/*
 * Two pointer styles: a needle or a marker.
 */
namespace NorsaLix.BaseKit.Elements
{
    public enum Pointer
    {
        Needle,
        Marker
    }
}
