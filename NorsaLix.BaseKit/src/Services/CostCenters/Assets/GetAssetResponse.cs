using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.CostCenters.Assets
{
    /// <summary>
    /// The asset belonging to a device UUID; its id keys the cost-center lookup.
    /// </summary>
    public class GetAssetResponse : AbstractResponse
    {
        [JsonProperty("id")]
        public int AssetId { get; set; }
    }
}
