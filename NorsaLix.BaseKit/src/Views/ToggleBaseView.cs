/*
 * Builds a toggle control whose on/off state is shown by swapping stacked image views inside a
 * RelativeLayout, with a caption Label and a transparent full-size Button laid over them to take
 * taps. The constructor picks configured or bundled images, positions image and label from the
 * text's RelativePosition, and for workflow containers adds a hidden pending icon. The
 * IsSwitchEnabled setter and EnableButton both end in HandleImagesStatus, which decides which
 * image is visible. Other elements drive the toggle through MessagingCenter messages named from
 * Container.Id, and TouchableButton is a Button subtype carrying a pressed-state callback field.
 */
using System;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Language;
using NorsaLix.BaseKit.Pages;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Utils.Tools;
using NorsaLix.BaseKit.Views.Builders;

namespace NorsaLix.BaseKit.Views
{
    public class ToggleBaseView : BaseView, ISubscriberElement
    {
        /// <summary>
        /// Action suffixes that SubscribeActions appends to Container.Id plus the separator to form
        /// the message names this toggle listens for.
        /// </summary>
        public const string _setTrueAction = "set_true";
        public const string _setFalseAction = "set_false";
        public const string _setEnableAction = "enable";
        public const string _setDisableAction = "disable";

        /// <summary>
        /// Size requested for the bundled toggle images, which are only used when configured On or
        /// Off images are missing.
        /// </summary>
        private const double fallbackImageWidth = 64.0;
        private const double fallbackImageHeight = 27.0;

        private bool isSwitchEnabled;

        /// <summary>
        /// Label view.
        /// </summary>
        public Label Label { get; private set; }

        /// <summary>
        /// Current on/off state. Setting it swaps the caption to TextOn or TextOff, but only when
        /// TextOff is set, and then recomputes which images are visible.
        /// </summary>
        public bool IsSwitchEnabled
        {
            get => isSwitchEnabled;
            set
            {
                isSwitchEnabled = value;
                if (TextInfoToggle.TextOff != null)
                {
                    Label.Text = isSwitchEnabled ? TextInfoToggle.TextOn : TextInfoToggle.TextOff;
                }

                HandleImagesStatus();
            }
        }

        public Button Button
        {
            get; private set;
        }

        public View ImageOn
        {
            get; private set;
        }

        public View ImageOff
        {
            get; private set;
        }

        public View ImageOnGray
        {
            get; private set;
        }

        public View ImageOffGray
        {
            get; private set;
        }

        public StackLayout StackLayout
        {
            get; set;
        }

        public RelativeLayout RelativeLayout
        {
            get; set;
        }

        private TextInfoToggle TextInfoToggle
        {
            get; set;
        }

        private ViewContainer Container
        {
            get; set;
        }

        private bool HasGrayImages { get; set; }

        private ActivityIndicator ActivityIndicator { get; set; }




       public ToggleBaseView(ViewContainer container, ToggleImages images, TextInfoToggle textInfoToggle) : this(container, images, textInfoToggle, false)
        {

        }

        public bool AlarmPending { get; set; } = true;
        
        private View _pendingIcon { get; set; }

        public ToggleBaseView(ViewContainer container, ToggleImages images, TextInfoToggle textInfoToggle, bool readOnly)
        {
            Container = container;
            TextInfoToggle = textInfoToggle;
            // Grey images need both OnGray and OffGray to be non-blank; a toggle with only one of
            // them is treated as having none.
            HasGrayImages = images != null
                && !string.IsNullOrWhiteSpace(images.OffGray)
                && !string.IsNullOrWhiteSpace(images.OnGray);


           var size = UITools.CalculateAbsoluteSize(container.Size, true);

             // Declared before the constraints so the pending-icon lambdas capture this variable;
             // it is assigned later only for workflow containers, and the lambdas read it at
             // layout time, after that assignment.
             View pendingIcon = null;

            // The bundled images are used unless both On and Off are given. When they are used,
            // grey images are never loaded and HasGrayImages is cleared.
            if (images == null || string.IsNullOrWhiteSpace(images.On) || string.IsNullOrWhiteSpace(images.Off))
            {
                HasGrayImages = false;
                // Fallback to toggle images
                ImageOn = new ImageViewBuilder(ImageSource.FromResource("NorsaLix.BaseKit.Resources.toggle_on.png"), ImageType.Normal) { Aspect = Aspect.AspectFit }.Build();
                ImageOn.WidthRequest = fallbackImageWidth;
                ImageOn.HeightRequest = fallbackImageHeight;

                ImageOff = new ImageViewBuilder(ImageSource.FromResource("NorsaLix.BaseKit.Resources.toggle_off.png"), ImageType.Normal) { Aspect = Aspect.AspectFit }.Build();
                ImageOff.WidthRequest = fallbackImageWidth;
                ImageOff.HeightRequest = fallbackImageHeight;
            }
            else
            {
                ImageOn = LoadImage(images.On);
                ImageOff = LoadImage(images.Off);
                if (HasGrayImages)
                {
                    ImageOnGray = LoadImage(images.OnGray);
                    ImageOffGray = LoadImage(images.OffGray);
                }
            }

            // A size change in any image re-runs the layout, because the position constraints read
            // the image's measured Width and Height.
            if (ImageOn != null && ImageOff != null)
            {
                ImageOn.SizeChanged += (sender, args) =>
                {
                    RelativeLayout.ForceLayout();
                };
                ImageOff.SizeChanged += (sender, args) =>
                {
                    RelativeLayout.ForceLayout();
                };
            }

            if (HasGrayImages)
            {
                ImageOnGray.SizeChanged += (sender, args) =>
                {
                    RelativeLayout.ForceLayout();
                };
                ImageOffGray.SizeChanged += (sender, args) =>
                {
                    RelativeLayout.ForceLayout();
                };
            }

            // The caption starts with TextOn; the IsSwitchEnabled = false at the end of the
            // constructor replaces it with TextOff when TextOff is set.
            Label = new Label
            {
                FontSize = Math.Max(DefaultFonts.Size + container.FontSize, DefaultFonts.MinimumSize),
                Text = textInfoToggle.TextOn,
                TextColor = Color.FromHex(container.TextColor),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = FontService.GetNative(Container.FontFamily)
            };

            Button = new Button
            {
                BackgroundColor = Color.Transparent
            };
            // Must follow creation of the Button and images, since EnableButton reads
            // Button.IsEnabled and sets image visibility through HandleImagesStatus.
            EnableButton(!readOnly);

            StackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };

            RelativeLayout = new RelativeLayout();

            // relative constraints
            var imageXleft = Constraint.Constant(0);
            // Centering uses ImageOff's size for both images. Example: parent width 200 and image
            // width 64 give x = 100 - 32 = 68, and imageXright gives 200 - 64 = 136.
            var imageXcenter = Constraint.RelativeToParent(parent => parent.Width * 0.5 - ImageOff.Width * 0.5);
            var imageXright = Constraint.RelativeToParent(parent => parent.Width - ImageOff.Width);

            var imageYtop = Constraint.Constant(0);
            var imageYcenter = Constraint.RelativeToParent(parent => parent.Height * 0.5 - ImageOff.Height * 0.5);
            var imageYbottom = Constraint.RelativeToParent(parent => parent.Height - ImageOff.Height);

            var labelXleft = Constraint.Constant(0);
            var labelXcenter = Constraint.RelativeToParent(parent => parent.Width * 0.5 - Label.Width * 0.5);
            var labelXright = Constraint.RelativeToParent(parent => parent.Width - Label.Width);

            var labelYtop = Constraint.Constant(0);
            var labelYcenter = Constraint.RelativeToParent(parent => parent.Height * 0.5 - Label.Height * 0.5);
            var labelYbottom = Constraint.RelativeToParent(parent => parent.Height - Label.Height);

            // layout specification
            var imageX = imageXcenter;
            var imageY = imageYcenter;
            var labelX = labelXcenter;
            var labelY = labelYcenter;

            // Places the pending icon 2 units to the left of the horizontally centered image.
            // Example: parent width 200, ImageOn width 64, icon width 20 give 100 - 32 - 20 - 2 =
            // 46.
            var imageXRight = Constraint.RelativeToParent(parent => parent.Width * 0.5 - ImageOn.Width * 0.5 - pendingIcon.Width - 2);
            var imageYRight = Constraint.RelativeToParent(parent => parent.Height * 0.5 - pendingIcon.Height * 0.5);
            // Centers the icon vertically on an image that sits at the top of the parent.
            var imageYTopAligned = Constraint.RelativeToParent(parent => ImageOn.Height * 0.5 - pendingIcon.Height * 0.5);

            var imageXDown = Constraint.RelativeToParent(parent => parent.Width * 0.5 - ImageOn.Width * 0.5 - pendingIcon.Width - 2);
            // Centers the icon vertically on an image that sits at the bottom of the parent.
            var imageYDown = Constraint.RelativeToParent(parent => parent.Height - ImageOff.Height * 0.5 - pendingIcon.Height * 0.5);

            // Puts the icon just left of a right-aligned image: parent width minus image width
            // minus icon width minus 2.
            var imageXUp = Constraint.RelativeToParent(parent => parent.Width - ImageOn.Width - pendingIcon.Width - 2);
            var imageYUp = Constraint.RelativeToParent(parent => parent.Height * 0.5 - pendingIcon.Height * 0.5);


            var labelAlignmentX = TextAlignment.Center;
            var labelAlignmentY = TextAlignment.Center;

            // RelativePosition names where the label goes relative to the image. Bottom puts the
            // image at the top and the label at the bottom, Top does the reverse, Right puts the
            // image left and the label right, and any other value puts the image right and the
            // label left.
            switch (textInfoToggle.RelativePosition)
            {
                case RelativePosition.Bottom:
                    imageX = imageXcenter;
                    imageY = imageYtop;
                    labelX = labelXcenter;
                    labelY = labelYbottom;
                    break;
                case RelativePosition.Center:
                    imageX = imageXcenter;
                    imageY = imageYcenter;
                    labelX = labelXcenter;
                    labelY = labelYcenter;
                    break;
                case RelativePosition.Top:
                    imageX = imageXcenter;
                    imageY = imageYbottom;
                    labelX = labelXcenter;
                    labelY = labelYtop;
                    break;
                case RelativePosition.Right:
                    labelAlignmentX = TextAlignment.Start;
                    imageX = imageXleft;
                    imageY = imageYcenter;
                    labelX = labelXright;
                    labelY = labelYcenter;
                    break;
                default:
                    labelAlignmentX = TextAlignment.Start;
                    imageX = imageXright;
                    imageY = imageYcenter;
                    labelX = labelXleft;
                    labelY = labelYcenter;
                    break;
            }

            // Children are added in drawing order, so later ones appear on top: ImageOff, ImageOn,
            // pending icon, grey images or activity indicator, Label, and last the Button.
            StackLayout.Children.Add(RelativeLayout);
            // add images
            RelativeLayout.Children.Add(ImageOff, imageX, imageY);
            // Both images share one position; only one is visible at a time, as set by
            // HandleImagesStatus.
            RelativeLayout.Children.Add(ImageOn, imageX, imageY);

            //workflow specific: add pending icon
            if (container is WorkflowToggleContainer w)
            { 
                // An empty AlarmPendingImage falls back to the bundled grey image; otherwise the
                // image is loaded from the configured path.
                if (string.IsNullOrEmpty(w.AlarmFeedbackConfig.AlarmPendingImage)) 
                { 
                    pendingIcon = new ImageViewBuilder(ImageSource.FromResource("NorsaLix.BaseKit.Resources.unsyn_grey.png"), ImageType.Normal) {Aspect = Aspect.AspectFit}.Build();
                } 
                else
                {
                    pendingIcon = LoadImage(w.AlarmFeedbackConfig.AlarmPendingImage);
                }
                
                pendingIcon.WidthRequest = AlarmFeedbackDefaultSettings.PendingImageWidth;
                pendingIcon.HeightRequest = 18.9;
                pendingIcon.HorizontalOptions = LayoutOptions.Center;
                pendingIcon.VerticalOptions = LayoutOptions.Center;

                SfPopupLayout popupLayout = new SfPopupLayout();
                var tapRec = new TapGestureRecognizer();


                var popupText = w.AlarmFeedbackConfig.AlarmPendingText;
                // When no pending text is configured, the localized ALARM_MESSAGE text is shown
                // instead.
                if (string.IsNullOrEmpty(popupText))
                {
                    popupText = Language.Language.Instance.GetText("ALARM_MESSAGE");
                }

                // Tapping the icon shows an alert on the current page with the localized
                // ALARM_TITLE and OK texts.
                tapRec.Tapped += (s, e) => ((BaseContentPage)BaseContentPage.Current).DisplayAlert(Language.Language.Instance.GetText("ALARM_TITLE"), popupText, Language.Language.Instance.GetText("OK"));

                pendingIcon.GestureRecognizers.Add(tapRec);
                // The icon starts hidden; ShowPendingIcon and HidePendingIcon toggle it later
                // through _pendingIcon.
                pendingIcon.IsVisible = false;
                _pendingIcon = pendingIcon;

              

                switch (textInfoToggle.RelativePosition)
                {
                    case RelativePosition.Bottom:
                        RelativeLayout.Children.Add(pendingIcon, imageXRight, imageYTopAligned);
                        break;
                    case RelativePosition.Center:
                        RelativeLayout.Children.Add(pendingIcon, imageXRight, imageYRight);

                        break;
                    case RelativePosition.Top:
                        RelativeLayout.Children.Add(pendingIcon, imageXDown, imageYDown);

                        break;
                    case RelativePosition.Right:
                        // With the label on the right, the icon is pinned at x = 0 and centered
                        // vertically.
                        RelativeLayout.Children.Add(pendingIcon, Constraint.Constant(0), imageYRight);
                        break;
                    default:
                        RelativeLayout.Children.Add(pendingIcon, imageXUp, imageYUp);
                        break;
                }
            }

            if (HasGrayImages)
            {
                // Grey images are added above the normal ones at the same position, and in that
                // case no activity indicator is created.
                RelativeLayout.Children.Add(ImageOffGray, imageX, imageY);
                RelativeLayout.Children.Add(ImageOnGray, imageX, imageY);
            }
            else 
            {
                ActivityIndicator = new ActivityIndicator
                {
                    IsVisible = false,
                    IsRunning = false,
                    Color = Color.FromHex(DefaultColors.ActivityIndicator)
                };
                // The indicator is a square with sides equal to the parent height, centered
                // horizontally. Example: a 200 x 40 parent gives x = 100 - 20 = 80 and a 40 x 40
                // square.
                RelativeLayout.Children.Add(ActivityIndicator,
                    Constraint.RelativeToParent(parent => parent.Width / 2 - parent.Height / 2),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent(parent => parent.Height),
                    Constraint.RelativeToParent(parent => parent.Height));
            }

            // Add Label
            Label.HorizontalTextAlignment = labelAlignmentX;
            Label.VerticalTextAlignment = labelAlignmentY;
            Label.HorizontalOptions = LayoutOptions.Center;
            Label.VerticalOptions = LayoutOptions.Center;
            // Label vertical text alignment is always centered; only horizontal alignment changes,
            // for Right and the default case.
            RelativeLayout.Children.Add(Label, labelX, labelY);
            // and button
            RelativeLayout.Children.Add(Button,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));


            // Sets the starting state to off, which applies the caption and image visibility
            // through the setter.
            IsSwitchEnabled = false;

            Content = StackLayout;

            SubscribeActions();
        }

        #region Subscriber pattern

        /// <summary>
        /// Unsubscribing first keeps repeated calls from registering the same handler twice.
        /// Example: a Container.Id of "t1" listens for "t1" + separator + "enable", and likewise
        /// for disable, set_true and set_false.
        /// </summary>
        public void SubscribeActions()
        {
            var prefix = Container.Id + DefaultSettings.SubscriberIdActionSeperator;

            MessagingCenter.Unsubscribe<ISubscriberElement>(this, prefix + _setEnableAction);
            MessagingCenter.Unsubscribe<ISubscriberElement>(this, prefix + _setDisableAction);
            MessagingCenter.Unsubscribe<ISubscriberElement>(this, prefix + _setTrueAction);
            MessagingCenter.Unsubscribe<ISubscriberElement>(this, prefix + _setFalseAction);

            MessagingCenter.Subscribe<ISubscriberElement>(this, prefix + _setEnableAction, (sender) =>
            {
                EnableButton(true);
            });

            MessagingCenter.Subscribe<ISubscriberElement>(this, prefix + _setDisableAction, (sender) =>
            {
                EnableButton(false);
            });

            MessagingCenter.Subscribe<ISubscriberElement>(this, prefix + _setTrueAction, (sender) =>
            {
                IsSwitchEnabled = true;
            });

            MessagingCenter.Subscribe<ISubscriberElement>(this, prefix + _setFalseAction, (sender) =>
            {
                IsSwitchEnabled = false;
            });
        }

        /// <summary>
        /// The action must already be a full message name (target id, separator, action); it is
        /// sent with this view as sender, so it reaches listeners subscribed for ISubscriberElement
        /// senders.
        /// </summary>
        public void NotifyListeners(string action)
        {
            MessagingCenter.Send<ISubscriberElement>(this, action);
        }

        #endregion

        /// <summary>
        /// Used for loading images like toggle_off etc. For more info, please use LoadImage(string) from UITools.
        /// </summary>
        /// <returns>Image</returns>
        /// <param name="imageUrl">Image URL.</param>
        public View LoadImage(string imageUrl)
        {
            // When the image cache is flagged invalid, the cache entry for this absolute URI is
            // removed before the image is built, so the image is fetched again.
            var imageUri = UITools.GetImageUri(imageUrl);
            if (UITools.InvalidateImageCache)
            {
                ImageTools.RemoveCachEntry(imageUri.AbsoluteUri);
            }
            return new ImageViewBuilder(ImageSource.FromUri(imageUri)) { Aspect = Aspect.AspectFit }.Build();
        }

        /// <summary>
        /// Sets the enabled, both the button and image.
        /// </summary>
        /// <param name="enable">If set to <c>true</c> enable.</param>
        public void EnableButton(bool enable)
        {
            Button.IsEnabled = enable;
            HandleImagesStatus();
        }

        /// <summary>
        /// Show the pending icon
        /// </summary>
        public void ShowPendingIcon()
        {
            // Dims both normal images to 0.1 and keeps the label fully opaque; grey images are not
            // dimmed. Does nothing for toggles without a pending icon.
            if (_pendingIcon != null) { 
                _pendingIcon.IsVisible = true;
                ImageOn.Opacity = 0.1;
                ImageOff.Opacity = 0.1;
                Label.Opacity = 1;
            } 
            
        }

        /// <summary>
        ///  Hide the pending icon
        /// </summary>
        public void HidePendingIcon()
        {
            // Restores the normal images to full opacity; label opacity is left as it is.
            if (_pendingIcon != null){
                _pendingIcon.IsVisible = false;
                ImageOn.Opacity = 1;
                ImageOff.Opacity = 1;
            }
        }

        /// <summary>
        /// Without grey images only the on/off state matters, so a disabled toggle looks like an
        /// enabled one. With grey images exactly one of four is visible. Example: on and disabled
        /// shows only ImageOnGray.
        /// </summary>
        private void HandleImagesStatus()
        {
            if (!HasGrayImages)
            {
                ImageOn.IsVisible = isSwitchEnabled;
                ImageOff.IsVisible = !isSwitchEnabled;
            }
            else
            {
                ImageOn.IsVisible = isSwitchEnabled && Button.IsEnabled;
                ImageOff.IsVisible = !isSwitchEnabled && Button.IsEnabled;
                ImageOnGray.IsVisible = isSwitchEnabled && !Button.IsEnabled;
                ImageOffGray.IsVisible = !isSwitchEnabled && !Button.IsEnabled;
            }
        }

        /// <summary>
        /// Only toggles without grey images have an activity indicator; for the others this call
        /// does nothing.
        /// </summary>
        public void SetActivitity(bool value)
        {
            // Not for toggle with gray images
            if (!HasGrayImages && ActivityIndicator != null)
            {
                ActivityIndicator.IsRunning = value;
                ActivityIndicator.IsVisible = value;
            }
        }
    }
    /// <summary>
    /// Button subtype with a public StateChanged field that receives whether the button is pressed.
    /// </summary>
    public class TouchableButton : Button
    {
        public StateChanged OnStateChanged;
        public delegate void StateChanged(bool isPressed);
    }
}
