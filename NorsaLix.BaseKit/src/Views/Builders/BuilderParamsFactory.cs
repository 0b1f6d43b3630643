/*
 * Converts the generic params used by AbstractContainerViewBuilder into params typed for one
 * container class, passing the same page, maps, device selection, navigation and application
 * values on.
 */
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Reporting;

namespace NorsaLix.BaseKit.Views.Builders
{
    public class BuilderParamsFactory
    {
        public static ContainerViewBuilderParams<T> Create<T>(AbstractContainerViewBuilderParams abstractParams) where T : ViewContainer
        {
            // The cast gives a null Container when the container is not a T, and ParentContainer
            // is not carried over.
            return new ContainerViewBuilderParams<T>
            {
                CallingPage = abstractParams.CallingPage,
                Container = abstractParams.Container as T,
                DataAwareViews = abstractParams.DataAwareViews,
                LiveDataAwareViews = abstractParams.LiveDataAwareViews,
                LifecycleViews = abstractParams.LifecycleViews,
                DeviceSelection = abstractParams.DeviceSelection,
                NavigationFunc = abstractParams.NavigationFunc,
                LandaRialication = abstractParams.LandaRialication
            };
        }
    }
}
