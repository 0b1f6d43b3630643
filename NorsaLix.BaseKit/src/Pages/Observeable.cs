/*
 * Lets a T be attached and records whether a scrollable element exists.
 */
namespace NorsaLix.BaseKit.Pages
{
    public interface Observeable<T>
    {
        bool HasScrollableElement { get; set; }
        void Attach(T t);
    }
}
