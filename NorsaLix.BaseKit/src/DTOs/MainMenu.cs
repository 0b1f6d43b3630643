/*
 * Json.NET model of a menu: a website URL, an icon string, a dynamicRouted flag and a list of
 * MenuEntry items. MenuEntry carries no JSON attributes, so Json.NET binds its members by property
 * name.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class MainMenu
    {

        #region Public Properties

        [JsonProperty("websiteUrl")]
        public string WebsiteUrl { get; set; }

        [JsonProperty("icon")]
        public string Icon { get; set; }

        [JsonProperty("entries")]
        public List<MenuEntry> Entries { get; set; }

        [JsonProperty("dynamicRouted")]
        public bool DynamicRouted { get; set; }

        #endregion

    }
}
