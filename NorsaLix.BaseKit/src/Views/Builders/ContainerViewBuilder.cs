/*
 * Base for builders that turn a container of type T into a view, carrying a parameter bag with the
 * container plus shared context: navigation callback, calling page, application, device selection
 * and registries of data-, live-data- and lifecycle-aware views.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.DTOs;
using System;
using NorsaLix.BaseKit.Pages;
using NorsaLix.BaseKit.Reporting;
using XLabs.Ioc;
using NorsaLix.BaseKit.Services;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views.Builders
{
	public abstract class ContainerViewBuilder<T> : ViewBuilder<T>
	{
        protected ContainerViewBuilderParams<T> Params { get; set; }

        private static ILocaService loca;
        /// <summary>
        /// Resolved through the XLabs resolver on first access and cached; being static in a
        /// generic class, each closed type such as ContainerViewBuilder&lt;FormContainer&gt; keeps
        /// its own cache.
        /// </summary>
        public static ILocaService Loca
        {
            get
            {
                if (loca == null)
                {
                    loca = Resolver.Resolve<ILocaService>();
                }
                return loca;
            }
        }

        /// <summary>
        /// builderParams must be non-null, since its Container is passed on to the base
        /// constructor.
        /// </summary>
        public ContainerViewBuilder(ContainerViewBuilderParams<T> builderParams) : base(builderParams.Container)
		{
            Params = builderParams;
        }
    }

    public class ContainerViewBuilderParams<T>
    {
        public T Container { get; set; }

        public Func<string, Task> NavigationFunc { get; set; }

        public Observeable<IAppStateAware> CallingPage { get; set; }

        public LandaRialication LandaRialication { get; set; }

        public DeviceSelection DeviceSelection { get; set; }

        /// <summary>
        /// These start as empty dictionaries, so builders can add to them without null checks.
        /// </summary>
        public Dictionary<string, IDataAware> DataAwareViews { get; set; } = new Dictionary<string, IDataAware>();

        public Dictionary<string, ILiveDataAware> LiveDataAwareViews { get; set; } = new Dictionary<string, ILiveDataAware>();

        public Dictionary<string, IViewLifecycle> LifecycleViews { get; set; } = new Dictionary<string, IViewLifecycle>();
    }
}
