using System.Collections.Generic;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs.Reporting;

namespace NorsaLix.BaseKit.Views
{
    public interface IDataAware
    {
        string CallbackGroup { get; }
        /// <summary>
        /// force defaults to false, so a forced reload needs an explicit true.
        /// </summary>
        Task ReloadDataAsync(bool force = false);
        void CancelReload();
        void ResumeReload();
        /// <summary>
        /// Filters are switched one at a time, by id and an enabled flag.
        /// </summary>
        void SetFilter(string filterId, bool enabled);
        NorsaLix.BaseKit.Elements.StreamDataConfig GetStreamConfig();
        
        /// <summary>
        /// Processes Stream data received from the backend.
        /// </summary>
        /// <param name="devicesWithFeatures">The devices with their assosiated values that were received.</param>
        Task ProcessStreamData(Dictionary<string, List<FeatureValue>> devicesWithFeatures);
    }
}
