/*
 * Base for filter views: the constructor resolves an ILocaService from the XLabs Resolver and
 * keeps the parent reporting view. Layout building and data loading are virtual hooks that do
 * nothing here.
 */
using System.Threading.Tasks;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Views;
using Xamarin.Forms;
using XLabs.Ioc;

namespace NorsaLix.BaseKit.ViewModels
{
    public class FilterViewModel
    {
        public virtual View Layout { get; set; }
        private ILocaService Loca { get; set; }

        public GenericReportingView GenericReportingView { get; private set; }

        public FilterViewModel(GenericReportingView parent)
        {
            Loca = Resolver.Resolve<ILocaService>();
            GenericReportingView = parent;
        }

        public virtual void CreateLayout()
        {
        }

        /// <summary>
        /// The base version returns null instead of a Task; only overrides return real work.
        /// </summary>
        public virtual Task LoadData()
        {
            return null;
        }
    }
}
