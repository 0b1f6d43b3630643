/*
 * Form container configuration for cost centers, read from JSON, holding a device selector
 * reference, a portal UUID and the settings for the form's seven buttons. Each button's displayed
 * text is not returned as stored: its getter passes the stored value together with the button's
 * own i18n table through the shared language service.
 */
using Newtonsoft.Json;
using NorsaLix.BaseKit.Language;

namespace NorsaLix.BaseKit.Elements.CostCenters
{
    public class CostCentersContainer : FormContainer
    {
		public CostCentersContainer()
		{
		}

        [JsonProperty("button-configuration")]
		public ButtonConfiguration ButtonsConfiguration { get; set; }
        [JsonProperty("device-selector-container-id")]
		public string DeviceSelectorContainerId { get; set; }


		[JsonProperty("portal-uuid")]
		public string PortalUUID { get; set; }

        /// <summary>
        /// Groups the per-button settings; note that the JSON key "delete-button" fills
        /// RemoveFromCostCenterButtonConfig.
        /// </summary>
        public class ButtonConfiguration
        {
			[JsonProperty("submit-button")]
            public ButtonConfig SubmitButtonConfig { get; set; }

            [JsonProperty("delete-button")]
            public ButtonConfig RemoveFromCostCenterButtonConfig { get; set; }

            [JsonProperty("add-new-contact-button")]
            public ButtonConfig AddNewContactButtonConfig  { get; set; }

            [JsonProperty("add-existing-contact-button")]
            public ButtonConfig AddExistingContactButtonConfig  { get; set; }

            [JsonProperty("add-existing-contact-submit-button")]
            public ButtonConfig AddExistingContactSubmitButtonConfig  { get; set; }

            [JsonProperty("edit-button")]
            public ButtonConfig EditButtonConfig  { get; set; }

            [JsonProperty("cancel-button")]
            public ButtonConfig CancelButtonConfig  { get; set; }
        }

        public class ButtonConfig
        {
			/// <summary>
			/// Taken from the Language singleton in the constructor, so every ButtonConfig shares
			/// one language service instance.
			/// </summary>
			protected Language.Language _languageService;

			/// <summary>
			/// Raw text as set from JSON; starts empty so the getter never passes null before a
			/// value is assigned.
			/// </summary>
			private string _textVal = string.Empty;

			/// <summary>
			/// Initialized to an empty dictionary so GetText receives a table even when the JSON
			/// has no "i18n" key.
			/// </summary>
			[JsonProperty("i18n")]
			public System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>> I18nText { get; set; } = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>>();
		

			public ButtonConfig()
			{
				_languageService = Language.Language.Instance;
			}

			/// <summary>
			/// The text to display in the button
			/// </summary>
			/// <value>The value.</value>
			[JsonProperty("text")]
			public string Text
			{
				// Returns whatever GetText yields for key "text", the raw value and the i18n
				// table, never _textVal directly; serializing this object therefore writes the
				// resolved text rather than the stored one.
				get
				{
					return _languageService.GetText("text", _textVal, I18nText, false);
				}
				set
				{
					_textVal = value;
				}
			}
			/// <summary>
			/// Hex code for the text color of the button
			/// </summary>
			/// <value>The color of the data.</value>
			[JsonProperty("text-color")]
			public string TextColor { get; set; }
			
			/// <summary>
			/// The background color of the button as a hex-code.
			/// </summary>
			/// <value>The color of the data.</value>
			[JsonProperty("color")]
			public string Color { get; set; }

			[JsonProperty("images")]
			public ButtonImages ButtonImages { get; set; }


			[JsonProperty("show-image-as-icon")]
			public bool ShowImageAsIcon { get; set; }

		}
	}
}
