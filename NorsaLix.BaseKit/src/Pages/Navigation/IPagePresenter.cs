/*
 * GetPage needs a BaseContentPage with a parameterless constructor; AddPage links two types.
 */
using XLabs.Ioc;

namespace NorsaLix.BaseKit.Pages.Navigation
{
    public interface IPagePresenter
    {
        T GetPage<T>() where T : BaseContentPage, new();
        void AddPage<TIn, TOut>();
    }
}
