/*
 * Presents incoming push payloads as alerts or action sheets on the current page and reports the
 * user's answer back over a TCP connection. ShowPush picks a handler by push type on the main
 * thread and calls onFinished afterwards. Each handler shows its dialog and then posts the outcome
 * through PostData when the payload carries a DataUrl. GetJobsAsync returns a fixed list of sample
 * jobs.
 */
using System;
using NorsaLix.BaseKit.Logging;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Push;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorsaLix.BaseKit.Pages;
using Xamarin.Forms;
using NorsaLix.BaseKit.Language;
using Xamarin.Essentials;
using XLabs.Ioc;

namespace NorsaLix.BaseKit.Services.Impl
{
    public class JobServiceImpl : IJobService
    {
        /// <summary>
        /// Resolved lazily by the Loca property on first access.
        /// </summary>
        private ILocaService loca;
        const string protocolVersion = "1.0";
        /// <summary>
        /// Read on every access, so dialogs appear on whatever page is current at that moment.
        /// </summary>
        private Page AlertSheetPage => BaseContentPage.Current;

        public ILocaService Loca
        {
            get
            {
                if (loca == null)
                {
                    loca = Resolver.Resolve<ILocaService>();
                }
                return loca;
            }
        }


        /// <summary>
        /// Returns three fixed jobs, one for each of the push types Info, Url and YesNo. Task.Yield
        /// makes the method complete asynchronously.
        /// </summary>
        public async Task<List<Job>> GetJobsAsync()
        {
            var jobs = new List<Job>();

            jobs.Add(new Job() { Type = PushPayload.PushType.Info, Message = "Job 1 - Simple Info", Key = "key1" });
            jobs.Add(new Job()
            {
                Type = PushPayload.PushType.Url,
                Message = "Job 2 - URL",
                Key = "key2",
                Url = "http://www.jobs-sample.example"
            });
            jobs.Add(new Job() { Type = PushPayload.PushType.YesNo, Message = "Job 3 - Yes or No", Key = "key3" });

            await Task.Yield();

            return jobs;
        }

        /// <summary>
        /// Does nothing when there is no current page, and in that case onFinished is not called.
        /// Types other than Info, Url and YesNo show nothing but still call onFinished.
        /// </summary>
        public void ShowPush(PushPayload payload, Action onFinished = null)
        {
            if (AlertSheetPage != null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    switch (payload.Type)
                    {
                        case PushPayload.PushType.Info:
                            await HandlePushInfo(payload);
                            break;
                        case PushPayload.PushType.Url:
                            await HandlePushUrl(payload);
                            break;
                        case PushPayload.PushType.YesNo:
                            await HandlePushYesNo(payload);
                            break;
                        default:
                            break;
                    };

                    onFinished?.Invoke();
                });
            }
        }

        /// <summary>
        /// OK and CANCEL are both offered as ordinary buttons. accepted is true only when OK was
        /// tapped, so cancelling or dismissing the sheet sends false.
        /// </summary>
        private async Task HandlePushYesNo(PushPayload payload)
        {
            var buttonOK = Language.Language.Instance.GetText("OK");
            var buttonCancel = Language.Language.Instance.GetText("CANCEL");

            var result = await AlertSheetPage.DisplayActionSheet(payload.Message, null, null, buttonOK, buttonCancel);

            await PostData(payload, result == buttonOK);
        }

        /// <summary>
        /// Handles the answer the same way as HandlePushYesNo. The URL is opened only after the
        /// answer has been posted, and only when OK was chosen and a URL is present.
        /// </summary>
        private async Task HandlePushUrl(PushPayload payload)
        {
            var buttonOK = Language.Language.Instance.GetText("OK");
            var buttonCancel = Language.Language.Instance.GetText("CANCEL");

            var result = await AlertSheetPage.DisplayActionSheet(payload.Message, null, null, buttonOK, buttonCancel);

            await PostData(payload, result == buttonOK);

            if (result == buttonOK && !string.IsNullOrEmpty(payload.Url))
            {
                Device.OpenUri(new Uri(payload.Url));
            }
        }
        
        /// <summary>
        /// Works like the overload above, but Info pushes can be confirmed without a dialog when
        /// show is false. Silent pushes go to HandleSilentPush with show set to false.
        /// </summary>
        public void ShowPush(PushPayload payload, Action onFinished = null, bool show = true)
        {
            if (AlertSheetPage != null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    switch (payload.Type)
                    {
                        case PushPayload.PushType.Info:
                            await HandlePushInfo(payload, show);
                            break;
                        case PushPayload.PushType.Url:
                            await HandlePushUrl(payload);
                            break;
                        case PushPayload.PushType.YesNo:
                            await HandlePushYesNo(payload);
                            break;
                        case PushPayload.PushType.Silent:
                            await HandleSilentPush(payload, false);
                            break;
                        default:
                            break;
                    };

                    onFinished?.Invoke();
                });
            }
        }

        private async Task HandleSilentPush(PushPayload payload, bool show)
        {
        }



        /// <summary>
        /// The sheet offers OK as its cancel button, and the answer is always posted as accepted,
        /// whatever the user does.
        /// </summary>
        private async Task HandlePushInfo(PushPayload payload)
        {
            var buttonOK = Language.Language.Instance.GetText("OK");
            await AlertSheetPage.DisplayActionSheet(payload.Message, buttonOK, null);

            await PostData(payload, true);
        }

        /// <summary>
        /// When show is false no alert appears, yet the push is still confirmed as accepted.
        /// </summary>
        private async Task HandlePushInfo(PushPayload payload, bool show)
        {
            var buttonOK = Language.Language.Instance.GetText("OK");

            var title = Language.Language.Instance.GetText("POPUP_INFO_TITLE");            

            if (show)
            {
                var message = payload.Message;
                await AlertSheetPage.DisplayAlert(title, message, buttonOK);
            }

            await PostData(payload, true);
        }


        /// <summary>
        /// Sends a confirmation only when DataUrl is set. The values identifier, accepted ("True"
        /// or "False"), protocol version and device name are placed in a PushConfirmRequest under
        /// the unique device id.
        /// </summary>
        private async Task PostData(PushPayload payload, bool accepted)
        {
            if (!string.IsNullOrEmpty(payload.DataUrl))
            {
                Dictionary<string, string> values = new Dictionary<string, string>();
                values["identifier"] = payload.Key;
                values["accepted"] = accepted.ToString();
                values["version"] = protocolVersion;
                values["devicename"] = Resolver.Resolve<XLabs.Platform.Device.IDevice>().Name;

                PushConfirmRequest request = new PushConfirmRequest();
                var uuid = Resolver.Resolve<IDeviceInfosService>().GetUniqueDeviceId();
                request.Add(uuid, values);

                // Only the scheme, host and port of DataUrl are used; its path and query are
                // dropped. A URI without an explicit port gives the scheme's default port, or -1
                // for schemes Uri does not know.
                var handshakePort = new Uri(payload.DataUrl);

                await Resolver.Resolve<ITcpClient>().SendData(handshakePort.Scheme, handshakePort.Host, handshakePort.Port, request);
            }
        }
    }
}
