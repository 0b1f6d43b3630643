/*
 * Builds and returns a Xamarin.Forms View.
 */
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views.Builders
{
    public interface IViewBuilder
    {
        View Build();
    }
}
