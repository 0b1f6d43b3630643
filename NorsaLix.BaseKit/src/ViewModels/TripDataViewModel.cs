/*
 * Turns a JSON array of trip records into a list of DynamicModel rows whose columns follow a
 * TableReportContainer's feature list. The constructor parses the text, keeps the container, then
 * builds TripDataCollection right away. For each record, only its "resValues" object is read, and
 * only keys named by a feature are kept.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using NorsaLix.BaseKit.Elements.Reporting.Renderers;
using NorsaLix.BaseKit.Utils.Tools;

namespace NorsaLix.BaseKit.ViewModels
{
    public class TripDataViewModel
    {
        public ObservableCollection<DynamicModel> DynamicCollection { get; set; }

        public List<DynamicModel> TripDataCollection { get; set; }

        public JArray DynamicJsonCollection { get; set; }

        public TableReportContainer Container { get; set; }

        public TripDataViewModel(string jsonData, TableReportContainer container)
        {
            DynamicJsonCollection = JArray.Parse(jsonData);
            // Container must be set before PopulateTripData runs, because the loop reads
            // Container.Features to choose which keys to copy.
            Container = container;
            TripDataCollection = PopulateTripData();
        }

        private List<DynamicModel> PopulateTripData()
        {
            List<DynamicModel> collection = new List<DynamicModel>();
            foreach(var item in DynamicJsonCollection)
            {
                // Each array element is parsed again from its text, and only its "resValues"
                // object is used.
                var obj = (JObject) JObject.Parse(item.ToString())["resValues"];
                DynamicModel model =  new DynamicModel();
                foreach (var property in Container.Features)
                {
                    // start_ts and end_ts hold Unix millisecond timestamps and are stored as date
                    // strings from DateTimeTools, not as raw tokens.
                    if (property.Id.Equals("start_ts"))
                    {
                        var ts = DateTimeTools.UnixMilisecondsTimeStampToDateString(obj[property.Id].ToString());
                        model.Values[property.Id] = ts;
                    }
                    else if (property.Id.Equals("end_ts"))
                    {
                        var ts = DateTimeTools.UnixMilisecondsTimeStampToDateString(obj[property.Id].ToString());
                        model.Values[property.Id] = ts;
                    }
                    else if (obj[property.Id] != null)
                    {
                        model.Values[property.Id] = obj[property.Id];
                    }
                }
                // A record that matched no feature gives an empty model and is dropped, so the
                // list can be shorter than the JSON array.
                if(model.Values.Count > 0)
                {
                    collection.Add(model);
                }
            }
            return collection;
        }
    }
}
