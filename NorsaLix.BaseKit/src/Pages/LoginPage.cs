/*
 * Builds a Xamarin.Forms login screen that swaps three views inside one shared InnerLayout:
 * username and password login, an email form that requests a password-reset token, and a form that
 * sets a new password with that token. InitPage reloads stored application data and calls
 * CreateView, which creates every control through InitUIElements, attaches the handlers, shows the
 * login view and wraps it in a background and scroll layer. A login goes through
 * IAuthenticationService.AuthenticateUser with OnSuccess as its callback. OnSuccess reloads data,
 * records analytics, then moves to RegisterPage or ApplicationsPage and removes older pages from
 * the navigation stack. The SSO path opens a WebView at the company's authorize URL, catches the
 * redirect that carries an authorization code, exchanges the code for a token over HTTP and passes
 * that token to the same authentication service. OnSizeAllocated recomputes section heights from
 * InnerLayout's height request.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using NorsaLix.BaseKit.Language;
using System.Net.Http;
using Xamarin.Forms;
using NorsaLix.BaseKit.Utils.Tools;
using NorsaLix.BaseKit.DTOs;
using Newtonsoft.Json;
using NorsaLix.BaseKit.Services.Impl.Requests;
using NorsaLix.BaseKit.Services.Impl.Responses;
using XLabs.Ioc;
using System.IO.Compression;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.Impl;
using NorsaLix.BaseKit.ViewModels;
using Xamarin.Forms.Xaml;
using cache = XLabs.Caching;
using System.Linq;
using NorsaLix.BaseKit.Views.Builders;
using System.Net;
using static NorsaLix.BaseKit.Pages.BaseContentPage;
using Microsoft.AppCenter.Analytics;
using System.Collections.Concurrent;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;

namespace NorsaLix.BaseKit.Pages
{
    /// <summary>
    /// Subclasses customise the page by overriding the virtual Setup*, Toggle*, InitUIElements and
    /// click handler members. The containers (InnerLayout, CentralLayout, BottomLayout) are shared
    /// by all three views, so each Toggle method clears and refills them instead of creating new
    /// ones.
    /// </summary>
    public class LoginPage : BaseContentPage
    {
        // Layouts
        protected StackLayout InnerLayout;

        //services
        protected IAuthenticationService _authService;

        //View elements
        protected View imageLogoLogin { get; set; }
        /// <summary>
        /// Gets 30% of InnerLayout's requested height in OnSizeAllocated, while the login logo gets
        /// 25%.
        /// </summary>
        protected View imageLogoResetPwd { get; set; }
        protected Button ButtonLogin { get; set; }
        protected Button ForgotPasswordButton { get; set; }
        /// <summary>
        /// Sends the reset request again for whatever EmailEntry holds. It is shown only in the
        /// password-change form.
        /// </summary>
        protected Button RequestTokenAgainButton { get; set; }
        protected Button ButtonApply { get; set; }
        protected Button ButtonCancel { get; set; }
        protected Button ButtonSend { get; set; }
        /// <summary>
        /// Filled from the stored credentials and trimmed on every text change by
        /// OnEntryTextChanged.
        /// </summary>
        protected Entry UsernameEntry { get; set; }
        protected Image UsernameImage { get; set; }
        protected Entry PasswordEntry { get; set; }
        protected Image PasswordImage { get; set; }
        /// <summary>
        /// The apply and text-change code accepts this being null and then uses PasswordEntry as
        /// the new-password field, so an override of SetupPasswordResetElements may leave it out.
        /// </summary>
        protected Entry NewPasswordEntry { get; set; }
        protected Image NewPasswordImage { get; set; }
        protected Entry ConfirmPasswordEntry { get; set; }
        protected Image ConfirmPasswordImage { get; set; }
        protected Entry EmailEntry { get; set; }
        protected Image EMailImage { get; set; }
        /// <summary>
        /// Holds the reset token the user received after SendTokenRequest succeeded.
        /// OnButtonApplyClicked refuses to continue while it is empty.
        /// </summary>
        protected Entry SecurityToken { get; set; }
        protected Image TokenImage { get; set; }
        /// <summary>
        /// Each of these row grids has three columns: an empty left column, the entry in the middle
        /// and an icon on the right.
        /// </summary>
        protected Grid EmailLayout { get; set; }
        protected Grid PasswordLayout { get; set; }
        protected Grid NewPasswordLayout { get; set; }
        protected Grid ConfirmPasswordLayout { get; set; }
        protected Grid SecurityTokenLayout { get; set; }
        protected Grid UsernameLayout { get; set; }
        protected Label LabelPasswordReset { get; set; }
        protected Label LabelTelephone { get; set; }
        protected Label LabelWhatsapp { get; set; }
        protected Label LabelEmail { get; set; }
        /// <summary>
        /// Cleared by every Toggle method and on any edit of the watched entries. It is filled only
        /// by a failed login in OnButtonLoginClicked.
        /// </summary>
        public Label LabelErrorMessage { get; set; }

        protected Func<Task> PostLoginFuncAsync { get; set; }
        protected Action ResetAction { get; set; }

        /// <summary>
        /// Layers a background image and ButtonLogin on the same full-size rectangle, so the button
        /// sits over the image. The button has no text, so the image carries the visual label.
        /// </summary>
        protected AbsoluteLayout ButtonLayout { get; set; }
        protected AbsoluteLayout ApplyButtonLayout { get; set; }
        protected AbsoluteLayout CancelButtonLayout { get; set; }
        protected AbsoluteLayout SendButtonLayout { get; set; }
        /// <summary>
        /// Holds the login fields, and only in the login view. OnSizeAllocated sets its height to
        /// half of InnerLayout's height.
        /// </summary>
        protected StackLayout CentralLayout { get; set; }
        /// <summary>
        /// Holds the forgot-password button and the optional support contact labels.
        /// OnSizeAllocated sets its height to 20% of InnerLayout's height.
        /// </summary>
        protected StackLayout BottomLayout { get; set; }


        protected string SSO_LABLE = "SSO Login";
        /// <summary>
        /// A separate ApplicationData instance, loaded once in the constructor. In this class only
        /// the SSO code reads it, for the company's client id, secret and URLs.
        /// </summary>
        protected ApplicationData _appContext;
        protected WebView ssoLoginView;

        /// <summary>
        /// Sent percent-encoded in the authorize URL and sent raw in the token exchange body.
        /// SsoLoginView_Navigating also matches part of it to spot the callback, so all three uses
        /// must agree.
        /// </summary>
        private string _redirectUrl = "http://localhost/authentication";
        /// <summary>
        /// Resolved from the container and used to show a timed error when the SSO token exchange
        /// fails.
        /// </summary>
        protected ErrorMessageService ErrorMessageService;

        /// <summary>
        /// Font size shared by every entry built in the Setup* methods.
        /// </summary>
        protected const int _inputFontSize = 16;
        protected double _initialFontSize = 12;

        /// <summary>
        /// Resolves the services and loads _appContext, but builds no UI. InitPage has to run
        /// before the page is shown, because the handlers and FinalVerification read controls that
        /// only CreateView creates.
        /// </summary>
        public LoginPage() : base(false)
        {
            _authService = Resolver.Resolve<IAuthenticationService>();
            ErrorMessageService = Resolver.Resolve<ErrorMessageService>();
            _appContext = new ApplicationData();
            _appContext.Load();
            pageType = PageTypes.LOGINPAGE;
        }

        public LoginPage(Func<Task> postLoginFuncAsync, Action resetAction) : base(false)
        {
            
        }

        /// <summary>
        /// Each call rebuilds every control through CreateView, so the entries show the data that
        /// was stored at the moment of the call.
        /// </summary>
        public virtual void InitPage(Func<Task> postLoginFuncAsync = null, Action resetAction = null)
        {
          
            // Must come before CreateView, because SetupUsernamePasswordElements and
            // SetupEmailElement copy Credentials and UserEmail from this object into the new
            // entries.
            ApplicationDataObj.Load();
            Content = CreateView();
        }
        

        /// <summary>
        /// Skips the form when the current user already has both a session id and a CSRF token, and
        /// pushes ApplicationsPage. Otherwise, if both fields are filled (for example from stored
        /// credentials), it starts a login as if the button had been pressed. It reads
        /// UsernameEntry, so CreateView must have run first.
        /// </summary>
        protected virtual async void FinalVerification()
        {
            User user = NorsaLixClient.GetCurrentUser();
            if (user != null && !string.IsNullOrEmpty(user.SessionId) && !string.IsNullOrEmpty(user.CsrfToken)) //User already logged in, go to app list
            {
                //logged in
                AddFixedKeywordsToKeyValueStore();
                // Navigation is marshalled to the main thread because this async void method may
                // be running in a continuation.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PushAsync(_pageNavigation.GetPage<ApplicationsPage>());
                });

            } else if(!string.IsNullOrEmpty(UsernameEntry.Text) && !string.IsNullOrEmpty(PasswordEntry.Text))
            {
                // Null sender and event args are acceptable here, since OnButtonLoginClicked reads
                // neither.
                OnButtonLoginClicked(null, null);
            }
        }

        protected virtual View CreateView()
        {
            BackgroundColor = Color.FromHex(DefaultColors.LoginBackground);

            // When AutoCompanyKey is false, the page shows a titled navigation bar without a back
            // button, and OnCreateToolbar adds a reset-company item. When it is true, the bar is
            // hidden.
            if (!DefaultSettings.AutoCompanyKey)
            {
                NavigationPage.SetHasNavigationBar(this, true);

                NavigationPage.SetHasBackButton(this, false);

                Title = Language.Language.Instance.GetText("LOGINPAGE_LOGIN");
            }
            else
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }
            // Android loads images by bare file name, while other platforms load them from the
            // Images folder. The same pattern repeats for every image in this class.
            imageLogoLogin = new ImageViewBuilder(Device.RuntimePlatform == Device.Android ? ImageSource.FromFile("logo.png") : ImageSource.FromFile("Images/logo.png"), ImageType.Normal) { Aspect = Aspect.AspectFit }.Build();
            imageLogoLogin.Scale = 0.7;
            imageLogoResetPwd = new ImageViewBuilder(Device.RuntimePlatform == Device.Android ? ImageSource.FromFile("logo.png") : ImageSource.FromFile("Images/logo.png"), ImageType.Normal) { Aspect = Aspect.AspectFit }.Build();
            imageLogoResetPwd.Scale = 0.7;

            //INIT
            InitUIElements();

            //ACTIONS
            UsernameEntry.TextChanged += OnEntryTextChanged;
            UsernameEntry.Keyboard = Keyboard.Plain;
            // Handlers are attached only here, after InitUIElements has created the controls.
            // Attaching them earlier would dereference null properties.
            ForgotPasswordButton.Clicked += (sender, args) => OnForgotPasswordButtonClicked();
            // SendTokenRequest returns without feedback when the email is empty, so this button
            // does nothing until an address is entered.
            RequestTokenAgainButton.Clicked += async (sender, args) => await SendTokenRequest(EmailEntry.Text);

            PasswordEntry.TextChanged += OnEntryTextChanged;
            // Only the new-password entry is null-checked. ConfirmPasswordEntry below must exist
            // in every subclass.
            if (NewPasswordEntry != null)
            {
                NewPasswordEntry.TextChanged += OnEntryTextChanged;
            }
            ConfirmPasswordEntry.TextChanged += OnEntryTextChanged;
            PasswordEntry.Keyboard = Keyboard.Plain;
            // Task.Yield lets the Completed event finish dispatching before focus moves to the
            // password field.
            UsernameEntry.Completed += async (s, a) => 
            {
                await Task.Yield();
                PasswordEntry.Focus(); 
            };

            ButtonLogin.Clicked += OnButtonLoginClicked;

            ButtonApply.Clicked += OnButtonApplyClicked;
            ButtonSend.Clicked += OnButtonSendClicked;
            ButtonCancel.Clicked += OnButtonCancelClicked;

            // ToggleLoginView clears the three containers and fills them again for the login view.
            // It must run before the page is first displayed, because InnerLayout starts empty.
            SetBottomLayoutForLoginToggle();
            ToggleLoginView();
            var final = PrepareFinalLayout();
            return final;
        }


        /// <summary>
        /// Stacks two layers that each fill the page through the proportional rectangle (0,0,1,1)
        /// with AbsoluteLayoutFlags.All: a background image with AspectFill, and a RelativeLayout
        /// that holds the scrolling form and the activity indicator.
        /// </summary>
        protected virtual View PrepareFinalLayout()
        {



            //BACKGROUND
            Image bg = new Image()
            {
                Source = Device.RuntimePlatform == Device.Android ? ImageSource.FromFile("login_background.png") : ImageSource.FromFile("Images/login_background.png"),
                Aspect = Aspect.AspectFill
            };

            //ALAYOUT FÜR VERSCHIEBUNG
            RelativeLayout alayout = new RelativeLayout()
            {
                HorizontalOptions = LayoutOptions.Fill
            };

            // InnerLayout gets explicit width and height requests in OnSizeAllocated, so the
            // scroll view lets that fixed-size content scroll when the visible area is smaller.
            var scrollView = new ScrollView() { Content = InnerLayout };

            // Constrains the scroll view to the parent's full width and height, starting at the
            // origin.
            alayout.Children.Add(scrollView, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent((parent) => { return parent.Width; }), Constraint.RelativeToParent((parent) => { return parent.Height; })
);

            // The indicator created by the base page is placed in the same layer as the form.
            // ToggleActivityIndicator calls around the network requests switch it on and off.
            CreateActivityIndicator(alayout);

            //FINAL LAYOUT
            var finalLayout = new AbsoluteLayout()
            {
                Children = {
                    { bg, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All },
                    { alayout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All },
                }
            };

            return finalLayout;
        }


        /// <summary>
        /// Adds a reset-company item only when AutoCompanyKey is false, which matches the visible
        /// navigation bar that CreateView sets up in that case.
        /// </summary>
        protected override void OnCreateToolbar(ref List<ToolbarItem> items)
        {

            if (!DefaultSettings.AutoCompanyKey)
            {
                items.Add(new ToolbarItem { Text = Language.Language.Instance.GetText("RESET_COMPANY"), Order = ToolbarItemOrder.Primary, Command = new Command(async () => { await ResetCompanyAsync(); }) });
            }
        }

        /// <summary>
        /// Returning true consumes the hardware back press, so the user cannot leave the login page
        /// that way.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        /// <summary>
        /// Resizes the sections each time the page gets a new size. Nothing changes until UITools
        /// reports a positive absolute size for the full screen (1.0 by 1.0).
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            var absSize = UITools.CalculateAbsoluteSize(new Elements.Size(1.0, 1.0), true);
            if (absSize.Width > 0 && absSize.Height > 0)
            {
                InnerLayout.WidthRequest = absSize.Width;
                InnerLayout.HeightRequest = absSize.Height;

                // Entry.Height is the rendered height, so the two row grids match their entries
                // once those have been laid out.
                UsernameLayout.HeightRequest = UsernameEntry.Height;
                PasswordLayout.HeightRequest = PasswordEntry.Height;
                // The heights come from InnerLayout's height request set just above. For an
                // 800-unit request, the login logo gets 200, the reset logo 240, CentralLayout 400
                // and BottomLayout 160.
                imageLogoLogin.HeightRequest = CalculateRelativeHeight(InnerLayout, 0.25);
                imageLogoResetPwd.HeightRequest = CalculateRelativeHeight(InnerLayout, 0.3);
                CentralLayout.HeightRequest = CalculateRelativeHeight(InnerLayout, 0.5);
                CentralLayout.VerticalOptions = LayoutOptions.Center; 
                BottomLayout.HeightRequest = CalculateRelativeHeight(InnerLayout, 0.2);
            }
        }

        /// <summary>
        /// Uses HeightRequest rather than the measured Height, so it is meaningful only after a
        /// caller has set the parent's request, as OnSizeAllocated does. For a request of 600 and
        /// 0.25 it returns 150.
        /// </summary>
        protected double CalculateRelativeHeight(Layout parent, double percentage)
        {
            return parent.HeightRequest * percentage;
        }

        /// <summary>
        /// Asks for confirmation first, and does nothing if the user cancels. On OK it clears the
        /// stored application data and flushes the XLabs cache, then opens CompanyKeyPage as the
        /// only page on the stack.
        /// </summary>
        protected virtual async Task ResetCompanyAsync()
        {
            if (await DisplayAlert(Language.Language.Instance.GetText("RESET_COMPANY_TITLE"), Language.Language.Instance.GetText("RESET_COMPANY_MESSAGE"), Language.Language.Instance.GetText("OK"), Language.Language.Instance.GetText("CANCEL")))
            {
                ApplicationDataObj.Clear();
                await Resolver.Resolve<cache.IAsyncSimpleCache>().FlushAllAsync();

                var companyPage = _pageNavigation.GetPage<CompanyKeyPage>();
                companyPage.InitPage(null);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PushAsync(companyPage);
                    // Walks from the page just below the new top down to index 0, so removals do
                    // not shift the indices still to be visited. For a stack [Login, Company] the
                    // count is 2, so only index 0 (Login) is removed.
                    for (int i = Navigation.NavigationStack.Count - 2; i >= 0; i--)
                    {
                        Navigation.RemovePage(Navigation.NavigationStack[i]);
                    }
                });
            }
        }

        /// <summary>
        /// Switches to the email form. The token request is sent from there through ButtonSend.
        /// </summary>
        void OnForgotPasswordButtonClicked()
        {
            ToggleRequestView();
        }

        /// <summary>
        /// Returns at once for a null or empty address. Otherwise it normalises the address, posts
        /// it to ResetPasswordClaimUrl and shows the server's message. It switches to the
        /// password-change form only on success and stays on the current view on error.
        /// </summary>
        protected async Task SendTokenRequest(string emailAddress)
        {
            if (string.IsNullOrEmpty(emailAddress))
            {
                return;
            }
            // Trimming and lowercasing make " ABC " and "abc" the same request.
            emailAddress = emailAddress.Trim().ToLower();
            // The indicator is toggled on the main thread because this method also runs from async
            // button handlers and their continuations.
            Device.BeginInvokeOnMainThread(() =>
            {
                ToggleActivityIndicator(true);
            });

            UserDetailRequest request = new UserDetailRequest()
            {
                Email = emailAddress
            };

            // Posts a UserDetailRequest that carries only the email and reads the reply as a
            // TextDataResponse, whose Message is shown to the user in either case.
            var resetResponse = await NorsaLixClient.PostDataAsync<UserDetailRequest, TextDataResponse>(DefaultSettings.ResetPasswordClaimUrl, (request));

            Device.BeginInvokeOnMainThread(() =>
            {
                ToggleActivityIndicator(false);
            });

            if (!resetResponse.IsError())
            {
                await DisplayAlert(Language.Language.Instance.GetText("PASSWORD_RESET_REQUEST"), resetResponse.Message, Language.Language.Instance.GetText("OK"));
                TogglePasswordChangeFormView();
            }
            else
            {
                await DisplayAlert(Language.Language.Instance.GetText("REQUEST_ERROR"), resetResponse.Message, Language.Language.Instance.GetText("OK"));
            }

        }

        /// <summary>
        /// Sends the token and both password values with a PUT to ResetPasswordUrl and leaves any
        /// checks to the server. OnButtonApplyClicked does the local validation before calling
        /// this.
        /// </summary>
        protected async Task ResetPassword(string token, string new_password, string repeat_password)
        {


            ResetPasswordRequest request = new ResetPasswordRequest()
            {Token = token, NewPassword = new_password, RepeatPassword = repeat_password};

            Device.BeginInvokeOnMainThread(() =>
            {
                ToggleActivityIndicator(true);
            });

            var response = await NorsaLixClient.PutDataAsync<ResetPasswordRequest, TextDataResponse>(DefaultSettings.ResetPasswordUrl, (request));
            Device.BeginInvokeOnMainThread(() =>
            {
                ToggleActivityIndicator(false);
            });

            // A null response produces no dialog at all. The caller still returns to the login
            // view afterwards.
            if(response != null)
            {
                if (!response.IsError())
                {
                    await DisplayAlert(Language.Language.Instance.GetText("PASSWORD_RESET"), response.Message, Language.Language.Instance.GetText("OK"));
                }
                else
                {
                    await DisplayAlert(Language.Language.Instance.GetText("ERROR_UNKOWN"), response.Message, Language.Language.Instance.GetText("OK"));
                }
            }
        }

        /// <summary>
        /// Shared by the username, password, new-password and confirm entries. It clears the error
        /// and enables login only when both the username and the password contain a non-whitespace
        /// character.
        /// </summary>
        void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender == UsernameEntry)
            {
                // Writing the trimmed value back raises TextChanged again. That second pass finds
                // the text already trimmed, so it settles: "bob " becomes "bob".
                UsernameEntry.Text = e.NewTextValue.Trim();
            }
            LabelErrorMessage.Text = "";
            ButtonLogin.IsEnabled = !string.IsNullOrWhiteSpace(PasswordEntry.Text) && !string.IsNullOrWhiteSpace(UsernameEntry.Text);
        }

        /// <summary>
        /// Checks in a fixed order and stops at the first failure, with one dialog each: missing
        /// new password, missing repeat, missing token, then mismatch. When NewPasswordEntry is
        /// null, PasswordEntry takes its place in the checks and in the request.
        /// </summary>
        protected virtual async void OnButtonApplyClicked(object sender, EventArgs e) {
            if ((NewPasswordEntry != null && string.IsNullOrEmpty(NewPasswordEntry.Text)) || (NewPasswordEntry == null && string.IsNullOrEmpty(PasswordEntry.Text)))
            {
                await DisplayAlert(Language.Language.Instance.GetText("ERROR"), Language.Language.Instance.GetText("LOGINPAGE_ERROR_MISSING_PASSWORD"), Language.Language.Instance.GetText("OK"));
                return;
            }
            if (string.IsNullOrEmpty(ConfirmPasswordEntry.Text)) {
                await DisplayAlert(Language.Language.Instance.GetText("ERROR"), Language.Language.Instance.GetText("LOGINPAGE_ERROR_MISSING_PASSWORD_REPEAT"), Language.Language.Instance.GetText("OK"));
                return;
            }
            if (string.IsNullOrEmpty(SecurityToken.Text))
            {
                await DisplayAlert(Language.Language.Instance.GetText("ERROR"), Language.Language.Instance.GetText("LOGINPAGE_ERROR_MISSING_SECURITY_TOKEN"), Language.Language.Instance.GetText("OK"));
                return;
            }
            // String != is an ordinal, case-sensitive comparison, so "abc" and "Abc" count as not
            // matching.
            if ((NewPasswordEntry != null && NewPasswordEntry.Text != ConfirmPasswordEntry.Text) || (NewPasswordEntry == null && PasswordEntry.Text != ConfirmPasswordEntry.Text))
            {
                await DisplayAlert(Language.Language.Instance.GetText("ERROR"), Language.Language.Instance.GetText("LOGINPAGE_ERROR_PASSWORDS_DO_NOT_MATCH"), Language.Language.Instance.GetText("OK"));
                return;
            }
            string newPassword;
            if (NewPasswordEntry == null)
            {
                newPassword = PasswordEntry.Text;
            }
            else
            {
                newPassword = NewPasswordEntry.Text;
            }
            
            // Disabling Apply while the request is awaited stops a second tap from sending a
            // duplicate reset.
            ButtonApply.IsEnabled = false;
            Device.BeginInvokeOnMainThread(() =>
            {
                ToggleActivityIndicator(true);
            });
            await ResetPassword(SecurityToken.Text, newPassword, ConfirmPasswordEntry.Text);
            Device.BeginInvokeOnMainThread(() =>
            {
                ToggleActivityIndicator(false);
            });
            ButtonApply.IsEnabled = true;
            // Clearing the password also disables the login button, through OnEntryTextChanged,
            // until a password is typed.
            PasswordEntry.Text = String.Empty;
            // Returns to the login view whether or not the reset succeeded. ResetPassword has
            // already shown the outcome, if there was one.
            ToggleLoginView();

        }

        /// <summary>
        /// Used from both the email form and the password-change form to return to the login view.
        /// </summary>
        protected void OnButtonCancelClicked(object sender, EventArgs e)
        {
            ButtonCancel.IsEnabled = false;
            ToggleLoginView();
            ButtonCancel.IsEnabled = true;
        }

        /// <summary>
        /// The indicator is turned on only for a non-empty email, but it is turned off in every
        /// case once the request has finished or been skipped.
        /// </summary>
        protected virtual async void OnButtonSendClicked(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(EmailEntry.Text))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ToggleActivityIndicator(true);
                });
                await SendTokenRequest(EmailEntry.Text);
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                ToggleActivityIndicator(false);
            });
        }

        /// <summary>
        /// The auth service receives OnSuccess, which does all navigation. This handler only
        /// re-enables the button and, on error, shows the localized text for the returned error
        /// key. FinalVerification also calls it with null arguments.
        /// </summary>
        protected virtual async void OnButtonLoginClicked(object sender, EventArgs e)
        {
            ButtonLogin.IsEnabled = false;
            var response = await _authService.AuthenticateUser(UsernameEntry.Text, PasswordEntry.Text, OnSuccess);
            ButtonLogin.IsEnabled = true;
            if (response.IsError())
            {
              LabelErrorMessage.Text = Loca.Get(response.GetErrorMessage());
            }

        }

        /// <summary>
        /// Runs as the success callback of both the password login and the SSO login. It reloads
        /// ApplicationDataObj after fetching the customer UUID so that Credentials and
        /// CurrentCompany reflect the new session before they are logged to analytics.
        /// </summary>
        protected async void OnSuccess() {
            await NorsaLixClient.FetchCustomerUUID();
            ApplicationDataObj.Load();
            Dictionary<string, string> properties = new Dictionary<string, string>
            {
                { "user", ApplicationDataObj.Credentials.UserName },
                { "company-key", ApplicationDataObj.CurrentCompany.CompanyKey },
            };
            Analytics.TrackEvent("Login", properties);

            // An unverified or pending email address routes to RegisterPage instead of the
            // application list.
            var authState = await _authService.AuthenticationState();
            if(authState == StatusMessages.EmailVerification_UNVERIFIED || authState == StatusMessages.EmailVerification_PENDING)
            {

                ToolbarItems.Clear();
                RegisterPage page = _pageNavigation.GetPage<RegisterPage>();
                page.InitPage(authState);
                await Navigation.PushAsync(page);

                // Starting at Count-3 keeps the top two pages, the new RegisterPage and the one
                // beneath it, and removes the rest. For [Company, Login, Register] only index 0
                // (Company) is removed.
                for (int i = Navigation.NavigationStack.Count - 3; i >= 0; i--)
                {
                    Navigation.RemovePage(Navigation.NavigationStack[i]);
                }
                return;
            }




            //logged in
            Device.BeginInvokeOnMainThread(() =>
            {
                // Push notification registration is requested on the main thread, and only on the
                // path that leads to the application list.
                Plugin.PushNotification.CrossPushNotification.Current.RegisterForPushNotifications();
            });
            AddFixedKeywordsToKeyValueStore();
            // The next page is initialised before it is pushed. Afterwards every page below it is
            // removed, so back navigation cannot return to the login page. For [Login, Apps] index
            // 0 is removed.
            ApplicationsPage nextPage = _pageNavigation.GetPage<ApplicationsPage>(); 
            nextPage.InitPage();
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PushAsync(nextPage);
                for (int i = Navigation.NavigationStack.Count - 2; i >= 0; i--)
                {
                    Navigation.RemovePage(Navigation.NavigationStack[i]);
                }
            });
        }


        /// <summary>
        /// Adds the forgot-password button and then each support label that InitUIElements created.
        /// The labels stay null when the matching setting is empty and are then skipped.
        /// </summary>
        protected virtual void SetBottomLayoutForLoginToggle()
        {
            BottomLayout.Children.Add(ForgotPasswordButton);
            if (LabelTelephone != null)
                BottomLayout.Children.Add(LabelTelephone);
            if (LabelWhatsapp != null)
                BottomLayout.Children.Add(LabelWhatsapp);
            if (LabelEmail != null)
                BottomLayout.Children.Add(LabelEmail);
        }


        /// <summary>
        /// Builds the login view in this order: logo, then CentralLayout (error label, username
        /// row, password row, login button), then BottomLayout.
        /// </summary>
        protected virtual void ToggleLoginView()
        {
            InnerLayout.Children.Clear();
            CentralLayout.Children.Clear();
            BottomLayout.Children.Clear();
            InnerLayout.Children.Add(imageLogoLogin);
            LabelErrorMessage.Text = "";

            CentralLayout.Children.Add(LabelErrorMessage);
            CentralLayout.Children.Add(UsernameLayout);
            CentralLayout.Children.Add(PasswordLayout);
            CentralLayout.Children.Add(ButtonLayout);

            InnerLayout.Children.Add(CentralLayout);

            SetBottomLayoutForLoginToggle();
            InnerLayout.Children.Add(BottomLayout);
        }

        /// <summary>
        /// Puts the email form straight into InnerLayout and leaves CentralLayout out. BottomLayout
        /// is emptied but still added, so the forgot-password button and support labels do not
        /// appear in this view.
        /// </summary>
        protected virtual void ToggleRequestView()
        {
            InnerLayout.Children.Clear();
            BottomLayout.Children.Clear();
            LabelErrorMessage.Text = "";
            InnerLayout.Children.Add(imageLogoLogin);
            InnerLayout.Children.Add(LabelErrorMessage);
            InnerLayout.Children.Add(EmailLayout);
            InnerLayout.Children.Add(SendButtonLayout);
            InnerLayout.Children.Add(CancelButtonLayout);
            InnerLayout.Children.Add(BottomLayout);
        }

        /// <summary>
        /// Shows the reset form without BottomLayout. LabelPasswordReset is created with IsVisible
        /// false, so its heading takes no space unless a subclass makes it visible.
        /// </summary>
        protected virtual void TogglePasswordChangeFormView()
        {
            InnerLayout.Children.Clear();
            LabelErrorMessage.Text = "";
            InnerLayout.Children.Add(imageLogoLogin);
            InnerLayout.Children.Add(LabelErrorMessage);
            InnerLayout.Children.Add(LabelPasswordReset);
            InnerLayout.Children.Add(NewPasswordLayout);
            InnerLayout.Children.Add(ConfirmPasswordLayout);
            InnerLayout.Children.Add(SecurityTokenLayout);
            InnerLayout.Children.Add(ApplyButtonLayout);
            InnerLayout.Children.Add(CancelButtonLayout);
            InnerLayout.Children.Add(RequestTokenAgainButton);
        }

        /// <summary>
        /// Creates every control the Toggle methods place. The icons are built before the Setup*
        /// calls because those place the icons in their grids. The containers and button layouts
        /// follow after them.
        /// </summary>
        protected virtual void InitUIElements()
        {
            ForgotPasswordButton = new Button()
            {
                TextColor = Color.FromHex(DefaultColors.LoginTextButtonText),
                BackgroundColor = Color.FromHex(DefaultColors.LoginTextButtonBackground),
                Text = Language.Language.Instance.GetText("LOGINPAGE_FORGOT_YOUR_PASSWORD"),
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
            };

            RequestTokenAgainButton = new Button()
            {
                TextColor = Color.FromHex(DefaultColors.LoginTextButtonText),
                BackgroundColor = Color.FromHex(DefaultColors.LoginTextButtonBackground),
                FontSize = 16,
                IsVisible = true,
                Text = Language.Language.Instance.GetText("REQUEST_RESET_TOKEN_AGAIN")
            };

            // The phone label exists only when a support number is configured. A tap opens the
            // dialer, and any exception the dialer throws is ignored.
            if (!string.IsNullOrEmpty(DefaultSettings.SupportPhoneNumber))
            {
                TapGestureRecognizer phoneNumberTap = new TapGestureRecognizer();
                phoneNumberTap.Tapped += (s, e) =>
                {
                    try
                    {
                        PhoneDialer.Open(DefaultSettings.SupportPhoneNumber);
                    }
                    catch (Exception)
                    {

                    }
                };
                LabelTelephone = new Label()
                {
                    TextColor = Color.FromHex(DefaultColors.LoginSupportPhoneNumber),
                    Text = string.Format(Language.Language.Instance.GetText("SUPPORT_HOTLINE"), DefaultSettings.SupportPhoneNumber),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                LabelTelephone.GestureRecognizers.Add(phoneNumberTap);
            }

            // On Android the app's URI scheme is opened with a plus sign put in front of the
            // number, so the setting holds the number without it. iOS opens a web link instead.
            // The catch branch opens the platform's store page.
            if (!string.IsNullOrEmpty(DefaultSettings.SupportWhatsappNumber))
            {
                TapGestureRecognizer supportWhatsapp = new TapGestureRecognizer();
                supportWhatsapp.Tapped += (s, e) =>
                {
                    try
                    {
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            Launcher.OpenAsync(new Uri("whatsapp://send?phone=+" + DefaultSettings.SupportWhatsappNumber));
                        }
                        else if (Device.RuntimePlatform == Device.iOS)
                        {
                            Launcher.OpenAsync("https://wa.me/" + DefaultSettings.SupportWhatsappNumber);
                        }
                    }
                    catch (Exception)
                    {
                        //If whatsapp is not installed, use playstore
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            Launcher.OpenAsync(new Uri("https://play.google.com/store/apps/details?id=com.whatsapp"));
                        }
                        else if (Device.RuntimePlatform == Device.iOS)
                        {
                            Launcher.OpenAsync(new Uri("http://appstore.com/apple/whatsapp"));
                        }
                    }
                };
                LabelWhatsapp = new Label()
                {
                    TextColor = Color.FromHex(DefaultColors.LoginSupportPhoneNumber),
                    Text = string.Format("WhatsApp: {0}", DefaultSettings.SupportWhatsappNumber),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                LabelWhatsapp.GestureRecognizers.Add(supportWhatsapp);
            }

            if (!string.IsNullOrEmpty(DefaultSettings.SupportWhatsappNumber))
            {
                TapGestureRecognizer supportWhatsapp = new TapGestureRecognizer();
                supportWhatsapp.Tapped += (s, e) =>
                {
                    try
                    {
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            Launcher.OpenAsync(new Uri("whatsapp://send?phone=+" + DefaultSettings.SupportWhatsappNumber));
                        }
                        else if (Device.RuntimePlatform == Device.iOS)
                        {
                            Launcher.OpenAsync("https://wa.me/" + DefaultSettings.SupportWhatsappNumber);
                        }
                    }
                    catch (Exception)
                    {
                        //If whatsapp is not installed, use playstore
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            Launcher.OpenAsync(new Uri("https://play.google.com/store/apps/details?id=com.whatsapp"));
                        }
                        else if (Device.RuntimePlatform == Device.iOS)
                        {
                            Launcher.OpenAsync(new Uri("http://appstore.com/apple/whatsapp"));
                        }
                    }
                };
                LabelWhatsapp = new Label()
                {
                    TextColor = Color.FromHex(DefaultColors.LoginSupportPhoneNumber),
                    Text = string.Format("WhatsApp: {0}", DefaultSettings.SupportWhatsappNumber),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                LabelWhatsapp.GestureRecognizers.Add(supportWhatsapp);
            }

            // Android hands a mailto URI to the launcher. iOS composes a message through
            // Xamarin.Essentials on the main thread and ignores any failure, so the EmailMessage
            // built here is used only on iOS.
            if (!string.IsNullOrEmpty(DefaultSettings.SupportEmail))
            {
                TapGestureRecognizer supportEmail = new TapGestureRecognizer();
                supportEmail.Tapped += (s, e) => {
                    var message = new EmailMessage
                    {
                        Subject = "", // Setting these to empty string (instead of intentionally omitting) is a workaround to a bug where the keys are absent on iOS:
                        Body = "", // https://github.com/xamarin/Essentials/issues/253
                        To = new List<string> { DefaultSettings.SupportEmail },
                    };
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        Launcher.OpenAsync(new Uri("mailto://" + DefaultSettings.SupportEmail));
                    }
                    else if (Device.RuntimePlatform == Device.iOS)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            try
                            {
                                await Xamarin.Essentials.Email.ComposeAsync(message);
                            }
                            catch
                            {

                            }
                        });
                    }
                };
                LabelEmail = new Label()
                {
                    TextColor = Color.FromHex(DefaultColors.LoginSupportEmail),
                    Text = DefaultSettings.SupportEmail,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 16,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                LabelEmail.GestureRecognizers.Add(supportEmail);
            }
            // Every field icon is drawn at 70% scale and keeps its aspect ratio.
            EMailImage = new Image()
            {
                Source = Device.RuntimePlatform == Device.Android ? ImageSource.FromFile("ico_email.png") : ImageSource.FromFile("Images/ico_email.png"),
                Aspect = Aspect.AspectFit
            };
            EMailImage.Scale = 0.7;
            UsernameImage = new Image()
            {
                Source = Device.RuntimePlatform == Device.Android ? ImageSource.FromFile("ico_username.png") : ImageSource.FromFile("Images/ico_username.png"),
                Aspect = Aspect.AspectFit
            };
            UsernameImage.Scale = 0.7;
            PasswordImage = new Image()
            {
                Source = Device.RuntimePlatform == Device.Android ? ImageSource.FromFile("ico_password.png") : ImageSource.FromFile("Images/ico_password.png"),
                Aspect = Aspect.AspectFit
            };
            PasswordImage.Scale = 0.7;
            NewPasswordImage = new Image()
            {
                Source = Device.RuntimePlatform == Device.Android ? ImageSource.FromFile("ico_password.png") : ImageSource.FromFile("Images/ico_password.png"),
                Aspect = Aspect.AspectFit
            };
            NewPasswordImage.Scale = 0.7;
            ConfirmPasswordImage = new Image()
            {
                Source = Device.RuntimePlatform == Device.Android ? ImageSource.FromFile("ico_password.png") : ImageSource.FromFile("Images/ico_password.png"),
                Aspect = Aspect.AspectFit
            };
            ConfirmPasswordImage.Scale = 0.7;
            // This later assignment is the image the confirm row shows, because
            // SetupPasswordResetElements builds that grid afterwards.
            ConfirmPasswordImage = new Image()
            {
                Source = Device.RuntimePlatform == Device.Android ? ImageSource.FromFile("ico_pwdcheck.png") : ImageSource.FromFile("Images/ico_pwdcheck.png"),
                Aspect = Aspect.AspectFit
            };
            ConfirmPasswordImage.Scale = 0.7;
            TokenImage = new Image()
            {
                Source = Device.RuntimePlatform == Device.Android ? ImageSource.FromFile("ico_token.png") : ImageSource.FromFile("Images/ico_token.png"),
                Aspect = Aspect.AspectFit
            };
            TokenImage.Scale = 0.7;

            // These must run after the icons above are created, since each grid places an icon in
            // its third column.
            SetupUsernamePasswordElements();
            SetupEmailElement();
            SetupPasswordResetElements();

            // Both hooks are empty in this class. Overriding them is how extra controls, such as a
            // sign-in option wired to SSOButton_Clicked, can be added before the layouts are
            // built.
            SetupSSOLable();

            SetupButtons();

            // Centred text on its own background colours. It stays empty until a login fails.
            LabelErrorMessage = new Label()
            {
                TextColor = Color.FromHex(DefaultColors.LoginErrorLabelText),
                BackgroundColor = Color.FromHex(DefaultColors.LoginErrorLabelBackground),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
            };
            LabelPasswordReset = new Label()
            {
                TextColor = Color.FromHex(DefaultColors.LoginLabelText),
                IsVisible = false,
                FontAttributes = FontAttributes.Bold,
                FontSize = 36,
                Text = Language.Language.Instance.GetText("PASSWORD_RESET"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
            };

            // Zero spacing between sections lets the percentage heights from OnSizeAllocated add
            // up without gaps.
            InnerLayout = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
            };
            BottomLayout = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            CentralLayout = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start
            };

            // Each action button below follows one pattern: a platform image and a text-less
            // button both fill the same AbsoluteLayout, with the button on top to receive taps.
            var btnBgImgLogin = new Image()
            {
                Source = Device.RuntimePlatform == Device.Android ? ImageSource.FromFile("btn_login.png") : ImageSource.FromFile("Images/btn_login.png"),
                Aspect = Aspect.AspectFit
            };
            ButtonLogin = new Button()
            {
                BackgroundColor = Color.FromHex(DefaultColors.LoginButtonBackground),
                IsEnabled = true,
            };
            ButtonLayout = new AbsoluteLayout()
            {
                Children = {
                    { btnBgImgLogin, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All },
                    { ButtonLogin, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All }
                }
            };

            var btnBgImgApply = new Image()
            {
                Source = Device.RuntimePlatform == Device.Android ? ImageSource.FromFile("btn_apply.png") : ImageSource.FromFile("Images/btn_apply.png"),
                Aspect = Aspect.AspectFit
            };
            ButtonApply = new Button()
            {
                BackgroundColor = Color.FromHex(DefaultColors.LoginButtonBackground),
                IsEnabled = true,
            };
            // Only the apply layout has a margin (0.5 on every side), which separates it slightly
            // from the cancel layout beneath it in the reset form.
            ApplyButtonLayout = new AbsoluteLayout()
            {
                Children = {
                    { btnBgImgApply, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All },
                    { ButtonApply, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All }
                },
                IsVisible = true,
                Margin = 0.5
            };


            var btnBgImgSend = new Image()
            {
                Source = Device.RuntimePlatform == Device.Android ? ImageSource.FromFile("btn_get_code.png") : ImageSource.FromFile("Images/btn_get_code.png"),
                Aspect = Aspect.AspectFit
            };
            ButtonSend = new Button()
            {
                BackgroundColor = Color.FromHex(DefaultColors.LoginButtonBackground),
                IsEnabled = true,
            };
            SendButtonLayout = new AbsoluteLayout()
            {
                Children = {
                    { btnBgImgSend, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All },
                    { ButtonSend, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All }
                },
                IsVisible = true
            };

            var btnBgImgCancel = new Image()
            {
                Source = Device.RuntimePlatform == Device.Android ? ImageSource.FromFile("btn_cancel.png") : ImageSource.FromFile("Images/btn_cancel.png"),
                Aspect = Aspect.AspectFit
            };
            ButtonCancel = new Button()
            {
                BackgroundColor = Color.FromHex(DefaultColors.LoginButtonBackground),
                IsEnabled = true,
            };
            CancelButtonLayout = new AbsoluteLayout()
            {
                Children = {
                    { btnBgImgCancel, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All },
                    { ButtonCancel, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All }
                },
                IsVisible = true
            };
        }

        protected virtual void SetupSSOLable()
        {
        }

        protected virtual void SetupButtons()
        {
        }
        /// <summary>
        /// Builds an OAuth authorization-code request (scope read, response_type code, the
        /// company's client id and the encoded redirect URI) and opens it in a WebView on a bare
        /// pushed page. SsoLoginView_Navigating then watches that view for the redirect.
        /// </summary>
        protected void SSOButton_Clicked(object sender, EventArgs e)
        {
           
            ssoLoginView = new WebView();
            // Percent-encoding keeps the redirect URL's colon and slashes from breaking the
            // surrounding query string.
            var redirectUrl = WebUtility.UrlEncode(_redirectUrl);
            var paramsPart = $"scope=read&redirect_uri={redirectUrl}&response_type=code&client_id={_appContext.CurrentCompany.TISClientId}";
            var stsLoginUrl = $"{_appContext.CurrentCompany.TISAuthUrl}?{paramsPart}";
            ssoLoginView.Source = stsLoginUrl;
            ssoLoginView.Navigating += SsoLoginView_Navigating;
            Navigation.PushAsync(new ContentPage() { Content = ssoLoginView });

        }

        /// <summary>
        /// Runs for every navigation in the SSO WebView but acts only on the redirect that carries
        /// a code and does not start with the fixed provider prefix. It exchanges the code for a
        /// token and then reuses the normal login completion.
        /// </summary>
        private async void SsoLoginView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            try
            {
                if (e.Url.Contains("localhost/authentication?code=") && !e.Url.StartsWith("https://tis.idp.example/"))
                {
                    var htmlText = "connecting...";
                    var html = new HtmlWebViewSource()
                    {
                        Html = htmlText
                    };
                    // Replaces the page with a short status text while the exchange runs, so the
                    // WebView does not try to load the local redirect address.
                    ssoLoginView.Source = html;
                    // Takes the text after the last '=', so it relies on the code being the final
                    // parameter: "...?code=abc123" yields "abc123".
                    var lastIndex = e.Url.LastIndexOf('=');
                    var code = e.Url.Substring(lastIndex + 1);
                    var client = new HttpClient();
                    // FormUrlEncodedContent encodes these values itself, so the redirect URI goes
                    // in raw. It must equal the value used in the authorize request.
                    var keyValues = new[]
                    {
                    new KeyValuePair<string, string>("code", code),
                    new KeyValuePair<string, string>("grant_type", "authorization_code"),
                    new KeyValuePair<string, string>("redirect_uri", _redirectUrl)
                };
                    var content = new FormUrlEncodedContent(keyValues);
                    // Client authentication uses HTTP Basic: the ASCII bytes of
                    // "clientId:clientSecret" encoded as Base64.
                    var byteArray = Encoding.ASCII.GetBytes($"{_appContext.CurrentCompany.TISClientId}:{_appContext.CurrentCompany.TISClientSecret}");
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", Convert.ToBase64String(byteArray));
                    var response = await client.PostAsync(_appContext.CurrentCompany.TISTokenUrl, content);
                    // On a non-success status the response details go to both crash reporting and
                    // analytics, an error is shown for 3000, and the method stops with the WebView
                    // still showing the status text.
                    if (!response.IsSuccessStatusCode)
                    {
                        Crashes.TrackError(new Exception($"SSO JWT token error"), new Dictionary<string,string>
                        {
                            { "StatusCode", response.StatusCode.ToString() },
                            { "ReasonPhrase", response.ReasonPhrase },
                            { "Headers", response.Headers.ToString() },
                            { "RequestMessage", response.RequestMessage?.RequestUri?.ToString() },
                        });
                        Analytics.TrackEvent("SSO JWT token error", new Dictionary<string, string>
                        {
                            { "StatusCode", response.StatusCode.ToString() },
                            { "ReasonPhrase", response.ReasonPhrase },
                            { "Headers", response.Headers.ToString() },
                            { "RequestMessage", response.RequestMessage?.RequestUri?.ToString() },
                        });
                        await ErrorMessageService.ShowErrorMessage($"There was an error while fetching JWT token.", 3000);
                        return;
                    }
                    var result = await response.Content.ReadAsStringAsync();
                    // The response body is read into JWT, and only its Token property is passed on
                    // to the authentication service.
                    var token = JsonConvert.DeserializeObject<JWT>(result);
                    // The callback updates the WebView text and then calls OnSuccess, which
                    // performs the same navigation as a password login.
                    await _authService.AuthenticateUserByAuthToken(token.Token, async () => {
                        htmlText = "Connected successfully.";
                        html = new HtmlWebViewSource()
                        {
                            Html = htmlText
                        };
                        ssoLoginView.Source = html;
                        OnSuccess();
                    });
                }
            }
            catch (Exception ex)
            {
                // Any exception in the exchange is only reported to crash tracking. The user gets
                // no message from this path.
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Both entries start from the stored credentials, which lets FinalVerification log in
        /// without typing when both were saved.
        /// </summary>
        protected virtual void SetupUsernamePasswordElements()
        {
            // Username Entry
            UsernameEntry = new Entry()
            {
                Placeholder = Language.Language.Instance.GetText("LOGINPAGE_USERNAME_HINT"),
                PlaceholderColor = Color.FromHex(DefaultColors.LoginEntryPlaceholder),
                Text = ApplicationDataObj.Credentials.UserName,
                TextColor = Color.FromHex(DefaultColors.LoginEntryText),
                BackgroundColor = Color.FromHex(DefaultColors.LoginEntryBackground),
                Opacity = 0.7,
                FontSize = _inputFontSize,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // Password Entry
            PasswordEntry = new Entry()
            {
                Placeholder = "********",
                PlaceholderColor = Color.FromHex(DefaultColors.LoginEntryPlaceholder),
                IsPassword = true,
                Text = ApplicationDataObj.Credentials.Password,
                TextColor = Color.FromHex(DefaultColors.LoginEntryText),
                BackgroundColor = Color.FromHex(DefaultColors.LoginEntryBackground),
                Opacity = 0.7,
                FontSize = _inputFontSize,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // Username Layout
            UsernameLayout = new Grid();
            UsernameLayout.ColumnSpacing = 0;
            UsernameLayout.HorizontalOptions = LayoutOptions.CenterAndExpand;
            UsernameLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            UsernameLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            // A ColumnDefinition with no width defaults to one star, so the columns split 1:3:1. A
            // 500-unit-wide row gives 100, 300 and 100.
            UsernameLayout.ColumnDefinitions.Add(new ColumnDefinition { });
            // With a single row, its star value only matters relative to other rows, so the row
            // fills the grid. OnSizeAllocated then sets the grid height to the entry's height.
            UsernameLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            UsernameLayout.Children.Add(UsernameEntry, 1, 0);
            UsernameLayout.Children.Add(UsernameImage, 2, 0);

            // Password Layout
            PasswordLayout = new Grid();
            PasswordLayout.ColumnSpacing = 0;
            PasswordLayout.HorizontalOptions = LayoutOptions.CenterAndExpand;
            PasswordLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            PasswordLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            PasswordLayout.ColumnDefinitions.Add(new ColumnDefinition { });
            PasswordLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            PasswordLayout.Children.Add(PasswordEntry, 1, 0);
            PasswordLayout.Children.Add(PasswordImage, 2, 0);

        }

        /// <summary>
        /// Both password entries start with the stored password, so they match until the user edits
        /// one of them. The token entry starts empty.
        /// </summary>
        protected virtual void SetupPasswordResetElements() { 

        // New Password Entry
        NewPasswordEntry = new Entry()
            {
                Placeholder = "********",
                PlaceholderColor = Color.FromHex(DefaultColors.LoginEntryPlaceholder),
                IsPassword = true,
                Text = ApplicationDataObj.Credentials.Password,
                TextColor = Color.FromHex(DefaultColors.LoginEntryText),
                BackgroundColor = Color.FromHex(DefaultColors.LoginEntryBackground),
                Opacity = 0.7,
                FontSize = _inputFontSize,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            //  Confirm Password Entry
            ConfirmPasswordEntry = new Entry()
            {
                Placeholder = "********",
                PlaceholderColor = Color.FromHex(DefaultColors.LoginEntryPlaceholder),
                IsPassword = true,
                Text = ApplicationDataObj.Credentials.Password,
                TextColor = Color.FromHex(DefaultColors.LoginEntryText),
                BackgroundColor = Color.FromHex(DefaultColors.LoginEntryBackground),
                Opacity = 0.7,
                FontSize = _inputFontSize,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // Token Entry
            SecurityToken = new Entry()
            {
                PlaceholderColor = Color.FromHex(DefaultColors.LoginSecurityToken),
                Text = "",
                HorizontalTextAlignment  = TextAlignment.Center,
                TextColor = Color.FromHex(DefaultColors.LoginSecurityToken),
                BackgroundColor = Color.FromHex(DefaultColors.LoginEntryBackground),
                FontAttributes = FontAttributes.Bold,
                Opacity = 0.7,
                FontSize = _inputFontSize,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            //NEW PASSWORD LAYOUT
            NewPasswordLayout = new Grid();
            NewPasswordLayout.ColumnSpacing = 0;
            NewPasswordLayout.IsVisible = true;
            NewPasswordLayout.HorizontalOptions = LayoutOptions.CenterAndExpand;
            NewPasswordLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            NewPasswordLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            NewPasswordLayout.ColumnDefinitions.Add(new ColumnDefinition { });
            NewPasswordLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // Each reset row follows the login rows' layout: empty column, entry in column 1 and
            // icon in column 2, at proportions 1:3:1.
            NewPasswordLayout.Children.Add(NewPasswordEntry, 1, 0);
            NewPasswordLayout.Children.Add(NewPasswordImage, 2, 0);

            // CONFIRM PASSWORD LAYOUT
            ConfirmPasswordLayout = new Grid();
            ConfirmPasswordLayout.ColumnSpacing = 0;
            ConfirmPasswordLayout.IsVisible = true;
            ConfirmPasswordLayout.HorizontalOptions = LayoutOptions.CenterAndExpand;
            ConfirmPasswordLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ConfirmPasswordLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            ConfirmPasswordLayout.ColumnDefinitions.Add(new ColumnDefinition { });
            ConfirmPasswordLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            ConfirmPasswordLayout.Children.Add(ConfirmPasswordEntry, 1, 0);
            ConfirmPasswordLayout.Children.Add(ConfirmPasswordImage, 2, 0);

            // SECURITY TOKEN LAYOUT
            SecurityTokenLayout = new Grid();
            SecurityTokenLayout.ColumnSpacing = 0;
            SecurityTokenLayout.IsVisible = true;
            SecurityTokenLayout.HorizontalOptions = LayoutOptions.CenterAndExpand;
            SecurityTokenLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            SecurityTokenLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            SecurityTokenLayout.ColumnDefinitions.Add(new ColumnDefinition { });
            SecurityTokenLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            SecurityTokenLayout.Children.Add(SecurityToken, 1, 0);
            SecurityTokenLayout.Children.Add(TokenImage, 2, 0);
        }

        /// <summary>
        /// The email entry starts from ApplicationDataObj.UserEmail and uses the email keyboard.
        /// Its text is what ButtonSend and RequestTokenAgainButton pass to SendTokenRequest.
        /// </summary>
        protected virtual void SetupEmailElement()
        {
            
             // Email Entry
            EmailEntry = new Entry()
            {
                Placeholder = Language.Language.Instance.GetText("ENTER_YOUR_EMAIL"),
                PlaceholderColor = Color.FromHex(DefaultColors.LoginEntryPlaceholder),
                Text = ApplicationDataObj.UserEmail,
                TextColor = Color.FromHex(DefaultColors.LoginEntryText),
                BackgroundColor = Color.FromHex(DefaultColors.LoginEntryBackground),
                Opacity = 0.7,
                FontSize = _inputFontSize,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Keyboard = Keyboard.Email,
            };

            EmailLayout = new Grid();
            EmailLayout.ColumnSpacing = 0;
            EmailLayout.IsVisible = true;
            EmailLayout.HorizontalOptions = LayoutOptions.CenterAndExpand;
            EmailLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            EmailLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            EmailLayout.ColumnDefinitions.Add(new ColumnDefinition { });
            // The single 2-star row fills the grid height, just like the username row.
            EmailLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            EmailLayout.Children.Add(EmailEntry, 1, 0);
            EmailLayout.Children.Add(EMailImage, 2, 0);

        }


    }
}
