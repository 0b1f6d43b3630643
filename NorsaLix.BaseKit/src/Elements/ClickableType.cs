/*
 * Two kinds of clickable element: a toggle or a plain button.
 */
namespace NorsaLix.BaseKit.Elements
{
    public enum ClickableType
    {
        TOGGLE,
        BUTTON
    }
}
