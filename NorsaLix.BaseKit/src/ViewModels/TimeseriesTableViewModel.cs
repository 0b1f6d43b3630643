/*
 * Builds DynamicModel rows from a JSON array of flat string-to-string objects. Each row copies
 * every non-empty value under its key and passes ts through DateTimeTools for display text. Rows
 * that end up empty are dropped, and then rows whose only value is ts are dropped too.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using NorsaLix.BaseKit.Utils.Tools;

namespace NorsaLix.BaseKit.ViewModels
{
    public class TimeseriesTableViewModel
    {
        public List<DynamicModel> TimeseriesCollection { get; set; }
        public List<Dictionary<string,string>> DynamicJsonCollection { get; set; }

        public TimeseriesTableViewModel(string jsonData)
        {
            DynamicJsonCollection = JsonConvert.DeserializeObject<List<Dictionary<string,string>>>(jsonData);
            TimeseriesCollection = PopulateTimeseriesData();
        }

        private List<DynamicModel> PopulateTimeseriesData()
        {
            List<DynamicModel> filteredTimeseriesCollection = new List<DynamicModel>();
            foreach (var list in DynamicJsonCollection)
            {
                DynamicModel dynamicModel = new DynamicModel();
                foreach (var record in list)
                {
                    // The ts entry skips the emptiness check below.
                    if (record.Key.Equals("ts"))
                    {
                        var time = DateTimeTools.UnixMilisecondsTimeStampToDateString(record.Value);
                        dynamicModel.Values["ts"] = time;
                        continue;
                    }
                    if (!string.IsNullOrEmpty(record.Value))
                    {
                        dynamicModel.Values[record.Key] = record.Value;
                    }
                }
                if (dynamicModel.Values.Count > 0)
                {
                    filteredTimeseriesCollection.Add(dynamicModel);
                }
            }

            // Example: {ts, temp: ""} keeps only ts and is removed here, while {ts, temp: "21"}
            // has two values and stays.
            filteredTimeseriesCollection=filteredTimeseriesCollection
                .Where(x => x.Values.Count!=1 || x.Values.First().Key.Equals("ts") == false)
                .ToList();
                
                
            return filteredTimeseriesCollection;
        }
    }
}
