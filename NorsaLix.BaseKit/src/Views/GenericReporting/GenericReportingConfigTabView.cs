/*
 * Base for configuration tabs. It keeps the owning GenericReportingConfigView and resolves the
 * localisation service through the XLabs resolver when built.
 */
using NorsaLix.BaseKit.Services;
using XLabs.Ioc;

namespace NorsaLix.BaseKit.Views.GenericReporting
{
    public abstract class GenericReportingConfigTabView: BaseView
    {
        ILocaService Loca { get; set; }
        public GenericReportingConfigView GenericReportingConfigView { get; private set; }

        protected GenericReportingConfigTabView(GenericReportingConfigView parent)
        {
            Loca = Resolver.Resolve<ILocaService>();
            this.GenericReportingConfigView = parent;
        }
    }
}
