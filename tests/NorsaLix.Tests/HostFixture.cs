using System;
using System.IO;
using System.Threading.Tasks;
using Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorsaLix.Tests
{
    /// <summary>
    /// Starts a head in the host against a fresh portal replacement, with empty phone storage.
    /// </summary>
    public static class Hosts
    {
        public static Task<HostSession> StartAsync(string head = "LandaRia", string dataFolder = null)
        {
            dataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "norsalix-tests", Guid.NewGuid().ToString("N"));
            return HostSession.StartAsync(head, null, dataFolder);
        }
    }
}
