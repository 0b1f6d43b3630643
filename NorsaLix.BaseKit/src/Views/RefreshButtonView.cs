/*
 * Hosts a RefreshButton as a data view; on an ApplicationSubPage a click reloads that page's
 * content, and data or client-data reloads do nothing.
 */
using System;
using System.Threading.Tasks;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Pages;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.Views.Builders;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views
{
    public class RefreshButtonView : AbstractDataView<RefreshButtonViewContainer, RefreshButtonViewResponse, ClientDataGenericResponse>
    {

        private Func<string, Task> _naviFunc;

        private AbstractContainerViewBuilderParams _params;

        private RefreshButton _btnRefresh;

        private ApplicationSubPage _currentPage;


        public RefreshButtonView(AbstractContainerViewBuilderParams param, RefreshButtonViewContainer container) : base(container)
        {
            _params = param;
            if (_params.CallingPage is ApplicationSubPage)
            {
                _currentPage = _params.CallingPage as ApplicationSubPage;
                // _btnRefresh must already be assigned by OnCreateUIStructure when this runs. The
                // no-op action from creation is replaced only when the calling page is an
                // ApplicationSubPage, so on any other page a click does nothing.
                _btnRefresh.OnClick = async () =>
                {
                    await _currentPage.ReloadPageContent();
                };
            }
        }

        protected override View OnCreateUIStructure(RefreshButtonViewContainer container)
        {

            return _btnRefresh = new RefreshButton(container, () => { });

        }

        protected override async Task OnDataReloaded(RefreshButtonViewResponse data)
        {
            await Task.Delay(0);
        }

        protected override async Task OnClientDataReloaded(ClientDataGenericResponse data)
        {

        }
    }
}
