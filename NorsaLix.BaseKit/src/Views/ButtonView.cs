/*
 * Builds a tappable button view in one of four forms, chosen once in the constructor by
 * BuildButton. The forms are a styled SfButton when the container carries a style, a plain
 * extended button when there is neither a background colour nor a default image, an image-backed
 * button with centred text, and an image-backed button with a label placed beside the images.
 * Clicks in every form end in OnButtonClicked. It either validates the attached form elements and
 * stores their values before navigating, or calls the navigation delegate straight away. Enabled
 * and pressed states are reflected by switching image visibility, background colour and opacity,
 * and OnResumed re-applies the text substitution.
 */
using Syncfusion.XForms.Buttons;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Pages;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Utils.Miscellaneous;
using NorsaLix.BaseKit.Utils.Tools;
using NorsaLix.BaseKit.Views.Builders;
using XLabs.Ioc;
using Xamarin.Forms;
using Size = NorsaLix.BaseKit.Elements.Size;


namespace NorsaLix.BaseKit.Views
{
   public class ButtonView : AbstractContentView, IFormWrapper
   {
      public const string _setEnableAction = "enable";
      public const string _setDisableAction = "disable";
      /// <summary>
      /// The three image views are created by LoadImages and stay null when the matching entry in
      /// ImagesConfig is blank or ImagesConfig itself is null.
      /// </summary>
      protected View ImageDefault { get; set; }
      protected View ImagePressed { get; set; }
      protected View ImageDisabled { get; set; }
      /// <summary>
      /// Set by the first call to OnImageSizeChanged so that the size adjustment runs at most once
      /// per view.
      /// </summary>
      private bool IsImagesLoaded { get; set; }
      /// <summary>
      /// At most one of these three controls is the main text holder, depending on the build path.
      /// OnResumed checks them in this order.
      /// </summary>
      private CustomExtendedButton CustomExtendedButton { get; set; }
      private Label LabelButtonText { get; set; }
      private TouchableButton TouchableButton { get; set; }
      /// <summary>
      /// Created hidden in every build path except the styled SfButton path, where it stays null.
      /// </summary>
      public ActivityIndicator ActivityIndicator { get; private set; }
      protected Aspect _aspect;
      protected ButtonImages ImagesConfig { get; private set; }
      private TextInfo TextInfo { get; set; }
      private Func<string, Task> NavigationFunc { get; set; }
      private string CallbackId { get; set; }
      /// <summary>
      /// The first constructor converts the container size through UITools.CalculateAbsoluteSize.
      /// The second constructor takes the size as given.
      /// </summary>
      protected Size Size { get; set; }
      private string FontFamily { get; set; }
      private string BgColor { get; set; }
      private string TextColor { get; set; }
      private int FontSize { get; set; }
      /// <summary>
      /// Only the container constructor sets this. With the other constructor it stays null, and
      /// presses fall back to DefaultColors.ButtonPressedBackground.
      /// </summary>
      private string BgColorPressed { get; set; }
      private IKeyValueStoreService keyValueStoreService;
      /// <summary>
      /// Null when the second constructor is used, so the styled SfButton path can only be reached
      /// through the container constructor.
      /// </summary>
      private ButtonContainer _container;

      /// <summary>
      /// Resolved from the XLabs Resolver on first read and cached in the backing field, so later
      /// reads reuse the same instance.
      /// </summary>
      protected IKeyValueStoreService KeyValueStoreService
      {
         get
         {
            if (keyValueStoreService == null)
            {
               keyValueStoreService = Resolver.Resolve<IKeyValueStoreService>();
            }
            return keyValueStoreService;
         }
      }

      /// <summary>
      /// When this is non-null, a click runs validation over its elements before navigating. The
      /// second constructor leaves it null, so a click there navigates directly.
      /// </summary>
      public List<IFormElement> FormElements { get; set; }
      public bool Reset { get; set; }

      /// <summary>
      /// Copies the container's settings into the view's properties and then builds the content.
      /// FormElements starts as an empty list, so a click with no added elements validates nothing
      /// and then navigates.
      /// </summary>
      public ButtonView(ButtonContainer container, Func<string, Task> navigationFunc)
      {
         _container = container;
         FormElements = new List<IFormElement>();
         ImagesConfig = container.Images;
         TextInfo = container.TextInfo;
         NavigationFunc = navigationFunc;
         Size = UITools.CalculateAbsoluteSize(container.Size, true);
         BgColor = container.BackgroundColor;
         BgColorPressed = container.ButtonColorPressed;
         TextColor = container.TextColor;
         FontSize = container.FontSize;
         CallbackId = container.Link;
         FontFamily = container.FontFamily;
         BuildButton();
      }

      /// <summary>
      /// Takes each setting explicitly and has no container. As a result, the style path,
      /// BgColorPressed and FormElements are all left unset.
      /// </summary>
      public ButtonView(int fontSize, string textColor, string backgroundColor, string fontFamily, ButtonImages imagesConfig, TextInfo textInfo, Func<string, Task> navigationFunc, Size size, string callbackId, Aspect aspect = Aspect.AspectFit)
      {
         ImagesConfig = imagesConfig;
         TextInfo = textInfo;
         NavigationFunc = navigationFunc;
         Size = size;
         BgColor = backgroundColor;
         TextColor = textColor;
         FontSize = fontSize;
         CallbackId = callbackId;
         FontFamily = fontFamily;
         _aspect = aspect;
         BuildButton();
      }
      /// <summary>
      /// Sets Content exactly once, picking the first route that matches. For example, a blank
      /// BgColor with ImagesConfig.Default set, and text "Go" at RelativePosition.Top, skips the
      /// native button and uses CreateButtonWithText.
      /// </summary>
      private void BuildButton()
      {
         if (_container != null && _container.Style != null)
         {
            Content = CreateNativeStyleButton();
            return;
         }
         // The plain native button is used only when both the background colour and the default
         // image are missing. Either one being present leads to a custom layout.
         if (string.IsNullOrWhiteSpace(BgColor) && (ImagesConfig == null || string.IsNullOrWhiteSpace(ImagesConfig.Default)))
         {
            Content = CreateNativeButton();
         }
         else
         {
            // TextInfo must be non-null here. Empty text, or a position of None, puts the text on
            // the touchable button itself instead of in a separate label.
            if (string.IsNullOrWhiteSpace(TextInfo.Text) || TextInfo.RelativePosition == RelativePosition.None)
            {
               Content = CreateButtonWithCenteredText();
            }
            else
            {
               Content = CreateButtonWithText();
            }
         }
      }

      /// <summary>
      /// A branded style takes the default primary colours. Otherwise the style's own background
      /// and content colours are used. Click and resize events are routed through the handlers
      /// below.
      /// </summary>
      private View CreateNativeStyleButton()
      {
         var button = new SfButton();
         if (_container.Style.Branded)
         {
            button.BackgroundColor = Color.FromHex(DefaultColors.Prim);
            button.TextColor = Color.FromHex(DefaultColors.TextColorOnPrim);
         }
         else
         {
            button.BackgroundColor = Color.FromHex(_container.Style.BackgroundColor);
            button.TextColor = Color.FromHex(_container.Style.ContextColor);
         }
         button.Text = _container.TextInfo.Text;
         button.CornerRadius = new Thickness(_container.Style.CornerRadius);
         // The style's font size is an offset added to the default size and clamped from below.
         // For instance, if the default were 14, the offset -6 and the minimum 10, the result
         // would be 10.
         button.FontSize = Math.Max(DefaultFonts.Size + _container.Style.FontSize, DefaultFonts.MinimumSize);
         // The style's font is looked up only when the view's own FontFamily is empty. Otherwise
         // the button gets an empty family string.
         button.FontFamily = string.IsNullOrEmpty(FontFamily) ? FontService.GetNative(_container.Style.FontFamily) : string.Empty;
         button.FontAttributes = _container.Style.FontAttribute;
         button.SizeChanged += Btn_SizeChanged;
         button.Clicked += Btn_Clicked;
         return button;
      }

      private async void Btn_Clicked(object sender, EventArgs e)
      {
         await OnButtonClicked();
      }

      /// <summary>
      /// Recomputes the margin from the button's current size, using the style's margin factors as
      /// fractions. For example, a width of 200 with a horizontal factor of 0.05 gives 10 on the
      /// left and right.
      /// </summary>
      private void Btn_SizeChanged(object sender, EventArgs e)
      {
         // The sender is the SfButton this handler was attached to in CreateNativeStyleButton.
         SfButton button = sender as SfButton;
         button.Margin = new Thickness
         (
             button.Width * _container.Style.Margin.Horizontal,
             button.Height * _container.Style.Margin.Vertical
         );
      }

      /// <summary>
      /// The extended button fills the whole relative layout. Its text alignment follows
      /// RelativePosition through the two alignment helpers below.
      /// </summary>
      private View CreateNativeButton()
      {
         var layoutButtons = new RelativeLayout { BackgroundColor = Color.Transparent };
         CustomExtendedButton = new CustomExtendedButton
         {
            Text = PatternMatcher.ReplaceValues(TextInfo.Text),
            HorizontalContentAlignment = GetTextAlignmentHorizontal(TextInfo.RelativePosition),
            VerticalContentAlignment = GetTextAlignmentVertical(TextInfo.RelativePosition),
            FontFamily = FontService.GetNative(FontFamily)
         };
         // IsEnabled is bound to this view, so disabling the ButtonView also disables the inner
         // button.
         CustomExtendedButton.SetBinding(VisualElement.IsEnabledProperty, "IsEnabled");
         CustomExtendedButton.BindingContext = this;
         CustomExtendedButton.Clicked += async (object sender, EventArgs args) => { await OnButtonClicked(); };
         layoutButtons.Children.Add(CustomExtendedButton,
            Constraint.Constant(0),
            Constraint.Constant(0),
            Constraint.RelativeToParent(parent => parent.Width),
            Constraint.RelativeToParent(parent => parent.Height));

         ActivityIndicator = new ActivityIndicator
         {
            IsVisible = false,
            Color = Color.FromHex(DefaultColors.ActivityIndicator),
         };
         // The indicator is a square whose side equals the layout height, centred horizontally.
         // For a 200 by 50 layout, x is 100 - 25 = 75, so it spans 75 to 125.
         layoutButtons.Children.Add(this.ActivityIndicator,
            Constraint.RelativeToParent(parent => parent.Width / 2 - (parent.Height / 2)),
            Constraint.Constant(0),
            Constraint.RelativeToParent(parent => parent.Height),
            Constraint.RelativeToParent(parent => parent.Height));

         return layoutButtons;
      }

      /// <summary>
      /// Reacts to enabled changes by re-running the image visibility rules. Nothing changes unless
      /// both the default and disabled images exist.
      /// </summary>
      protected override void OnPropertyChanged(string propertyName = null)
      {
         base.OnPropertyChanged(propertyName);
         if (propertyName == IsEnabledProperty.PropertyName || propertyName == VisualElement.IsEnabledProperty.PropertyName || propertyName == "IsEnabled")
         {
            // The default image is shown while enabled, and the disabled image is shown while
            // disabled. The pressed image stays hidden until a press shows it.
            if (ImageDefault != null && ImageDisabled != null)
            {
               ImageDefault.IsVisible = IsEnabled;
               if (ImagePressed != null)
               {
                  ImagePressed.IsVisible = false;
               }
               ImageDisabled.IsVisible = !IsEnabled;
            }
         }
      }

      /// <summary>
      /// Text sits toward the named side: Left gives Start and Right gives End. Top, Bottom, None
      /// and any other value stay centred.
      /// </summary>
      private TextAlignment GetTextAlignmentHorizontal(RelativePosition relPosition)
      {
         switch (relPosition)
         {
            case RelativePosition.Bottom:
               return TextAlignment.Center;
            case RelativePosition.Left:
               return TextAlignment.Start;
            case RelativePosition.Right:
               return TextAlignment.End;
            case RelativePosition.Top:
               return TextAlignment.Center;
            default:
               return TextAlignment.Center;
         }
      }

      /// <summary>
      /// Bottom places text at the end and Top at the start. The remaining positions centre it
      /// vertically.
      /// </summary>
      private TextAlignment GetTextAlignmentVertical(RelativePosition relPosition)
      {
         switch (relPosition)
         {
            case RelativePosition.Bottom:
               return TextAlignment.End;
            case RelativePosition.Left:
               return TextAlignment.Center;
            case RelativePosition.Right:
               return TextAlignment.Center;
            case RelativePosition.Top:
               return TextAlignment.Start;
            default:
               return TextAlignment.Center;
         }
      }

      /// <summary>
      /// Splits the area between an image layout and a text label along the axis given by
      /// RelativePosition. A transparent touchable button is laid over the whole container to catch
      /// touches, and its text is empty because the position is not None on this route.
      /// </summary>
      private View CreateButtonWithText()
      {
         var layoutButtons = new RelativeLayout();
         LoadImages(layoutButtons);
         layoutButtons.BackgroundColor = Color.Transparent;
         var layoutContainer = new RelativeLayout();
         layoutContainer.BackgroundColor = Color.Transparent;

         var sltext = new StackLayout
         {
            WidthRequest = Size.Width,
            HeightRequest = Size.Height
         };

         LabelButtonText = new Label
         {
            Text = PatternMatcher.ReplaceValues(TextInfo.Text),
            TextColor = Color.FromHex(TextColor),
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Center,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            FontFamily = FontService.GetNative(FontFamily)
         };

         // Once the default image gets a real size, the initial half-and-half split can be refined
         // to match the image's aspect ratio.
         if (ImageDefault != null)
         {
            ImageDefault.SizeChanged += (object sender, EventArgs args) =>
            {
               OnImageSizeChanged(layoutButtons, LabelButtonText, Size, TextInfo.RelativePosition);
            };
         }

         // Each case first gives the images and the label half of the height or width each, then
         // orders them in the stack so the label sits on the named side. None never reaches this
         // method, so it has no case.
         switch (TextInfo.RelativePosition)
         {
            case RelativePosition.Bottom:
               sltext.Orientation = StackOrientation.Vertical;
               layoutButtons.HeightRequest = Size.Height * 0.5;
               LabelButtonText.HeightRequest = Size.Height * 0.5;
               LabelButtonText.VerticalOptions = LayoutOptions.End;
               layoutButtons.VerticalOptions = LayoutOptions.Start;
               sltext.Children.Add(layoutButtons);
               sltext.Children.Add(LabelButtonText);
               break;
            case RelativePosition.Left:
               sltext.Orientation = StackOrientation.Horizontal;
               layoutButtons.WidthRequest = Size.Width * 0.5;
               LabelButtonText.WidthRequest = Size.Width * 0.5;
               LabelButtonText.HorizontalOptions = LayoutOptions.Start;
               layoutButtons.HorizontalOptions = LayoutOptions.End;
               sltext.Children.Add(LabelButtonText);
               sltext.Children.Add(layoutButtons);
               break;
            case RelativePosition.Right:
               sltext.Orientation = StackOrientation.Horizontal;
               layoutButtons.WidthRequest = Size.Width * 0.5;
               LabelButtonText.WidthRequest = Size.Width * 0.5;
               LabelButtonText.HorizontalOptions = LayoutOptions.End;
               layoutButtons.HorizontalOptions = LayoutOptions.Start;
               sltext.Children.Add(layoutButtons);
               sltext.Children.Add(LabelButtonText);
               break;
            case RelativePosition.Top:
               sltext.Orientation = StackOrientation.Vertical;
               layoutButtons.HeightRequest = Size.Height * 0.5;
               LabelButtonText.HeightRequest = Size.Height * 0.5;
               LabelButtonText.VerticalOptions = LayoutOptions.Start;
               layoutButtons.VerticalOptions = LayoutOptions.End;
               sltext.Children.Add(LabelButtonText);
               sltext.Children.Add(layoutButtons);
               break;
         }

         layoutContainer.Children.Add(sltext,
            Constraint.Constant(0),
            Constraint.Constant(0),
            Constraint.RelativeToParent(parent => parent.Width),
            Constraint.RelativeToParent(parent => parent.Height));

         // This overload has no parent, so press feedback changes the touchable button's own
         // background and opacity.
         TouchableButton touchableButton = CreateTouchableButton();

         layoutContainer.Children.Add(touchableButton,
            Constraint.Constant(0),
            Constraint.Constant(0),
            Constraint.RelativeToParent(parent => parent.Width),
            Constraint.RelativeToParent(parent => parent.Height));

         ActivityIndicator = new ActivityIndicator
         {
            IsVisible = false,
            Color = Color.FromHex(DefaultColors.ActivityIndicator),
         };
         // The indicator is added to the image half, not to the full container, so it is centred
         // over the images.
         layoutButtons.Children.Add(this.ActivityIndicator,
            Constraint.RelativeToParent(parent => parent.Width / 2 - (parent.Height / 2)),
            Constraint.Constant(0),
            Constraint.RelativeToParent(parent => parent.Height),
            Constraint.RelativeToParent(parent => parent.Height));

         return layoutContainer;
      }

      /// <summary>
      /// Resizes the image area to the default image's aspect ratio, and the label takes the rest.
      /// For a 50 by 100 image at Left in a 300 by 100 container, the ratio is 0.5, so images get
      /// 50 by 100 and the label gets 250 by 100.
      /// </summary>
      private void OnImageSizeChanged(RelativeLayout layoutButtons, Label labelButtonText, Size containerSize, RelativePosition relativePosition)
      {
         if (IsImagesLoaded)
         {
            return;
         }

         // The flag is set before the checks. If the first size seen is square, or does not fit
         // the position, no adjustment is made and none is attempted later.
         IsImagesLoaded = true;

         double imgDefaultRatio = ImageDefault.Width / ImageDefault.Height;
         if (ImageDefault.Height > ImageDefault.Width)
         {
            if (relativePosition == RelativePosition.Left || relativePosition == RelativePosition.Right)
            {
               layoutButtons.HeightRequest = containerSize.Height;
               layoutButtons.WidthRequest = containerSize.Height * imgDefaultRatio;
               labelButtonText.WidthRequest = containerSize.Width - layoutButtons.WidthRequest;
               labelButtonText.HeightRequest = containerSize.Height;
               return;
            }
         }
         // Landscape image case. For a 200 by 100 image at Top in a 100 by 150 container, the
         // ratio is 2, so images get 100 by 50 and the label gets a height of 100.
         if (ImageDefault.Width > ImageDefault.Height)
         {
            if (relativePosition == RelativePosition.Bottom || relativePosition == RelativePosition.Top)
            {
               layoutButtons.WidthRequest = containerSize.Width;
               layoutButtons.HeightRequest = containerSize.Width / imgDefaultRatio;
               labelButtonText.HeightRequest = containerSize.Height - layoutButtons.HeightRequest;
               labelButtonText.WidthRequest = containerSize.Width;
            }
         }
      }

      /// <summary>
      /// Images, the touchable button and the indicator all share one layout. That layout is passed
      /// as the parent, so presses tint the whole area.
      /// </summary>
      private View CreateButtonWithCenteredText()
      {
         var layoutButtons = new RelativeLayout();
         LoadImages(layoutButtons);
         layoutButtons.BackgroundColor = Color.Transparent;

         TouchableButton touchableButton = CreateTouchableButton(layoutButtons);

         layoutButtons.Children.Add(touchableButton,
            Constraint.Constant(0),
            Constraint.Constant(0),
            Constraint.RelativeToParent(parent => parent.Width),
            Constraint.RelativeToParent(parent => parent.Height));

         ActivityIndicator = new ActivityIndicator
         {
            IsVisible = false,
            Color = Color.FromHex(DefaultColors.ActivityIndicator),
         };
         layoutButtons.Children.Add(this.ActivityIndicator,
            Constraint.RelativeToParent(parent => parent.Width / 2 - (parent.Height / 2)),
            Constraint.Constant(0),
            Constraint.RelativeToParent(parent => parent.Height),
            Constraint.RelativeToParent(parent => parent.Height));

         return layoutButtons;
      }

      /// <summary>
      /// The default image stays visible, while the pressed and disabled images start hidden.
      /// Visibility is later driven by press and enabled changes. Subclasses may override this.
      /// </summary>
      protected virtual void LoadImages(RelativeLayout layoutButtons)
      {
         if (ImagesConfig != null)
         {
            ImageDefault = LoadButtonImageAndAddToLayout(layoutButtons, ImagesConfig.Default);
            ImagePressed = LoadButtonImageAndAddToLayout(layoutButtons, ImagesConfig.Pressed);
            ImageDisabled = LoadButtonImageAndAddToLayout(layoutButtons, ImagesConfig.Disabled);
            if (ImagePressed != null)
            {
               ImagePressed.IsVisible = false;
            }
            if (ImageDisabled != null)
            {
               ImageDisabled.IsVisible = false;
            }
         }
      }

      /// <summary>
      /// Sets the TouchableButton property as a side effect. That is what OnResumed later checks.
      /// </summary>
      private TouchableButton CreateTouchableButton()
      {
         this.TouchableButton = new TouchableButton
         {
            Text = TextInfo.RelativePosition == RelativePosition.None ? PatternMatcher.ReplaceValues(TextInfo.Text) : string.Empty,
            TextColor = Color.FromHex(TextColor),
            FontSize = Math.Max(DefaultFonts.Size + FontSize, DefaultFonts.MinimumSize),
            BackgroundColor = Color.Transparent,
            FontFamily = FontService.GetNative(FontFamily)
         };

         this.TouchableButton.SetBinding(VisualElement.IsEnabledProperty, "IsEnabled");
         this.TouchableButton.BindingContext = this;

         this.TouchableButton.Clicked += async (object sender, EventArgs args) => { await OnButtonClicked(); };
         this.TouchableButton.OnStateChanged += (bool isPressed) => { OnButtonStateChanged(isPressed, this.TouchableButton); };
         return this.TouchableButton;
      }

      /// <summary>
      /// Unlike the parameterless overload, the background is chosen here, and press feedback is
      /// applied to the given parent.
      /// </summary>
      private TouchableButton CreateTouchableButton(View parent)
      {
         this.TouchableButton = new TouchableButton
         {
            Text = TextInfo.RelativePosition == RelativePosition.None ? PatternMatcher.ReplaceValues(TextInfo.Text) : string.Empty,
            TextColor = Color.FromHex(TextColor),
            FontSize = Math.Max(DefaultFonts.Size + FontSize, DefaultFonts.MinimumSize),
            FontFamily = FontService.GetNative(FontFamily)
         };

         this.TouchableButton.SetBinding(VisualElement.IsEnabledProperty, "IsEnabled");
         this.TouchableButton.BindingContext = this;

         // With the base LoadImages, ImageDefault is null only when no default image is
         // configured. BuildButton then guarantees a non-blank BgColor for this path.
         if (ImageDefault != null)
         {
            TouchableButton.BackgroundColor = Color.Transparent;
         }
         else
         {
            TouchableButton.BackgroundColor = Color.FromHex(BgColor);
         }

         this.TouchableButton.Clicked += async (object sender, EventArgs args) =>
         {
            await OnButtonClicked();
         };
         TouchableButton.OnStateChanged += (bool isPressed) =>
         {
            OnButtonStateChanged(isPressed, TouchableButton, parent);
         };

         return TouchableButton;
      }

      /// <summary>
      /// With a parent, either the images are swapped or the parent is tinted and the default image
      /// dimmed. Without a parent, the image handling runs and the button's own background and
      /// opacity always change too.
      /// </summary>
      private void OnButtonStateChanged(bool isPressed, TouchableButton btn, View parent = null)
      {
         if (parent != null)
         {
            // The pressed image replaces the default one only when both exist. Otherwise a
            // background tint is used.
            if (ImageDefault != null && ImagePressed != null)
            {
               HandleImagesButtonPressed(isPressed);
            }
            else
            {
               if (BgColorPressed != null)
               {
                  parent.BackgroundColor = isPressed ? Color.FromHex(BgColorPressed) : Color.Transparent;
               }
               else
               {
                  parent.BackgroundColor = isPressed ? Color.FromHex(DefaultColors.ButtonPressedBackground) : Color.Transparent;
               }

               if (ImageDefault != null)
               {
                  ImageDefault.Opacity = isPressed ? 0.75 : 1;
               }
            }
         }
         else
         {
            if (ImageDefault != null && ImagePressed != null)
            {
               HandleImagesButtonPressed(isPressed);
            }
            else if (ImageDefault != null)
            {
               ImageDefault.Opacity = isPressed ? 0.75 : 1;
            }
            // BgColorPressed is checked for null only, not for blank text, before being parsed as
            // a hex colour.
            if (BgColorPressed != null)
            {
               btn.BackgroundColor = isPressed ? Color.FromHex(BgColorPressed) : Color.Transparent;
            }
            else
            {
               btn.BackgroundColor = isPressed ? Color.FromHex(DefaultColors.ButtonPressedBackground) : Color.Transparent;
            }
            btn.Opacity = isPressed ? 0.75 : 1;
         }
      }

      /// <summary>
      /// Only the first error message is shown, in a single alert on the current page.
      /// </summary>
      private async Task ShowValidationAlert(List<string> errors)
      {
         if (errors != null && errors.Count > 0)
         {
            await BaseContentPage.Current.DisplayAlert(Loca.Get("Error"), errors[0], Loca.Get("Ok"));
         }
      }

      /// <summary>
      /// Shows exactly one of the default and pressed images. Callers check that both exist before
      /// calling this.
      /// </summary>
      protected virtual void HandleImagesButtonPressed(bool isPressed)
      {
         ImageDefault.IsVisible = !isPressed;
         ImagePressed.IsVisible = isPressed;
      }

      /// <summary>
      /// Navigation receives CallbackId as its argument. The validation path is taken whenever the
      /// list exists, even if it is empty.
      /// </summary>
      protected virtual async Task OnButtonClicked()
      {
         if (FormElements != null)
         {
            await StoreInputVariablesValidateEntriesAndNavigateToNextInput();
         }
         else
         {
            await NavigationFunc(CallbackId);
         }
      }

      /// <summary>
      /// Every element is checked in turn, even after a failure. Valid elements have their key and
      /// value passed to SetParam as they go, so some values may already be stored when a later
      /// element fails and navigation is skipped.
      /// </summary>
      private async Task StoreInputVariablesValidateEntriesAndNavigateToNextInput()
      {
         var errorMessages = new List<string>();

         foreach (IFormElement formElement in FormElements)
         {
            var val = await formElement.IsInputValid();
            if (val)
            {
               SetParam(formElement.GetFormKey(), formElement.GetFormValue());
            }
            else
            {
               errorMessages.Add(formElement.GetValidationErrorMessage());
            }
         }

         if (errorMessages.Count > 0)
         {
            await ShowValidationAlert(errorMessages);
         }
         else
         {
            await NavigationFunc(CallbackId);
         }
      }

      /// <summary>
      /// A blank URL yields null and adds nothing to the layout. Otherwise the image is stretched
      /// over the full layout bounds.
      /// </summary>
      protected View LoadButtonImageAndAddToLayout(RelativeLayout layout, string imageUrl, Aspect aspect = Aspect.AspectFit)
      {
         if (!string.IsNullOrWhiteSpace(imageUrl))
         {
            View imageView = LoadImage(imageUrl, aspect);
            layout.Children.Add(imageView,
               Constraint.Constant(0),
               Constraint.Constant(0),
               Constraint.RelativeToParent(parent => parent.Width),
               Constraint.RelativeToParent(parent => parent.Height));
            return imageView;
         }
         return null;
      }

      /// <summary>
      /// When the cache invalidation flag is set, the cached entry for this URI is removed first so
      /// the image is fetched again.
      /// </summary>
      private View LoadImage(string imageUrl, Aspect aspect)
      {
         Uri imageUri = UITools.GetImageUri(imageUrl);
         if (UITools.InvalidateImageCache)
         {
            ImageTools.RemoveCachEntry(imageUri.AbsoluteUri);
         }
         View imageView = new ImageViewBuilder(ImageSource.FromUri(imageUri))
         {
            Aspect = aspect
         }.Build();

         return imageView;
      }

      public void OnSuspended()
      {
      }

      /// <summary>
      /// Re-runs the pattern substitution so that values changed while the page was away show up.
      /// The styled SfButton path sets none of these three controls, so its text is not refreshed
      /// here.
      /// </summary>
      public void OnResumed()
      {
         if (CustomExtendedButton != null)
         {
            CustomExtendedButton.Text = PatternMatcher.ReplaceValues(TextInfo.Text);
         }
         else if (LabelButtonText != null)
         {
            // On the label route a touchable button also exists, but its text is always empty
            // there, so only the label needs updating.
            LabelButtonText.Text = PatternMatcher.ReplaceValues(TextInfo.Text);
         }
         else if (TouchableButton != null)
         {
            TouchableButton.Text = TextInfo.RelativePosition == RelativePosition.None ? PatternMatcher.ReplaceValues(TextInfo.Text) : string.Empty;
         }
      }

      /// <summary>
      /// Appends to the existing list, so calling this twice keeps both sets of elements in click
      /// validation.
      /// </summary>
      public void AddFormElements(List<IFormElement> formElements)
      {
         FormElements.AddRange(formElements);
      }
   }
}
