/*
 * Shows a cached image whose source is chosen from a numeric value: values arriving from workflow
 * data or from a stream are matched against the container's Condition ranges, each with its own
 * image address, and the container's default Url is used when no condition applies. All source
 * changes run on the main thread and call ReloadImage so the new source is loaded. A data text of
 * "-" empties the image, and the image source is cleared each time the view appears.
 */
using FFImageLoading.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs.Reporting;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Services.Impl;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.Utils.Tools;
using Xamarin.Forms;
using XLabs.Ioc;

namespace NorsaLix.BaseKit.Views
{
    class ImageDataView : AbstractDataView<ImageDataContainer, ImageDataResponse, ClientDataGenericResponse>, IViewLifecycle
    {
        public double? DownsampleWidth { get; set; }
        private CachedImage cachedImage;

        protected ErrorMessageService ErrorMessageService;

        public ImageDataView(ImageDataContainer container) : base(container)
        {
            ErrorMessageService = Resolver.Resolve<ErrorMessageService>();
        }
        protected override View OnCreateUIStructure(ImageDataContainer container)
        {
            cachedImage = new CachedImage();
            cachedImage.Aspect = Aspect.AspectFit;
            // The default Url is loaded as soon as the structure is built, before any data
            // arrives.
            cachedImage.Source = ImageSource.FromUri(new Uri(container.Url));
            cachedImage.FadeAnimationEnabled = container.FadeEnabled;

            return cachedImage;
        }

        public override async Task ProcessStreamData(Dictionary<string, List<FeatureValue>> devicesWithFeatures)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Only the first entry of the first feature list is used; an empty dictionary, an
                // empty list, a null entry or a null value leaves the image unchanged.
                if (devicesWithFeatures.Values.FirstOrDefault() != null
                    && (devicesWithFeatures.Values.FirstOrDefault().Any())
                    && devicesWithFeatures.Values.FirstOrDefault()[0] != null
                    && devicesWithFeatures.Values.FirstOrDefault()[0].featureValue != null)
                {
                    var resultValue = devicesWithFeatures.Values.FirstOrDefault()[0].featureValue.ToString();
                    // Without a Condition list the streamed value is ignored and the default Url
                    // is shown.
                    if (resultValue != null && Container.Condition != null)
                    {
                        SetImage(resultValue);
                    }
                    else
                    {
                        cachedImage.Source = ImageSource.FromUri(new Uri(Container.Url));
                        cachedImage.ReloadImage();
                    }
                }
            });
            await Task.Yield();
        }

        protected override Task OnClientDataReloaded(ClientDataGenericResponse data)
        {
            return Task.CompletedTask;
        }

        protected async override Task OnDataReloaded(ImageDataResponse data)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // A text of "-" empties the source, and this takes priority over any conditions.
                if (data != null && data.Text != null && data.Text.Equals("-"))
                {
                    cachedImage.Source = "";
                    cachedImage.ReloadImage();
                }
                else if (data != null && data.Text != null && Container.Condition != null)
                {
                    SetImage(data.Text);
                }
                else
                {
                    // A null response or null text falls back to the default Url.
                    cachedImage.Source = ImageSource.FromUri(new Uri(Container.Url));
                    cachedImage.ReloadImage();
                }
            });
            await Task.Yield();

        }

        /// <summary>
        /// The first condition whose inclusive MinValue to MaxValue range holds the parsed integer
        /// wins: with ranges 0..10 and 5..20, the value 7 picks the first image, while 25 matches
        /// none and shows the default Url.
        /// </summary>
        protected virtual void SetImage(string data)
        {
            if (Container.Condition != null)
            {
                try
                {
                    var value = Int32.Parse(data);
                    bool imageFound = false;

                    foreach (var cond in Container.Condition)
                    {
                        if (value >= cond.MinValue && value <= cond.MaxValue)
                        {
                            cachedImage.Source = ImageSource.FromUri(new Uri(cond.Url));
                            cachedImage.ReloadImage();
                            imageFound = true;
                            break;
                        }
                    }

                    if (!imageFound)
                    {
                        cachedImage.Source = ImageSource.FromUri(new Uri(Container.Url));
                        cachedImage.ReloadImage();
                    }
                }
                catch (FormatException)
                {
                    // Text that is not an integer, such as "7.5" or "abc", shows the default Url.
                    cachedImage.Source = ImageSource.FromUri(new Uri(Container.Url));
                    cachedImage.ReloadImage();
                }
            }
            else
            {
                cachedImage.Source = ImageSource.FromUri(new Uri(Container.Url));
                cachedImage.ReloadImage();
            }
        }

        public void OnAppearing()
        {
            // Clearing on appear leaves the image blank until the next data reload or stream value
            // sets a source.
            cachedImage.Source = null;
        }

        public void OnDisappearing()
        {
            //left empty, no need to implement
        }
    }
}
