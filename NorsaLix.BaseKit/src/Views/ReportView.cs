/*
 * Base for table report views that load rows for a list of device ids from Container.DataUrl. The
 * constructor takes the device ids from one of three sources: a generic reporting config through
 * the controller, the device selected for the application, or the container's own listed ids.
 * DoLoadData turns the columns, order-by field and devices into a query string. The controller can
 * push a new config through OnConfigChanged, which replaces the devices and reloads. Close unbinds
 * the view from the controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.Views.GenericReporting;
using XLabs.Ioc;

namespace NorsaLix.BaseKit.Views
{
    public abstract class ReportView<T> : AbstractDataView<TableContainer, CandyStoreResponse<T>, ClientDataGenericResponse>, IGenericReportingClient, ICloseable
    {
        public const string PARAM_FROM = "from";
        public const string PARAM_TO = "to";

        protected ApplicationData ApplicationData { get; private set; }
        protected LandaRialication LandaRialication { get; private set; }
        protected GenericReportingConfigController Controller { get; private set; }

        protected List<long> DeviceIds { get; set; }
        public bool IsScrollable { get; set; }

        public string ClientId { get => Container.Id; }

        public ReportView(TableContainer container, LandaRialication landaRia) : base(container)
        {
            ApplicationData = Resolver.Resolve<ApplicationData>();

            Controller = Resolver.Resolve<GenericReportingConfigController>();
            LandaRialication = landaRia;
            DeviceIds = new List<long>();

            // Binding registers this view with the controller for the given reporting container
            // id.
            if (Container.GenericReportingContainerId != null)
            {
                Controller.BindClient(Container.GenericReportingContainerId, this);
            }

            if (Container.GenericReportingContainerId != null)
            {
                GenericReportingConfig config = Controller.GetConfig(Container.GenericReportingContainerId);
                if (config != null && config.Devices != null)
                {
                    DeviceIds.AddRange(config.Devices.Select((DeviceDto arg) => arg.Id));
                }
            }
            else if (Container.Devices == null || Container.Devices.Length == 0)
            {
                // With no reporting container and no listed devices, the view falls back to the
                // device currently selected for this application.
                DeviceIds.Add(ApplicationData.GetSelectedDevice(LandaRialication.Id).Id);
            }
            else
            {
                foreach (string id in Container.Devices)
                {
                    // The placeholder id is replaced by the device id stored under the same key.
                    // Any id, stored or listed, that does not parse as a long is skipped.
                    if (id.Equals(DefaultSettings.DefaultPlaceholderDeviceDbId))
                    {
                        long deviceId = 0;
                        if (long.TryParse(Resolver.Resolve<IKeyValueStoreService>().Load(DefaultSettings.DefaultPlaceholderDeviceDbId), out deviceId))
                        {
                            DeviceIds.Add(deviceId);
                        }
                    }
                    else
                    {
                        long deviceId = 0;
                        if (long.TryParse(id, out deviceId))
                        {
                            DeviceIds.Add(deviceId);
                        }
                    }
                }
            }


            // Sets the table URL pattern on the query parameters used by DoLoadData.
            DataQueryParameters.UrlPattern = DefaultSettings.UrlPatternTable;
        }

        protected override async Task<CandyStoreResponse<T>> DoLoadData()
        {
            // For example, columns a and b, OrderBy c, and devices 5 and 7 give
            // DataUrl?features=a&features=b&features=c&devices=5&devices=7.
            StringBuilder builder = new StringBuilder(Container.DataUrl);
            builder.Append("?");
            bool first = true;
            bool orderByFeaturePresent = false;
            foreach (TableColumn col in Container.Columns)
            {
                if (col.Id == Container.OrderBy)
                {
                    orderByFeaturePresent = true;
                }
                if (first)
                {
                    builder.Append("features=");
                    first = false;
                }
                else
                {
                    builder.Append("&features=");
                }

                builder.Append(col.Id);
            }
            // The order-by field is added as a feature when no column has that id, so it is
            // requested too.
            if (!string.IsNullOrEmpty(Container.OrderBy) && !orderByFeaturePresent)
            {
                builder.Append("&features=");
                builder.Append(Container.OrderBy);
            }
            foreach (long deviceId in DeviceIds)
            {
                builder.Append("&devices=");
                builder.Append(deviceId);
            }

            return await NorsaLixClient.GetDataAsync<CandyStoreResponse<T>>(builder.ToString(), DataQueryParameters);
        }

        public async override Task ReloadDataAsync(bool force = false)
        {
            if(force)
            {
                Controller.IsClientBound(Container.GenericReportingContainerId, this);
            }
            await base.ReloadDataAsync(force);
        }
        /// <summary>
        /// The device list is replaced rather than merged. A null config or null device list leaves
        /// it empty, and the reload still runs.
        /// </summary>
        public async Task OnConfigChanged(GenericReportingConfig config)
        {
            DeviceIds = new List<long>();
            if (config != null && config.Devices != null)
            {
                DeviceIds.AddRange(config.Devices.Select((DeviceDto arg) => arg.Id));
            }
            await ReloadDataAsync();
        }

        /// <summary>
        /// Removes this view's binding from the controller for its reporting container id.
        /// </summary>
        public void Close()
        {
            Controller.UnbindClient(Container.GenericReportingContainerId, this);
        }
    }
}
