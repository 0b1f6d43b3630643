/*
 * Builds a branded login screen with three card panels: sign-in, reset request by email, and new
 * password with security token. The panels take turns inside one relative layout, above a
 * support-contact footer. InitUIElements runs the base setup, then CreateUI builds the containers,
 * InitTermsAndConditions builds the consent row, SetBrandStyle colours the views and
 * SetBottomLayoutForLoginToggle fills the footer; the last two read the panels, borders and grids
 * that CreateUI makes. Each Toggle method rebuilds one panel's children and hands its border to
 * SetMidLayout, which adds both that border and the footer. The button handlers check input and
 * disable their button while awaiting the auth service or the HTTP client, showing failures in the
 * shared error label or in alerts. PrepareFinalLayout lays a full-screen background image under a
 * pull-to-refresh scroll view that reloads the company context.
 */
using System;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.TextInputLayout;
using NorsaLix.BaseKit.Views.ViewElements;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Pages.Branded
{
    /// <summary>
    /// Branded login page.
    /// </summary>
    public class BrandedLoginPage : LoginPage
    {
        /// <summary>
        /// The background image path for android.
        /// </summary>
        protected string BACKIMAGE_PATH_DROID = "login_background.png";

        /// <summary>
        /// The background image path for iOS.
        /// </summary>
        protected string BACKIMAGE_PATH_IOS = "Images/login_background.png";
        
        /// <summary>
        /// The sso button.
        /// </summary>
        private BrandedButton SSOButton;

        /// <summary>
        /// The username sync fusion layout.
        /// </summary>
        private BrandedTextInput UsernameSfLayout;

        /// <summary>
        /// The password sync fusion layout.
        /// </summary>
        private BrandedTextInput PasswordSfLayout;

        /// <summary>
        /// The e mail sync fusion layout.
        /// </summary>
        private BrandedTextInput EMailSfLayout;

        /// <summary>
        /// The password new sync fusion layout.
        /// </summary>
        private BrandedTextInput PasswordNewSfLayout;

        /// <summary>
        /// The password confirm sync fusion layout.
        /// </summary>
        private BrandedTextInput PasswordConfirmSfLayout;

        /// <summary>
        /// The security token sync fusion layout.
        /// </summary>
        private BrandedTextInput SecurityTokenSfLayout;

        /// <summary>
        /// The login button.
        /// </summary>
        private BrandedButton LoginButton;

        /// <summary>
        /// The send button.
        /// </summary>
        private BrandedButton SendButton;

        /// <summary>
        /// The apply button.
        /// </summary>
        private BrandedButton ApplyButton;

        /// <summary>
        /// The cancel button.
        /// </summary>
        private BrandedButton CancelButton;

        /// <summary>
        /// The terms and condition check box.
        /// </summary>
        private Switch TermsAndCondCheckBox;

        /// <summary>
        /// The terms and cond layout.
        /// </summary>
        private StackLayout TermsAndCondLayout;

        /// <summary>
        /// The login panel.
        /// </summary>
        private StackLayout LoginPanel;

        /// <summary>
        /// The request reset panel.
        /// </summary>
        private StackLayout RequestResetPanel;

        /// <summary>
        /// The reset password panel.
        /// </summary>
        private StackLayout ResetPasswordPanel;

        /// <summary>
        /// The sync fusion border.
        /// </summary>
        private SfBorder LoginEncapsulation, RequestResetEncapsulation, ResetPasswordEncapsuation;

        /// <summary>
        /// The mid layout.
        /// </summary>
        private RelativeLayout MidLayout;

        /// <summary>
        /// The bottom grid.
        /// </summary>
        private Grid BottomGrid;

        /// <summary>
        /// The error label grid.
        /// </summary>
        private Grid ErrorLabelGrid;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:NorsaLix.BaseKit.Pages.Branded.BrandedLoginPage" /> class.
        /// </summary>
        public BrandedLoginPage()
        {
        }

        /// <summary>
        /// Inits the page.
        /// </summary>
        /// <param name="postLoginFuncAsync">Post login function.</param>
        /// <param name="resetAction">Reset action.</param>
        public override void InitPage(Func<System.Threading.Tasks.Task> postLoginFuncAsync = null,
            Action resetAction = null)
        {
            // Passes both callbacks to the base unchanged; the null defaults mean callers may
            // leave out either one.
            base.InitPage(postLoginFuncAsync, resetAction);
        }

        /// <summary>
        /// Creates the view.
        /// </summary>
        /// <returns>The view.</returns>
        protected override View CreateView()
        {
            // Keeps the base view construction as is; the branded look comes from the overridden
            // setup, toggle and layout methods below.
            return base.CreateView();
        }

        /// <summary>
        /// Inits the U I elements.
        /// </summary>
        protected override void InitUIElements()
        {
            // The base setup runs first, because every step below works with members it provides,
            // such as LabelErrorMessage, ForgotPasswordButton, BottomLayout and the three support
            // labels.
            base.InitUIElements();
            // The base leaves a support label null when its setting is empty; the branded footer
            // styles and places every label, so an empty one stands in.
            LabelTelephone = LabelTelephone ?? new Label();
            // Same substitution as for the telephone label, so SetBrandStyle and the footer code
            // can set colours and text without null checks.
            LabelWhatsapp = LabelWhatsapp ?? new Label();
            // The e-mail label gets the same treatment; all three must be non-null before
            // SetBrandStyle, which sets TextColor on each one.
            LabelEmail = LabelEmail ?? new Label();
            
            // CreateUI must come before SetBrandStyle and SetBottomLayoutForLoginToggle. It
            // creates the panels, the SfBorder wrappers and BottomGrid those steps use, and
            // without it they would dereference null fields.
            CreateUI();
            
            // Terms and Conditions
            InitTermsAndConditions();
            
            // Set Colors from the Brand
            SetBrandStyle();
            
            // Set Dynamic Layout
            SetBottomLayoutForLoginToggle();
        }

        /// <summary>
        /// Inits the terms and conditions.
        /// </summary>
        private void InitTermsAndConditions()
        {
            // The switch and its label sit side by side in one horizontally centred row, which
            // ToggleLoginView adds to the sign-in panel only when terms and conditions are
            // enabled.
            TermsAndCondLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center
            };

            //Checkbox and Label Factory
            TermsAndCondCheckBox = new Switch
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                OnColor = Color.FromHex(DefaultColors.BrandedLoginToggleBackgroundOff),
                ThumbColor = Color.FromHex(DefaultColors.BrandedLoginToggleOff)
            };
            // The switch starts in the "off" colours. This handler switches between the on and off
            // colour pairs on every change, so the thumb and track always match the current state.
            TermsAndCondCheckBox.Toggled += (object sender, ToggledEventArgs e) =>
            {
                // The handler reads IsToggled on the field, not the event argument; both give the
                // same new state here.
                if (TermsAndCondCheckBox.IsToggled)
                {
                    // Accepted state: branded thumb colour.
                    TermsAndCondCheckBox.ThumbColor = Color.FromHex(DefaultColors.BrandedLoginToggle);
                    // Accepted state: branded track colour.
                    TermsAndCondCheckBox.OnColor =
                        Color.FromHex(DefaultColors.BrandedLoginToggleBackground);
                }
                else
                {
                    // Declined state: the same off thumb colour used at creation.
                    TermsAndCondCheckBox.ThumbColor =
                        Color.FromHex(DefaultColors.BrandedLoginToggleOff);
                    // Declined state: the same off track colour used at creation, so switching
                    // back leaves it looking just as it did when first shown.
                    TermsAndCondCheckBox.OnColor =
                        Color.FromHex(DefaultColors.BrandedLoginToggleBackgroundOff);
                }
            };

            // The consent starts declined, so OnButtonLoginClicked refuses to sign in until the
            // user turns the switch on.
            TermsAndCondCheckBox.IsToggled = false;

            // The switch comes first in the row, with its label to its right.
            TermsAndCondLayout.Children.Add(TermsAndCondCheckBox);

            // The label is created even when terms are hidden. In that case it stays without text
            // and the row is never added to a panel.
            var termsAndCondLabel = new Label
            {
                TextColor = Color.FromHex(DefaultColors.BrandedLoginTermsAndCondText),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            // The three-part text is built only when terms are shown, so lookups for the three
            // language keys happen only in that case.
            if (DefaultSettings.ShowTermsandCondition)
            {
                // The left and right spans frame a centre span. The centre span is underlined and
                // coloured differently so it looks like a link.
                var termsAndCondFormattedString = new FormattedString();

                // Left part in the normal terms text colour, bold.
                termsAndCondFormattedString.Spans.Add(new Span()
                {
                    Text = Language.Language.Instance.GetText("LOGINPAGE_TERMSANDCOND_LEFT"),
                    ForegroundColor = Color.FromHex(DefaultColors.BrandedLoginTermsAndCondText),
                    FontAttributes = FontAttributes.Bold
                });

                // The link span takes either the entry focus colour, matching the input outlines,
                // or the dedicated link colour; the text and underline are the same either way.
                if (DefaultSettings.UseBrandedColorForTermsAndCond)
                {
                    // Branded variant: uses the colour shown on focused inputs.
                    termsAndCondFormattedString.Spans.Add(new Span()
                    {
                        Text = Language.Language.Instance.GetText("LOGINPAGE_TERMSANDCOND_CENTER"),
                        ForegroundColor = Color.FromHex(DefaultColors.BrandedLoginEntryFocused),
                        FontAttributes = FontAttributes.Bold,
                        TextDecorations = TextDecorations.Underline
                    });
                }
                else
                {
                    // Default variant: uses the link colour.
                    termsAndCondFormattedString.Spans.Add(new Span()
                    {
                        Text = Language.Language.Instance.GetText("LOGINPAGE_TERMSANDCOND_CENTER"),
                        ForegroundColor = Color.FromHex(DefaultColors.BrandedLoginLink),
                        FontAttributes = FontAttributes.Bold,
                        TextDecorations = TextDecorations.Underline
                    });
                }

                // Right part, styled like the left.
                termsAndCondFormattedString.Spans.Add(new Span()
                {
                    Text = Language.Language.Instance.GetText("LOGINPAGE_TERMSANDCOND_RIGHT"),
                    ForegroundColor = Color.FromHex(DefaultColors.BrandedLoginTermsAndCondText),
                    FontAttributes = FontAttributes.Bold
                });

                // The formatted text replaces any plain Text, so the label shows only the three
                // spans.
                termsAndCondLabel.FormattedText = termsAndCondFormattedString;
            }

            // A tap on any part of the label, not only the underlined span, opens the terms
            // document.
            var linkClick = new TapGestureRecognizer();

            // new Uri needs an absolute URI string, so the TermsAndConditions setting must hold a
            // full address, or the tap throws.
            linkClick.Tapped += (s, e) => { Device.OpenUri(new Uri(DefaultSettings.TermsAndConditions)); };

            // The recognizer belongs to the label, so the switch beside it keeps its own toggle
            // behaviour.
            termsAndCondLabel.GestureRecognizers.Add(linkClick);

            // The row now holds the switch followed by the label.
            TermsAndCondLayout.Children.Add(termsAndCondLabel);
        }

        /// <summary>
        /// Creates the U I.
        /// </summary>
        private void CreateUI()
        {
            // MidLayout hosts the current panel border and the footer, both placed by
            // SetMidLayout.
            MidLayout = new RelativeLayout();
            // BottomGrid holds the contact labels. SetBottomLayoutForLoginToggle fills it, and its
            // parent BottomLayout is sized by SetMidLayout.
            BottomGrid = new Grid();

            // A star row is added for the phone line only when it is enabled and its language text
            // is non-empty. With both phone and mail shown and texts present, the grid has two
            // equal rows.
            if (DefaultSettings.ShowPhoneNumber &&
                !string.IsNullOrEmpty(Language.Language.Instance.GetText("LOGINPAGE_SUPPORT_HOTLINE")))
            {
                // One proportional row for the telephone line.
                BottomGrid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Star)});
            }

            // The mail row follows the same rule; no explicit row is added for WhatsApp here.
            if (DefaultSettings.ShowSupportMail &&
                !string.IsNullOrEmpty(Language.Language.Instance.GetText("LOGINPAGE_SUPPORT_EMAIL")))
            {
                // One proportional row for the e-mail line.
                BottomGrid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Star)});
            }

            // A one-cell grid with a single star row, into which ToggleLoginView places the error
            // label at row 0, column 0.
            ErrorLabelGrid = new Grid();
            // A single star row lets the error label fill the grid's height.
            ErrorLabelGrid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Star)});

            // The sign-in panel has 5 units of horizontal padding and starts at the top of its
            // scroll view.
            LoginPanel = new StackLayout
            {
                Padding = new Thickness(5, 0, 5, 0),
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            // The reset-request panel is built the same way, so switching panels keeps the card
            // shape.
            RequestResetPanel = new StackLayout
            {
                Padding = new Thickness(5, 0, 5, 0),
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            // The new-password panel is built the same way.
            ResetPasswordPanel = new StackLayout
            {
                Padding = new Thickness(5, 0, 5, 0),
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            // Clears any message left by the base setup before the first panel is shown.
            LabelErrorMessage.Text = "";

            // Each panel sits in its own ScrollView inside a rounded SfBorder. Thickness(40, 10)
            // gives 40 units left and right and 10 top and bottom, so long forms scroll inside the
            // card rather than overflowing.
            LoginEncapsulation = new SfBorder {CornerRadius = 8, Margin = new Thickness(40, 10), Content = new ScrollView {Content = LoginPanel}};
            // The reset-request card uses the same radius and margins, so the cards line up when
            // swapped.
            RequestResetEncapsulation = new SfBorder {CornerRadius = 8, Margin = new Thickness(40, 10), Content = new ScrollView {Content = RequestResetPanel}};
            // The same wrapping is used for the new-password card.
            ResetPasswordEncapsuation = new SfBorder {CornerRadius = 8, Margin = new Thickness(40, 10), Content = new ScrollView {Content = ResetPasswordPanel}};

            // Replaces the forgot-password button's text with the branded wording.
            ForgotPasswordButton.Text = Language.Language.Instance.GetText("LOGINPAGE_FORGOT_YOUR_PASSWORD");

            // With an automatic company key this page shows the navigation bar without a back
            // button and takes the login title.
            if (DefaultSettings.AutoCompanyKey)
            {
                //Remove back Button
                NavigationPage.SetHasNavigationBar(this, true);
                // Hides the back button so the user cannot leave this page through the navigation
                // bar.
                NavigationPage.SetHasBackButton(this, false);
                // The title shown in the navigation bar.
                Title = Language.Language.Instance.GetText("LOGINPAGE_LOGIN");
            }
        }

        /// <summary>
        /// Sets the brand style.
        /// </summary>
        private void SetBrandStyle()
        {
            // Each panel and its SfBorder get the same background, so the rounded corners blend
            // into the card body.
            LoginPanel.BackgroundColor = Color.FromHex(DefaultColors.BrandedLoginPanelBackground);
            // The border line uses the panel colour, so no outline stands out.
            LoginEncapsulation.BorderColor = Color.FromHex(DefaultColors.BrandedLoginPanelBackground);
            // Matches the card body.
            LoginEncapsulation.BackgroundColor = Color.FromHex(DefaultColors.BrandedLoginPanelBackground);
            // Same panel colour for the reset-request card body.
            RequestResetPanel.BackgroundColor = Color.FromHex(DefaultColors.BrandedLoginPanelBackground);
            // Border line matches the panel.
            RequestResetEncapsulation.BorderColor = Color.FromHex(DefaultColors.BrandedLoginPanelBackground);
            // This border's background uses the general background colour, not the panel colour.
            RequestResetEncapsulation.BackgroundColor = Color.FromHex(DefaultColors.BackgroundColor);
            // Same panel colour for the new-password card body.
            ResetPasswordPanel.BackgroundColor = Color.FromHex(DefaultColors.BrandedLoginPanelBackground);
            // Border line matches the panel.
            ResetPasswordEncapsuation.BorderColor = Color.FromHex(DefaultColors.BrandedLoginPanelBackground);
            // Background matches the panel.
            ResetPasswordEncapsuation.BackgroundColor = Color.FromHex(DefaultColors.BrandedLoginPanelBackground);
            // WhatsApp shares the phone label colour, so both number lines look alike.
            LabelTelephone.TextColor = Color.FromHex(DefaultColors.BrandedLoginLabelPhone);
            // Same colour as the telephone line.
            LabelWhatsapp.TextColor = Color.FromHex(DefaultColors.BrandedLoginLabelPhone);
            // The e-mail line has its own colour.
            LabelEmail.TextColor = Color.FromHex(DefaultColors.BrandedLoginLabelEmail);
            // The footer strip behind the contact labels gets its own background.
            BottomLayout.BackgroundColor = Color.FromHex(DefaultColors.BrandedLoginFooterBackground);
            // The forgot-password link text takes the branded colour.
            ForgotPasswordButton.TextColor = Color.FromHex(DefaultColors.BrandedLoginForgotPassword);
        }

        /// <summary>
        /// Toggles the login view.
        /// </summary>
        protected override void ToggleLoginView()
        {
            // The panel is rebuilt from empty on every call, so going back to sign-in several
            // times never adds children twice.
            LoginPanel.Children.Clear();
            // Any message from a reset flow is cleared when returning to sign-in.
            LabelErrorMessage.Text = "";
            // Brings the error label back to the base font size.
            LabelErrorMessage.FontSize = _initialFontSize;
            // Puts the shared error label into the first cell of ErrorLabelGrid before it is also
            // added to the panel below.
            ErrorLabelGrid.Children.Add(LabelErrorMessage, 0, 0);
            // Forgot-password text is two points larger than the base size; with a base of 14 it
            // becomes 16.
            ForgotPasswordButton.FontSize = _initialFontSize + 2;
            // Top to bottom the card shows: logo, user name, password, optional forgot-password
            // link, optional terms row, error label, login button, SSO button.
            LoginPanel.Children.Add(imageLogoLogin);
            // The outlined username input built in SetupUsernamePasswordElements, which must have
            // run first.
            LoginPanel.Children.Add(UsernameSfLayout);
            // The outlined password input from the same setup.
            LoginPanel.Children.Add(PasswordSfLayout);

            // The forgot-password link appears only when the setting enables it.
            if (DefaultSettings.ShowForgotPassword)
            {
                // Shown between the inputs and the error label.
                LoginPanel.Children.Add(ForgotPasswordButton);
            }

            // The terms row is added only when terms are enabled, which matches the check in
            // OnButtonLoginClicked.
            if (DefaultSettings.ShowTermsandCondition)
            {
                // The consent row built in InitTermsAndConditions.
                LoginPanel.Children.Add(TermsAndCondLayout);
            }

            // The error label sits right above the login button, so messages from
            // OnButtonLoginClicked appear next to it.
            LoginPanel.Children.Add(LabelErrorMessage);
            // LoginButton comes from SetupButtons, which must have run first.
            LoginPanel.Children.Add(LoginButton);
            // Added always; its IsVisible set in SetupButtons and in the refresh command decides
            // whether it shows.
            LoginPanel.Children.Add(SSOButton);

            // MidLayout holds one card at a time, so the previous card and footer are removed
            // before SetMidLayout adds both again.
            MidLayout.Children.Clear();
            // Puts the sign-in card and the footer into MidLayout.
            SetMidLayout(LoginEncapsulation);
            
            // InnerLayout, the scroll view's content in PrepareFinalLayout, holds only MidLayout.
            InnerLayout.Children.Clear();
            // Puts MidLayout back into the scrolling inner layout.
            InnerLayout.Children.Add(MidLayout);
        }

        /// <summary>
        /// Sets the mid layout.
        /// </summary>
        /// <param name="content">Content.</param>
        private void SetMidLayout(SfBorder content)
        {
            // The card is pinned to the parent's top-left at full width; with no height constraint
            // it takes its own measured height.
            MidLayout.Children.Add(content,
                Constraint.RelativeToParent(parent => parent.X),
                Constraint.RelativeToParent(parent => parent.Y),
                Constraint.RelativeToParent(parent => (parent.Width))
            );
            // The footer is anchored to the bottom. Each enabled contact line (phone, mail,
            // WhatsApp) reserves 5% of the height: with phone and mail on, WhatsApp off and a
            // parent 800 high, it is 80 high at Y + 720; with none enabled it has zero height at
            // the bottom edge.
            MidLayout.Children.Add(
                BottomLayout,
                Constraint.RelativeToParent(parent => parent.X),
                Constraint.RelativeToParent(parent => parent.Y + parent.Height * (1.0 -
                                                                                  (DefaultSettings.ShowPhoneNumber
                                                                                      ? 0.05
                                                                                      : 0) -
                                                                                  (DefaultSettings.ShowSupportMail
                                                                                      ? 0.05
                                                                                      : 0) -
                                                                                  (DefaultSettings.ShowWhatsappNumber
                                                                                      ? 0.05
                                                                                      : 0))),
                Constraint.RelativeToParent(parent => (parent.Width)),
                Constraint.RelativeToParent(
                    parent => parent.Height * ((DefaultSettings.ShowPhoneNumber ? 0.05 : 0) +
                                               (DefaultSettings.ShowSupportMail ? 0.05 : 0) +
                                               (DefaultSettings.ShowWhatsappNumber ? 0.05 : 0)))
            );
        }

        /// <summary>
        /// Sets the bottom layout for login toggle.
        /// </summary>
        protected override void SetBottomLayoutForLoginToggle()
        {
            //Supporting Layout of the Branded Login: telephone, WhatsApp and email
            LabelEmail.Text = DefaultSettings.SupportEmail;
            // Formats the hotline text with the number as argument. The result is kept only when
            // the hotline text is empty, and then it is itself empty.
            LabelTelephone.Text = string.Format(Language.Language.Instance.GetText("LOGINPAGE_SUPPORT_HOTLINE"),
                DefaultSettings.SupportPhoneNumber);
            // The WhatsApp line always uses the fixed "WhatsApp: " prefix, not a language key.
            LabelWhatsapp.Text = "WhatsApp: " + DefaultSettings.SupportWhatsappNumber;

            // Without a mail prefix text the label keeps the bare address set above; otherwise the
            // prefix is joined straight to the address with no separator.
            if (!string.IsNullOrEmpty(Language.Language.Instance.GetText("LOGINPAGE_SUPPORT_EMAIL")))
            {
                // Prefix and address are joined with nothing in between.
                LabelEmail.Text = Language.Language.Instance.GetText("LOGINPAGE_SUPPORT_EMAIL") +
                                  DefaultSettings.SupportEmail;
            }

            // A non-empty hotline text replaces the formatted value with plain joining, so the
            // number follows the text directly.
            if (!string.IsNullOrEmpty(Language.Language.Instance.GetText("LOGINPAGE_SUPPORT_HOTLINE")))
            {
                // Plain joining, not formatting, so any placeholder in the text stays literal.
                LabelTelephone.Text = Language.Language.Instance.GetText("LOGINPAGE_SUPPORT_HOTLINE") +
                                      DefaultSettings.SupportPhoneNumber;
            }

            // All contact lines are centred so the footer reads as one block.
            LabelTelephone.HorizontalTextAlignment = TextAlignment.Center;
            // Centred like the telephone line.
            LabelWhatsapp.HorizontalTextAlignment = TextAlignment.Center;
            // Centred like the telephone line.
            LabelEmail.HorizontalTextAlignment = TextAlignment.Center;
            // Keeps the footer at the end of its container.
            BottomLayout.VerticalOptions = LayoutOptions.EndAndExpand;
            // Stretches the footer across the full width.
            BottomLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            // Centres the grid vertically inside the footer strip.
            BottomGrid.VerticalOptions = LayoutOptions.CenterAndExpand;

            // Contacts always go in the order phone, WhatsApp, e-mail, in consecutive rows. For
            // every combination of the three settings the code below picks row indices that leave
            // no gaps, for example mail and WhatsApp without phone gives WhatsApp row 0 and e-mail
            // row 1.
            if (DefaultSettings.ShowPhoneNumber)
            {
                // The phone line always takes row 0 when shown.
                BottomGrid.Children.Add(LabelTelephone, 0, 0);
            }

            // Phone and WhatsApp without mail: WhatsApp goes in row 1, under the phone. When mail
            // is also on, the chain below places WhatsApp instead.
            if (DefaultSettings.ShowWhatsappNumber && DefaultSettings.ShowPhoneNumber && !DefaultSettings.ShowSupportMail)
            {
                // Second row under the telephone line.
                BottomGrid.Children.Add(LabelWhatsapp, 0, 1);
            }

            // Phone and mail without WhatsApp: e-mail goes in row 1 under the phone.
            if (DefaultSettings.ShowSupportMail && DefaultSettings.ShowPhoneNumber && !DefaultSettings.ShowWhatsappNumber)
            {
                // Second row under the telephone line.
                BottomGrid.Children.Add(LabelEmail, 0, 1);
            }
            else if (DefaultSettings.ShowSupportMail && !DefaultSettings.ShowPhoneNumber &&
                     !DefaultSettings.ShowWhatsappNumber)
            {
                // Mail alone: e-mail takes the first row.
                BottomGrid.Children.Add(LabelEmail, 0, 0);
            }
            else if (!DefaultSettings.ShowSupportMail && !DefaultSettings.ShowPhoneNumber &&
                     DefaultSettings.ShowWhatsappNumber)
            {
                // WhatsApp alone: it takes the first row.
                BottomGrid.Children.Add(LabelWhatsapp, 0, 0);
            }
            else if (DefaultSettings.ShowSupportMail && DefaultSettings.ShowPhoneNumber &&
                     DefaultSettings.ShowWhatsappNumber)
            {
                // All three enabled: phone 0, WhatsApp 1, e-mail 2.
                BottomGrid.Children.Add(LabelWhatsapp, 0, 1);
                // Third row under the WhatsApp line.
                BottomGrid.Children.Add(LabelEmail, 0, 2);
            }
            else if (DefaultSettings.ShowSupportMail && !DefaultSettings.ShowPhoneNumber &&
                     DefaultSettings.ShowWhatsappNumber)
            {
                // Mail and WhatsApp without phone: WhatsApp moves up to row 0.
                BottomGrid.Children.Add(LabelWhatsapp, 0, 0);
                // E-mail follows in row 1.
                BottomGrid.Children.Add(LabelEmail, 0, 1);
            }

            // The filled grid becomes the footer's content, and SetMidLayout places the footer
            // under each card.
            BottomLayout.Children.Add(BottomGrid);
        }

        /// <summary>
        /// Setups the username password elements.
        /// </summary>
        protected override void SetupUsernamePasswordElements()
        {
            // The username is pre-filled from the stored credentials, so a returning user only
            // needs to tap login.
            UsernameEntry = new Entry
            {
                PlaceholderColor = Color.FromHex(DefaultColors.BrandedLoginEntryPlaceholder),
                TextColor = Color.FromHex(DefaultColors.BrandedLoginEntryText),
                Text = ApplicationDataObj.Credentials.UserName,
                FontSize = _initialFontSize +2,
                VerticalOptions = LayoutOptions.Start,
            };

            // The password is masked and pre-filled from the same stored credentials.
            PasswordEntry = new Entry
            {
                PlaceholderColor = Color.FromHex(DefaultColors.BrandedLoginEntryPlaceholder),
                TextColor = Color.FromHex(DefaultColors.BrandedLoginEntryText),
                IsPassword = true,
                Text = ApplicationDataObj.Credentials.Password,
                FontSize = _initialFontSize +2,
                VerticalOptions = LayoutOptions.Start,
            };

            // The outlined wrapper supplies the floating hint and the focused or unfocused outline
            // colours around the entry.
            UsernameSfLayout = new BrandedTextInput
            {
                ContainerType = ContainerType.Outlined,
                OutlineCornerRadius = 8,
                FocusedColor = Color.FromHex(DefaultColors.BrandedLoginEntryFocused),
                UnfocusedColor = Color.FromHex(DefaultColors.BrandedLoginEntryUnfocused),
                ContainerBackgroundColor = Color.FromHex(DefaultColors.BrandedLoginEntryBackground),
                InputView = UsernameEntry,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Hint = Language.Language.Instance.GetText("LOGINPAGE_USERNAME_HINT")
            };

            // Same wrapper for the password, with a visibility toggle that lets the user reveal
            // the masked text.
            PasswordSfLayout = new BrandedTextInput
            {
                ContainerType = ContainerType.Outlined,
                OutlineCornerRadius = 8,
                FocusedColor = Color.FromHex(DefaultColors.BrandedLoginEntryFocused),
                UnfocusedColor = Color.FromHex(DefaultColors.BrandedLoginEntryUnfocused),
                ContainerBackgroundColor = Color.FromHex(DefaultColors.BrandedLoginEntryBackground),
                InputView = PasswordEntry,
                EnablePasswordVisibilityToggle = true,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Hint = Language.Language.Instance.GetText("LOGINPAGE_PASSWORD_HINT")
            };

            // The username and password grids each get one full-width star column.
            UsernameLayout = new Grid();
            // One full-width star column.
            UsernameLayout.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)});
            // The password grid gets the same single column.
            PasswordLayout = new Grid();
            // One full-width star column.
            PasswordLayout.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)});
        }

        /// <summary>
        /// Raises the button login clicked event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        protected override async void OnButtonLoginClicked(object sender, EventArgs e)
        {
            // When terms are shown, login stops here until the switch is on, and only an error
            // message is shown.
            if (DefaultSettings.ShowTermsandCondition && !TermsAndCondCheckBox.IsToggled)
            {
                // The user is told that the terms still need to be accepted.
                LabelErrorMessage.Text = Language.Language.Instance.GetText("LOGINPAGE_ERROR_TERMSANDCOND_NOT_ACCEPTED");
                // Returns early, so no request is sent.
                return;
            }

            // Disabled during the await so repeated taps cannot start parallel sign-ins. It is
            // enabled again after both the normal and the exception path.
            LoginButton.IsEnabled = false;
            // An async void handler has no caller to pass exceptions to, so any failure is caught
            // here and shown as a message.
            try
            {
                // OnSuccess is handed to the auth service as its success callback; this method
                // only deals with the error result.
                var result = await _authService.AuthenticateUser(UsernameEntry.Text, PasswordEntry.Text, OnSuccess);
                // With no error nothing is written here, and what follows a success is left to
                // OnSuccess.
                if (result.IsError() && result.Error != null)
                {
                    // Codes from Unknown up to, but not including, DeniedRequest give the generic
                    // cannot-login message.
                    if (result.Error.ErrorCode >= Exceptions.ErrorTypes.Unknown.ErrorCode &&
                        result.Error.ErrorCode < Exceptions.ErrorTypes.DeniedRequest.ErrorCode)
                    {
                        // Generic failure text.
                        LabelErrorMessage.Text = Language.Language.Instance.GetText("LOGINPAGE_CANNOT_LOGIN");
                    }
                    else if (result.Error.ErrorCode >= Exceptions.ErrorTypes.Unauthorized.ErrorCode &&
                             result.Error.ErrorCode <= Exceptions.ErrorTypes.Forbidden.ErrorCode)
                    {
                        // The wrong-credentials text.
                        LabelErrorMessage.Text =
                            Language.Language.Instance.GetText("LOGINPAGE_ERROR_WRONG_CREDENTIALS");
                    }
                    else if (result.Error.ErrorCode >= Exceptions.ErrorTypes.BadGateway.ErrorCode &&
                             result.Error.ErrorCode <= Exceptions.ErrorTypes.RequestTimeout.ErrorCode)
                    {
                        // Generic failure text.
                        LabelErrorMessage.Text = Language.Language.Instance.GetText("LOGINPAGE_CANNOT_LOGIN");
                    }
                    else
                    {
                        // Any other code gives the same generic message.
                        LabelErrorMessage.Text = Language.Language.Instance.GetText("LOGINPAGE_CANNOT_LOGIN");
                    }
                }
            }
            catch (Exception)
            {
                // A thrown exception is shown like any other failure.
                LabelErrorMessage.Text = Language.Language.Instance.GetText("LOGINPAGE_CANNOT_LOGIN");
            }

            // Runs after the try and catch, so the button comes back after success, error result
            // or exception.
            LoginButton.IsEnabled = true;
        }

        /// <summary>
        /// Raises the button apply clicked event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        protected override async void OnButtonApplyClicked(object sender, EventArgs e)
        {
            // Checks run in a fixed order and the first failure wins: new password, repeat, token,
            // then match. Missing values are reported before a mismatch is.
            if (string.IsNullOrEmpty(NewPasswordEntry.Text))
            {
                // Missing new password.
                LabelErrorMessage.Text = Language.Language.Instance.GetText("LOGINPAGE_ERROR_MISSING_PASSWORD");
                return;
            }

            // Missing repeat.
            if (string.IsNullOrEmpty(ConfirmPasswordEntry.Text))
            {
                // Missing repeat password.
                LabelErrorMessage.Text = Language.Language.Instance.GetText("LOGINPAGE_ERROR_MISSING_PASSWORD_REPEAT");
                return;
            }

            // The token from the reset e-mail must be present.
            if (string.IsNullOrEmpty(SecurityToken.Text))
            {
                // Missing security token.
                LabelErrorMessage.Text =
                    Language.Language.Instance.GetText("LOGINPAGE_ERROR_MISSING_SECURITY_TOKEN");
                // Returns early, so no request is sent.
                return;
            }

            // Compared with C# string inequality, which is ordinal and case-sensitive.
            if (NewPasswordEntry.Text != ConfirmPasswordEntry.Text)
            {
                // Passwords do not match.
                LabelErrorMessage.Text = Language.Language.Instance.GetText("LOGINPAGE_ERROR_PASSWORDS_DO_NOT_MATCH");
                return;
            }

            // Disabled only after validation passes, so a rejected form leaves the button active.
            ApplyButton.IsEnabled = false;

            // Both the new and the repeated password are sent together with the token.
            var request = new Services.Impl.Requests.ResetPasswordRequest
            {
                Token = SecurityToken.Text,
                NewPassword = NewPasswordEntry.Text,
                RepeatPassword = ConfirmPasswordEntry.Text
            };

            // The spinner is switched on the main thread, as UI changes require.
            Device.BeginInvokeOnMainThread(() => ToggleActivityIndicator(true));
            // A PUT to the reset URL. The response may be null, and that is checked below.
            var response = await NorsaLixClient
                .PutDataAsync<Services.Impl.Requests.ResetPasswordRequest, Services.Impl.Responses.TextDataResponse>(
                    DefaultSettings.ResetPasswordUrl,
                    request);
            // Hides the spinner again on the main thread.
            Device.BeginInvokeOnMainThread(() => ToggleActivityIndicator(false));

            // A null response shows no alert; the method still re-enables the button and returns
            // to sign-in.
            if (response != null)
            {
                // Success confirms the reset; an error result is reported as a token problem.
                if (!response.IsError())
                {
                    // The password has been reset.
                    await DisplayAlert(Loca.Get(""),
                        Language.Language.Instance.GetText("LOGINPAGE_PASSWORD_RESET"),
                        Language.Language.Instance.GetText("OK"));
                }
                else
                {
                    // The token was not accepted.
                    await DisplayAlert(Loca.Get(""),
                        Language.Language.Instance.GetText("LOGINPAGE_ERROR_TOKEN"),
                        Language.Language.Instance.GetText("OK"));
                }
            }

            // Re-enabled before leaving the form.
            ApplyButton.IsEnabled = true;

            // Every outcome that gets past validation, success or error, ends on the sign-in card.
            ToggleLoginView();
        }

        /// <summary>
        /// Raises the button send clicked event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        protected override async void OnButtonSendClicked(object sender, EventArgs e)
        {
            // An empty e-mail only shows a message; no request is sent.
            if (string.IsNullOrEmpty(EmailEntry.Text))
            {
                // No e-mail was entered.
                LabelErrorMessage.Text = Language.Language.Instance.GetText("LOGINPAGE_ERROR_MISSING_EMAIL");
                return;
            }

            // The spinner is switched on the main thread before the request.
            Device.BeginInvokeOnMainThread(() => ToggleActivityIndicator(true));

            // The address is trimmed and lower-cased (current culture) before sending, and the
            // alert shows this normalised form.
            var userMail = EmailEntry.Text.Trim().ToLower();

            // The request carries only the normalised e-mail.
            var request = new Services.Impl.Requests.UserDetailRequest {Email = userMail};

            // A POST to the claim URL asks the server to send a reset token to that address.
            var response = await NorsaLixClient
                .PostDataAsync<Services.Impl.Requests.UserDetailRequest, Services.Impl.Responses.TextDataResponse>(
                    DefaultSettings.ResetPasswordClaimUrl,
                    request);

            // Hides the spinner again on the main thread.
            Device.BeginInvokeOnMainThread(() => ToggleActivityIndicator(false));

            // Success moves on to the token and new-password form; an error keeps the user on the
            // request card.
            if (!response.IsError())
            {
                // Confirms where the token was sent.
                await DisplayAlert("", Language.Language.Instance.GetText("LOGINPAGE_EMAIL_SENT") + ": " + userMail,
                    Language.Language.Instance.GetText("OK"));
                // Switches to the form where the emailed token and the new password are entered.
                TogglePasswordChangeFormView();
            }
            else
            {
                // The e-mail address was not found.
                await DisplayAlert("", Language.Language.Instance.GetText("LOGINPAGE_ERROR_EMAIL_NOT_FOUND"),
                    Language.Language.Instance.GetText("OK"));
            }
        }

        /// <summary>
        /// Setups the email element.
        /// </summary>
        protected override void SetupEmailElement()
        {
            // Pre-filled with the known user e-mail and opens the e-mail keyboard.
            EmailEntry = new Entry
            {
                Text = ApplicationDataObj.UserEmail,
                TextColor = Color.FromHex(DefaultColors.BrandedLoginEntryText),
                FontSize = _initialFontSize +2,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Keyboard = Keyboard.Email,
            };

            // The outlined wrapper gives the e-mail field the same look as the sign-in inputs.
            EMailSfLayout = new BrandedTextInput
            {
                ContainerType = ContainerType.Outlined,
                OutlineCornerRadius = 8,
                FocusedColor = Color.FromHex(DefaultColors.BrandedLoginEntryFocused),
                UnfocusedColor = Color.FromHex(DefaultColors.BrandedLoginEntryUnfocused),
                ContainerBackgroundColor = Color.FromHex(DefaultColors.BrandedLoginEntryBackground),
                InputView = EmailEntry,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Hint = Language.Language.Instance.GetText("LOGINPAGE_EMAIL_HINT")
            };

            // The e-mail grid is created empty.
            EmailLayout = new Grid();
        }

        /// <summary>
        /// Setups the password reset elements.
        /// </summary>
        protected override void SetupPasswordResetElements()
        {
            // Both new-password fields are pre-filled with the stored password, so the presence
            // checks in OnButtonApplyClicked pass unless the user clears them.
            NewPasswordEntry = new Entry
            {
                Placeholder = "********",
                PlaceholderColor = Color.FromHex(DefaultColors.BrandedLoginEntryPlaceholder),
                TextColor = Color.FromHex(DefaultColors.BrandedLoginEntryText),
                IsPassword = true,
                Text = ApplicationDataObj.Credentials.Password,
                BackgroundColor = Color.FromHex(DefaultColors.BrandedLoginEntryBackground),
                Opacity = 0.7,
                FontSize = 16,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // Same setup as the new-password field, so the two start out equal.
            ConfirmPasswordEntry = new Entry
            {
                Placeholder = "********",
                PlaceholderColor = Color.FromHex(DefaultColors.BrandedLoginEntryPlaceholder),
                TextColor = Color.FromHex(DefaultColors.BrandedLoginEntryText),
                IsPassword = true,
                Text = ApplicationDataObj.Credentials.Password,
                BackgroundColor = Color.FromHex(DefaultColors.BrandedLoginEntryBackground),
                Opacity = 0.7,
                FontSize = 16,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // The token field starts empty and shows bold, centred text.
            SecurityToken = new Entry
            {
                PlaceholderColor = Color.FromHex(DefaultColors.BrandedLoginEntryPlaceholder),
                Text = "",
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromHex(DefaultColors.BrandedLoginEntryText),
                BackgroundColor = Color.FromHex(DefaultColors.BrandedLoginEntryBackground),
                FontAttributes = FontAttributes.Bold,
                Opacity = 0.7,
                FontSize = 16,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // These wrappers set no focused colour or background, unlike the sign-in inputs, and
            // reserve no space for assistive labels, which keeps the form compact.
            PasswordNewSfLayout = new BrandedTextInput
            {
                ContainerType = ContainerType.Outlined,
                OutlineCornerRadius = 8,
                UnfocusedColor = Color.FromHex(DefaultColors.BrandedLoginEntryUnfocused),
                InputView = NewPasswordEntry,
                EnablePasswordVisibilityToggle = true,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Hint = Language.Language.Instance.GetText("LOGINPAGE_NEW_PASSWORD_HINT"),
                ReserveSpaceForAssistiveLabels = false
            };

            // The repeat field's wrapper matches the new-password one.
            PasswordConfirmSfLayout = new BrandedTextInput
            {
                ContainerType = ContainerType.Outlined,
                OutlineCornerRadius = 8,
                UnfocusedColor = Color.FromHex(DefaultColors.BrandedLoginEntryUnfocused),
                InputView = ConfirmPasswordEntry,
                EnablePasswordVisibilityToggle = true,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Hint = Language.Language.Instance.GetText("LOGINPAGE_CONFIRM_PASSWORD_HINT"),
                ReserveSpaceForAssistiveLabels = false
            };

            // The token wrapper has no hint and no visibility toggle.
            SecurityTokenSfLayout = new BrandedTextInput
            {
                ContainerType = ContainerType.Outlined,
                OutlineCornerRadius = 8,
                UnfocusedColor = Color.FromHex(DefaultColors.BrandedLoginEntryUnfocused),
                InputView = SecurityToken,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            //Layout Preparations
            NewPasswordLayout = new Grid();
            // The confirm-password grid is created empty.
            ConfirmPasswordLayout = new Grid();
            // The security-token grid is created empty.
            SecurityTokenLayout = new Grid();
        }

        /// <summary>
        /// Toggles the request view.
        /// </summary>
        protected override void ToggleRequestView()
        {
            // Starts the request card with an empty message.
            LabelErrorMessage.Text = "";

            // Both reset panels are emptied because they share the logo, error label and cancel
            // button, so each can be rebuilt with those views.
            RequestResetPanel.Children.Clear();
            // Clears the new-password panel as well.
            ResetPasswordPanel.Children.Clear();

            // Order: logo, error label, e-mail input, send button, cancel button.
            RequestResetPanel.Children.Add(imageLogoResetPwd);
            // The shared error label comes above the input.
            RequestResetPanel.Children.Add(LabelErrorMessage);
            // The e-mail input built in SetupEmailElement.
            RequestResetPanel.Children.Add(EMailSfLayout);
            // Send button.
            RequestResetPanel.Children.Add(SendButton);
            // Cancel button.
            RequestResetPanel.Children.Add(CancelButton);

            // Swaps the sign-in card for the request card; the footer is added again with it.
            MidLayout.Children.Clear();
            // Shows the request card with the footer.
            SetMidLayout(RequestResetEncapsulation);
        }

        /// <summary>
        /// Toggles the password change form view.
        /// </summary>
        protected override void TogglePasswordChangeFormView()
        {
            // Starts the form with an empty message.
            LabelErrorMessage.Text = "";

            // Both reset panels are cleared for the same shared views as in ToggleRequestView.
            RequestResetPanel.Children.Clear();
            // Clears the new-password panel as well.
            ResetPasswordPanel.Children.Clear();

            // Order: logo, error label, new password, repeat, token, apply, cancel.
            ResetPasswordPanel.Children.Add(imageLogoResetPwd);
            // Shared error label.
            ResetPasswordPanel.Children.Add(LabelErrorMessage);
            // New-password input.
            ResetPasswordPanel.Children.Add(PasswordNewSfLayout);
            // Repeat input.
            ResetPasswordPanel.Children.Add(PasswordConfirmSfLayout);
            // Token input.
            ResetPasswordPanel.Children.Add(SecurityTokenSfLayout);
            // Apply button.
            ResetPasswordPanel.Children.Add(ApplyButton);
            // Cancel button.
            ResetPasswordPanel.Children.Add(CancelButton);

            // Replaces whatever card is shown with the new-password card.
            MidLayout.Children.Clear();
            // Shows the new-password card with the footer.
            SetMidLayout(ResetPasswordEncapsuation);
        }

        /// <summary>
        /// Setups the buttons.
        /// </summary>
        protected override void SetupButtons()
        {
            // All five buttons share a radius of 8, bold text four points above the base size and
            // a 5-unit margin above and below.
            LoginButton = new BrandedButton
            {
                Text = Language.Language.Instance.GetText("LOGINPAGE_LOGIN"),
                CornerRadius = 8,
                FontSize = _initialFontSize +4,
                Margin = new Thickness(0, 5, 0, 5),
                FontAttributes = FontAttributes.Bold
            };

            // Login runs OnButtonLoginClicked.
            LoginButton.Clicked += OnButtonLoginClicked;

            // SSO is visible only when the current company has a TISClientId; a missing context or
            // company also hides it.
            SSOButton = new BrandedButton
            {
                Text = SSO_LABLE,
                CornerRadius = 8,
                FontSize = _initialFontSize +4,
                Margin = new Thickness(0, 5, 0, 5),
                FontAttributes = FontAttributes.Bold,
                IsVisible = _appContext?.CurrentCompany?.TISClientId == null ? false : true
            };

            // Wires the SSO click handler.
            SSOButton.Clicked += SSOButton_Clicked;

            // Send starts the reset-request call.
            SendButton = new BrandedButton
            {
                Text = Language.Language.Instance.GetText("LOGINPAGE_SEND"),
                CornerRadius = 8,
                FontSize = _initialFontSize +4,
                Margin = new Thickness(0, 5, 0, 5),
                FontAttributes = FontAttributes.Bold
            };

            // Send runs OnButtonSendClicked.
            SendButton.Clicked += OnButtonSendClicked;

            // Apply submits the new password and token, and uses the same label text as Send.
            ApplyButton = new BrandedButton
            {
                Text = Language.Language.Instance.GetText("LOGINPAGE_SEND"),
                CornerRadius = 8,
                FontSize = _initialFontSize +4,
                Margin = new Thickness(0, 5, 0, 5),
                FontAttributes = FontAttributes.Bold
            };

            // Apply runs OnButtonApplyClicked.
            ApplyButton.Clicked += OnButtonApplyClicked;

            // One cancel button serves both reset cards and returns to sign-in.
            CancelButton = new BrandedButton
            {
                Text = Language.Language.Instance.GetText("LOGINPAGE_CANCEL"),
                CornerRadius = 8,
                FontSize = _initialFontSize +4,
                Margin = new Thickness(0, 5, 0, 5),
                FontAttributes = FontAttributes.Bold
            };

            // Wires the cancel handler.
            CancelButton.Clicked += CancelButton_Clicked;
        }

        /// <summary>
        /// Cancels the button clicked.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void CancelButton_Clicked(object sender, EventArgs e)
        {
            // Leaves either reset card and rebuilds the sign-in card.
            ToggleLoginView();
        }

        /// <summary>
        /// Prepares the final layout.
        /// </summary>
        /// <returns>The final layout.</returns>
        protected override View PrepareFinalLayout()
        {
            // Android loads the bare file name; any other platform string loads the Images/ path,
            // and AspectFill covers the screen.
            var image = new Image()
            {
                Source = Device.RuntimePlatform == "Android"
                    ? ImageSource.FromFile(BACKIMAGE_PATH_DROID)
                    : ImageSource.FromFile(BACKIMAGE_PATH_IOS),
                Aspect = Aspect.AspectFill
            };

            // This layer holds the refresh view and the activity indicator above the background.
            var screenLayout = new RelativeLayout()
            {
                HorizontalOptions = LayoutOptions.Fill
            };

            // Pull-to-refresh wraps a scroll view around InnerLayout, which holds the current
            // card.
            var refreshView = new RefreshView();
            refreshView.Content = new ScrollView()
            {
                Content = InnerLayout
            };
            // A refresh runs company authentication again, and on success reloads the app context
            // and shows or hides SSO. The failure callback does nothing.
            refreshView.Command = new Command(() =>
            {
                // The work is queued on the main thread, so the SSO visibility change stays on the
                // UI thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Uses the current company key; a missing context passes a null key.
                    await _authService.AuthenticateCompanyAsync(_appContext?.CurrentCompany?.CompanyKey, () =>
                    {
                        // Reloads the app context before SSO visibility is checked.
                        _appContext.Load();
                        // SSO visibility is recomputed from the reloaded company.
                        SSOButton.IsVisible = _appContext?.CurrentCompany?.TISClientId == null ? false : true;
                    }, (x) => { });
                });
                // Runs straight after queuing, so the refresh spinner stops before authentication
                // finishes.
                refreshView.IsRefreshing = false;
            });

            // The refresh view fills the layer from the origin at full parent width and height.
            screenLayout.Children.Add(
                refreshView,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));

            // Activity indicator setup receives this layer.
            CreateActivityIndicator(screenLayout);

            // Both children use the proportional rectangle 0,0,1,1 with all flags, so each fills
            // the page. The image comes first, so it is drawn under the content.
            return new AbsoluteLayout
            {
                Children =
                {
                    {
                        image,
                        new Rectangle(0f, 0f, 1f, 1f),
                        AbsoluteLayoutFlags.All
                    },
                    {
                        screenLayout,
                        new Rectangle(0f, 0f, 1f, 1f),
                        AbsoluteLayoutFlags.All
                    }
                }
            };
        }

        /// <summary>
        /// Final verification.
        /// </summary>
        protected override void FinalVerification()
        {
            // Leaves the base verification unchanged.
            base.FinalVerification();
        }
    }
}
