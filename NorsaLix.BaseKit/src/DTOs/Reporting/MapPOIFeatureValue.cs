/*
 * Plain model of a feature value split into prefix, value and postfix strings.
 */
namespace NorsaLix.BaseKit.DTOs.Reporting
{
    public class MapPOIFeatureValue
    {
        public string FeaturePrefix { get; set; }
        public string FeatureValue { get; set; }
        public string FeaturePostfix { get; set; }
    }
}
