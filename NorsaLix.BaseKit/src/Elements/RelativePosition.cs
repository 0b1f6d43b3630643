/*
 * Placement relative to a reference: center, four sides, or None.
 */
namespace NorsaLix.BaseKit.Elements
{
    public enum RelativePosition
    {
        Center, Right, Top, Left, Bottom, None
    }
}
