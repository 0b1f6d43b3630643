/*
 * Keeps a single registry that maps container type names to delegates building a Xamarin.Forms
 * View, and registers each name with ContainerFactory along with the container type and a compiled
 * parameterless constructor for it. The first read of Office, or the first call to
 * InitializeTheOffice, runs the private constructor, which fills the registry with the built-in
 * components before anything else can reach it. Later RegisterComponent calls add names or
 * overwrite existing ones, so a repeated name keeps only its last delegate. The localisation
 * service is resolved from the XLabs container on first use and then cached.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Elements.CostCenters;
using NorsaLix.BaseKit.Elements.Reporting.Renderers;
using NorsaLix.BaseKit.Elements.Reporting.Selectors;
using NorsaLix.BaseKit.Language;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Views.CostCenters;
using NorsaLix.BaseKit.Views.OnBoarding;
using NorsaLix.BaseKit.Views.Reporting.Renderers;
using NorsaLix.BaseKit.Views.Reporting.Selectors;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views.Builders
{
    /// <summary>
    /// Registry of view builders keyed by container name, reachable only through the static Office
    /// accessor because its constructor is private.
    /// </summary>
    public class ComponentRegistrationOffice
    {
        /// <summary>
        /// Keyed by container name with the default string comparer, so lookups are case-sensitive
        /// and "Text" would not find "text". Each delegate gets the shared builder params and the
        /// container instance and returns the view for it.
        /// </summary>
        private readonly Dictionary<string, Func<AbstractContainerViewBuilderParams, ViewContainer, View>> _containerViewBuilderMapping;
        /// <summary>
        /// Created at most once by InitializeTheOffice and never replaced afterwards.
        /// </summary>
        private static ComponentRegistrationOffice _instance;

        /// <summary>
        /// Cache for Loca, left null until that property is first read.
        /// </summary>
        private static ILocaService _loca;

        public static ILocaService Loca
        {
            get
            {
                // The resolver is queried only while the cache is null, so a null result from
                // Resolve is retried on the next read rather than stored for good.
                if (_loca == null)
                {
                    _loca = XLabs.Ioc.Resolver.Resolve<ILocaService>();
                }

                return _loca;
            }
        }

        /// <summary>
        /// Returns the live dictionary, not a copy. Entries added directly through it skip the
        /// ContainerFactory registration that RegisterComponent performs.
        /// </summary>
        public Dictionary<string, Func<AbstractContainerViewBuilderParams, ViewContainer, View>> ViewExecutions => _containerViewBuilderMapping;

        /// <summary>
        /// Idempotent. Only the first call constructs the office and with it registers every
        /// default component; later calls return without doing anything.
        /// </summary>
        public static void InitializeTheOffice()
        {
            if (_instance == null)
            {
                _instance = new ComponentRegistrationOffice();
            }
        }

        /// <summary>
        /// Creates the office if needed before returning it, so callers never get null from here.
        /// </summary>
        public static ComponentRegistrationOffice Office
        {
            get
            {
                InitializeTheOffice();
                return _instance;
            }
        }

        /// <summary>
        /// Binds containerName to viewCreation, then hands ContainerFactory both the container type
        /// and a compiled factory for it. The new() constraint is what makes Expression.New on
        /// CustomContainer valid. Registering "text" again, for example, replaces the default
        /// TextContainer delegate.
        /// </summary>
        public void RegisterComponent<CustomContainer>(string containerName, Func<AbstractContainerViewBuilderParams, ViewContainer, View> viewCreation) where CustomContainer : ViewContainer, new()
        {
            // Remove followed by Add makes a repeated name overwrite the earlier entry instead of
            // throwing, as a plain Add on an existing key would.
            if (_containerViewBuilderMapping.ContainsKey(containerName))
            {
                _containerViewBuilderMapping.Remove(containerName);
                _containerViewBuilderMapping.Add(containerName, viewCreation);
            }
            else
            {
                _containerViewBuilderMapping.Add(containerName, viewCreation);
            }

            // Builds an expression tree for "new CustomContainer()" and compiles it into a
            // delegate that returns a fresh instance each time it runs. A new delegate is compiled
            // on every registration, including re-registrations.
            Func<ViewContainer> instanceCreation = Expression.Lambda<Func<ViewContainer>>(Expression.New(typeof(CustomContainer))).Compile();
            // The name is mapped to the type as well as to the creation delegate, so
            // ContainerFactory receives both for the same key.
            ContainerFactory.Instance.AddMapping(containerName, typeof(CustomContainer));
            ContainerFactory.Instance.Add(containerName, instanceCreation);
        }

        private ComponentRegistrationOffice()
        {
            // The dictionary must exist before RegisterDefaultComponents runs, because each
            // RegisterComponent call writes into it.
            _containerViewBuilderMapping = new Dictionary<string, Func<AbstractContainerViewBuilderParams, ViewContainer, View>>();
            // Runs inside the constructor, so the defaults are in place before _instance is
            // assigned and before any caller can register overrides.
            RegisterDefaultComponents();
        }

        /// <summary>
        /// Registers the built-in names. Each delegate casts its container with "as", so a
        /// container of another type reaches the view as null. Some delegates return a builder's
        /// Build() result and others construct the view directly.
        /// </summary>
        private void RegisterDefaultComponents()
        {
            // This delegate ignores its container argument and gets everything from the params
            // produced by BuilderParamsFactory for BaseContainer.
            RegisterComponent<BaseContainer>("container", (builderParams, container) => new BaseContainerViewBuilder(BuilderParamsFactory.Create<BaseContainer>(builderParams)).Build());

            RegisterComponent<FormContainer>("form", (builderParams, container) => new FormContainerViewBuilder(BuilderParamsFactory.Create<FormContainer>(builderParams)).Build());

            RegisterComponent<ImageContainer>("image", (builderParams, container) => new ImageContainerViewBuilder(container as ImageContainer, builderParams).Build());

            RegisterComponent<ButtonContainer>("button", (builderParams, container) => new ButtonContainerViewBuilder(container as ButtonContainer, builderParams.NavigationFunc).Build());

            // Shares ButtonContainer with "button", so both names create the same container type
            // but produce different views.
            RegisterComponent<ButtonContainer>("nativemapbutton", (builderParams, container) => new NativeMapNavigationButtonView(container as ButtonContainer, builderParams.LandaRialication));

            // The name is matched exactly as written here, so a definition must use this spelling
            // to reach ValidateButtonContainer.
            RegisterComponent<ValidateButtonContainer>("validedatevutton", (BuilderParams, container) => new ValidateButtonContainerViewBuilder(container as ValidateButtonContainer, BuilderParams.NavigationFunc).Build());

            RegisterComponent<TextContainer>("text", (builderParams, container) => new TextContainerViewBuilder(container as TextContainer).Build());

            RegisterComponent<ToggleContainer>("toggle", (builderParams, container) => new ToggleView(container as ToggleContainer));

            RegisterComponent<MapContainer>("map", (builderParams, container) => new MapView(container as MapContainer, builderParams.NavigationFunc, builderParams.LandaRialication, builderParams.DeviceSelection));

            RegisterComponent<MapShareContainer>("map-share", (builderParams, container) => new MapShareView(container as MapShareContainer, builderParams.NavigationFunc, builderParams.LandaRialication, builderParams.DeviceSelection));

            RegisterComponent<MapReportingContainer>("map-reporting", (builderParams, container) => new MapReportingView(container as MapReportingContainer, builderParams.NavigationFunc, builderParams.LandaRialication));

            RegisterComponent<GridContainer>("grid", (builderParams, container) => new GridView(container as GridContainer, builderParams.NavigationFunc, builderParams.LandaRialication, builderParams.DeviceSelection));

            RegisterComponent<WorkflowButtonContainer>("workflowbutton", (builderParams, container) => new WorkflowButtonView(container as WorkflowButtonContainer, builderParams.NavigationFunc));

            RegisterComponent<WorkflowToggleContainer>("workflowtoggle", (builderParams, container) => new HybridWorkflowToggleView(container as WorkflowToggleContainer));

            RegisterComponent<SelectContainer>("select", (builderParams, container) => new SelectView(container as SelectContainer));

            RegisterComponent<TableContainer>("table", (builderParams, container) => new TableView(container as TableContainer, builderParams.LandaRialication));

            // This and the next two names all use TableReportContainer and differ only in which
            // renderer builds the view.
            RegisterComponent<TableReportContainer>("timeseries-table-report", (builderParams, container) => new TimeseriesTableViewRenderer(container as TableReportContainer, builderParams.LandaRialication));

            RegisterComponent<TableReportContainer>("device-data-table-report", (builderParams, container) => new DeviceDataTableViewRenderer(container as TableReportContainer, builderParams.LandaRialication));

            RegisterComponent<TableReportContainer>("trip-table-report", (builderParams, container) => new TripTableViewRenderer(container as TableReportContainer, builderParams.LandaRialication));

            RegisterComponent<InputContainer>("input", (builderParams, container) => new InputContainerViewBuilder(container as InputContainer).Build());
            RegisterComponent<BoxContainer>("separator", (builderParams, container) => new BoxContainerViewBuilder(container as BoxContainer).Build());

            RegisterComponent<TextDataContainer>("textdata", (builderParams, container) => new TextDataView(container as TextDataContainer));

            RegisterComponent<ImageDataContainer>("imagedata", (builderParams, container) => new ImageDataView(container as ImageDataContainer));

            // Receives the most context of any entry: navigation, data-aware views, parent
            // container and device selection besides the container itself.
            RegisterComponent<ARContainer>("arcontainer", (BuilderParams, container) => new ARContainerView(container as ARContainer, BuilderParams.NavigationFunc, BuilderParams.DataAwareViews, BuilderParams.ParentContainer, BuilderParams.LandaRialication, BuilderParams.DeviceSelection));

            RegisterComponent<TabContainer>("tabcontainer", (builderParams, container) => new TabView(
                container: container as TabContainer,
                navigationFunc: builderParams.NavigationFunc,
                dataAwareViews: builderParams.DataAwareViews,
                callingPage: builderParams.CallingPage,
                parent: builderParams.ParentContainer,
                landaRia: builderParams.LandaRialication,
                deviceSelection: builderParams.DeviceSelection
                ));

            RegisterComponent<DeviceSelectionButtonContainer>("deviceselectionbutton", (builderParams, container) => new DeviceSelectionButtonView(container as DeviceSelectionButtonContainer, builderParams.NavigationFunc, builderParams.LandaRialication, builderParams.DeviceSelection));

            RegisterComponent<DeviceSelectionDirectInputContainer>("deviceselectioninput", (builderParams, container) => new DeviceSelectionDirectInputView(container as DeviceSelectionDirectInputContainer, builderParams.NavigationFunc, builderParams.LandaRialication, builderParams.DeviceSelection));


            RegisterComponent<LinearGaugeContainer>("lineargauge", (builderParams, container) => new LinearGaugeView(container as LinearGaugeContainer));

            RegisterComponent<GenericReportingContainer>("mapoptions", (builderParams, container) => new Views.GenericReporting.GenericReportingConfigView(container as GenericReportingContainer, builderParams.LandaRialication));

            // "circulargauge" and "circulargauge-2" are separate registrations with different
            // container and view types.
            RegisterComponent<CircularGaugeContainerLegacy>("circulargauge", (builderParams, container) => new CircularGaugeViewLegacy(container as CircularGaugeContainerLegacy));

            RegisterComponent<CircularGaugeContainer>("circulargauge-2", (builderParams, container) => new CircularGaugeView(container as CircularGaugeContainer));

            RegisterComponent<LineChartContainer>("linechart", (builderParams, container) => new LineChartView(container as LineChartContainer, builderParams.LandaRialication));

            RegisterComponent<LineChartReportContainer>("linechart-report", (builderParams, container) => new LineChartViewRenderer(container as LineChartReportContainer, builderParams.LandaRialication));


            RegisterComponent<BarChartContainer>("barchart", (builderParams, container) => new BarChartView(container as BarChartContainer, builderParams.LandaRialication));

            RegisterComponent<UserDataContainer>("userdata", (builderParams, container) => new UserDataView(container as UserDataContainer));

            RegisterComponent<DeviceDataContainer>("devicedata", (builderParams, container) => new DeviceDataView(container as DeviceDataContainer, builderParams.LandaRialication));

            RegisterComponent<TimerContainer>("timercontainer", (builderParams, container) => new TimerView(container as TimerContainer));

            RegisterComponent<DatetimeContainer>("datetimecontainer", (builderParams, container) => new DatetimeTextView(container as DatetimeContainer));

            RegisterComponent<SelectionContainer>("selection", (builderParams, container) => new SelectionView(container as SelectionContainer));

            RegisterComponent<SingleRowSelectionContainer>("single-selection", (builderParams, container) => new SingleRowSelection(container as SingleRowSelectionContainer));

            // The web-based views receive the whole builderParams object rather than selected
            // members of it.
            RegisterComponent<HybridContainer>("hybridweb", (builderParams, customContainer) => new HybridWebView(customContainer as HybridContainer, builderParams));

            RegisterComponent<WebContainer>("web", (builderParams, customContainer) => new CustomWebView(customContainer as WebContainer, builderParams));

            RegisterComponent<RefreshButtonViewContainer>("refresh", (builderParams, container) => new RefreshButtonView(builderParams, container as RefreshButtonViewContainer));

            RegisterComponent<ClientDataGridContainer>("clientdata-grid", (builderParams, container) => new ClientDataGridView(container as ClientDataGridContainer, builderParams.LandaRialication, builderParams.DeviceSelection));

            RegisterComponent<TripsSelectorContainer>("tripsselector", (builderParams, container) => new TripsSelectorView(container as TripsSelectorContainer, builderParams.NavigationFunc));

            RegisterComponent<MapTripsContainer>("map-reporting-trips", (builderParams, container) => new MapTripsView(container as MapTripsContainer));

            RegisterComponent<MapTripsShareContainer>("map-reporting-trips-share", (builderParams, container) => new MapTripsShareView(container as MapTripsShareContainer));

            RegisterComponent<DevicesSelectorContainer>("deviceselector", (builderParams, container) => new DevicesSelectorView(container as DevicesSelectorContainer, builderParams.NavigationFunc, builderParams.LandaRialication));

            RegisterComponent<AlarmMultideviceSelectorContainer>("alarm-multidevice-selector", (builderParams, container) => new AlarmMultideviceSelectorView(container as AlarmMultideviceSelectorContainer, builderParams.NavigationFunc, builderParams.LandaRialication));

            // Like "container", this builds typed params through BuilderParamsFactory, but it also
            // passes the cast container to the view.
            RegisterComponent<ComponentContainer>("onboarding", (builderParams, container) => new OnBoardingContainerView(container as ComponentContainer, BuilderParamsFactory.Create<ComponentContainer>(builderParams)).Build());
            // Verbatim strings with no escape characters, so these keys are equal to the plain
            // literals; the dot is part of the key.
            RegisterComponent<GroupManagementContainer>(@"onboarding.devicegroup-management", (builderParams, container) => new GroupManagementView(container as GroupManagementContainer, false));
            RegisterComponent<AddDeviceContainer>(@"onboarding.add-device", (builderParams, container) => new AddDeviceView(container as AddDeviceContainer));
            RegisterComponent<TransferDeviceConatiner>(@"onboarding.transfer-devices", (builderParams, container) => new TransferDeviceView(container as TransferDeviceConatiner));
            RegisterComponent<ReplaceDevicesContainer>(@"onboarding.replace-devices", (builderParams, container) => new ReplaceDevicesView(container as ReplaceDevicesContainer));

            RegisterComponent<CostCentersContainer>("cost-center-form", (builderParams, container) => new CostCentersViewBuilder(BuilderParamsFactory.Create<CostCentersContainer>(builderParams)).Build());

            // The fallback view for "invalid". It is a black label whose text is the localised
            // "not supported" message with the unsupported type name appended directly, with no
            // separator.
            RegisterComponent<InvalidContainer>("invalid", (builderParams, container) =>
            {
                // Covers a container that is not an InvalidContainer, including null. Here the
                // suffix is "Unknown", since no type name is available.
                if (!(container is InvalidContainer))
                    return new Label
                    {
                        Text = Language.Language.Instance.GetText("CONTAINER_TYPE_NOT_SUPPORTED") + "Unknown",
                        TextColor = Color.Black
                    };

                // For an InvalidContainer whose UnsupportedContainerType is "foo", the label shows
                // the localised text immediately followed by "foo".
                return new Label
                {
                    Text = Language.Language.Instance.GetText("CONTAINER_TYPE_NOT_SUPPORTED") + (container as InvalidContainer).UnsupportedContainerType,
                    TextColor = Color.Black
                };
            });

            // Ignores both the params and the container and returns a new AppGrep view each time.
            RegisterComponent<AppGrepContainer>("appgrep", (builderParams, container) => new AppGrep());
        }
    }
}
