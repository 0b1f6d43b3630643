/*
 * Options for a pin button click: Navigation, OSMap, or None.
 */
namespace NorsaLix.BaseKit.Elements
{
    public enum PinButtonClickBehaviour
    {
        Navigation,
        OSMap,
        None
    }
}
