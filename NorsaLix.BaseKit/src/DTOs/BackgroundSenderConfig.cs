using Newtonsoft.Json;
using NorsaLix.BaseKit.Elements;

namespace NorsaLix.BaseKit.DTOs
{
    /// <summary>
    /// Background sender config.
    /// </summary>
    public class BackgroundSenderConfig
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="BackgroundSenderConfig"/> is enabled.
        /// </summary>
        /// <value><c>true</c> if is enabled; otherwise, <c>false</c>.</value>
        [JsonProperty("status")]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Gets or sets the interval seconds.
        /// </summary>
        /// <value>The interval seconds.</value>
        [JsonProperty("period")]
        public int IntervalSeconds { get; set; }

        /// <summary>
        /// Gets or sets the config data.
        /// </summary>
        /// <value>The config data.</value>
        [JsonProperty("data")]
        public BackgroundSenderConfigData ConfigData { get; set; }

        /// <summary>
        /// Gets or sets the switch configuration.
        /// </summary>
        /// <value>The switch configuration.</value>
        [JsonProperty("global-switch")]
        public BackgroundSenderGlobalSwitchConfig GlobalSwitchConfig { get; set; }

        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        /// <value>The URL.</value>
        [JsonProperty("url")]
        public string Url { get; set; }

        /// <summary>
        /// Gets or sets the user identifier.
        /// </summary>
        /// <value>The user identifier.</value>
        [JsonIgnore]
        public int UserId { get; set; }

        /// <summary>
        /// Gets or sets the app identifier.
        /// </summary>
        /// <value>The app identifier.</value>
        [JsonIgnore]
        public string AppId { get; set; }

        /// <summary>
        /// (Optional) The fallback device UUID that is to be used when the balance of the user does not contain
        /// a device for which a movement object can be sent to the backend.
        /// </summary>
        /// <value>The fallback device UUID.</value>
        [JsonIgnore]
        public string FallbackDeviceUUID { get; set; }

        /// <summary>
        /// The interval counts as enabled for any value of 0 or more; the constructor default of -1
        /// means disabled. For example, a "period" of 0 counts as enabled.
        /// </summary>
        [JsonIgnore]
        public bool IsIntervalEnabled
        {
            get
            {
                return IntervalSeconds >= 0;
            }
        }

        /// <summary>
        /// False when ConfigData is null, for example after an explicit JSON null, so no location
        /// access is requested.
        /// </summary>
        [JsonIgnore]
        public bool IsLocationServicesRequired
        {
            get
            {
                return ConfigData != null && ConfigData.IsLocationServicesRequired;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BackgroundSenderConfig"/> class.
        /// </summary>
        public BackgroundSenderConfig()
        {
            // Init with defaults

            IsEnabled = false;
            // -1 marks "no interval" so that IsIntervalEnabled is false until the JSON supplies a
            // period.
            IntervalSeconds = -1;
            // Non-null defaults so the nested data and switch can be read without null checks; the
            // data default enables every position field.
            ConfigData = new BackgroundSenderConfigData();
            GlobalSwitchConfig = new BackgroundSenderGlobalSwitchConfig();
        }
    }

    /// <summary>
    /// Background sender config data.
    /// </summary>
    public class BackgroundSenderConfigData
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="BackgroundSenderConfigData"/> is latitude enabled.
        /// </summary>
        /// <value><c>true</c> if is latitude enabled; otherwise, <c>false</c>.</value>
        [JsonProperty("Latitude")]
        public bool IsLatitudeEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="BackgroundSenderConfigData"/> is longitude enabled.
        /// </summary>
        /// <value><c>true</c> if is longitude enabled; otherwise, <c>false</c>.</value>
        [JsonProperty("Longitude")]
        public bool IsLongitudeEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="BackgroundSenderConfigData"/> is altitude enabled.
        /// </summary>
        /// <value><c>true</c> if is altitude enabled; otherwise, <c>false</c>.</value>
        [JsonProperty("Altitude")]
        public bool IsAltitudeEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="BackgroundSenderConfigData"/> is heading enabled.
        /// </summary>
        /// <value><c>true</c> if is heading enabled; otherwise, <c>false</c>.</value>
        [JsonProperty("Heading")]
        public bool IsHeadingEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="BackgroundSenderConfigData"/> is speed enabled.
        /// </summary>
        /// <value><c>true</c> if is speed enabled; otherwise, <c>false</c>.</value>
        [JsonProperty("Speed")]
        public bool IsSpeedEnabled { get; set; }

        /// <summary>
        /// True when any position field is enabled; because all of them default to true, location
        /// is required unless the JSON disables every one.
        /// </summary>
        [JsonIgnore]
        public bool IsLocationServicesRequired
        {
            get
            {
                return IsLatitudeEnabled || IsLongitudeEnabled || IsAltitudeEnabled || IsHeadingEnabled || IsSpeedEnabled;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BackgroundSenderConfigData"/> class.
        /// </summary>
        public BackgroundSenderConfigData()
        {
            // Every field starts as enabled, so a "data" block that names only some fields keeps
            // the rest on.
            IsAltitudeEnabled = true;
            IsHeadingEnabled = true;
            IsLatitudeEnabled = true;
            IsLongitudeEnabled = true;
            IsSpeedEnabled = true;
        }
    }

    /// <summary>
    /// Background sender global switch config.
    /// </summary>
    public class BackgroundSenderGlobalSwitchConfig
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="BackgroundSenderGlobalSwitchConfig"/> is available.
        /// </summary>
        /// <value><c>true</c> if is available; otherwise, <c>false</c>.</value>
        [JsonProperty("is-available")]
        public bool IsAvailable { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BackgroundSenderGlobalSwitchConfig"/> class.
        /// </summary>
        public BackgroundSenderGlobalSwitchConfig()
        {
            // The global switch stays hidden unless "is-available" is true.
            IsAvailable = false;
        }
    }
}
