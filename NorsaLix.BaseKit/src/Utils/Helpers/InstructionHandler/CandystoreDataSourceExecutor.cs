/*
 * Fetches one integer value per device and feature from a candystore data source and returns them
 * as an array. A parameter string names the data source, the feature and a device selector. The
 * time window starts at the LAST_14_DAYS code and ends at "yesterday". The device selector either
 * expands to every device in every group of the current app, or reads a single id from the
 * key-value store. A query URL with limit=1 is built, and the first message of each feature of
 * each device is collected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.Utils.Converters;
using NorsaLix.BaseKit.Utils.Tools;
using XLabs.Ioc;

namespace NorsaLix.BaseKit.Utils.Helpers.InstructionHandler
{
    public class CandystoreDataSourceExecutor : IDataSourceExecutor
    {
        /// <summary>
        /// Filled from the IoC resolver in the constructor; the public setter lets a caller swap in
        /// another client after construction.
        /// </summary>
        public ITMatixClient NorsaLixClient { get; set; }

        public CandystoreDataSourceExecutor()
        {
            NorsaLixClient = Resolver.Resolve<ITMatixClient>();
        }

        public async Task<int[]> GetResults(string parameters)
        {
            //this code expects the format: x:dataSource;feature;device
            parameters = parameters.Remove(0, parameters.IndexOf(':') + 1);

            var sourceParams = parameters.Split(';');
            // Any other number of parts returns null rather than an empty array.
            if (sourceParams.Length != 3) return null;
            var from = DateTimeTools.GetUnixTimeStampWithRange("manual", DateTimeCodeConverter.CodeToDateTime("LAST_14_DAYS"));
            var to = DateTimeTools.UntilTimeStamp("yesterday", DateTimeCodeConverter.CodeToDateTime("now"), DateTimeCodeConverter.CodeToDateTime("now"), false);
            var applicationData = new ApplicationData();
            applicationData.Load();

            // Keyed by id, so a device listed in several groups is queried only once.
            var devices = new Dictionary<long, long>();
            var groups = await this.NorsaLixClient.GetDevicesAsync(applicationData.CurrentApp.Id, false, true, false);
            // This is a substring test, so any selector that contains "all" expands to every
            // device.
            if (sourceParams[2].Contains("all"))
            {
                for (var i = 0; i < groups.ResultList.Count; i++)
                {
                    foreach (var d in groups.ResultList[i].Devices)
                    {
                        devices[d.Id] = d.Id;
                    }
                }

            }
            else
            {
                // Otherwise the selector is a key in the key-value store whose stored value is the
                // device id. Convert.ToInt32 turns a null string into 0.
                var val = Resolver.Resolve<IKeyValueStoreService>().Load(sourceParams[2]);
                devices[Convert.ToInt32(val)] = Convert.ToInt32(val);
            }

            // Example: devices 1 and 2, feature 7 give
            // "/m_candystore/datasource/5/data/?start=F&end=T&devices=1&devices=2&features=7&limit=1".
            var url = BuildUrl(string.Format("/m_candystore/datasource/{0}/data/", sourceParams[0]), devices.Values.ToList(), new List<int>() { Convert.ToInt32(sourceParams[1]) }, from, to);
            var resultList = new List<int>();
            var result = await this.NorsaLixClient.GetDataAsync<CandyStoreResponse<string>>(url);
            // An error response yields an empty array, not null.
            if (!result.IsError())
            {
                foreach (var payloadDevice in result.Payload)
                {
                    foreach (var featureData in payloadDevice.Value)
                    {
                        foreach (var message in featureData.Value)
                        {
                            resultList.Add(Convert.ToInt32(message.Value));
                            // Only the first message per feature is taken; a value that is not an
                            // integer string makes Convert.ToInt32 throw.
                            break;
                        }
                    }
                }
            }
                return resultList.ToArray();
        }

        /// <summary>
        /// Repeats the devices and features keys once per value, in list order. The values are
        /// numbers and are appended without URL encoding.
        /// </summary>
        private String BuildUrl(String baseUrl, List<Int64> devices, List<int> features, Int64 from, Int64 to)
        {
            StringBuilder url = new StringBuilder(baseUrl);
            url.Append("?start=").Append(from).Append("&end=").Append(to);

            foreach (Int64 device in devices)
            {
                url.Append("&devices=").Append(device);
            }
            foreach (int feature in features)
            {
                url.Append("&features=").Append(feature);
            }
            url.Append("&limit=1");

            return url.ToString();
        }
    }
}
