/*
 * Synchronization contract: certificates, configuration, device setup and back URLs report
 * UpdateInfo with an int; IsUp2Date checks a key defaulting to "default"; SyncDataToTheServer
 * yields UpdateInfo over a list of BaseRecord types.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Views.OnBoarding;

namespace NorsaLix.BaseKit.Services
{
    public interface ISynchService
    {
        Task<UpdateInfo<int>> SynchCertifiactes();
        Task<bool> IsUp2Date<T>(string key = "default") where T : class;
        Task<UpdateInfo<List<T>>> SyncDataToTheServer<T> () where T : BaseRecord, new ();
        Task<bool> Data2Send();
        Task<UpdateInfo<int>> SynchConfiguration();
        Task<UpdateInfo<int>> SynchDeviceSetup();
        Task<UpdateInfo<int>> SynchBackURLs();
    }
}
