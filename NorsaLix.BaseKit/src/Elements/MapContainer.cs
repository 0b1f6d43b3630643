/*
 * Configuration for a map container: camera focus, initial radius and position, pin style and pin
 * data sources, clustering, snapshots and conditional formatters. Once Newtonsoft has populated an
 * instance, OnDeserialized makes sure a context menu exists and puts an auto-zoom filter first in
 * its filter list.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using NorsaLix.BaseKit.DTOs;
using System.Runtime.Serialization;

namespace NorsaLix.BaseKit.Elements
{
    public class MapContainer : ContainerDataAware
    {
        /// <summary>
        /// Id given to the filter inserted by OnDeserialized; it is public so that entry can be
        /// recognised among the menu filters.
        /// </summary>
        public const string autoZoomFilterId = "__AutoZoomFilter__";
        /// <summary>
        /// Starts at the map default radius and keeps it when initial-radius is absent.
        /// </summary>
        private double initialRadius = MapDefaults.RadiusMeters;
        /// <summary>
        /// True unless the JSON sets show-user to false.
        /// </summary>
        private bool showUserPosition = true;

        public override Size DefaultSize {
            get {
                return DefaultSizes.Map;
            }
        }

        [JsonProperty("camera-focus")]
        public String CameraFocus { get; set; } = "Center";

        [JsonProperty("initial-radius")]
        public double InitialRadius {
            get { return initialRadius; }
            set { initialRadius = value; }
        }

        [JsonProperty("show-user")]
        public bool ShowUserPosition
        {
            get { return showUserPosition; }
            set { showUserPosition = value; }
        }

        [JsonProperty("link")]
        public string Link { get; set; }

        [JsonProperty("pin-style")]
        public PinStyle Pin { get; set; }

        [JsonProperty("initial-position")]
        public MapPOI InitialPosition { get; set; }

        [JsonProperty("generic-reporting-container-id")]
        public String GenericReportingContainerId { get; set; }

        [JsonProperty("should-take-snapshots")]
        public bool ShouldTakeSnapshots { get; set; }

        [JsonProperty("device-image-as-pin")]
        public bool DeviceImgAsPin { get; set; }

        [JsonProperty("show-pin-popup-details")]
        public bool ShowPinPopup { get; set; }

        [JsonProperty("show-selected-device-only")]
        public bool ShowSelectedDeviceOnly { get; set; }

        [JsonProperty("pin-data")]
        public String[] PinDataURLs { get; set; }

        [JsonProperty("pin-data-candy")]
        public List<PinCandyDataConfig> PinDataConfigs { get; set; }

        [JsonProperty("cluster-markers")]
        public bool ClusterMapMarkers { get; set; }

        [JsonProperty("conditional-formatters")]
        public ConditionalFormatter[] conditionalFormatters { get; set; }

        /// <summary>
        /// Newtonsoft calls this after populating the object. An existing ContextMenu must already
        /// have a Filters list, because only a missing menu gets a fresh list. Inserting at index 0
        /// puts auto-zoom first: JSON filters [A, B] become [Auto-Zoom, A, B]. Each call inserts
        /// another entry, so running it twice on one object leaves two auto-zoom filters.
        /// </summary>
        [OnDeserialized]
        public void OnDeserialized(StreamingContext context)
        {
            if (ContextMenu == null)
            {
                this.ContextMenu = new ContextMenu();
                ContextMenu.Filters = new List<FilterEntry>();
            }
            ContextMenu.Filters.Insert(0, new FilterEntry()
            {
                Id = MapContainer.autoZoomFilterId,
                IsSelected = true,
                Name = "Auto-Zoom"
            });
        }

        

    }

    /// <summary>
    /// A view style for map pins, adding the pin type and the behaviour when a pin's button is
    /// clicked.
    /// </summary>
    public class PinStyle : ViewStyle
    {

        [JsonProperty("type")]
        public PinType Type { get; set; }


        [JsonProperty("button-click-behaviour")]
        public PinButtonClickBehaviour PinClickBehaviour { get; set; }

    }
}
