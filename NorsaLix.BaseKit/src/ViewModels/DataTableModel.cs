/*
 * Turns table JSON into DynamicModel rows for a table report. The constructor deserializes rows of
 * column records, then PopulateDeviceData walks each record. It converts the ts column from epoch
 * milliseconds to local time text and copies the two device id columns. Every other value is
 * stored under its column name, either as joined text or as a collection of DataTableItem objects,
 * depending on whether the column name is present and on the container's display mode.
 * GetPropertyStringValue and GetPropertyValue share the same three-way type test and turn
 * conversion failures into empty strings.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.ObjectModel;
using NorsaLix.BaseKit.Elements.Reporting.Renderers;
using System.ComponentModel;
using System.Collections;

namespace NorsaLix.BaseKit.ViewModels
{
    /// <summary>
    /// One entry of a multi-valued cell; GetPropertyValue wraps each array element in one.
    /// </summary>
    public class DataTableItem
    {
        public string Value { get; set; }

        public DataTableItem(string value)
        {
            Value = value;
        }
    }

    public class DataTableListItem
    {
        public string Value { get; set; }

        public DataTableListItem(string value)
        {
            Value = value;
        }
    }

    public class DeviceDataTableViewModel
    {


        /// <summary>
        /// Supplies MultipleValueSeparator and MultipleValueDisplay. It is read while the
        /// constructor is still running, which is why it is assigned before parsing.
        /// </summary>
        protected TableReportContainer Container;

        public ObservableCollection<DynamicModel> DynamicCollection { get; set; }
        public List<DynamicModel> DeviceDataCollection { get; set; }
        public List<List<Dictionary<string, object>>> DynamicJsonCollection { get; set; }

        public DeviceDataTableViewModel(string jsonData, TableReportContainer container)
        {
            Container = container;
            // Json.NET turns primitives inside each record dictionary into plain CLR values, and
            // arrays or objects into JArray or JObject. A payload of null deserializes to null,
            // and the loop in PopulateDeviceData then throws NullReferenceException.
            DynamicJsonCollection = JsonConvert.DeserializeObject<List<List<Dictionary<string, object>>>>(jsonData);
            DeviceDataCollection = PopulateDeviceData();

        }

        private List<DynamicModel> PopulateDeviceData()
        {
            List<DynamicModel> filteredTimeseriesCollection = new List<DynamicModel>();

            // Each inner list is one row. Every record must have columnName and value keys, or the
            // dictionary indexer throws KeyNotFoundException out of the constructor.
            foreach (var list in DynamicJsonCollection)
            {
                DynamicModel dynamicModel = new DynamicModel();


                foreach (var record in list)
                {
                    // GetPropertyValue turns a null columnName into an empty string, so these
                    // Equals tests never see null.
                    if (GetPropertyValue(record["columnName"]).Equals("ts"))
                    {
                        // The parsed number is added as milliseconds, so 60000 adds one minute to
                        // the epoch. Non-integer text makes long.Parse throw, and nothing here
                        // catches it.
                        long unixSeconds = long.Parse(GetPropertyStringValue(record["value"]));
                        var offSet = new System.DateTimeOffset(1970, 1, 1, 0, 0, 0, 0, System.TimeSpan.Zero);
                        // The result is converted to the device's local time zone and formatted
                        // day first, so the same stamp reads differently on devices in different
                        // zones.
                        var time = offSet.AddMilliseconds(unixSeconds).UtcDateTime.ToLocalTime().ToString("dd.MM.yyyy HH:mm");
                        dynamicModel.Values["ts"] = time;
                        continue;
                    }
                    if (GetPropertyValue(record["columnName"]).Equals("device_uid"))
                    {
                        dynamicModel.Values["device_uid"] = GetPropertyValue(record["value"]);
                        continue;
                    }

                    if (GetPropertyValue(record["columnName"]).Equals("device_data_entry_uid"))
                    {
                        dynamicModel.Values["device_data_entry_uid"] = GetPropertyValue(record["value"]);
                        continue;
                    }

                    // Later records with the same name overwrite earlier ones in the row.
                    var propertyName = GetPropertyStringValue(record["columnName"]);
                    var propertyValue = GetPropertyValue(record["value"]);

                    // columnNameBlank is true when the name is present. A named column always
                    // stores flat text, with arrays joined by MultipleValueSeparator: ["a","b"]
                    // with separator ", " becomes a, b.
                    bool columnNameBlank = !string.IsNullOrEmpty(propertyName);
                    if (columnNameBlank)
                    {
                        propertyValue = GetPropertyStringValue(record["value"]);
                    }
                    else
                    {
                        // Without a column name, the record must carry entityColumnName instead.
                        // Array values stay an ObservableCollection of DataTableItem unless the
                        // display mode is TEXT, which joins them like a named column.
                        propertyName = GetPropertyStringValue(record["entityColumnName"]);
                        propertyValue = GetPropertyValue(record["value"]);
                        if (Container.MultipleValueDisplay == TableReportContainer.MultipleValueDisplayType.TEXT)
                        {
                            propertyValue = GetPropertyStringValue(record["value"]);
                        }

                    }

                    if (propertyValue != null)
                    {
                        dynamicModel.Values[propertyName] = propertyValue;
                    }
                }

                // Rows that produced no values are dropped.
                if (dynamicModel.Values.Count > 0)
                {
                    filteredTimeseriesCollection.Add(dynamicModel);
                }
            }
            return filteredTimeseriesCollection;
        }

        private string GetPropertyStringValue(object jsonProperty)
        {
            // JArray and JObject values land here. An array whose items cannot convert to strings,
            // such as nested objects, throws inside ToObject and yields an empty string.
            if (jsonProperty is JContainer)
            {
                try
                {
                    var container = (jsonProperty as JContainer);
                    if (container.Type == JTokenType.Array)
                    {
                        var list = container.ToObject<List<string>>();
                        return string.Join(Container.MultipleValueSeparator, list);
                    }
                    else
                    {
                        // A JObject becomes its JSON text.
                        return container.ToString();
                    }
                }
                catch(System.Exception)
                {
                    return string.Empty;
                }
            }
            else if (IsList(jsonProperty))
            {
                try
                {
                    var container = (jsonProperty as IList);
                    return string.Join(Container.MultipleValueSeparator, container);
                }
                catch (System.Exception)
                {
                    return string.Empty;
                }
            }
            else
            {
                try
                {
                    // Covers numbers, strings and booleans. A JSON null value throws
                    // NullReferenceException here and is returned as an empty string, so such a
                    // column is stored as empty text.
                    return jsonProperty.ToString();
                }
                catch (System.Exception)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Same type test as GetPropertyStringValue, but arrays and List&lt;T&gt; values become an
        /// ObservableCollection of DataTableItem instead of joined text. The dynamic result is
        /// either that collection or a string.
        /// </summary>
        private dynamic GetPropertyValue(object jsonProperty)
        {
            if (jsonProperty is JContainer)
            {
                try
                {
                    var container = (jsonProperty as JContainer);
                    if (container.Type == JTokenType.Array)
                    {
                        var list = container.ToObject<List<string>>();
                        ObservableCollection<DataTableItem> propertyValues = new ObservableCollection<DataTableItem>();
                        foreach (var item in list)
                        {
                            propertyValues.Add(new DataTableItem(item));
                        }
                        return propertyValues;
                    }
                    else
                    {
                        return container.ToString();
                    }
                }
                catch (System.Exception)
                {
                    return string.Empty;
                }
            }
            else if (IsList(jsonProperty))
            {
                try
                {
                    var container = (jsonProperty as IList);
                    ObservableCollection<DataTableItem> propertyValues = new ObservableCollection<DataTableItem>();
                    foreach (var item in container)
                    {
                        // Each element's ToString text becomes one item; a null element throws,
                        // and the whole value falls back to an empty string.
                        propertyValues.Add(new DataTableItem(item.ToString()));
                    }
                    return propertyValues;
                }
                catch (System.Exception)
                {
                    return string.Empty;
                }
            }
            else
            {
                try
                {
                    return jsonProperty.ToString();
                }
                catch (System.Exception)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// True only for generic types whose definition is List&lt;&gt;: a List&lt;int&gt; passes,
        /// while an array or an ArrayList does not.
        /// </summary>
        private bool IsList(object o)
        {
            if (o == null) return false;
            return o is IList &&
                   o.GetType().IsGenericType &&
                   o.GetType().GetGenericTypeDefinition().IsAssignableFrom(typeof(List<>));
        }
    }

    /// <summary>
    /// One table row, keyed by column name.
    /// </summary>
    public class DynamicModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public Dictionary<string, dynamic> data;

        public DynamicModel()
        {
            data = new Dictionary<string, dynamic>();
        }

        /// <summary>
        /// The setter raises PropertyChanged only when the whole dictionary is replaced. Adding or
        /// changing entries, as PopulateDeviceData does, raises nothing, and neither do writes
        /// through the public data field.
        /// </summary>
        public Dictionary<string, dynamic> Values
        {
            get
            {
                return data;
            }
            set
            {
                data = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Values"));
                }
            }
        }
    }
}
