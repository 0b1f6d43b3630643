/*
 * Renders one workflow button as text input, image upload or signature, and reacts to the
 * workflow's response. OnCreateUIStructure picks a builder by DataType. Each builder stores its
 * controls in the private properties that SetUIEnabled, SetActivityIndicator and
 * ResetUserDataEntry later act on. A click disables the controls, fills or leaves sendData, and
 * calls SendData, which shows the spinner before the base send. The finish and error callbacks
 * hide the spinner, set the enabled state and navigate to Container.Link when one is set.
 * SubscribeActions lets other elements enable or disable the button through MessagingCenter
 * messages.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Exceptions;
using NorsaLix.BaseKit.Language;
using NorsaLix.BaseKit.Pages;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.Settings;
using NorsaLix.BaseKit.Utils.Miscellaneous;
using NorsaLix.BaseKit.Utils.Tools;
using NorsaLix.BaseKit.Views.Builders;
using Xamarin.Forms;
using Size = NorsaLix.BaseKit.Elements.Size;

namespace NorsaLix.BaseKit.Views
{
    public class WorkflowButtonView : AbstractWorkflowView<WorkflowButtonContainer, WorkflowResponse>, ISubscriberElement
    {
        /// <summary>
        /// Suffixes appended to Container.Id and the separator to form the two message names used
        /// in SubscribeActions.
        /// </summary>
        public const string _setEnableAction = "enable";
        public const string _setDisableAction = "disable";

        /// <summary>
        /// Set only for a text button with a non-empty Value. It holds the view built by
        /// ButtonContainerViewBuilder.
        /// </summary>
        private View ButtonViewPrefilledValue { get; set; }
        /// <summary>
        /// Invoked by Navigate with Container.Link.
        /// </summary>
        private Func<String, Task> NavigationFunc { get; set; }
        /// <summary>
        /// Exists only for a text button without a Value. Its text is sent under Container.Key.
        /// </summary>
        private Entry UserDataEntry { get; set; }
        private Button ButtonView { get; set; }
        /// <summary>
        /// Created only when Container.IsScannerEnabled. A scan writes its result into
        /// UserDataEntry.
        /// </summary>
        private Button QrView { get; set; }
        /// <summary>
        /// Either created by a builder here or borrowed from a prefilled ButtonView, so it may be
        /// null.
        /// </summary>
        private ActivityIndicator ActivityIndicator { get; set; }

        /// <summary>
        /// Every write to sendData is preceded by Clear, so it holds at most one entry, keyed by
        /// Container.Key. The image and signature paths fill it before SendData.
        /// GetAdditionalSendData rebuilds it for prefilled and text buttons.
        /// </summary>
        private Dictionary<string, string> sendData = new Dictionary<string, string>();
        private Dictionary<string, List<string>> NotifyElements { get; set; }


        public WorkflowButtonView(WorkflowButtonContainer workflowButtonContainer,
            Func<String, Task> navigationFunc) : base(workflowButtonContainer)
        {
            this.NavigationFunc = navigationFunc;
        }

        public void AddFormElement(IFormElement formElement)
        {
            FormElements.Add(formElement);
        }

        public void AddFormElements(IList<IFormElement> formElements)
        {
            FormElements.AddRange(formElements);
        }

        /// <summary>
        /// Delegates to CreateContentView, which throws for any data type it does not handle.
        /// </summary>
        protected override View OnCreateUIStructure(WorkflowButtonContainer container)
        {
            return CreateContentView(container);
        }

        private View CreateContentView(WorkflowButtonContainer workflowButtonContainer)
        {
            var dataType = workflowButtonContainer.DataType;
            switch (dataType)
            {
                case WorkflowButtonContainer.WorkflowDataType.Text:
                    return CreateTextView(workflowButtonContainer);
                case WorkflowButtonContainer.WorkflowDataType.Image:
                    return CreateUploadImageView(workflowButtonContainer);
                case WorkflowButtonContainer.WorkflowDataType.Signature:
                    return CreateSignatureView(workflowButtonContainer);
                // Any other DataType stops view construction with a NorsaLixException naming the
                // type.
                default:
                    throw new NorsaLixException("Unsupported data type " +
                        workflowButtonContainer.DataType.ToString());
            }
        }

        private View CreateTextView(WorkflowButtonContainer workflowButtonContainer)
        {
            // An empty Value means the user types the text. A non-empty Value gives a single
            // prefilled button that sends that Value instead.
            if (string.IsNullOrEmpty(workflowButtonContainer.Value))
            {
                var stackLayout = new StackLayout();
                stackLayout.Orientation = StackOrientation.Horizontal;
                // These are width fractions of the container. With the scanner the row is entry
                // 0.4 + scanner 0.2 + button 0.4; without it, entry 0.6 + button 0.4. Either way
                // the row totals the full width. For example, a width of 100 gives 40/20/40 or
                // 60/40 before CalculateAbsoluteSize converts the sizes.
                double entryWidth = Container.IsScannerEnabled ? 0.4 : 0.6;

                Size entrySize = new Size(workflowButtonContainer.Size.Width * entryWidth, workflowButtonContainer.Size.Height);
                Size buttonSize = new Size(workflowButtonContainer.Size.Width * 0.4, workflowButtonContainer.Size.Height);
                
                entrySize = UITools.CalculateAbsoluteSize(entrySize);
                buttonSize = UITools.CalculateAbsoluteSize(buttonSize);

                UserDataEntry = new Entry
                {
                    Placeholder = workflowButtonContainer.Key,
                    TextColor = Color.FromHex(workflowButtonContainer.TextColor),
                    WidthRequest = entrySize.Width,
                    HeightRequest = entrySize.Height,
                    FontFamily = FontService.GetNative(Container.FontFamily)
                };

                // Resets QrView so SetUIEnabled does not touch a scanner button from an earlier
                // build when the scanner is now off.
                QrView = null;

                if (Container.IsScannerEnabled)
                {
                    Size scannerSize = new Size(workflowButtonContainer.Size.Width * 0.2, workflowButtonContainer.Size.Height);
                    scannerSize = UITools.CalculateAbsoluteSize(scannerSize);
                    QrView = new Button
                    {
                        WidthRequest = scannerSize.Width,
                        HeightRequest = scannerSize.Height,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        FontFamily = FontService.GetNative(Container.FontFamily),
                    };
                    // A null or empty scan result leaves the entry unchanged. A non-empty result
                    // replaces the entry text, which raises TextChanged and so enables the send
                    // button.
                    QrView.Command = new Command(async () =>
                    {
                        var text = await CodeScannerService.ScanQRCodeAsync();
                        if (!string.IsNullOrEmpty(text))
                        {
                            UserDataEntry.Text = text;
                        }
                    });

                    // The view from BackgroundImageViewBuilder, built around QrView with the
                    // embedded qrcode image, is what goes into the row.
                    var qrImage = new BackgroundImageViewBuilder(QrView, "NorsaLix.BaseKit.Resources.qrcode.png", Aspect.AspectFit)
                              .Build();
                    stackLayout.Children.Add(qrImage);
                }


                // Holds the send button and the spinner in the same area, so the spinner overlays
                // the button.
                RelativeLayout buttonViewContainer = new RelativeLayout
                {
                    WidthRequest = buttonSize.Width,
                    HeightRequest = buttonSize.Height,
                };

                ButtonView = new Button
                {
                    Text = workflowButtonContainer.TextInfo.Text,
                    TextColor = Color.FromHex(workflowButtonContainer.TextColor),
                    FontSize = Math.Max(DefaultFonts.Size + workflowButtonContainer.FontSize, DefaultFonts.MinimumSize),
                    IsEnabled = false,
                    FontFamily = FontService.GetNative(Container.FontFamily)
                };
                ButtonView.Clicked += OnTextButtonClicked;
                buttonViewContainer.Children.Add(this.ButtonView,
                                     xConstraint: Constraint.Constant(0),
                                     yConstraint: Constraint.Constant(0),
                                     widthConstraint: Constraint.RelativeToParent((parent) =>
                                     {
                                         return parent.Width;
                                     }),
                                     heightConstraint: Constraint.RelativeToParent((parent) =>
                                     {
                                         return parent.Height;
                                     }));

                ActivityIndicator = new ActivityIndicator
                {
                    IsVisible = false,
                    Color = Color.FromHex(DefaultColors.ActivityIndicator)
                };

                // Places a square spinner, as tall as the container, in the horizontal centre. For
                // a 200 x 50 container, x = 100 - 25 = 75, so the spinner spans 75 to 125.
                buttonViewContainer.Children.Add(ActivityIndicator,
                                                 xConstraint: Constraint.RelativeToParent((parent) => { return (parent.Width / 2.0) - (parent.Height / 2.0); }),
                                                 yConstraint: Constraint.Constant(0),
                                                 widthConstraint: Constraint.RelativeToParent((parent) =>
                                                 {
                                                     return parent.Height;
                                                 }),
                                                 heightConstraint: Constraint.RelativeToParent((parent) =>
                                                 {
                                                     return parent.Height;
                                                 }));

                UserDataEntry.TextChanged += OnUserDataTextChanged;
                stackLayout.Children.Add(UserDataEntry);
                stackLayout.Children.Add(buttonViewContainer);

                return stackLayout;
            }
            else
            {
                ButtonViewPrefilledValue = new ButtonContainerViewBuilder(workflowButtonContainer, OnPrefilledTextButtonClicked).Build();
                // Borrowing the builder's spinner lets SetActivityIndicator show progress on the
                // prefilled button. For any other view type, ActivityIndicator keeps whatever
                // value it already had.
                if (ButtonViewPrefilledValue is ButtonView)
                {
                    ActivityIndicator = (ButtonViewPrefilledValue as ButtonView).ActivityIndicator;
                }
                return ButtonViewPrefilledValue;
            }
        }

        /// <summary>
        /// Whitespace-only text such as "  " keeps the send button disabled.
        /// </summary>
        public void OnUserDataTextChanged(object sender, TextChangedEventArgs eventArgs)
        {
            this.ButtonView.IsEnabled = !string.IsNullOrWhiteSpace(eventArgs.NewTextValue);
        }

        /// <summary>
        /// Asks for confirmation using Container.confirmationSettings, and a declined dialog
        /// changes nothing. On confirmation the controls are disabled before SendData, so they
        /// cannot start another send while it runs.
        /// </summary>
        public async Task OnPrefilledTextButtonClicked(string id)
        {
            if (await WorkflowButtonConfirmationDialog(Container.confirmationSettings))
            {
                SetUIEnabled(false);
                await SendData();
            }
        }

        /// <summary>
        /// Same flow as OnPrefilledTextButtonClicked, written as an async void Clicked handler for
        /// the typed-text button.
        /// </summary>
        public async void OnTextButtonClicked(object sender, EventArgs eventArgs)
        {
            if (await WorkflowButtonConfirmationDialog(Container.confirmationSettings))
            {
                SetUIEnabled(false);
                await SendData();
            }
        }

        /// <summary>
        /// Image and signature buttons share this layout: a transparent full-size button with the
        /// centred square spinner on top, and no text entry.
        /// </summary>
        private View CreateUploadImageView(WorkflowButtonContainer workflowButtonContainer)
        {
            RelativeLayout buttonViewContainer = new RelativeLayout();

            ButtonView = new Button
            {
                Text = workflowButtonContainer.TextInfo.Text,
                TextColor = Color.FromHex(workflowButtonContainer.TextColor),
                BackgroundColor = Color.Transparent,
                FontSize = Math.Max(DefaultFonts.Size + workflowButtonContainer.FontSize, DefaultFonts.MinimumSize),
                FontFamily = FontService.GetNative(Container.FontFamily)
            };
            ButtonView.Clicked += OnImageUploadButtonClicked;
            buttonViewContainer.Children.Add(this.ButtonView,
                                 xConstraint: Constraint.Constant(0),
                                 yConstraint: Constraint.Constant(0),
                                 widthConstraint: Constraint.RelativeToParent((parent) =>
                                 {
                                     return parent.Width;
                                 }),
                                 heightConstraint: Constraint.RelativeToParent((parent) =>
                                 {
                                     return parent.Height;
                                 }));

            ActivityIndicator = new ActivityIndicator
            {
                IsVisible = false,
                Color = Color.FromHex(DefaultColors.ActivityIndicator)
            };

            buttonViewContainer.Children.Add(ActivityIndicator,
                                             xConstraint: Constraint.RelativeToParent((parent) => { return (parent.Width / 2.0) - (parent.Height / 2.0); }),
                                             yConstraint: Constraint.Constant(0),
                                             widthConstraint: Constraint.RelativeToParent((parent) =>
                                             {
                                                 return parent.Height;
                                             }),
                                             heightConstraint: Constraint.RelativeToParent((parent) =>
                                             {
                                                 return parent.Height;
                                             }));
            return buttonViewContainer;
        }

        /// <summary>
        /// The UI is disabled first. Choosing neither option (cancel or dismissing the sheet)
        /// re-enables it. Each upload path re-enables the UI itself when it ends without sending.
        /// Options are matched by their localized text, so the two option strings must differ from
        /// each other and from the cancel text.
        /// </summary>
        public async void OnImageUploadButtonClicked(object sender, EventArgs eventArgs)
        {
            SetUIEnabled(false);
            var options = new string[] { Language.Language.Instance.GetText("CAMERA"),
                                                Language.Language.Instance.GetText("IMAGES") };
            var action = await BaseContentPage.Current.DisplayActionSheet(Language.Language.Instance.GetText("UPLOAD_IMAGE"),
                                                         Language.Language.Instance.GetText("CANCEL"), null, options);
            if (action == options[0])
            {
                UploadImageFromCamera(Container.Key);
            }
            else if (action == options[1])
            {
                UploadImageFromCameraRoll(Container.Key);
            }
            else
            {
                SetUIEnabled(true);
            }
        }

        private void UploadImageFromCamera(string key)
        {
            // Runs the whole sequence on the main thread. Camera and storage must both be granted.
            // If either is missing, both are requested together and the results are read from the
            // returned dictionary.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Plugin.Media.CrossMedia.Current.Initialize();
                var cameraStatus = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Camera);
                var storageStatus = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Storage);
                if (cameraStatus != Plugin.Permissions.Abstractions.PermissionStatus.Granted || storageStatus != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    var dict = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Camera, Plugin.Permissions.Abstractions.Permission.Storage);
                    cameraStatus = dict[Plugin.Permissions.Abstractions.Permission.Camera];
                    storageStatus = dict[Plugin.Permissions.Abstractions.Permission.Storage];
                }

                // Denied permission or a cancelled capture (null file) re-enables the UI, because
                // no send follows that would do it.
                if (cameraStatus == Plugin.Permissions.Abstractions.PermissionStatus.Granted && storageStatus == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    // Uses the rear camera and does not save to the album. Only the file path is
                    // passed on for upload.
                    var mediaFile = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions()
                    {
                        SaveToAlbum = false,
                        DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear
                    });

                    if (mediaFile == null)
                    {
                        SetUIEnabled(true);
                        return;
                    }

                    await UploadMediaFile(key, mediaFile);
                }
                else
                {
                    SetUIEnabled(true);
                }
            });
        }

        private async Task UploadMediaFile(string key, Plugin.Media.Abstractions.MediaFile mediaFile)
        {
            await UploadImage(key, mediaFile.Path);
        }

        /// <summary>
        /// Same flow as UploadImageFromCamera, but it needs only storage permission and picks an
        /// existing photo.
        /// </summary>
        private void UploadImageFromCameraRoll(string key)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Plugin.Media.CrossMedia.Current.Initialize();
                var storageStatus = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Storage);

                if (storageStatus != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    var dict = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Storage);
                    storageStatus = dict[Plugin.Permissions.Abstractions.Permission.Storage];
                }

                if (storageStatus == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    var mediaFile = await Plugin.Media.CrossMedia.Current.PickPhotoAsync();

                    if (mediaFile == null)
                    {
                        SetUIEnabled(true);
                        return;
                    }

                    await UploadMediaFile(key, mediaFile);
                }
                else
                {
                    SetUIEnabled(true);
                }
            });
        }

        private View CreateSignatureView(WorkflowButtonContainer workflowButtonContainer)
        {
            RelativeLayout buttonViewContainer = new RelativeLayout();

            ButtonView = new Button
            {
                Text = workflowButtonContainer.TextInfo.Text,
                TextColor = Color.FromHex(workflowButtonContainer.TextColor),
                BackgroundColor = Color.Transparent,
                FontSize = Math.Max(DefaultFonts.Size + workflowButtonContainer.FontSize, DefaultFonts.MinimumSize),
                FontFamily = FontService.GetNative(Container.FontFamily)
            };
            ButtonView.Clicked += OnSignatureButtonClicked;
            buttonViewContainer.Children.Add(this.ButtonView,
                                 xConstraint: Constraint.Constant(0),
                                 yConstraint: Constraint.Constant(0),
                                 widthConstraint: Constraint.RelativeToParent((parent) =>
                                 {
                                     return parent.Width;
                                 }),
                                 heightConstraint: Constraint.RelativeToParent((parent) =>
                                 {
                                     return parent.Height;
                                 }));

            ActivityIndicator = new ActivityIndicator
            {
                IsVisible = false,
                Color = Color.FromHex(DefaultColors.ActivityIndicator)
            };

            buttonViewContainer.Children.Add(ActivityIndicator,
                                             xConstraint: Constraint.RelativeToParent((parent) => { return (parent.Width / 2.0) - (parent.Height / 2.0); }),
                                             yConstraint: Constraint.Constant(0),
                                             widthConstraint: Constraint.RelativeToParent((parent) =>
                                             {
                                                 return parent.Height;
                                             }),
                                             heightConstraint: Constraint.RelativeToParent((parent) =>
                                             {
                                                 return parent.Height;
                                             }));
            return buttonViewContainer;
        }

        /// <summary>
        /// Opens SignaturePage with UploadSignatureImage as the callback that receives the drawn
        /// image for Container.Key. The send starts only when that callback runs.
        /// </summary>
        public async void OnSignatureButtonClicked(object sender, EventArgs eventsArgs)
        {
            var page = new SignaturePage(Container.Key, UploadSignatureImage);

            await Navigation.PushAsync(page, true);
        }

        /// <summary>
        /// Copies the whole stream into memory, Base64-encodes it, and stores it as the only
        /// sendData entry under key before sending. For the Signature type, GetAdditionalSendData
        /// returns sendData unchanged, so this value is what it supplies.
        /// </summary>
        private async Task UploadSignatureImage(string key, System.IO.Stream image)
        {
            var base64Img = string.Empty;
            using (var memoryStream = new System.IO.MemoryStream())
            {
                image.CopyTo(memoryStream);
                memoryStream.ToArray();
                base64Img = Convert.ToBase64String(memoryStream.ToArray());
            }

            sendData.Clear();
            sendData[key] = base64Img;
            await SendData();
        }

        /// <summary>
        /// Converts the image file at pathToImage to Base64 via ImageService and keeps it as the
        /// only sendData entry. GetAdditionalSendData returns that entry as is unless
        /// Container.IsPrefilledButton or IsTextButton is set.
        /// </summary>
        private async Task UploadImage(string key, string pathToImage)
        {
            var base64Img = await ImageService.ConvertFileToBase64Async(pathToImage);
            sendData.Clear();
            sendData[key] = base64Img;
            await SendData();
        }

        /// <summary>
        /// Shows the spinner before delegating to the base send. OnWorkflowFinished and
        /// OnWorkflowFinishedWithoutCallback hide it again.
        /// </summary>
        protected override async Task SendData()
        {
            SetActivityIndicator(true);
            await base.SendData();
        }

        /// <summary>
        /// A non-null, non-error response sets the enabled state from data.IsEnabled and clears
        /// typed text. A null or error response re-enables the controls so the user can retry. In
        /// both cases navigation to Container.Link follows when navigate is true.
        /// </summary>
        public override async Task OnWorkflowFinished(WorkflowResponse data, bool navigate = true)
        {
            SetActivityIndicator(false);
            if (data != null && !data.IsError())
            {
                SetUIEnabled(data.IsEnabled);
                ResetUserDataEntry();
            }
            else
            {
                SetUIEnabled(true);
            }

            // Yields once, so the navigation step runs as a later continuation.
            await Task.Yield();

            if (navigate)
            {
                Navigate();
            }
        }

        /// <summary>
        /// data must be non-null here, because IsEnabled is read without a check. The enabled state
        /// comes from the response and the entry is cleared.
        /// </summary>
        protected override async Task OnDataReloaded(WorkflowResponse data)
        {
            SetUIEnabled(data.IsEnabled);
            ResetUserDataEntry();

            await Task.Yield();
        }

        protected override async Task OnClientDataReloaded(ClientDataGenericResponse data)
        {
        }

        /// <summary>
        /// On error only the controls are re-enabled. The spinner state and the entry text are left
        /// as they are.
        /// </summary>
        protected override void OnDataErrorAsync(string message)
        {
            SetUIEnabled(true);
        }

        /// <summary>
        /// Does nothing without a link. NavigationFunc's task is not awaited, so Navigate returns
        /// as soon as the call is made.
        /// </summary>
        private void Navigate()
        {
            if (HasLink())
            {
                NavigationFunc.Invoke(Container.Link);
            }
        }

        /// <summary>
        /// Unlike OnWorkflowFinished, this always re-enables the controls, since there is no
        /// response to read an enabled state from. It then clears the entry and optionally
        /// navigates.
        /// </summary>
        public override async Task OnWorkflowFinishedWithoutCallback(bool navigate = true)
        {
            SetActivityIndicator(false);
            SetUIEnabled(true);
            ResetUserDataEntry();
            await Task.Yield();
            if (navigate)
            {
                Navigate();
            }
        }

        /// <summary>
        /// Marshalled to the main thread because it is also called from async callbacks. Each
        /// control is null-checked because only the ones created for the active data type exist.
        /// For example, an image button has ButtonView but no UserDataEntry or QrView.
        /// </summary>
        private void SetUIEnabled(bool enabled)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (ButtonViewPrefilledValue != null)
                {
                    ButtonViewPrefilledValue.IsEnabled = enabled;
                }

                if (ButtonView != null)
                {
                    ButtonView.IsEnabled = enabled;
                }

                if (UserDataEntry != null)
                {
                    UserDataEntry.IsEnabled = enabled;
                }
                if (QrView != null)
                {
                    QrView.IsEnabled = enabled;
                }
            });
        }

        /// <summary>
        /// Visibility and animation are switched together. Does nothing when no spinner exists.
        /// </summary>
        private void SetActivityIndicator(bool value)
        {
            if (ActivityIndicator != null)
            {
                ActivityIndicator.IsVisible = value;
                ActivityIndicator.IsRunning = value;
            }
        }

        private void ResetUserDataEntry()
        {
            if (UserDataEntry != null)
            {
                UserDataEntry.Text = String.Empty;
            }
        }

        /// <summary>
        /// The success alert is shown only when no link is set. With a link, the finished callbacks
        /// navigate instead when navigate is true.
        /// </summary>
        protected override bool IsShowSuccessAlert()
        {
            return !HasLink();
        }

        private bool HasLink()
        {
            return !string.IsNullOrWhiteSpace(Container.Link);
        }

        /// <summary>
        /// Counts any non-null response without an error as done, whatever data.IsEnabled holds.
        /// </summary>
        public override bool IsWorkflowDone(WorkflowResponse data)
        {
            if ((data != null) && !data.IsError())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// For Signature, the Base64 image stored by UploadSignatureImage is returned unchanged.
        /// For a prefilled button, the entry is Value after PatternMatcher.ReplaceValues; for a
        /// text button, it is the entry text. In those two cases a blank Container.Key leaves the
        /// dictionary empty.
        /// </summary>
        protected override Dictionary<string, string> GetAdditionalSendData()
        {
            if (Container.DataType == WorkflowButtonContainer.WorkflowDataType.Signature)
            {
                return sendData;
            }
            else if (Container.IsPrefilledButton)
            {
                sendData.Clear();
                if (!string.IsNullOrWhiteSpace(Container.Key))
                {
                    sendData[Container.Key] = PatternMatcher.ReplaceValues(Container.Value);
                }
            }
            else if (Container.IsTextButton)
            {
                sendData.Clear();
                if (!string.IsNullOrWhiteSpace(Container.Key))
                {
                    // Requires UserDataEntry to exist, which holds only for a text button built
                    // without a Value.
                    sendData[Container.Key] = UserDataEntry.Text;
                }
            }

            return sendData;
        }

        /// <summary>
        /// Message names are Container.Id + DefaultSettings.SubscriberIdActionSeperator + "enable"
        /// or "disable". Unsubscribing first keeps repeated calls from registering the handlers
        /// twice. No source filter is given, so a message with that name from any
        /// ISubscriberElement toggles this button.
        /// </summary>
        public void SubscribeActions()
        {
            var baseActionId = Container.Id + DefaultSettings.SubscriberIdActionSeperator;
            MessagingCenter.Unsubscribe<ISubscriberElement>(this, baseActionId + _setEnableAction);
            MessagingCenter.Unsubscribe<ISubscriberElement>(this, baseActionId + _setDisableAction);

            MessagingCenter.Subscribe<ISubscriberElement>(this, baseActionId + _setEnableAction, (ISubscriberElement sender) =>
            {
                SetUIEnabled(true);
            });

            MessagingCenter.Subscribe<ISubscriberElement>(this, baseActionId + _setDisableAction, (ISubscriberElement sender) =>
            {
                SetUIEnabled(false);
            });
        }

        /// <summary>
        /// Broadcasts action with this element as sender. Any button whose SubscribeActions built
        /// the same name, such as its id, the separator and "disable", reacts to it.
        /// </summary>
        public void NotifyListeners(string action)
        {
            MessagingCenter.Send<ISubscriberElement>(this, action);
        }


        protected override bool IgnorePosition
        {
            get
            {
                return Container.IgnorePosition;
            }
        }

        public override string SubmitFeedback
        {
            get
            {
                return Container.SubmitFeedback;
            }
        }

        /// <summary>
        /// Read from HybridWorkflowSettings rather than from the container, so every workflow
        /// button gets the same value.
        /// </summary>
        protected override int EnableDelayMillis
        {
            get
            {
                return HybridWorkflowSettings.workflowButtonDeactivationDurationMillis;
            }
        }
    }
}
