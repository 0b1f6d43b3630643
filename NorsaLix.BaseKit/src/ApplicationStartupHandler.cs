/*
 * Clears cached data when the app version changes. Handle compares the version stored under
 * app_version with BuildInfo.FullVersion. When they differ, it flushes the async cache, deletes
 * the stored entries that IsFileToDelete selects, and records the current version. Both services
 * are resolved in the constructor, so the XLabs Resolver must be ready before construction.
 */
using System.Text.RegularExpressions;

using XLabs.Caching;
using NorsaLix.BaseKit.Services;

using XLabs.Ioc;

namespace NorsaLix.BaseKit
{
    public class ApplicationStartupHandler
    {
        private const string cachePathAppVersion = "app_version";        

        protected IAsyncSimpleCache Cache { get; private set; }
        private IDataPersistenceService PersistenceService { get; set; }
        /// <summary>
        /// Name prefixes to delete; "cached_user" also covers every name that starts with
        /// "cached_user_login_".
        /// </summary>
        private string[] ClearCacheFiles = new string[]
        {
            ApplicationData.pathApplicationsInfo,
            "cached_user_login_",
            "cached_user"
        };

        public ApplicationStartupHandler()
        {
            PersistenceService = Resolver.Resolve<IDataPersistenceService>();
            Cache = Resolver.Resolve<IAsyncSimpleCache>();
        }

        public void Handle()
        {
            if (GetCachedAppVersion() != BuildInfo.FullVersion)
            {
                // ClearCache is async void, so CacheAppVersion runs as soon as ClearCache reaches
                // an unfinished await. The file sweep may therefore finish after Handle returns.
                ClearCache();
                CacheAppVersion();
            }
        }

        private void CacheAppVersion()
        {
            PersistenceService.Save(cachePathAppVersion, BuildInfo.FullVersion);
        }

        private async void ClearCache()
        {
            await Cache.FlushAllAsync();

            ClearFileCache();
        }

        private void ClearFileCache()
        {
            foreach (string file in PersistenceService.GetAllFiles())
            {
                if (IsFileToDelete(file))
                {
                    PersistenceService.Delete(file);
                }
            }
        }

        /// <summary>
        /// True when the name starts with one of the prefixes or is exactly 32 characters of A–Z
        /// and 0–9. Unlike ApplicationData.IsFileToDelete, there is no suffix rule, so names ending
        /// in _conf or _map are kept here.
        /// </summary>
        private bool IsFileToDelete(string file)
        {
            Regex fileToDelteRegx = new Regex("^[A-Z0-9]*$");

            foreach (string cachedFile in ClearCacheFiles)
            {
                if (file.StartsWith(cachedFile))
                {
                    return true;
                }
                else if (file != null && fileToDelteRegx.IsMatch(file) && file.Length == 32)
                {
                    return true;
                }
            }

            return false;
        }
        
        private string GetCachedAppVersion()
        {
            return PersistenceService.Load<string>(cachePathAppVersion);
        }
    }
}
