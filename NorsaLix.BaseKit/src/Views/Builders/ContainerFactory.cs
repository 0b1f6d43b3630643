/*
 * Process-wide registry that turns container names into ViewContainer instances. The name
 * constants list the container kinds; Add registers a creation function under a name and Create
 * looks it up and calls it, while AddMapping separately records a Type per name in
 * ContainerMappings. Callers fill both registries through the single instance reached via
 * Instance, and registering an existing name replaces the earlier entry.
 */
using System;
using System.Collections.Generic;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Utils.Tools;

namespace NorsaLix.BaseKit.Views.Builders
{
	public class ContainerFactory
	{
		/// <summary>
		/// Keys used with Add, Create and AddMapping; the dictionaries compare keys exactly, so
		/// "Text" would not find an entry registered as "text".
		/// </summary>
		public const string BaseContainer = "container";
		public const string FormContainer = "form";
		public const string ImageContainer = "image";
		public const string ButtonContainer = "button";
		public const string ValidateButtonContainer = "validedatevutton";
		public const string TextContainer = "text";
		public const string ToggleContainer = "toggle";
		public const string MapContainer = "map";
		public const string MapContainerShare = "map-share";
		public const string MapReportingContainer = "map-reporting";
		public const string GridContainer = "grid";
        public const string ClientDataGridContainer = "clientdata-grid";
		public const string WorkflowButtonContainer = "workflowbutton";
		public const string HybridContainer = "hybridweb";
		public const string CustomWebContainer = "web";
		public const string NativeMapNavigationButtonContainer = "nativemapbutton";
		public const string WorkflowToggleContainer = "workflowtoggle";
		public const string SelectContainer = "select";
		public const string TableContainer = "table";
		public const string TimeseriesTableReportContainer = "timeseries-table-report";
		public const string DeviceDataTableReportContainer = "device-data-table-report";
		public const string TripTableReportContainer = "trip-table-report";
		public const string InputContainer = "input";
		public const string SeparatorContainer = "separator";
		public const string TextDataContainer = "textdata";
		public const string ImageDataContainer = "imagedata";
		public const string ARContainer = "arcontainer";
		public const string TabContainer = "tabcontainer";
		public const string DeviceSelectionButtonContainer = "deviceselectionbutton";
		public const string DeviceSelectionDirectInputContainer = "deviceselectioninput";
		public const string LinearGaugeContainer = "lineargauge";
		public const string MapOptionsContainer = "mapoptions";
		/// <summary>
		/// The legacy and newer circular gauge are distinct names, so each can be registered with
		/// its own creation function.
		/// </summary>
		public const string CircularGaugeContainerLegacy = "circulargauge";
		public const string CircularGaugeContainer = "circulargauge-2";
		public const string LineChartContainer = "linechart";
		public const string LineChartReportContainer = "linechart-report";
		public const string BarChartContainer = "barchart";
		public const string UserDataContainer = "userdata";
		public const string DeviceDataContainer = "devicedata";
		public const string InvalidContainer = "invalid";
		public const string HistogramContainer = "histogram";
		public const string AppGrepContainer = "appgrep";
        public const string TimerContainer = "timercontainer";
        public const string DateTimeContainer = "datetimecontainer";
        public const string TripsSelectorContainer = "tripsselector";
        public const string MapTripsContainer = "map-reporting-trips";
        public const string MapTripsShareContainer = "map-reporting-trips-share";
        public const string DevicesSelectorContainer = "deviceselector";
        public const string AlarmMultideviceSelectorContainer = "alarm-multidevice-selector";
        public const string SelectionContainer = "selection";
        public const string SingleSelectionContainer = "single-selection";
        public List<string> Containers { get; set; }
        public const string RefreshButtonContainer = "refresh";
        /// <summary>
        /// Container name to Type, maintained by AddMapping and created in the constructor.
        /// </summary>
        public Dictionary<string, Type> ContainerMappings { get; set; }

        //OnBoarding
        public const string OnBoardingContainer = "onboarding";

        /// <summary>
        /// GroupManagement, AddDevice, TransferDevices and ReplaceDevices share the "onboarding."
        /// prefix of OnBoardingContainer.
        /// </summary>
        public const string GroupManagement = "onboarding.devicegroup-management";

        public const string AddDevice = "onboarding.add-device";

        public const string TransferDevices = "onboarding.transfer-devices";

        public const string ReplaceDevices = "onboarding.replace-devices";

        public const string CostCentersContainer = "cost-center-form";

        /// <summary>
        /// Container name to creation function, maintained by Add and read by Create.
        /// </summary>
        private Dictionary<string, Func<ViewContainer>> ContainerCreationMapping { get; set; }

		/// <summary>
		/// Runs the registered function anew on each call; an unregistered name throws
		/// KeyNotFoundException and a null name throws ArgumentNullException.
		/// </summary>
		public ViewContainer Create(string name)
		{
			return ContainerCreationMapping[name]();
		}

		private static ContainerFactory _instance;

		/// <summary>
		/// Created lazily on first access and reused afterwards, so every caller shares the same
		/// registries.
		/// </summary>
		public static ContainerFactory Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new ContainerFactory();
				}

				return _instance;
			}
		}

        /// <summary>
        /// Last registration wins: for an existing name the old function is removed and the new one
        /// added, so adding "text" twice leaves only the second function.
        /// </summary>
        public void Add(string name, Func<ViewContainer> containerCreation)
        {
            if (ContainerCreationMapping.ContainsKey(name))
            {
                ContainerCreationMapping.Remove(name);
                ContainerCreationMapping.Add(name, containerCreation);
            }
            else
            {
                ContainerCreationMapping.Add(name, containerCreation);
            }
        }

		/// <summary>
		/// Private, so instances come only from Instance; it creates both dictionaries before any
		/// registration can happen.
		/// </summary>
		private ContainerFactory()
		{
			if (ContainerMappings == null)
			{
				ContainerMappings = new Dictionary<string, Type>();

				InitMapping();
			}

			if (ContainerCreationMapping == null)
			{
				ContainerCreationMapping = new Dictionary<string, Func<ViewContainer>>();
			}
		}

		/// <summary>
		/// Same replace-on-duplicate rule as Add, applied to the Type mapping.
		/// </summary>
		public void AddMapping(string container, Type containerTyp)
		{
			if (!ContainerMappings.ContainsKey(container))
			{
				ContainerMappings[container] = containerTyp;
			}
			else
			{
				ContainerMappings.Remove(container);
				ContainerMappings.Add(container, containerTyp);
			}
		}

		private void InitMapping()
		{
		}
	}
}
