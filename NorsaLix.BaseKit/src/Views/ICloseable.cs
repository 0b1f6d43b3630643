/*
 * Contract for objects that can be closed with one call.
 */
namespace NorsaLix.BaseKit.Views
{
    public interface ICloseable
    {
        void Close();
    }
}
