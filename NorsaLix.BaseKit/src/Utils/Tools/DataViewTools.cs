using System.Collections.Generic;
using System.Linq;
using NorsaLix.BaseKit.DTOs.Reporting;

namespace NorsaLix.BaseKit.Utils.Tools
{
    /// <summary>
    /// Shared handling of streamed values for the data-aware views.
    /// </summary>
    public static class DataViewTools
    {
        private static bool hasData = true;

        /// <summary>
        /// Set by ContentUIPage after checking the stream definitions: while false, no streamed
        /// value is handed to the views.
        /// </summary>
        public static void SetHasData(bool value)
        {
            hasData = value;
        }

        /// <summary>
        /// The first value of the first device's feature list, as (true, value); (false, null)
        /// when streaming is off or no device, feature value or non-null value exists.
        /// </summary>
        public static (bool, object) CheckIfStreamingFirstValueExistsAndReturnIt(Dictionary<string, List<FeatureValue>> devicesWithFeatures)
        {
            var first = hasData ? devicesWithFeatures?.Values.FirstOrDefault()?.FirstOrDefault() : null;
            if (first?.featureValue == null)
            {
                return (false, null);
            }

            return (true, first.featureValue);
        }
    }
}
