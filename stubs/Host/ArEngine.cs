// Stand-in for the AR engine (the image-target tracker behind IARService and the ARView renderer
// on the phone): loads the downloaded target database and, on the host's `track TARGET` command,
// reports a target of that database as tracked to the AR view on the screen.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Views;
using Xamarin.Forms;

namespace Host
{
    public sealed class ArEngine : IARService
    {
        private readonly HashSet<string> _targets = new HashSet<string>();

        public bool IsInitialized { get; private set; }

        public bool IsTracking { get; private set; }

        public void InitTracker()
        {
            IsInitialized = true;
        }

        public void StartTracker()
        {
            IsTracking = true;
        }

        public void StopTracker()
        {
            IsTracking = false;
        }

        /// <summary>
        /// The database's xml names its image targets; the tracker runs once one is loaded.
        /// </summary>
        public bool LoadTrackerData(string trackingFilePath)
        {
            if (!File.Exists(trackingFilePath))
            {
                return false;
            }
            _targets.Clear();
            _targets.UnionWith(XDocument.Load(trackingFilePath).Descendants("ImageTarget").Select(target => (string)target.Attribute("name")));
            IsInitialized = IsTracking = true;
            return true;
        }

        public bool PauseOnSuspend()
        {
            return true;
        }

        public string Track(Element page, string target)
        {
            ARView view = Find(page);
            if (view == null || !IsTracking)
            {
                return "no AR view is tracking";
            }
            if (!_targets.Contains(target))
            {
                return "no target " + target + " in the loaded database";
            }
            view.OnTargetBecameVisible(target);
            return null;
        }

        private static ARView Find(Element element)
        {
            return element as ARView ?? ((IElementController)element)?.LogicalChildren.Select(Find).FirstOrDefault(view => view != null);
        }
    }
}
