/*
 * Base for builders that hold one container of type T and turn it into a Xamarin.Forms View
 * through Build.
 */
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views.Builders
{
    public abstract class ViewBuilder<T> : IViewBuilder
    {
        public T Container { get; set; }

        public ViewBuilder(T container)
        {
            this.Container = container;
        }

        public abstract View Build();
    }
}
