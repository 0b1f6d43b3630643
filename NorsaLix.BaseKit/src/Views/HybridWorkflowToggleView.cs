/*
 * Drives a workflow toggle switch: a ToggleBaseView is built from the container, and a tap asks
 * for confirmation, flips the switch, stores the new state with a timestamp in device preferences
 * and sends the workflow data. Incoming workflow responses and streamed feature values set the
 * switch state and enable or disable it, and the switch is disabled whenever the device reports no
 * internet connection. A locally stored preference can override a streamed value for a limited
 * time, with a pending icon shown while the reported state differs from the requested one. The
 * same switch state feeds form validation, the form value and the extra send data.
 */
using System;

using Xamarin.Forms;
using NorsaLix.BaseKit.Utils.Helpers;
using System.Linq;
using NorsaLix.BaseKit.Services.Impl;
using NorsaLix.BaseKit.Elements;
using System.Threading.Tasks;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.Utils;
using System.Collections.Generic;
using NorsaLix.BaseKit.DTOs.Reporting;
using XLabs.Platform.Services;
using XLabs.Platform.Device;
using XLabs.Ioc;
using NorsaLix.BaseKit.Utils.Tools;

namespace NorsaLix.BaseKit.Views
{
    public class HybridWorkflowToggleView : AbstractWorkflowView<WorkflowToggleContainer, WorkflowResponse>, IFormElement, IViewLifecycle
    {
        private INetwork Network { get; set; }
        /// <summary>
        /// While this is false, which is its starting value, each data reload copies data.IsEnabled
        /// into the switch.
        /// </summary>
        private bool firstToggleSet = false;
        protected ErrorMessageService ErrorMessageService;
        private ToggleBaseView ToggleBaseView { get; set; }
        private View AlarmBadgeImg { get; set; }
        private View _syncIcon { get; set; }
        private ApplicationData ApplicationDataObj;
        private bool _alarmPending = false;


        /// <summary>
        /// Returns the switch state as "True" or "False", as produced by bool.ToString.
        /// </summary>
        public string GetFormValue()
        {
            return this.ToggleBaseView.IsSwitchEnabled.ToString();
        }
        public void ResetFormValue()
        { }
        public string GetFormKey()
        {
            return Container.FormKey;
        }
        /// <summary>
        /// Valid when no form check is configured, the check is disabled, or the switch matches the
        /// required ToggleState; for example, a ToggleState of true with the switch off is invalid.
        /// </summary>
        public async Task<bool> IsInputValid()
        {
            return await Task.Run(() =>
            {
                return Container.Formcheck == null ||
                !Container.Formcheck.Enabled ||
                Container.Formcheck.ToggleState == ToggleBaseView.IsSwitchEnabled;
            });
        }
        /// <summary>
        /// Meaningful after IsInputValid returned false, which can only happen when Formcheck is
        /// non-null.
        /// </summary>
        public string GetValidationErrorMessage()
        {
            return Container.Formcheck.Message;
        }

        /// <summary>
        /// CTOR
        /// </summary>
        public HybridWorkflowToggleView(WorkflowToggleContainer container) : base(container)
        {
            // initialize last app
            ApplicationDataObj = new ApplicationData();
            // The loaded ApplicationData supplies CurrentApp.Id, which keys the stored alarm
            // preferences in the click handler and in ManageAlarmFeedback.
            ApplicationDataObj.Load();
            ErrorMessageService = Resolver.Resolve<ErrorMessageService>();
        }

        /// <summary>
        /// Create main view
        /// </summary>
        protected override View OnCreateUIStructure(WorkflowToggleContainer container)
        {
            return CreateToggleView(container);
        }

        /// <summary>
        /// Create and configure toggle view
        /// </summary>
        private View CreateToggleView(WorkflowToggleContainer container)
        {
            ToggleBaseView = new ToggleBaseView(container, container.Images, container.TextInfo, container.IsReadOnly);
            // A tap that is not confirmed in the dialog leaves the switch, the stored preferences
            // and the sent data untouched.
            ToggleBaseView.Button.Clicked += async (sender, args) =>
            {                
                if (await WorkflowButtonConfirmationDialog(Container.confirmationSettings))
                {
                    // The new state is computed before the switch flips so the stored preference
                    // records the requested value; a switch that is off stores true.
                    var toggleStatus = !ToggleBaseView.IsSwitchEnabled;
                    AlarmHelper.SavePreferencesToLocalDevice(container.Id, DateTime.Now, toggleStatus, ApplicationDataObj.CurrentApp.Id);
                    ToggleBaseView.IsSwitchEnabled = ! ToggleBaseView.IsSwitchEnabled;
                    // The label text only changes when an off text is configured; it then shows
                    // TextOn or TextOff for the new state.
                    if (container.TextInfo.TextOff != null)
                    {
                        ToggleBaseView.Label.Text = ToggleBaseView.IsSwitchEnabled ? container.TextInfo.TextOn : container.TextInfo.TextOff;
                    }

                    // Sent after the flip, so GetAdditionalSendData reports the new state.
                    await SendData();
                }
            };
            // Starts off; the real state arrives through OnDataReloaded or ProcessStreamData.
            ToggleBaseView.IsSwitchEnabled = false;

            Network = Resolver.Resolve<IDevice>().Network;
            Network.InternetConnectionStatus();
            // Without internet the button is disabled from the start; OnDataReloaded re-checks
            // connectivity and enables it once the network is reachable.
            if (Network.InternetConnectionStatus() == NetworkStatus.NotReachable)
                ToggleBaseView.EnableButton(false);

            return ToggleBaseView;
        }


        /// <summary>
        /// OnWorkflowFinishedWithCallback
        /// </summary>
        public async override Task OnWorkflowFinished(WorkflowResponse data, bool navigate = true)
        {
            await Task.Yield();
        }

        /// <summary>
        /// OnDataReloadedAsync
        /// </summary>
        protected override async Task OnDataReloaded(WorkflowResponse data)
        {
            // Each reload re-checks connectivity: offline forces the switch off and disabled,
            // while online enables it.
            if (Network.InternetConnectionStatus() == NetworkStatus.NotReachable)
            {
                ToggleBaseView.EnableButton(false);
                SetSwitchStatus(false);
            }
            else
            {
                EnableSwitch(true);
                if (!firstToggleSet)
                {
                    // Stops the activity indicator before showing the server's state.
                    ToggleBaseView.SetActivitity(false);
                    SetSwitchStatus(data.IsEnabled);
                }
                else
                {
                    firstToggleSet = true;
                }
            }
            await Task.Yield();
        }

        /// <summary>
        /// OnClientDataReloadedAsync
        /// </summary>
        protected override async Task OnClientDataReloaded(ClientDataGenericResponse data)
        {
            // Any client data reload re-enables the switch, whatever its content.
            EnableSwitch(true);
        }

        /// <summary>
        /// OnDataErrorAsync
        /// </summary>
        protected override void OnDataErrorAsync(string message)
        {
            // On a data error the indicator stops and the switch is disabled but keeps its current
            // state.
            ToggleBaseView.SetActivitity(false);
            EnableSwitch(false);
        }

        /// <summary>
        /// OnWorkflowFinished
        /// </summary>
        public async override Task OnWorkflowFinishedWithoutCallback(bool navigate = true)
        {
            await Task.Yield();
            ToggleBaseView.SetActivitity(false);
        }

        /// <summary>
        /// Set switch status
        /// </summary>
        private void SetSwitchStatus(bool status)
        {
            ToggleBaseView.IsSwitchEnabled = status;
        }

        /// <summary>
        /// Enable/ Disable switch
        /// </summary>
        private void EnableSwitch(bool enabled)
        {
            ToggleBaseView.EnableButton(enabled);
        }

        /// <summary>
        /// Check if workflow is done
        /// </summary>
        public override bool IsWorkflowDone(WorkflowResponse data)
        {
            // The workflow counts as done once the response state equals the switch; a null
            // response is never done.
            var done = false;
            if (data != null)
            {
                if (ToggleBaseView.IsSwitchEnabled == data.IsEnabled)
                {
                    done = true;
                }
            }
            return done;
        }

        /// <summary>
        /// Get additional data to send
        /// </summary>
        protected override Dictionary<string, string> GetAdditionalSendData()
        {
            // Without a configured Key no extra field is sent; otherwise the key maps to "True" or
            // "False".
            if (string.IsNullOrWhiteSpace(Container.Key))
            {
                return new Dictionary<string, string>();
            }

            return new Dictionary<string, string>
            {
                {Container.Key, ToggleBaseView.IsSwitchEnabled.ToString()}
            };
        }

        /// <summary>
        /// Should position be ignored
        /// </summary>
        protected override bool IgnorePosition => Container.IgnorePosition;

        public override string SubmitFeedback
        {
            get
            {
                return Container.SubmitFeedback;
            }
        }

        public Task SpecialFormHandling()
        {
            return null;
        }

        // called from responsebased data view
        public async override Task ProcessStreamData(Dictionary<string, List<FeatureValue>> devicesWithFeatures)
        {
            // UI updates are queued to the main thread; the returned task completes after
            // yielding, not after the update has run.
            Device.BeginInvokeOnMainThread(() =>
            {
                var tuple = DataViewTools.CheckIfStreamingFirstValueExistsAndReturnIt(devicesWithFeatures);
                // Item1 tells whether a first streamed value exists and Item2 carries it; when no
                // value exists the switch is disabled and turned off.
                if (tuple.Item1){
                    EnableSwitch(true);
                    // A bool is applied from the first entry of the first feature list; values
                    // that are neither bool nor string leave the switch enabled with its state
                    // unchanged.
                    if (tuple.Item2 is Boolean b)
                    {
                        SetSwitchStatus((bool)devicesWithFeatures.Values.First()[0].featureValue);
                        ManageAlarmFeedback();
                    }
                    else if (tuple.Item2 is String s)
                    {
                        // Boolean.TryParse accepts "true" or "false" in any letter case; a string
                        // such as "1" fails and disables the switch and turns it off.
                        if (Boolean.TryParse(s, out var v))
                        {
                            SetSwitchStatus(v);
                            ManageAlarmFeedback();
                        } else
                        {
                            EnableSwitch(false);
                            SetSwitchStatus(false);
                        }
                    }
                }
                else{
                    EnableSwitch(false);
                    SetSwitchStatus(false);
                }
            });
            await Task.Yield();
        }

        public void OnAppearing()
        {
            // Each time the view appears the switch is shown disabled and off until fresh data or
            // a stream value arrives.
            EnableSwitch(false);
            SetSwitchStatus(false);
        }

        private void ManageAlarmFeedback()
        {
            // Only acts when a preference was stored for this container and the current app, which
            // happens on each confirmed tap.
            if (AlarmHelper.DoesPreferenceExist(Container.Id, ApplicationDataObj.CurrentApp.Id))
            {
                (DateTime Timestamp, bool IsEnabled) alarmPreference = AlarmHelper.GetAlarmPreference(Container.Id, ApplicationDataObj.CurrentApp.Id);


                // The preference is honoured for StorageDuration minutes: saved at 10:00 with a
                // duration of 5, it applies until 10:05; after that this method changes nothing,
                // including the pending icon.
                if (alarmPreference.Timestamp.AddMinutes(Container.AlarmFeedbackConfig.StorageDuration) > DateTime.Now)
                {
                    // When feedback is enabled and the reported state differs from the stored
                    // request, the switch shows the requested state with a pending icon; otherwise
                    // the icon is removed.
                    if (Container.AlarmFeedbackConfig.EnableFeedback && AlarmHelper.HasPreferenceToggleStatusChanged(ToggleBaseView.IsSwitchEnabled, alarmPreference))
                    {
                        SetSwitchStatus(alarmPreference.IsEnabled);
                        ShowPendingInfo();
                        return;
                    }
                    RemovePendingInfo();
                }
            }
        }

        /// <summary>
        /// Rotates the view in six 60-degree steps of 500 ms each, resetting the rotation to 0 once
        /// it reaches 360, and repeats while running is true.
        /// </summary>
        async Task SpinnerAnimation(View image, bool running)
        {
            while (running)
            {
                for (int i = 1; i < 7; i++)
                {
                    if (image.Rotation >= 360)
                    {
                        image.Rotation = 0;
                    }
                    await image.RotateTo(i * 60, 500, Easing.Linear);
                }
            }
        }

        private void ShowPendingInfo()
        {
            ToggleBaseView.ShowPendingIcon();
        }

        private void RemovePendingInfo()
        {
            ToggleBaseView.HidePendingIcon();
        }

        public void OnDisappearing()
        {
            //left empty, no need to implement
        }

    }

}
