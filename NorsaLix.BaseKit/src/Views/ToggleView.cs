/*
 * Adapts ToggleBaseView into a data-bound, form-capable element built from a ToggleContainer. A
 * tap flips the state, broadcasts the container's configured set_true or set_false actions to
 * other subscriber elements, and posts the new state to the container's data URL. Server reloads
 * and streamed device values write the state back into ToggleBaseView. As a form element it
 * reports the state as its value and checks it against the container's Formcheck.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs.Reporting;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.Impl;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.Utils.Tools;
using NorsaLix.BaseKit.Views.Builders;
using XLabs.Ioc;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views
{
    public class ToggleView : AbstractDataView<ToggleContainer, ToggleResponse, ClientDataGenericResponse>, IFormElement, IViewLifecycle
    {
        protected ErrorMessageService ErrorMessageService;

        public ToggleView(ToggleContainer container) : base(container)
        {
            ErrorMessageService = Resolver.Resolve<ErrorMessageService>();
        }

        private ToggleBaseView ToggleBaseView { get; set; }
        private Dictionary<string, List<string>> NotifyElements { get; set; }

       
        /// <summary>
        /// Builds the base view, attaches the click handler, applies the container's initial state
        /// and enabled flag, then fills the action lists read by the handler.
        /// </summary>
        protected override View OnCreateUIStructure(ToggleContainer container)
        {
            NotifyElements = new Dictionary<string, List<string>>();

            ToggleBaseView = new ToggleBaseView(container, container.Images, container.TextInfo, container.IsReadOnly);

            ToggleBaseView.Button.Clicked += async (sender, args) => {
                
                // Message background elements
                ToggleBaseView.IsSwitchEnabled = !ToggleBaseView.IsSwitchEnabled;
                if (ToggleBaseView.IsSwitchEnabled)
                {
                    if (NotifyElements.ContainsKey("set_true"))
                    {
                        foreach (var notifyAction in NotifyElements["set_true"])
                        {
                            ToggleBaseView.NotifyListeners(notifyAction);
                        }
                    }
                }
                else
                {
                    if (NotifyElements.ContainsKey("set_false"))
                    {
                        foreach (var notifyAction in NotifyElements["set_false"])
                        {
                            ToggleBaseView.NotifyListeners(notifyAction);
                        }
                    }
                }


                // Send new status to server
                if (!string.IsNullOrEmpty(container.DataUrl) && container.DataUrl != "/m_appbuilder")
                {
                    await PostData(new ToggleRequest { IsEnabled = ToggleBaseView.IsSwitchEnabled });
                }
            };
            ToggleBaseView.IsSwitchEnabled = container.ToggleStatus;
            // Overrides the enabled state the constructor derived from IsReadOnly, so
            // container.Enabled is what decides.
            ToggleBaseView.EnableButton(container.Enabled);

            if (container.ActionsSetTrue != null && container.ActionsSetTrue.Count > 0)
            {
                FillNotifyElements(container.ActionsSetTrue, "set_true");
            }

            if (container.ActionsSetFalse != null && container.ActionsSetFalse.Count > 0)
            {
                FillNotifyElements(container.ActionsSetFalse, "set_false");
            }

            return ToggleBaseView;
        }

        /// <summary>
        /// Each dictionary maps a target element id to an action, and each pair becomes the message
        /// name that the target's SubscribeActions listens for. Example: {"lamp": "enable"} adds
        /// "lamp" + separator + "enable". Entries are appended, so duplicates are kept and sent
        /// more than once.
        /// </summary>
        private void FillNotifyElements(List<Dictionary<string, string>> actions, string actionTrigger)
        {
            if (!NotifyElements.ContainsKey(actionTrigger))
            {
                NotifyElements.Add(actionTrigger, new List<string>());
            }

            foreach (var action in actions)
            {
                foreach (var key in action.Keys)
                {
                    NotifyElements[actionTrigger].Add(key + DefaultSettings.SubscriberIdActionSeperator + action[key]);
                }
            }
        }

        /// <summary>
        /// Applies the server's state after yielding once; setting the state here does not post
        /// anything back.
        /// </summary>
        protected override async Task OnDataReloaded(ToggleResponse data)
        {
            await Task.Yield();
            ToggleBaseView.IsSwitchEnabled = data.IsEnabled;
        }

        protected override async Task OnClientDataReloaded(ClientDataGenericResponse data)
        {
            //Do nothing here.
        }

        /// <summary>
        /// On a data error the caption is set again from the current state, but only when TextOff
        /// is set, matching the IsSwitchEnabled setter.
        /// </summary>
        protected override void OnDataErrorAsync(string message)
        {
            if (Container.TextInfo.TextOff != null)
            {
                ToggleBaseView.Label.Text = ToggleBaseView.IsSwitchEnabled ? Container.TextInfo.TextOn : Container.TextInfo.TextOff;
            }
        }

        /// <summary>
        /// bool.ToString gives "True" or "False".
        /// </summary>
        public string GetFormValue()
        {
            return ToggleBaseView.IsSwitchEnabled.ToString();
        }

        public string GetFormKey()
        {
            return Container.FormKey;
        }

        public void ResetFormValue()
        {
            ToggleBaseView.IsSwitchEnabled = false;
        }

        /// <summary>
        /// Input is valid when the form check is disabled or the current state equals the required
        /// ToggleState.
        /// </summary>
        public async Task<bool> IsInputValid()
        {
            return await Task.Run(() => {
                return !Container.Formcheck.Enabled 
                    || Container.Formcheck.ToggleState == ToggleBaseView.IsSwitchEnabled;
            });
        }

        public string GetValidationErrorMessage()
        {
            return Container.Formcheck.Message;
        }

        public Task SpecialFormHandling()
        {
            return null;
        }

        /// <summary>
        /// The state update is marshaled to the main thread. A bool stream value sets the state, a
        /// value of another type leaves it unchanged, and no value sets it to off. The method
        /// yields without waiting for that update.
        /// </summary>
        public override async Task ProcessStreamData(Dictionary<string, List<NorsaLix.BaseKit.DTOs.Reporting.FeatureValue>> devicesWithFeatures) 
        {
            
            Device.BeginInvokeOnMainThread(()=> {
                var (isStreamingValueOfCorrectTypeExists, lastValue) = DataViewTools.CheckIfStreamingFirstValueExistsAndReturnIt(devicesWithFeatures);

                if (isStreamingValueOfCorrectTypeExists)
                {
                    if (lastValue is bool)
                    {
                        ToggleBaseView.IsSwitchEnabled = (bool)lastValue;
                    }
                }
                else
                {
                    ToggleBaseView.IsSwitchEnabled = false;
                }
                
            });

            await Task.Yield();
        }

        /// <summary>
        /// Each appearance resets the toggle to off until a reload or stream value sets it again.
        /// </summary>
        public void OnAppearing()
        {
            ToggleBaseView.IsSwitchEnabled = false;
        }

        public void OnDisappearing()
        {
            
        }

        
    }
}
