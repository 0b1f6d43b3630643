/*
 * Shows a registration screen in one of two states: an e-mail entry form for an unverified user,
 * or a confirmation view for a user whose verification is pending. InitPage must run after
 * construction, because it resolves the user service and picks which view to build. On the form,
 * Save validates the address through AllConditionsMet and then calls SendEmail. On the
 * confirmation view, Resend calls SendEmail directly. Both views write the shared EmailEntry and
 * ButtonSubmit fields, and each sets Content on the main thread. A successful send confirms with
 * an alert and then returns to the login page, either by popping or by rebuilding the navigation
 * stack.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Language;
using NorsaLix.BaseKit.Pages.Navigation;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.Utils.Tools;
using NorsaLix.BaseKit.Views;
using NorsaLix.BaseKit.Views.Builders;
using XLabs.Ioc;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Pages
{
    /// <summary>
    /// The constructor only loads text, and the whole UI is built later by InitPage. The page also
    /// swallows the hardware back button.
    /// </summary>
    public class RegisterPage : BaseContentPage
    {
        /// <summary>
        /// Used as the HeightRequest of vertical separators and the WidthRequest of horizontal
        /// ones, so each separator is thin in one direction only.
        /// </summary>
        private const double SEPARATOR_SIZE = 0.5;

        /// <summary>
        /// Assigned in InitPage rather than the constructor, so SendEmail can only reach the
        /// service after InitPage has run.
        /// </summary>
        protected IUserInformationService UserService;
        #region Localized string
        /// <summary>
        /// These are looked up once in the constructor. The alerts in SendEmail and
        /// AllConditionsMet reuse them instead of querying Language each time.
        /// </summary>
        protected string ErrorTitle;
        protected string ErrorOk;
        protected string ErrorUnknown;
        protected string InfoTitle;
        protected string InfoOk;
        protected string EmailConfirmationLinkSent;
        protected string EmailFieldEmpty;
        protected string EmailFormatIncorrect;
        protected string EmailConfirmTermsAndCondition;
        #endregion

        /// <summary>
        /// Replaced by whichever of CreatePage or InfoPage ran last. The Save and Resend handlers
        /// both read the address from this field.
        /// </summary>
        private Entry EmailEntry { get; set; }

        /// <summary>
        /// Only CreatePage creates this switch, and AllConditionsMet reads it. Validation therefore
        /// depends on the form view having been built.
        /// </summary>
        private Switch TermsAndCondCheckBox { get; set; }

        /// <summary>
        /// In the form view this is the SAVE button wired to OnButtonSaveClicked. In the
        /// confirmation view it is reused as the Back button with an inline handler.
        /// </summary>
        private Xamarin.Forms.Button ButtonSubmit { get; set; }

        /// <summary>
        /// Exists only in the confirmation view built by InfoPage.
        /// </summary>
        private Xamarin.Forms.Button ButtonResend { get; set; }

        /// <summary>
        /// Fetches every dialog string up front. The OK caption is read twice, once into ErrorOk
        /// and once into InfoOk, both from the same "OK" key.
        /// </summary>
        public RegisterPage() : base(false)
        {
            
            ErrorTitle = Language.Language.Instance.GetText("ERROR");
            ErrorOk = Language.Language.Instance.GetText("OK");
            ErrorUnknown = Language.Language.Instance.GetText("ERROR_UNKOWN");

            InfoTitle = Language.Language.Instance.GetText("POPUP_INFO_TITLE");
            InfoOk = Language.Language.Instance.GetText("OK");
            EmailConfirmationLinkSent = Language.Language.Instance.GetText("EMAIL_CONFIRMATION_LINK_SENT");

            EmailFieldEmpty = Language.Language.Instance.GetText("EMAIL_FIELD_EMPTY");
            EmailFormatIncorrect = Language.Language.Instance.GetText("EMAIL_FORMAT_INCORRECT");
            EmailConfirmTermsAndCondition = Language.Language.Instance.GetText("EMAIL_CONFIRM_TERMS_AND_CONDITIONS");
        }

        /// <summary>
        /// The status must match "UNVERIFIED" or "PENDING" exactly, including case. Null or any
        /// other value falls to the default branch and throws. For "PENDING" this method returns
        /// before the confirmation view exists, because that view is built once the user details
        /// arrive.
        /// </summary>
        public virtual void InitPage(string verificationStatus)
        {
            // The service is resolved again on every call, so calling InitPage a second time picks
            // up the current registration.
            UserService = Resolver.Resolve<IUserInformationService>();

            switch (verificationStatus)
            {
                case "UNVERIFIED":
                    CreatePage();
                    break;
                case "PENDING":
                    // InfoPage runs in a continuation, which may be on a background thread. This
                    // is why InfoPage assigns Content through BeginInvokeOnMainThread. If
                    // GetUserDetails faults, the info view is built without an address.
                    UserService.GetUserDetails().ContinueWith(x => InfoPage(x.IsFaulted ? null : x.Result.Email));
                    break;
                default:
                    throw new Exception("Unhandled email verification status");
            }
        }

        /// <summary>
        /// Builds the form from top to bottom in this order: logo, explanation, e-mail entry, terms
        /// row, Save button, support row. The items are separated by thin BoxViews. The stack is
        /// layered over a full-screen background image.
        /// </summary>
        protected virtual void CreatePage()
        {
            #region Background Image
            //A image to be used as the main image in the login page
            var backgroundImage = new Image
            {
                Source = Xamarin.Forms.Device.RuntimePlatform == "Android" ? ImageSource.FromFile("login_background.png") : ImageSource.FromFile("Images/login_background.png"),
                Aspect = Aspect.AspectFill,

            };
            #endregion

            //Remove the back button
            NavigationPage.SetHasBackButton(this, false);

            // Holds the whole form. The 40-unit side padding keeps the controls off the screen
            // edges.
            var contentStackLayout = new StackLayout
            {
                Padding = new Thickness(40, 10, 40, 0),
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            //Set the size for the content wrapper (if it is defined)
            var frameSize = UITools.CalculateAbsoluteSize(new Elements.Size(1, 0.8), true);
            // A width or height of zero or less means no size was worked out. In that case no size
            // is requested and the stack takes what its parent gives it.
            if (frameSize.Width > 0 && frameSize.Height > 0)
            {
                contentStackLayout.WidthRequest = frameSize.Width;
                contentStackLayout.HeightRequest = frameSize.Height;
            }
            #region Logo
            // Android loads the file by bare name, while other platforms look in an "Images/"
            // folder. The background image uses the same choice.
            var logo = new ImageViewBuilder(Xamarin.Forms.Device.RuntimePlatform == "Android" ? ImageSource.FromFile("logo.png") : ImageSource.FromFile("Images/logo.png"), ImageType.Normal)
            {
                Aspect = Aspect.AspectFit,
            }.Build();
            // The size is set after Build, so the logo is always requested at 72 by 72 whatever
            // the builder chose.
            logo.WidthRequest = 72;
            logo.HeightRequest = 72;

            #endregion
            contentStackLayout.Children.Add(logo);

            contentStackLayout.Children.Add(CreateVerticalSeparator());

            #region Explanation on Login      
            // Unlike most labels here, this text, the entry placeholder and the SAVE caption are
            // literal strings that do not pass through Language.
            var loginExplanation = new Label
            {
                TextColor = Color.FromHex(DefaultColors.LoginLabelText),
                Text = "Please enter your e-mail below",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            #endregion

            #region EmailEntry
            // An EnhancedEntry is stored in the Entry-typed property. The handlers only use its
            // Text.
            EmailEntry = new EnhancedEntry()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Placeholder = "Email",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                PlaceholderColor = Color.FromHex(DefaultColors.RegisterEntryPlaceholder),
                TextColor = Color.FromHex(DefaultColors.RegisterEntryText),
                BackgroundColor = Color.FromHex(DefaultColors.RegisterEntryBackground),
            };
            #endregion

            // The order of the Add calls sets the vertical order on screen, so the explanation
            // sits directly above the entry.
            contentStackLayout.Children.Add(loginExplanation);
            contentStackLayout.Children.Add(CreateVerticalSeparator());
            contentStackLayout.Children.Add(EmailEntry);
            contentStackLayout.Children.Add(CreateVerticalSeparator());

            #region Terms And Conditions
            // A horizontal row that puts the switch and the two terms labels side by side.
            var termsAndCondStackLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,

            };

            //to consistent scale on all platform we need to scale iOS to 60%
            var scaleValue = Xamarin.Forms.Device.RuntimePlatform == "iOS" ? 0.6 : 1;

            // A Switch stands in for a checkbox. AllConditionsMet only accepts the form when
            // IsToggled is true.
            this.TermsAndCondCheckBox = new Xamarin.Forms.Switch

            {
                HorizontalOptions = LayoutOptions.End,
                Scale = scaleValue,
                VerticalOptions = LayoutOptions.CenterAndExpand

            };
            termsAndCondStackLayout.Children.Add(this.TermsAndCondCheckBox);

            // The sentence is split into two labels so the second part can be styled, underlined
            // and tapped on its own.
            var termsAndCondLabel1 = new Label()
            {
                Text = Language.Language.Instance.GetText("EMAIL_ACCEPT"),
                TextColor = Color.FromHex(DefaultColors.LoginLabelText),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,

            };

            termsAndCondStackLayout.Children.Add(termsAndCondLabel1);

            var termsAndCondLabel2 = new Label()
            {
                Text = Language.Language.Instance.GetText("EMAIL_TERMS_AND_CONDITIONS"),
                TextColor = Color.FromHex(DefaultColors.LoginTermsAndConditions),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,

            };
            // Only the second label carries the underline and the tap. Tapping it opens
            // DefaultSettings.TermsAndConditions through Device.OpenUri instead of navigating
            // inside the app.
            termsAndCondLabel2.Effects.Add(new UnderlineEffect());
            termsAndCondLabel2.GestureRecognizers.Add(new TapGestureRecognizer(

                s =>
                {
                    Device.OpenUri(new Uri(DefaultSettings.TermsAndConditions));
                }));
            termsAndCondStackLayout.Children.Add(termsAndCondLabel2);


            contentStackLayout.Children.Add(termsAndCondStackLayout);

            #endregion

            contentStackLayout.Children.Add(CreateVerticalSeparator());

            #region BUTTON Submit
            // The caption is fixed text. The WidthRequest of 100 matches the buttons in the
            // confirmation view.
            ButtonSubmit = new Xamarin.Forms.Button
            {
                Text = "SAVE",
                WidthRequest = 100,
                TextColor = Color.FromHex(DefaultColors.RegisterButtonText),
                BackgroundColor = Color.FromHex(DefaultColors.RegisterButtonBackground),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            // Each CreatePage call makes a new button, so the handler is attached once per button
            // instance.
            ButtonSubmit.Clicked += OnButtonSaveClicked;
            #endregion
            contentStackLayout.Children.Add(ButtonSubmit);
            #region Support
            // EndAndExpand takes up the spare height in the outer stack, which pushes the support
            // row to the bottom of the form.
            var labelStackLayout = new StackLayout()
            {
                Padding = new Thickness(0, 0, 0, 10),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
            };

            // The localized hotline text is used as a format string, with the phone number as
            // argument {0}. If that text has no placeholder, the number simply does not appear.
            var supportNumberLabel = new Label()
            {
                TextColor = Color.FromHex(DefaultColors.LoginSupportPhoneNumber),
                Text = string.Format(Language.Language.Instance.GetText("SUPPORT_HOTLINE"), DefaultSettings.SupportPhoneNumber),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
            };

            labelStackLayout.Children.Add(supportNumberLabel);

            var supportEmailLabel = new Label()
            {
                TextColor = Color.FromHex(DefaultColors.LoginSupportEmail),
                Text = DefaultSettings.SupportEmail,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,

            };
            labelStackLayout.Children.Add(supportEmailLabel);

            contentStackLayout.Children.Add(labelStackLayout);
            #endregion

            // The constraints make the stack follow the wrapper's current width and height, and
            // they are re-evaluated on every layout pass.
            var ContentWrapper = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };


            ContentWrapper.Children.Add(contentStackLayout, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height; }));


            // Receives the content wrapper. The indicator it sets up is the one SendEmail later
            // switches on and off with ToggleActivityIndicator.
            CreateActivityIndicator(ContentWrapper);

            // Controls are built on the calling thread, and only the Content assignment is
            // marshalled to the main thread. The background is added first so the content wrapper
            // draws above it. Rectangle(0,0,1,1) with AbsoluteLayoutFlags.All makes each child
            // fill the page proportionally.
            Device.BeginInvokeOnMainThread(() =>
            {
                this.Content = new AbsoluteLayout()
                {
                    Children =
                    {
                        {
                            //Background image wrapper
                            backgroundImage,
                            //stretch it to the full screen (Layout.All)
                            new Rectangle(0, 0, 1, 1),
                            AbsoluteLayoutFlags.All
                        },
                        {
                            //Wrapper for the content
                            ContentWrapper,
                            //stretch it to the full screen (Layout.All)
                            new Rectangle(0, 0, 1, 1),
                            AbsoluteLayoutFlags.All
                        },
                    }
                };
            });
        }

        /// <summary>
        /// emailAddress is null when GetUserDetails faulted, and the entry then starts empty.
        /// Compared with CreatePage, this view has no terms switch, shows Back and Resend side by
        /// side, and sizes its content from fixed UITools values.
        /// </summary>
        protected virtual void InfoPage(string emailAddress)
        {
            #region Background Image
            //A image to be used as the main image in the login page
            var backgroundImage = new Image
            {
                Source = Xamarin.Forms.Device.RuntimePlatform == "Android" ? ImageSource.FromFile("login_background.png") : ImageSource.FromFile("Images/login_background.png"),
                Aspect = Aspect.AspectFill,

            };
            #endregion

            //Remove the back button
            NavigationPage.SetHasBackButton(this, false);

            var contentStackLayout = new StackLayout
            {
                Padding = new Thickness(40, 10, 40, 0),
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            //Set the size for the content wrapper (if it is defined)
            var frameSize = UITools.CalculateAbsoluteSize(new Elements.Size(1, 0.8), true);
            if (frameSize.Width > 0 && frameSize.Height > 0)
            {
                contentStackLayout.WidthRequest = frameSize.Width;
                contentStackLayout.HeightRequest = frameSize.Height;
            }
            #region Logo
            var logo = new ImageViewBuilder(Xamarin.Forms.Device.RuntimePlatform == "Android" ? ImageSource.FromFile("logo.png") : ImageSource.FromFile("Images/logo.png"), ImageType.Normal)
            {
                Aspect = Aspect.AspectFit,
            }.Build();
            logo.WidthRequest = 72;
            logo.HeightRequest = 72;

            #endregion
            contentStackLayout.Children.Add(logo);

            contentStackLayout.Children.Add(CreateVerticalSeparator());

            #region Explanation on Login      
            var loginExplanation = new Label
            {
                TextColor = Color.FromHex(DefaultColors.LoginLabelText),
                Text = Language.Language.Instance.GetText("EMAIL_CONFIRMATION_LINK_SENT_1"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            #endregion

            #region EmailEntry
            // The entry is filled with the address the service returned but stays editable. Resend
            // sends whatever text it holds at the moment of the click.
            EmailEntry = new EnhancedEntry()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Placeholder = "Email",
                Text = emailAddress,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                PlaceholderColor = Color.FromHex(DefaultColors.RegisterEntryPlaceholder),
                TextColor = Color.FromHex(DefaultColors.RegisterEntryText),
                BackgroundColor = Color.FromHex(DefaultColors.RegisterEntryBackground),
            };
            #endregion

            contentStackLayout.Children.Add(loginExplanation);
            contentStackLayout.Children.Add(CreateVerticalSeparator());
            contentStackLayout.Children.Add(EmailEntry);

            // The second half of the confirmation message goes below the entry, so the address
            // reads as part of the sentence.
            var verifyEmailLabel = new Label()
            {
                TextColor = Color.FromHex(DefaultColors.LoginLabelText),

                Text = Language.Language.Instance.GetText("EMAIL_CONFIRMATION_LINK_SENT_2"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            contentStackLayout.Children.Add(verifyEmailLabel);


            // Two separators in a row give a larger gap above the buttons.
            contentStackLayout.Children.Add(CreateVerticalSeparator());
            contentStackLayout.Children.Add(CreateVerticalSeparator());

            // A horizontal row for Back and Resend. Both buttons use CenterAndExpand, so they
            // share the row's width.
            var buttonStackLayout = new StackLayout
            {
                Padding = new Thickness(10, 10, 10, 0),
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            #region BUTTON Submit
            ButtonSubmit = new Xamarin.Forms.Button
            {
                Text = Language.Language.Instance.GetText("BACK"),
                WidthRequest = 100,
                TextColor = Color.FromHex(DefaultColors.RegisterButtonText),
                BackgroundColor = Color.FromHex(DefaultColors.RegisterButtonBackground),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            // If the page below this one is a LoginPage, Back just pops. Otherwise the stack is
            // reset. For example, a stack of [Splash, Home, Register] loses Home and then Splash,
            // which leaves [Register], and a fresh LoginPage is pushed on top to give [Register,
            // LoginPage].
            ButtonSubmit.Clicked += async (sender, args) =>
            {
                // Count - 2 is the index of the page directly below this one, the top of the stack
                // being Count - 1.
                if (Navigation.NavigationStack[Navigation.NavigationStack.Count - 2] is LoginPage)
                {
                    await Navigation.PopAsync();
                }
                else
                {
                    // This loop removes every page below this one. It runs from the top down, so
                    // a removal never shifts a page that is still to be removed.
                    for (int i = Navigation.NavigationStack.Count - 2; i >= 0; i--)
                    {
                        Navigation.RemovePage(Navigation.NavigationStack[i]);
                    }

                    // The login page comes from IPagePresenter, and its InitPage is called before
                    // the push so it is ready when shown.
                    var pagesManager = Resolver.Resolve<IPagePresenter>();
                    var loginPage = pagesManager.GetPage<LoginPage>();
                    loginPage.InitPage();

                    // The push is queued on the main thread and not awaited by the handler, so the
                    // handler can finish before the login page appears.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.PushAsync(loginPage);
                    });
                }
            };
            #endregion
            buttonStackLayout.Children.Add(ButtonSubmit);
            // A thin vertical BoxView that separates the two buttons.
            buttonStackLayout.Children.Add(CreateHorizontalSeparator());
            #region BUTTON Resend

            ButtonResend = new Xamarin.Forms.Button
            {
                Text = Language.Language.Instance.GetText("RESENT_BUTTON"),
                WidthRequest = 100,
                TextColor = Color.FromHex(DefaultColors.RegisterButtonText),
                BackgroundColor = Color.FromHex(DefaultColors.RegisterButtonBackground),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            // Resend skips AllConditionsMet. The address is sent without the format or terms
            // checks.
            ButtonResend.Clicked += OnButtonResendClicked;
            buttonStackLayout.Children.Add(ButtonResend);
            #endregion

            contentStackLayout.Children.Add(buttonStackLayout);



            #region Support
            var labelStackLayout = new StackLayout()
            {
                Padding = new Thickness(0, 0, 0, 10),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
            };

            var supportNumberLabel = new Label()
            {
                TextColor = Color.FromHex(DefaultColors.LoginSupportPhoneNumber),
                Text = string.Format(Language.Language.Instance.GetText("SUPPORT_HOTLINE"), DefaultSettings.SupportPhoneNumber),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
            };

            labelStackLayout.Children.Add(supportNumberLabel);

            var supportEmailLabel = new Label()
            {
                TextColor = Color.FromHex(DefaultColors.LoginSupportEmail),
                Text = DefaultSettings.SupportEmail,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,

            };
            labelStackLayout.Children.Add(supportEmailLabel);

            contentStackLayout.Children.Add(labelStackLayout);
            #endregion
            var ContentWrapper = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            // Unlike CreatePage, the width and height here are read from UITools once, when the
            // view is built, and do not follow the parent's size afterwards.
            ContentWrapper.Children.Add(contentStackLayout, Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(UITools.LayoutWidth),
                Constraint.Constant(UITools.LayoutHeight));

            CreateActivityIndicator(ContentWrapper);

            Device.BeginInvokeOnMainThread(() =>
            {
                this.Content = new AbsoluteLayout()
                {
                    Children =
                    {
                        {
                            //Background image wrapper
                            backgroundImage,
                            //stretch it to the full screen (Layout.All)
                            new Rectangle(0, 0, 1, 1),
                            AbsoluteLayoutFlags.All
                        },
                        {
                            //Wrapper for the content
                            ContentWrapper,
                            //stretch it to the full screen (Layout.All)
                            new Rectangle(0, 0, 1, 1),
                            AbsoluteLayoutFlags.All
                        },
                    }
                };
            });
        }

        /// <summary>
        /// Creates a thin horizontal line for stacking vertically. Only the height is requested, so
        /// the width comes from the parent stack.
        /// </summary>
        private BoxView CreateVerticalSeparator()
        {
            return new BoxView()
            {
                HeightRequest = SEPARATOR_SIZE,
            };
        }

        /// <summary>
        /// Creates a thin vertical line for a horizontal row. Only the width is requested.
        /// </summary>
        private BoxView CreateHorizontalSeparator()
        {
            return new BoxView()
            {
                WidthRequest = SEPARATOR_SIZE,
            };
        }

        /// <summary>
        /// The button stays disabled through validation and sending, which blocks repeat taps. It
        /// is enabled again whether or not validation passed.
        /// </summary>
        private async void OnButtonSaveClicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() => ButtonSubmit.IsEnabled = false);

            if (await AllConditionsMet())
            {
                // Text cannot be null here, because AllConditionsMet has already rejected a null
                // or empty address. The trimmed value matches the one that was validated.
                await SendEmail(EmailEntry.Text.Trim());
            }
            Device.BeginInvokeOnMainThread(() => ButtonSubmit.IsEnabled = true);
            return;
        }

        private async void OnButtonResendClicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() => ButtonResend.IsEnabled = false);
            // A null entry text becomes an empty string, and even an empty address is passed on to
            // the service.
            await SendEmail((EmailEntry.Text ?? string.Empty).Trim());
            Device.BeginInvokeOnMainThread(() => ButtonResend.IsEnabled = true);
        }

        /// <summary>
        /// The indicator is on while this runs, and the finally block turns it off on every path:
        /// the early return, success, and exceptions. Navigation only happens on success, and only
        /// after the user has dismissed the alert.
        /// </summary>
        protected async Task SendEmail(string emailAddress)
        {
            Device.BeginInvokeOnMainThread(() => ToggleActivityIndicator(true));

            try
            {
                //send the verification email
                var response = await UserService.SendEmailVerificationLink(emailAddress);

                //did we wind up with an error?
                if (response.IsError())
                {
                    // Shows the generic unknown error when Errors is present, none of its messages
                    // has text, and GetErrorMessage is empty too. Because All is true for an empty
                    // list, an empty Errors list with an empty GetErrorMessage also lands here.
                    if (response.Errors != null && response.Errors.All(m => string.IsNullOrEmpty(m.Message)) &&
                        string.IsNullOrEmpty(response.GetErrorMessage()))
                    {
                        //if there are no errors we could display we use a default
                        await DisplayAlert(ErrorTitle, ErrorUnknown, ErrorOk);
                        // The return exits before the other error branches, and the finally block
                        // still hides the indicator.
                        return;
                    }

                    // Example: with Errors [{Message=""}, {Message="Taken"}], not every message is
                    // empty, so "Taken" is shown. If Errors is null or holds no message,
                    // response.Message is shown instead, even when that is empty.
                    if (response.Errors != null && !response.Errors.All(m => string.IsNullOrEmpty(m.Message)))
                    {
                        //if some errors carry a message, we use the first one that has a message
                        await DisplayAlert(ErrorTitle,
                            response.Errors.FirstOrDefault(m => !string.IsNullOrEmpty(m.Message)).Message, ErrorOk);
                    }
                    else
                    {
                        //if there is no detailed error information, we just use the general one
                        await DisplayAlert(ErrorTitle, response.Message, ErrorOk);
                    }
                }
                else
                {
                    // This alert is awaited, so the navigation below starts only after the user
                    // taps OK.
                    await DisplayAlert(InfoTitle, EmailConfirmationLinkSent, InfoOk);

                    // The same return to login as the Back button: pop if a LoginPage is directly
                    // below, otherwise clear the stack from the top down and push a fresh
                    // LoginPage.
                    if (Navigation.NavigationStack[Navigation.NavigationStack.Count - 2] is LoginPage)
                    {
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        for (int i = Navigation.NavigationStack.Count - 2; i >= 0; i--)
                        {
                            Navigation.RemovePage(Navigation.NavigationStack[i]);
                        }

                        var pagesManager = Resolver.Resolve<IPagePresenter>();
                        var loginPage = pagesManager.GetPage<LoginPage>();
                        loginPage.InitPage();

                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Navigation.PushAsync(loginPage);
                        });
                    }
                }
            }
            finally
            {
                // Queued on the main thread like the switch-on call, so the indicator's two
                // changes run in the same order they were queued.
                Device.BeginInvokeOnMainThread(() => ToggleActivityIndicator(false));
            }
        }


        /// <summary>
        /// The checks run in a fixed order: empty address, then format, then terms. The first
        /// failure shows one alert and returns false, so only one message appears per attempt.
        /// </summary>
        private async Task<bool> AllConditionsMet()
        {
            // A null text is treated as empty. Only the trimmed copy is checked, so surrounding
            // spaces never cause a format error.
            var email = (this.EmailEntry.Text != null) ? this.EmailEntry.Text.Trim() : string.Empty;

            //was email address given
            if (string.IsNullOrEmpty(email))
            {
                await DisplayAlert(ErrorTitle, EmailFieldEmpty, ErrorOk);
                return false;
            }

            //does the email address have the right format?
            try
            {
                // The address is matched against DefaultSettings.EmailPatternFormat. Any exception
                // from Regex, such as one caused by an invalid pattern, is reported as an
                // incorrect format rather than thrown.
                if (!Regex.IsMatch(email, DefaultSettings.EmailPatternFormat))
                {
                    await DisplayAlert(ErrorTitle, EmailFormatIncorrect, ErrorOk);
                    return false;
                }
            }
            catch (Exception)
            {
                await DisplayAlert(ErrorTitle, EmailFormatIncorrect, ErrorOk);
                return false;
            }

         
            // This check runs last, so the terms prompt only appears once the address is valid. It
            // uses the info title rather than the error title.
            if (!this.TermsAndCondCheckBox.IsToggled)
            {
                await DisplayAlert(InfoTitle, EmailConfirmTermsAndCondition, InfoOk);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returning true marks the hardware back press as handled, so the user cannot leave by
        /// pressing back. The page is only left through the Back button or a successful send.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        /// <summary>
        /// Leaves the list passed in unchanged, so this page contributes no toolbar items of its
        /// own.
        /// </summary>
        protected override void OnCreateToolbar(ref System.Collections.Generic.List<ToolbarItem> items)
        {
        }
    }
}
