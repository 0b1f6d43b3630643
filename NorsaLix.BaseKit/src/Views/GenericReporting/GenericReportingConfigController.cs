/*
 * Holds reporting settings per id, and notifies the clients bound to each id when its config
 * changes. ActiveConfigs keeps the latest config for each id. ClientMapping maps each id to its
 * clients, keyed by ClientId. A client gets OnConfigChanged only after BindClient has been called
 * for that id. Configs and bindings are separate, so a config can be stored before any client is
 * bound.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;

namespace NorsaLix.BaseKit.Views.GenericReporting
{
    public class GenericReportingConfig
    {
        public long FromTimeStamp { get; set; }
        long _until_ts;
        /// <summary>
        /// If the time settings say "NOW" (in any letter case), each read recomputes whole UTC
        /// seconds since 1970 and overwrites the stored value. Otherwise the value that was last
        /// set is returned.
        /// </summary>
        public long UntilTimeStamp
        {
            get
            {
                if (GenericReportingTime != null && !string.IsNullOrEmpty(GenericReportingTime.ToTimeStamp) && GenericReportingTime.ToTimeStamp.ToUpper() == "NOW")
                {
                    _until_ts = (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
                }
                return _until_ts;

            }
            set
            {
                _until_ts = value;
            }
        }
        public bool IsUpdateLastPosition { get; set; }
        public bool LoadByTime { get; set; }
        public GenericReportingTime GenericReportingTime { get; set; }
        public List<SelectableMapRoute> SelectedRoutes { get; set; }
        public string SelectedTimeFrame { get; set; }
        public GenericReportingTrip SelectedTrip { get; set; }
        public bool ShowTracks { get; set; }
        public List<DeviceDto> Devices { get; set; } = new List<DeviceDto>();
    }

    public class GenericReportingConfigController
    {
        Dictionary<string, GenericReportingConfig> ActiveConfigs { get; set; }
        /// <summary>
        /// Outer key is the config id, inner key is the client's ClientId.
        /// </summary>
        Dictionary<string, Dictionary<string, IGenericReportingClient>> ClientMapping { get; set; }

        public GenericReportingConfigController()
        {
            ActiveConfigs = new Dictionary<string, GenericReportingConfig>();
            ClientMapping = new Dictionary<string, Dictionary<string, IGenericReportingClient>>();
        }

        /// <summary>
        /// Returns null when no config has been stored for the id.
        /// </summary>
        public GenericReportingConfig GetConfig(string id)
        {
            if (ActiveConfigs.ContainsKey(id))
            {
                return ActiveConfigs[id];
            }
            return null;
        }

        /// <summary>
        /// Always stores the config, even when reload is false. With reload, the bound clients are
        /// awaited one after another. An exception from any client ends the loop and is not passed
        /// on.
        /// </summary>
        public async Task ConfigChanged(string id, GenericReportingConfig config, bool reload = true)
        {
            ActiveConfigs[id] = config;
            if (reload)
            {
                if (ClientMapping.ContainsKey(id))
                {
                    try
                    {
                        foreach (var item in ClientMapping[id])
                        {
                            await item.Value.OnConfigChanged(config);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// False for a null id, an unknown id, or a ClientId not bound under that id.
        /// </summary>
        public bool IsClientBound(string id, IGenericReportingClient client)
        {
            if (id == null)
            {
                return false;
            }
            if (!ClientMapping.ContainsKey(id))
            {
                return false;
            }
            if (!ClientMapping[id].ContainsKey(client.ClientId))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A null id is ignored. If a ClientId is already bound, the first client is kept and the
        /// new one is not added.
        /// </summary>
        public void BindClient(string id, IGenericReportingClient client)
        {
            if (id == null)
            {
                return;
            }
            if (!ClientMapping.ContainsKey(id))
            {
                ClientMapping[id] = new Dictionary<string, IGenericReportingClient>();
            }
            if (!ClientMapping[id].ContainsKey(client.ClientId))
            {
                ClientMapping[id].Add(client.ClientId, client);
            }
        }

        /// <summary>
        /// Removes by ClientId, so any client with the same ClientId clears the binding.
        /// </summary>
        public void UnbindClient(string id, IGenericReportingClient client)
        {
            if (id == null || client == null)
            {
                return;
            }
            if (!ClientMapping.ContainsKey(id))
            {
                return;
            }
            if (!ClientMapping[id].ContainsKey(client.ClientId))
            {
                return;
            }
            ClientMapping[id].Remove(client.ClientId);
        }

        /// <summary>
        /// Drops all configs and all bindings. Clients must be bound again to receive changes.
        /// </summary>
        public void Clear()
        {
            ActiveConfigs.Clear();
            ClientMapping.Clear();
        }
    }
}
