using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Utils.Converters;

namespace NorsaLix.BaseKit.Elements
{

    /// <summary>
    /// Base of every container described by the server's JSON. Nested containers arrive through
    /// Children.
    /// </summary>
    public abstract class ViewContainer : ContainerBase
    {
        /// <summary>
        /// Title of the form to be displayed on screen. Translated via Language.
        /// </summary>
        [JsonProperty("title")]
        public string Title { get; set; }
        [JsonProperty("pull-to-refresh")]
        public bool PullToRefresh { get; set; }
        [JsonProperty("check-visibility-oncreate")]
        public bool CheckVisibilityOnCreate { get; set; }
        [JsonProperty("hide-menu-item")]
        public bool HideHamburgerMenuItem { get; set; }
        /// <summary>
        /// Parameter to define layout.
        /// </summary>
        [JsonProperty("layout")]
        [JsonConverter(typeof(StringEnumConverter))]
        public LayoutType Layout { get; set; }
        /// <summary>
        /// Type of the container.
        /// </summary>
        [JsonProperty("type")]
        [JsonConverter(typeof(JsonStringToContainerTypeConverter))]
        public string ContainerType { get; set; }
        /// <summary>
        /// Containers being contained by this one
        /// </summary>
        [JsonProperty("containers")]
        public List<ViewContainer> Children { get; set; }
        /// <summary>
        /// The order that the container should have in the main view area.
        /// </summary>
        [JsonProperty("position")]
        public int Position { get; set; }
        [JsonProperty("stream-configurations")]
        public Dictionary<string, StreamConfiguration> StreamConfigurations { get; set; }
        /// <summary>
        /// Reference to the parent container
        /// </summary>
        [JsonIgnore]
        public ViewContainer ParentContainer { get; set; }
        /// <summary>
        /// Null until a size is assigned. The getter then falls back to DefaultSize.
        /// </summary>
        private Size size;

        [JsonProperty("size")]
        public Size Size
        {
            get
            {
                if (size == null)
                    return DefaultSize;

                return size;
            }
            set
            {
                // Stores a copy with its absolute flag, so later changes to the assigned object do
                // not affect this container. A null value throws.
                size = new Size(value);
            }
        }
        /// <summary>
        /// Can be provided as either name of a color or as hexadecimal value
        /// (eg "#000000").
        /// </summary>
        [JsonProperty("background-color")]
        public string BackgroundColor { get; set; }
        /// <summary>
        /// Text color to be used where applicable.
        /// </summary>
        [JsonProperty("text-color")]
        public string TextColor { get; set; }
        /// <summary>
        /// Sets the font-size for where applicable.
        /// </summary>
        [JsonProperty("font-size")]
        public int FontSize { get; set; }

        /// <summary>
        /// Starts non-null, so a "background-picture" URL has somewhere to be stored.
        /// </summary>
        private BackgroundPictureInfo backgroundPictureInfo = new BackgroundPictureInfo();

        /// <summary>
        /// The url to the background picture that should be used.
        /// </summary>
        [JsonProperty("background-picture")]
        public string BackgroundImageUrl {
            get {
                // BackgroundPictureInfo can be set to null, so the URL getter returns null rather
                // than throwing.
                if (backgroundPictureInfo == null)
                    return null;

                return backgroundPictureInfo.Url;
            }
            set
            {
                // Recreates the info object, so a URL is never dropped after the info was set to
                // null.
                if (backgroundPictureInfo == null)
                    backgroundPictureInfo = new BackgroundPictureInfo();
                
                backgroundPictureInfo.Url = value;
            }
        }
        [JsonProperty("background-picture-info")]
        public BackgroundPictureInfo BackgroundPictureInfo
        {
            get { return backgroundPictureInfo; }
            set { backgroundPictureInfo = value; }
        }

        [JsonProperty("context-menu")]
        public ContextMenu ContextMenu { get; set; }

        [JsonProperty("key")]
        public string FormKey { get; set; }

        [JsonProperty("font-family")]
        public string FontFamily { get; set; }

        [JsonProperty("visibility-callback")]
        public string VisibilityCallback { get; set; }


        /// <summary>
        /// Ignoring JSON null keeps the default empty FormChecks instead of null.
        /// </summary>
        [JsonProperty("form-check", NullValueHandling = NullValueHandling.Ignore)]
        public FormChecks Formcheck { get; set; } = new FormChecks();

        [JsonProperty("toolbar-buttons")]
        public List<String> ToolbarButtons { get; set; } = new List<String>();

        /// <summary>
        /// Containers are visible when "visible" is absent.
        /// </summary>
        [JsonProperty("visible")]
        public bool IsVisible { get; set; } = true;

        /// <summary>
        /// Comes from each subclass, never from JSON.
        /// </summary>
        [JsonIgnore]
        public abstract Size DefaultSize { get; }

        [JsonProperty("show-selected-device-only")]
        public bool DisplaySelectedDeviceOnly { get; set; } = true;

        /// <summary>
        /// DefaultSize is virtual and called here, so overrides must not rely on state set in a
        /// derived constructor body.
        /// </summary>
        public ViewContainer()
        {
            Size = DefaultSize;
        }

        /// <summary>
        /// Marks every deserialization error in this object as handled. A malformed member is
        /// skipped and the rest of the layout still loads.
        /// </summary>
        [OnError]
        internal void OnError(StreamingContext context, ErrorContext errorContext)
        {
            errorContext.Handled = true;
        }

    }


}
