/*
 * Selects among three pin styles: Pin, Flat, or None.
 */
namespace NorsaLix.BaseKit.Elements
{
    public enum PinType
    {
        Pin,
        Flat,
        None
    }
}
