using Newtonsoft.Json;
using System.Collections.Generic;

namespace NorsaLix.BaseKit.Elements
{
    /// <summary>
    /// Conditional coloring rendering
    /// </summary>
    public class Formatter
    {
        /// <summary>
        /// Rendering color
        /// </summary>
        [JsonProperty("color")]
        public string color { get; set; }
        /// <summary>
        /// Each condition is in an "AND" relationship
        /// </summary>
        [JsonProperty("conditions")]
        public List<string> conditions { get; set; }
    }
    /// <summary>
    /// Condition formatting clue
    /// </summary>
    public class ConditionalFormatter
    {
        /// <summary>
        /// The ID of the field to do the conditional rendering
        /// </summary>
        [JsonProperty("feature-id")]
        public int featureId { get; set; }
        /// <summary>
        /// condition
        /// </summary>
        [JsonProperty("formatters")]
        public List<Formatter> formatters { get; set; }
        /// <summary>
        /// Which condition is satisfied is used as the color of the rendering.
        /// As soon as a term is met, it is jumped out, which means that if multiple items meet the criteria, the first one is used as the color for rendering.
        /// </summary>
        /// <param name="featureValue"></param>
        /// <returns></returns>
        public string CalculateFeatureColorValue(string featureValue)
        {
            // TryParse uses the current culture. Values it cannot parse go to the text-match
            // branch.
            if (double.TryParse(featureValue, out double featureDoubleValue))
            {
                foreach (var formatter in formatters)
                {
                    // For a numeric value, any condition with a "=" token whose number equals the
                    // value wins before range checks. For example, "=5" or "<=5" matches "5".
                    if(formatter.conditions.Exists(mn=>new List<string>(mn.Split(' ')).Exists(token=>token.Contains("=") && double.TryParse(token.Substring(token.IndexOf('=') + 1), out double eqValue) && eqValue == featureDoubleValue)))
                    {
                        return formatter.color;
                    }
                    foreach (var item in formatter.conditions)
                    {
                        var list = new List<string>(item.Trim().Split(' '));
                        // Repeated spaces leave empty tokens, which are dropped here. A blank
                        // condition then gives an empty list, which TrueForAll accepts for any
                        // number.
                        list.RemoveAll(m=>string.IsNullOrEmpty(m));
                        // All tokens in one condition string must hold, so ">10 <20" matches 15.
                        // One matching string in the list is enough.
                        if (list.TrueForAll(m => RelationValidator(m, featureDoubleValue)))
                        {
                            return formatter.color;
                        }
                    }
                }
            }
            else
            {
                foreach (var formatter in formatters)
                {
                    if (formatter.conditions.Exists(mn => mn.ToLower().Contains(featureValue.ToLower())))
                    {
                        return formatter.color;
                    }
                }
            }
            // Formatters are tried in list order and the first match wins. An empty string, not
            // null, means none matched.
            return string.Empty;
        }

        /// <summary>
        /// Only a strict &gt; or &lt; with a number right after it is understood. "&gt;=5", "=5" or
        /// any other token returns false.
        /// </summary>
        private bool RelationValidator(string condition,double featureValue)
        {
            if(condition.StartsWith(">"))
            {
                if (!double.TryParse(condition.Substring(1), out double itemValue))
                {
                    return false;
                }
                else
                {
                    if(featureValue>itemValue)
                    {
                        return true;
                    }
                    return false;
                }
            }
            else if(condition.StartsWith("<"))
            {
                if (!double.TryParse(condition.Substring(1), out double itemValue))
                {
                    return false;
                }
                else
                {
                    if (featureValue < itemValue)
                    {
                        return true;
                    }
                    return false;
                }
            }
            return false;
        }
    }
}
