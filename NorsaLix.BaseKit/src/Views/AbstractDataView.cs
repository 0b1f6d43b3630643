using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.DTOs.Reporting;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Logging;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.Impl.Responses;
using XLabs.Caching;
using XLabs.Ioc;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;

namespace NorsaLix.BaseKit.Views
{
    public abstract class AbstractDataView<GenericContainerType, DataResponseType, ClientResponseType> : BaseView, IDataAware 
        where GenericContainerType : ContainerDataAware
        where DataResponseType : AbstractResponse, new()
        where ClientResponseType : ClientDataGenericResponse, new()
    {
        protected SemaphoreSlim IsReloadingSemaphore { get;  private set; } = new SemaphoreSlim(1, 1);
        protected abstract View OnCreateUIStructure(GenericContainerType container);
        protected abstract Task OnDataReloaded(DataResponseType data);
        protected abstract Task OnClientDataReloaded(ClientResponseType data);

        private CancellationTokenSource CancellationTokenSource { get; set; }
        private View TheView { get; set; }

        protected ITMatixClient NorsaLixClient { get; private set; }
        protected ILocaService LocaService { get; private set; }
        
        protected IAsyncSimpleCache Cache { get; private set; }

        protected DataQueryParameters DataQueryParameters { get; set; }

        private ApplicationData _appData = null;

        protected LandaRialication CurrentApp
        {
            get
            {
                if (this._appData == null)
                {
                    this._appData = new ApplicationData();

                    this._appData.Load();
                }
                
                return this._appData?.CurrentApp;
            }
        }

        public GenericContainerType Container { get; private set; }

        public AbstractDataView(GenericContainerType container)
        {
            this.Container = container;
            this.CreateDefaultDataQueryParameters();
            NorsaLixClient = Resolver.Resolve<ITMatixClient>();
            LocaService = Resolver.Resolve<ILocaService>();
            Cache = Resolver.Resolve<IAsyncSimpleCache>();
            InitLanguage();
            TheView = OnCreateUIStructure(Container);
            Content = TheView;
            CancellationTokenSource = new CancellationTokenSource();
        }

        protected virtual void InitLanguage()
        {
            if (this.Container.Language != null && this.Container.Language.Count > 0)
            {
                BaseKit.Language.Language.Instance.AddTranslations(this.Container.Language);
            }
        }
       
       public void CancelReload()
        {
            if (this.CancellationTokenSource != null)
            {
                this.CancellationTokenSource.Cancel();
            }
        }

        public void ResumeReload()
        {
            if (this.CancellationTokenSource != null)
            {
                this.CancellationTokenSource = new CancellationTokenSource();
                Device.BeginInvokeOnMainThread(async () => await PerformAutoReload(this.CancellationTokenSource.Token));
                
            }
        }

        private void CreateDefaultDataQueryParameters()
        {
            this.DataQueryParameters = new DataQueryParameters();

            if (this.Container.ContextMenu != null && this.Container.ContextMenu.Filters != null)
            {
                foreach (var filter in this.Container.ContextMenu.Filters)
                {
                    DataQueryParameters.SetFilter(filter.Id, filter.IsSelected);
                }
            }
        }

        private async Task PerformAutoReload(CancellationToken cancellationToken)
        {
            try
            {
                if (this.Container.BackendDataType == BackendDataType.FEATURE)
                {
                    await this.FetchCachedDataAsync();
                }
                else if (this.Container.BackendDataType == BackendDataType.CLIENT_DATA)
                {
                    await this.FetchCachedClientDataAsync();
                }


                if (this.Container.IsReloadingEnabled)
                {
                    while (this.Container.IsReloadingEnabled)
                    {
                        await Task.Delay(TimeSpan.FromSeconds(this.Container.ReloadIntervalSeconds), cancellationToken);
                        if (cancellationToken.IsCancellationRequested) return;
                        if (this.IsReloadingSemaphore.CurrentCount == 1)
                        {
                            await ReloadDataAsync();
                        }
                    }
                }
                else if (!cancellationToken.IsCancellationRequested && this.IsReloadingSemaphore.CurrentCount == 1)
                {
                    await ReloadDataAsync();
                }
            }
            catch (TaskCanceledException) { }
        }

        private async Task FetchCachedDataAsync()
        {
            var data = await Cache.GetAsync<DataResponseType>(this.Container.Id);

            if (data != null)
            {
                await OnDataReloaded(data);
            }
        }

        private async Task FetchCachedClientDataAsync()
        {
            var data = await Cache.GetAsync<ClientResponseType>(this.Container.Id);

            if (data != null)
            {
               await OnClientDataReloaded(data);
            }
        }

        protected async Task PostData<DataRequestType>(DataRequestType requestData)
            where DataRequestType : Services.AbstractRequest
        {
            if (string.IsNullOrEmpty(Container.DataUrl))
            {
                return;
            }
            var data = await NorsaLixClient.PostDataAsync<DataRequestType, DataResponseType>(Container.DataUrl, requestData);

            if (data.IsError())
            {
                OnDataErrorAsync(data.GetErrorMessage());
            }
            else
            {
                await Cache.SetAsync(this.Container.Id, data);
                await OnDataReloaded(data);
            }
        }

        protected async Task PostClientData<DataRequestType>(DataRequestType requestData)
            where DataRequestType : Services.Impl.Requests.AbstractClientRequest
        {
            var data = await NorsaLixClient.PostDataAsync<DataRequestType, ClientResponseType>(Container.DataUrl, requestData);

            if (data.IsError())
            {
                OnDataErrorAsync(data.GetErrorMessage());
            }
            else
            {
                await Cache.SetAsync(this.Container.Id, data);
                await OnClientDataReloaded(data);
            }
        }

        protected virtual void OnDataErrorAsync(string message)
        {
            throw new Exception(message);
        }

        public virtual async Task ReloadDataAsync(bool force = false)
        {
            if (await IsReloadingSemaphore.WaitAsync(DataAwareSettings.reloadTimeout) == false)
            {
                return;
            }
            try
            {
                if (this.Container.BackendDataType == BackendDataType.FEATURE || this.Container.BackendDataType == BackendDataType.CLIENT_FEATURE)
                {
                    await this.LoadData(force);
                }
                if (this.Container.BackendDataType == BackendDataType.CLIENT_DATA || this.Container.BackendDataType == BackendDataType.CLIENT_FEATURE)
                {
                    await this.LoadDataClient(force);
                }
                
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, LoggingInformations.Instance.GetAppStateInformations(CurrentApp?.Id, this.Container.Id));
            }
            finally
            {
                LeaveIsReloading();
            }
        }

        protected void LeaveIsReloading()
        {
            try
            {
                if (IsReloadingSemaphore.CurrentCount == 0)
                {
                    IsReloadingSemaphore.Release();
                }
            }
            catch (Exception)
            {
            }
        }

        protected virtual async Task LoadData(bool force)
        {
            if (string.IsNullOrWhiteSpace(Container.DataUrl))
            {
                return;
            }

            var data = await DoLoadData();
            if (data.IsError())
            {
                OnDataErrorAsync(data.GetErrorMessage());
            }
            else
            {
                try
                {
                    await Cache.SetAsync(this.Container.Id, data);
                }
                catch (Exception)
                {
                
                }
                await OnDataReloaded(data);
            }
        }

        public string GetContainerId()
        {
            return Container.Id;
        }

        protected virtual async Task LoadDataClient(bool force)
        {
            if (string.IsNullOrWhiteSpace(Container.DataUrl))
            {
                return;
            }
            var data = await DoLoadDataClient();
            if (data.IsError())
            {
                OnDataErrorAsync(data.GetErrorMessage());
            }
            else
            {
                try
                {
                    await Cache.SetAsync(this.Container.Id, data);
                }
                catch (Exception)
                {
                   
                }
                await OnClientDataReloaded(data);
            }
        }

        protected virtual async Task<DataResponseType> DoLoadData()
        {
            return await NorsaLixClient.GetDataAsync<DataResponseType>(Container.DataUrl, DataQueryParameters);
        }

        protected virtual async Task<ClientResponseType> DoLoadDataClient()
        {
            
            var url = SetClientDataUrlParams();
            return await NorsaLixClient.GetDataAsync<ClientResponseType>(url);
        }

        private  string SetClientDataUrlParams()
        {
            var dataUrl = this.Container.DataUrl;
            var cfg = this.Container.ClientDataConfig;
            if (cfg != null && !string.IsNullOrEmpty(cfg.FieldName))
            {
                dataUrl = dataUrl + $"?field_name={cfg.FieldName}";
                dataUrl = dataUrl + $"&{cfg.FilterValue.ColumnName}";
                if (cfg.FilterValue.IsPlaceholder)
                {
                    dataUrl = dataUrl + $"={Resolver.Resolve<IKeyValueStoreService>().Load(cfg.FilterValue.ColumnValue)}";
                }
                else
                {
                    dataUrl = dataUrl + $"={cfg.FilterValue.ColumnValue}";
                }   
            }
            return dataUrl;
        }

        public void SetFilter(string filterId, bool enabled)
        {
            this.DataQueryParameters.SetFilter(filterId, enabled);
        }

        public StreamDataConfig GetStreamConfig()
        {
            return Container.StreamDataConfig;
        }

        public virtual Task ProcessStreamData(Dictionary<string, List<FeatureValue>> devicesWithFeatures)
        {
            return null;
        }

        protected bool IsInsideForm => !string.IsNullOrWhiteSpace(Container.FormKey);

        public virtual bool IsAutoReloading => true;

        public string CallbackGroup => Container.CallbackGroup;
    }
}
