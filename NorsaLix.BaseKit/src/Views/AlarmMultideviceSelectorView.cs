/*
 * Shows a labeled alarm control and lets the user turn one alarm feature on or off for the groups
 * and devices of an application. On appearing it loads the groups and devices, marks each device
 * on or off from its last value of the container's feature, and reconciles locally stored alarm
 * preferences, which may show a notice. Tapping the switch or the button opens a popup with a
 * device selector over the shared group and device lists, after snapshotting their selection.
 * Submitting sends one update per device whose selection differs from that snapshot to the TMDC
 * host, then rereads the status and reports the outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorsaLix.BaseKit.Elements;
using Newtonsoft.Json.Linq;
using Syncfusion.SfDataGrid.XForms;
using Syncfusion.XForms.PopupLayout;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements.Reporting.Selectors;
using NorsaLix.BaseKit.Pages;
using NorsaLix.BaseKit.Reporting;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.Impl;
using NorsaLix.BaseKit.Services.Impl.Requests.Reporting;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.Utils.Helpers;
using NorsaLix.BaseKit.Views.Reporting.Selectors;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XLabs.Ioc;
using DatePicker = Xamarin.Forms.DatePicker;
using Device = Xamarin.Forms.Device;
using Grid = Xamarin.Forms.Grid;
using Picker = Xamarin.Forms.Picker;
using NorsaLix.BaseKit.Language;
using XLabs.Platform.Device;

namespace NorsaLix.BaseKit.Views
{
    /// <summary>
    /// Built for one AlarmMultideviceSelectorContainer, which supplies the label, the feature id,
    /// the datasource UUID, the payload key and the feedback settings used throughout.
    /// </summary>
    public class AlarmMultideviceSelectorView : BaseView, IViewLifecycle, IReportingSelector
    {
        private AlarmMultideviceSelectorContainer Container { get; set; }
        private ITMatixClient NorsaLixClient { get; set; }
        private ITMDCClient TMDCClient { get; set; }
        private ReportingComponentsMessenger ReportingMessenger { get; set; }
        private SfPopupLayout popupLayout;
        private DataTemplate contentTemplateView;
        private Switch AlarmSwitch;
        private List<DeviceGroup> Groups;
        private List<DevicesSelectorModel> GroupsList = new List<DevicesSelectorModel>();
        /// <summary>
        /// Snapshot of GroupsList taken when the popup opens; SendData compares against it to find
        /// the groups the user changed.
        /// </summary>
        private List<DevicesSelectorModel> GroupsListCopy;
        private List<DevicesSelectorModel> DevicesList = new List<DevicesSelectorModel>();
        /// <summary>
        /// Snapshot of DevicesList taken when the popup opens; SendData compares against it by
        /// UUID.
        /// </summary>
        private List<DevicesSelectorModel> DevicesListCopy;
        private ActivityIndicator ActivityIndicator;
        private StackLayout AIStackLayout;
        private Func<string, Task> NavigationFunc { get; set; }
        private LandaRialication LandaRialication { get; set; }
        private IDevice currentDevice;
        /// <summary>
        /// Resolved lazily on first use and cached, so only building a payload triggers the
        /// resolve.
        /// </summary>
        private IDevice CurrentDevice
        {
            get
            {
                if (currentDevice == null)
                {
                    currentDevice = Resolver.Resolve<IDevice>();
                }
                return currentDevice;
            }
        }

        private readonly string HOSTNAME = DefaultSettings.TmdcDefaultHostname;
        private readonly int PORT = DefaultSettings.TmdcDefaultPort;

        private List<string> AlarmFeedbackMsgs = new List<string>();


        public AlarmMultideviceSelectorView(
            AlarmMultideviceSelectorContainer container,
            Func<string, Task> navigationFunc,
            LandaRialication landaRia
            )
        {
            NavigationFunc = navigationFunc;
            LandaRialication = landaRia;
            Container = container;

            NorsaLixClient = Resolver.Resolve<ITMatixClient>();
            TMDCClient = new TMDCClient();
            ReportingMessenger = Resolver.Resolve<ReportingComponentsMessenger>();
            Groups = new List<DeviceGroup>();
            // CreateUI reads the Container property rather than its parameter, so Container must
            // be assigned before this call.
            CreateUI(container);
        }

        private async Task GetDevices()
        {
            // Replaces Groups with the fresh result; the later lookups in SendData use this list.
            var response = await NorsaLixClient.GetDevicesAsync(LandaRialication.Id, true, true, false);
            Groups = response.ResultList;

            // Flattens every group's devices, so a device that is listed under two groups gets two
            // entries in DevicesList.
            var devices = Groups.SelectMany(g => g.Devices).ToList();

            // The lists are cleared and refilled in place rather than replaced, because the same
            // list objects are handed to the DevicesSelectorView in the popup.
            GroupsList.Clear();
            foreach (var group in Groups)
            {
                GroupsList.Add(new DevicesSelectorModel()
                {
                    Id = group?.Id,
                    UUID = group?.UUID,
                    Name = group?.Name
                });
            }
            DevicesList.Clear();
            foreach (var device in devices)
            {
                DevicesList.Add(new DevicesSelectorModel()
                {
                    Id = device?.Id,
                    UUID = device?.UUID,
                    Name = device?.Name
                });
            }

            // Marks each new device model on or off right after the lists are rebuilt.
            await CheckStatus();
        }

        private async Task CheckStatus()
        {
            // Queries every device in one request, each for the single feature id of the
            // container.
            var uuids = DevicesList.Select(d => d.UUID).ToList();

            LastFeatureValuesRequest request = new LastFeatureValuesRequest();
            request.DeviceUids.AddRange(uuids);
            request.FeatureIds.Add(Container.FeatureId);

            // The datasource UUID is put into the URL template by replacing its placeholder text.
            string url = DefaultSettings.LastFeatureValuesUrl.Replace(DefaultSettings.DefaultPlaceholderDatasourceUid, Container.DatasourceUUID);
            var response = await NorsaLixClient.PerformReportingRequestPost<ListResponse<FeatureMeasurementDto>>(url, request);

            foreach (var device in DevicesList)
            {
                // Each device is reset first, so a device missing from the response, or with any
                // value other than the exact string "True", ends up off.
                device.IsSelected = false;
                if (response.ResultList.Any(d => d.DeviceUid == device.UUID))
                {
                    if (response.ResultList.Find(d => d.DeviceUid == device.UUID).Value == "True")
                    {
                        device.IsSelected = true;

                        // The switch is turned on here as soon as any device reports "True".
                        // After the loop it is set to match whether any device is selected.
                        if (AlarmSwitch != null && !AlarmSwitch.IsToggled)
                        {
                            AlarmSwitch.IsToggled = true;
                        }
                    }
                }
            }
            if (AlarmSwitch != null)
            {
                // Final state of the switch: on when at least one device is selected, off
                // otherwise.
                AlarmSwitch.IsToggled = DevicesList.Any(d => d.IsSelected);
            }
        }

        private void AlarmSwitch_Tapped(object sender, EventArgs e)
        {
            // The template is rebuilt on every tap, so each opening gets a new selector view over
            // the current lists and new overlay controls.
            contentTemplateView = new DataTemplate(() =>
            {
                var layout = new AbsoluteLayout();
                var content = new StackLayout();
                // Receives the live GroupsList and DevicesList, so selections made in the popup
                // are read back from those models when submitting.
                var selectorView = new DevicesSelectorView(new DevicesSelectorContainer(), NavigationFunc, LandaRialication, GroupsList, DevicesList, Groups);
                content.Children.Add(selectorView);

                var button = new Button()
                {
                    BackgroundColor = Color.FromHex(DefaultColors.SubmitButton),
                    Text = Language.Language.Instance.GetText("SUBMIT", ""),
                    TextColor = Color.FromHex(DefaultColors.SubmitButtonText),
                    VerticalOptions = LayoutOptions.End,
                    Margin = new Thickness(15, 0)
                };
                button.Clicked += Button_Clicked;
                content.Children.Add(button);
                layout.Children.Add(content, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

                // Added after the content with the same full-size bounds, so it lies on top as a
                // half-transparent gray overlay; it stays hidden until Submit is clicked.
                AIStackLayout = new StackLayout()
                {
                    IsVisible = false,
                    BackgroundColor = Color.Gray,
                    Opacity = 0.5
                };
                ActivityIndicator = new ActivityIndicator()
                {
                    IsRunning = false,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Color = Color.Black
                };
                AIStackLayout.Children.Add(ActivityIndicator);
                layout.Children.Add(AIStackLayout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

                return layout;
            });

            popupLayout.PopupView.ContentTemplate = contentTemplateView;

            // Snapshot of selections at open time, made by building a new model from each item; it
            // is taken on every opening, so changes from an earlier submit are not compared twice.
            DevicesListCopy = new List<DevicesSelectorModel>(DevicesList.Count);
            DevicesList.ForEach((item) =>
            {
                DevicesListCopy.Add(new DevicesSelectorModel(item));
            });

            GroupsListCopy = new List<DevicesSelectorModel>(GroupsList.Count);
            GroupsList.ForEach((item) => {
                GroupsListCopy.Add(new DevicesSelectorModel(item));
            });

            popupLayout.PopupView.HeightRequest = 600;
            popupLayout.StaysOpen = true;
            popupLayout.PopupView.ShowCloseButton = true;
            popupLayout.IsOpen = true;
        }

        /// <summary>
        /// This is async void, so an exception from SendData or CheckStatus is caught here. The
        /// overlay and popup are then closed and an error is shown.
        /// </summary>
        private async void Button_Clicked(object sender, EventArgs e)
        {
            // ActivityIndicator and AIStackLayout are set only inside the popup template, so this
            // handler relies on the popup content having been built.
            ActivityIndicator.IsRunning = true;
            AIStackLayout.IsVisible = true;

            TMDCResponse response = null;
            try
            {
                response = await SendData();
                // Rereads the feature values after sending, so the device flags and the switch
                // show what the server reports rather than what was selected.
                await CheckStatus();
            }
            catch (Exception)
            {
            }
            finally
            {
                AIStackLayout.IsVisible = false;
                ActivityIndicator.IsRunning = false;
                popupLayout.IsOpen = false;
            }

            // The message shows success only when a response came back and is marked successful.
            await BaseContentPage.Current.DisplayAlert(
                Language.Language.Instance.GetText("DATA_UPDATED_TITLE", ""),
                response != null && response.IsSuccessful ?
                    Language.Language.Instance.GetText("DATA_SUCCESSFULLY_UPDATED", "") :
                    Language.Language.Instance.GetText("DATA_UPDATE_ERROR", ""),
                Language.Language.Instance.GetText("OK", "")
            );
        }

        public async Task<TMDCResponse> SendData()
        {
            int counter = 0;
            var selectedGroups = new List<DevicesSelectorModel>();
            foreach (var group in GroupsList)
            {
                // Only groups whose selection differs from the snapshot count as changed; the
                // local preference record for each is updated under the group id as text.
                if (group.IsSelected != GroupsListCopy.Find(g => g.Id == group.Id).IsSelected)
                {
                    ManageAlarmPreference(group.Id.ToString(), group, out counter);
                    selectedGroups.Add(group);
                }
            }
            var selectedDevice = new List<DevicesSelectorModel>();
            foreach (var device in DevicesList)
            {
                if (device.IsSelected != DevicesListCopy.Find(d => d.UUID == device.UUID).IsSelected)
                {
                    // Devices are keyed by UUID here, the same key OnAppearing uses, so both paths
                    // read and write the same stored preference.
                    ManageAlarmPreference(device.UUID, device, out counter);
                    selectedDevice.Add(device);
                }
            }

            // A changed group produces one update for each of its devices with the group's new
            // value, and changed devices are appended after those. Example: group G with devices A
            // and B switched on, and B then switched off by itself, gives A true, B true, B false
            // in that order.
            var devicesToUpdate = new List<AlarmMultideviceUpdate>();
            foreach (var group in selectedGroups)
            {
                var deviceGroup = Groups.FirstOrDefault(x => x.Id == group.Id);
                if (deviceGroup != null)
                {
                    foreach (var devices in deviceGroup.Devices)
                    {
                        var update = new AlarmMultideviceUpdate
                        {
                            DeviceUid = devices.UUID,
                            NewValue = group.IsSelected
                        };
                        devicesToUpdate.Add(update);
                    }
                }
            }
            foreach (var device in selectedDevice)
            {
                var update = new AlarmMultideviceUpdate
                {
                    DeviceUid = device.UUID,
                    NewValue = device.IsSelected
                };
                devicesToUpdate.Add(update);
            }

            var payload = CreatePayloadObject(devicesToUpdate);

            // Builds a Basic-style credential string: the default username and password joined by
            // a colon, encoded as UTF-8 and then Base64.
            var credentials = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(DefaultSettings.TmdcDefaultUsername + ":" + DefaultSettings.TmdcDefaultPassword));

            return await TMDCClient.SendDataHttp(HOSTNAME, PORT, payload, credentials);
        }

        /// <summary>
        /// Returns a list with one entry per update, each holding "tcu_id" with the device UID and
        /// "data" with app version, device name, user id, app id, local time and the new value
        /// under Container.Key.
        /// </summary>
        private object CreatePayloadObject(List<AlarmMultideviceUpdate> devicesToUpdate)
        {
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
            foreach (var item in devicesToUpdate)
            {
                Dictionary<string, object> data = new Dictionary<string, object>() {
                    { "version", LandaRialication.AppVersion},
                    { "devicename", !string.IsNullOrEmpty(CurrentDevice.Name) ? CurrentDevice.Name : ""},
                    { "user-id", NorsaLixClient.GetCurrentUser().UserId   },
                    { "app-id", LandaRialication.Id},
                    { "time", DateTime.Now.ToString()},
                    { Container.Key, item.NewValue}
                };
                Dictionary<string, object> dict = new Dictionary<string, object>() {
                    { "tcu_id", item.DeviceUid },
                    { "data", data}
                };
                result.Add(dict);
            }
            return result;
        }

        public void OnAppearing()
        {
            // Runs on the main thread because loading the lists also sets the switch; errors are
            // swallowed, and the notice check in finally still uses whatever was counted before
            // the failure.
            Device.BeginInvokeOnMainThread(async () =>
            {
                int counter = 0;
                try
                {
                    await GetDevices();

                    // Runs the same preference reconciliation for every group and device, adding
                    // up how many are still inside their feedback window.
                    foreach (var group in GroupsList)
                    {
                        string keyId = group.Id.ToString();
                        ManageAlarmPreference(keyId, group, out int groupCounter);
                        counter += groupCounter;
                    }
                    foreach (var device in DevicesList)
                    {
                        ManageAlarmPreference(device.UUID, device, out int deviceCounter);
                        counter += deviceCounter;
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    // A single alert is shown however many items are counted.
                    if (counter > 0)
                    {
                        ShowAlarmFeedbackMessage();
                    }
                }
            });
        }

        public void OnDisappearing()
        {

        }

        private async void ShowAlarmFeedbackMessage()
        {
            // Shows the alert on the top page of the navigation stack of this view.
            await Navigation.NavigationStack.Last().DisplayAlert(Language.Language.Instance.GetText("ALARM_TITLE", ""), Language.Language.Instance.GetText("ALARM_MESSAGE", ""), Language.Language.Instance.GetText("OK", ""));
        }

        /// <summary>
        /// Reconciles one locally stored alarm preference with the current selection and sets
        /// feedbackCounter to 1 only when the stored record is kept for feedback.
        /// </summary>
        private void ManageAlarmPreference(string uuid, DevicesSelectorModel deviceGroup, out int feedbackCounter)
        {
            feedbackCounter = 0;
            if (AlarmHelper.DoesPreferenceExist(uuid, LandaRialication.Id))
            {
                (DateTime timestampPreferenceSavedToCloud, bool alarmPreferenceValueSavedToCloud) =
                    AlarmHelper.GetAlarmPreference(uuid, LandaRialication.Id);

                // A changed toggle overwrites the stored record with the current selection and the
                // time now.
                if (AlarmHelper.HasPreferenceToggleStatusChanged(deviceGroup.IsSelected, (timestampPreferenceSavedToCloud, alarmPreferenceValueSavedToCloud)))
                {
                    AlarmHelper
                        .SavePreferencesToLocalDevice(
                            uuid, DateTime.Now, deviceGroup.IsSelected, LandaRialication.Id);
                }
                else if (Container.AlarmFeedbackConfig.EnableFeedback &&
                    timestampPreferenceSavedToCloud.AddMinutes(Container.AlarmFeedbackConfig.StorageDuration) >
                        DateTime.Now)
                {
                    feedbackCounter += 1;
                }
                else
                {
                    AlarmHelper.RemovePreference(uuid, LandaRialication.Id);
                }
            }
            else
            {
                // Without a stored record, only a selected item gets one; an unselected item
                // leaves nothing stored.
                if (deviceGroup.IsSelected)
                {
                    AlarmHelper
                        .SavePreferencesToLocalDevice(
                            uuid, DateTime.Now, deviceGroup.IsSelected, LandaRialication.Id);
                }
            }
        }

        private void CreateUI(AlarmMultideviceSelectorContainer container)
        {
            // One row with two columns: the label takes the remaining width and the control column
            // takes only the width it needs.
            var gridContainer = new Grid();
            gridContainer.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Star)
            });
            gridContainer.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
            gridContainer.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Auto)
            });

            var columnContent = new Label()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TextColor = Color.FromHex("#666"),
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(10),
                Text = Container.Label,
                FontSize = 20
            };
            gridContainer.Children.Add(columnContent, 0, 0);

            // For TOGGLE and BUTTON both controls open the same popup; any other ClickableType
            // shows the label alone.
            if (Container.ClickableType == ClickableType.TOGGLE)
            {
                AlarmSwitch = new Switch()
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(5, 0),
                    IsToggled = false,
                    InputTransparent = true,
                };
                var frame = new Frame()
                {
                    Content = AlarmSwitch,
                    HasShadow = false,
                    Padding = 5
                };
                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += (s, a) =>
                {
                    AlarmSwitch_Tapped(s, a);
                };
                frame.GestureRecognizers.Add(tapGestureRecognizer);
                gridContainer.Children.Add(frame, 1, 0);
            }
            else if(Container.ClickableType == ClickableType.BUTTON)
            {
                Button button = new Button()
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 50,
                    Margin = new Thickness(10, 5),
                    Text = "Open",
                    BackgroundColor = Color.FromHex("#007AFF"),
                    TextColor = Color.White,
                };
                button.Clicked += (s, a) =>
                {
                    AlarmSwitch_Tapped(s, a);
                };
                gridContainer.Children.Add(button, 1, 0);
            }

            popupLayout = new SfPopupLayout
            {
                PopupView =
                {
                    HeightRequest = 600,
                    ShowFooter = false,
                    HeaderTitle = "",
                }
            };

            // The grid becomes the content of the popup layout, and the popup layout becomes the
            // view's content, so the popup opens over this view.
            popupLayout.Content = gridContainer;

            Content = popupLayout;
        }
    }


    /// <summary>
    /// One pending change sent to the TMDC host: the device UID and the new alarm state, written
    /// into the payload under Container.Key.
    /// </summary>
    public class AlarmMultideviceUpdate
    {
        public string DeviceUid { get; set; }
        public bool NewValue { get; set; }
    }
}
