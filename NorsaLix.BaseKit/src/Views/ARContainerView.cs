/*
 * Hosts an AR camera view and overlays child container views and cursor images on it as recognized
 * targets appear and disappear. The constructor indexes the child container definitions by Id,
 * adds an ARView sized to the container, subscribes to its three target events, and queues a
 * download of the target dataset. When a target becomes visible, its TrackableConfig from
 * TargetToChildrenMapping drives a workflow update, a built child view and a cursor image. Views
 * are kept per target name, so each is added once and removed when the target becomes invisible.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Renderers;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Utils.Tools;
using NorsaLix.BaseKit.Views.Builders;
using XLabs.Ioc;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views
{
    public class ARContainerView : RelativeLayout, IAppStateAware
    {  
        /// <summary>
        /// Child container definitions keyed by their Id, filled once in the constructor and looked
        /// up by TrackableConfig.ViewId when a target appears.
        /// </summary>
        private Dictionary<string, ViewContainer> ChildContainers { get; set; }
        private ARView ARView { get; set; }
        private Func<string, Task> navigationFunc;
        /// <summary>
        /// Child views currently on screen, keyed by target name, so a repeated visible event
        /// doesn't add a second copy.
        /// </summary>
        private Dictionary<string, View> ChildContainerViews { get; set; }
        private Dictionary<string, View> CursorMapping { get; set; }
        private ARContainer ARContainer { get; set; }
        private Dictionary<string, IDataAware> dataAwareViews;
        ViewContainer parentContainer;

        private LandaRialication LandaRialication { get; set; }
        private DeviceSelection DeviceSelection { get; set; }


        public ARContainerView(ARContainer container, Func<string, Task> navigationFunc, Dictionary<string, IDataAware> dataAwareViews, ViewContainer parentContainer, LandaRialication landaRia, DeviceSelection deviceSelection)
        {
            this.ARContainer = container;
            this.navigationFunc = navigationFunc;
            this.dataAwareViews = dataAwareViews;
            this.parentContainer = parentContainer;
            LandaRialication = landaRia;
            DeviceSelection = deviceSelection;

            ChildContainerViews = new Dictionary<string, View>();
            CursorMapping = new Dictionary<string, View>();
            ChildContainers = new Dictionary<string, ViewContainer>();
            // Children without an Id are skipped, so no target can ever show them; with a
            // duplicate Id the last child wins.
            foreach (var cont in container.Children)
            {
                if (cont.Id != null)
                {
                    ChildContainers[cont.Id] = cont;
                }
            }
            var size = UITools.CalculateAbsoluteSize(container.Size, true);
            this.ARView = new ARView();
            this.ARView.TargetBecameVisible += OnTargetBecameVisible;
            this.ARView.TargetBecameInvisible += OnTargetBecameInvisible;
            this.ARView.TargetVisible += OnTargetVisible;
            this.Children.Add(ARView, Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(size.Width), Constraint.Constant(size.Height));
            // The download is queued on the main thread and runs after the constructor returns, so
            // the view exists before any tracker data is loaded.
            Device.BeginInvokeOnMainThread(async () => {
                await DownloadDataset(container);
            });
        }

        async Task DownloadDataset(ARContainer container)
        {
            // Both the .dat and the .xml URL must be non-blank; otherwise nothing is downloaded
            // and the tracker gets no data.
            if ((!string.IsNullOrWhiteSpace(container.DataUrlDat)) && (!string.IsNullOrWhiteSpace(container.DataUrlXml)))
            {
                var dat = await Resolver.Resolve<IARImageTargetService>().DownloadDatabaseAsync(container.Id, container.DataUrlXml, container.DataUrlDat);
                if (dat != null)
                {
                    Resolver.Resolve<IARService>().LoadTrackerData(dat);
                }
            }
        }

        private void OnTargetBecameVisible(object sender, string targetName)
        {
            TrackableConfig config = null;
            var targetConfigFound = ARContainer.TargetToChildrenMapping.TryGetValue(targetName, out config);
            // The workflow update goes out on every visible event for the target, even when its
            // child view is already shown.
            if(config != null && !string.IsNullOrEmpty(config.WorkflowKey))
            {
                SendData(config);
            }


            if (!ChildContainerViews.ContainsKey(targetName))
            {
                // A target with no mapping, or whose ViewId names no child container, shows no
                // child view.
                if (targetConfigFound && ChildContainers.ContainsKey(config.ViewId))
                {
                    var childContainer = ChildContainers[config.ViewId];
                    var builderParam = new AbstractContainerViewBuilderParams
                    {
                        Container = childContainer,
                        ParentContainer = parentContainer,
                        NavigationFunc = navigationFunc,
                        DataAwareViews = dataAwareViews,
                        LandaRialication = this.LandaRialication,
                        DeviceSelection = this.DeviceSelection
                    };
                    var builder = new AbstractContainerViewBuilder(builderParam);
                    var childContainerView = builder.Build();
                    // The child fills a box at the layout's top-left, sized from the child
                    // container's own Size rather than from the AR view.
                    var size = UITools.CalculateAbsoluteSize(childContainer.Size, true);
                    this.Children.Add(childContainerView, Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(size.Width), Constraint.Constant(size.Height));
                    ChildContainerViews[targetName] = childContainerView;
                    var dataAwareView = childContainerView as IDataAware;
                    if (dataAwareView != null)
                    {
                        Device.BeginInvokeOnMainThread(async () => {
                            await dataAwareView.ReloadDataAsync(false);
                        });
                    }
                }
            }

            // A cursor is added at most once per target while it stays visible; OnTargetVisible
            // then shifts it with translations.
            if (config != null && !string.IsNullOrWhiteSpace(config.CursorImage) && !CursorMapping.ContainsKey(targetName))
            {
                var image = new Image
                {
                    Source = ImageSource.FromUri(UITools.GetImageUri(config.CursorImage)),
                    WidthRequest = 70,
                    HeightRequest = 70,
                };
                this.Children.Add(image, Constraint.Constant(200), Constraint.Constant(0), Constraint.Constant(70), Constraint.Constant(70));

                CursorMapping[targetName] = image;
            }
        }

        private void OnTargetVisible(object sender, TargetVisibleEventArgs evArgs)
        {
            View child;
            if (CursorMapping.TryGetValue(evArgs.TrackableName, out child))
            {
                // Position.Key becomes the X offset, and Position.Value plus the cursor's rendered
                // height becomes the Y offset: position (50, 120) with a height of 70 gives a
                // TranslationY of 190.
                child.TranslationX = evArgs.Position.Key;
                child.TranslationY = evArgs.Position.Value + child.Height;
            }
        }

        private async Task SendData(TrackableConfig trackableConfig)
        {
            var dictionary = new Dictionary<string, string>
            {
                {trackableConfig.WorkflowKey, trackableConfig.WorkflowValue},
            };

            var backgroundSenderService = Resolver.Resolve<IBackgroundSenderService>();
            await backgroundSenderService.SendManualUpdate(true, dictionary);
        }

        private void OnTargetBecameInvisible(object sender, string targetName)
        {
            // Both the child view and the cursor are removed and forgotten, so a later visible
            // event builds them again.
            if (ChildContainerViews.ContainsKey(targetName)){
                this.Children.Remove(ChildContainerViews[targetName]);
                ChildContainerViews.Remove(targetName);
            }
            if (CursorMapping.ContainsKey(targetName)){
                this.Children.Remove(CursorMapping[targetName]);
                CursorMapping.Remove(targetName);
            }
        }

        public void OnSuspended()
        {
            var service = Resolver.Resolve<IARService>();
            // The tracker is stopped only when the service reports PauseOnSuspend, and OnResumed
            // uses the same check, so stop and start stay paired.
            if (service.PauseOnSuspend())
            {
                service.StopTracker();
            }
        }

        public void OnResumed()
        {
            var service = Resolver.Resolve<IARService>();
            if (service.PauseOnSuspend())
            {
                service.StartTracker();
            }
        }
    }


    
}
