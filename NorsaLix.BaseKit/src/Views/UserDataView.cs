/*
 * Builds an editable user-profile form from the container's settings, fills it with the loaded
 * user detail (and an optional device detail), checks the input and saves the changes.
 * BuildContentUserData creates one label-and-entry row for each container field that is set and
 * shown, and OnCreateUIStructure calls it before any data arrives, because OnDataReloaded writes
 * straight into those entries. Loading fetches the device detail first when a device callback is
 * configured, then the user detail through the base class. The two fields currentUserDetail and
 * currentDeviceDetail hold the last server state. Each save request is built from that state, and
 * the entries are reset to it when a save fails. Tapping submit runs AllConditionsMet and then
 * UploadDataAsync, which puts the device detail and then the user detail.
 */
using FFImageLoading.Forms;
using System;
using System.Threading.Tasks;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Language;
using NorsaLix.BaseKit.Pages;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.Impl.Requests;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.Utils.Tools;
using NorsaLix.BaseKit.Views.Utils;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views
{
    /// <summary>
    /// The generic arguments bind the view to its container configuration, to UserDetailGetResponse
    /// as the main loaded data, and to a client-data response that this view ignores.
    /// </summary>
    public class UserDataView : AbstractDataView<UserDataContainer, UserDetailGetResponse, ClientDataGenericResponse>
    {
        /// <summary>
        /// Size of non-color separators
        /// </summary>
        private const double SEPARATOR_SIZE = 0.5;
        /// <summary>
        /// Every row label uses this fixed width so that the entries beside them line up. It also
        /// sets the side of the profile image, which is 100 by 100.
        /// </summary>
        private const double LABEL_WIDTH = 100;
        /// <summary>
        /// Compared with the trimmed password length in AllConditionsMet. A 7-character password
        /// fails and an 8-character one passes.
        /// </summary>
        private const double MIN_PASSWORD_LENGTH = 8;

        /// <summary>
        /// Created only when the container shows a profile image, otherwise it stays null.
        /// OnDataReloaded checks the same condition before setting its source.
        /// </summary>
        private CachedImage ProfileImage;
        /// <summary>
        /// Each label is created only when its container field is non-null and shown. The labels
        /// for hidden fields stay null.
        /// </summary>
        private Label UserNameLabel, EmailLabel, FirstNameLabel, LastNameLabel, TimeZoneLabel, MobileNumberLabel, PasswordLabel, RepeatPasswordLabel, DeviceNameLabel;
        /// <summary>
        /// Entries for hidden fields stay null. For that reason validation and request building
        /// read their text through null-conditional operators and fall back to an empty string.
        /// </summary>
        private Entry UserNameEntry, EmailEntry, FirstNameEntry, LastNameEntry, TimeZoneEntry, MobileNumberEntry, PasswordEntry, RepeatPasswordEntry, DeviceNameEntry;
        private StackLayout MainLayout { get; set; }
        private Button SubmitButton;

        /// <summary>
        /// The last user detail from a load or a successful save. It seeds every UserDetailRequest
        /// and is written back into the entries after a failed save. While it is null,
        /// UploadDataAsync skips the user upload.
        /// </summary>
        private UserDetailGetResponse currentUserDetail;
        /// <summary>
        /// Set only by UpdateDeviceDetails. It stays null when there is no device callback or the
        /// fetch returns null, and in that case the device upload is skipped.
        /// </summary>
        private DeviceDetailResponse currentDeviceDetail;

        public UserDataView(UserDataContainer container) : base(container)
        {
        }

        /// <summary>
        /// Create the structure and fill it with data from the view container.
        /// Data will be added once we can retrieve it from the cloud using the AbstractDataView methods.
        /// </summary>
        protected override View OnCreateUIStructure(UserDataContainer container)
        {
            // The scroll view lets the stacked rows scroll when the form is taller than the
            // screen.
            ScrollView scrollView = new ScrollView();
            MainLayout = new StackLayout() { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Vertical, Padding = 10 };
            // The form background is parsed from the container's hex colour string.
            MainLayout.BackgroundColor = Color.FromHex(Container.BackgroundColor);
            scrollView.Content = MainLayout;
            // The entries must exist before data is loaded, because OnDataReloaded assigns their
            // Text without null checks on the entries.
            BuildContentUserData();
            return scrollView;
        }

        /// <summary>
        /// Creates the base interface when entering for the first time.
        /// </summary>
        private void BuildContentUserData()
        {
            // Clearing first means a repeated call rebuilds the form instead of adding a second
            // copy of every row.
            MainLayout.Children.Clear();
            // The image starts from the container's default image. OnDataReloaded later replaces
            // it with the user's own image when the loaded detail has a non-empty one.
            if (Container.ProfileImage != null && Container.ProfileImage.Shown)
            {
                ProfileImage = new CachedImage()
                {
                    WidthRequest = LABEL_WIDTH * 1f,
                    HeightRequest = LABEL_WIDTH * 1f,
                    Source = ImageSource.FromUri(UITools.GetImageUri(Container.ProfileImage.DefaultImage))
                };
                MainLayout.Children.Add(ProfileImage);
                MainLayout.Children.Add(CreateVerticalSeparator());
            }
            // The rows are added in a fixed order: device name, first name, last name, email,
            // mobile number, username, the password pair, then time zone. Each row is a horizontal
            // stack of a fixed-width label, a thin separator and an entry that fills the remaining
            // width, followed by a thin vertical separator.
            if (Container.DeviceData != null && Container.DeviceData.Shown)
            {
                StackLayout devicelayout = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, Padding = 0 };
                // The font size is the default size plus the container's offset, raised to at
                // least the minimum. With a base of 14, an offset of -6 and a minimum of 10, the
                // result is max(8, 10) = 10. Every row label and entry uses this same formula.
                DeviceNameLabel = new Label()
                {
                    WidthRequest = LABEL_WIDTH,
                    Text = Container.DeviceData.Label,
                    TextColor = Color.FromHex(Container.TextColor),
                    FontSize = Math.Max(DefaultFonts.Size + Container.FontSize, DefaultFonts.MinimumSize),
                    FontFamily = FontService.GetNative(Container.FontFamily),
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                };
                devicelayout.Children.Add(DeviceNameLabel);
                devicelayout.Children.Add(CreateHorizontalSeparator());
                // The placeholder uses the text colour, and the container's Enabled flag can show
                // the field as read-only. After loading, the entry shows the name from the device
                // detail.
                DeviceNameEntry = new EnhancedEntry()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    Placeholder = Container.DeviceData.Hint,
                    IsEnabled = Container.DeviceData.Enabled,
                    TextColor = Color.FromHex(Container.TextColor),
                    PlaceholderColor = Color.FromHex(Container.TextColor),
                    FontSize = Math.Max(DefaultFonts.Size + Container.FontSize, DefaultFonts.MinimumSize),
                    FontFamily = FontService.GetNative(Container.FontFamily),
                    BackgroundColor = Color.FromHex(Container.DeviceData.BackgroundColor),
                };
                devicelayout.Children.Add(DeviceNameEntry);
                MainLayout.Children.Add(devicelayout);
                MainLayout.Children.Add(CreateVerticalSeparator());
            }
            // First-name row, filled from FirstName on load. On save its trimmed text is sent only
            // when it is non-empty and differs from the loaded value.
            if (Container.Firstname != null && Container.Firstname.Shown)
            {
                StackLayout firstnamelayout = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, Padding = 0 };
                FirstNameLabel = new Label()
                {
                    WidthRequest = LABEL_WIDTH,
                    Text = Container.Firstname.Label,
                    TextColor = Color.FromHex(Container.TextColor),
                    FontSize = Math.Max(DefaultFonts.Size + Container.FontSize, DefaultFonts.MinimumSize),
                    FontFamily = FontService.GetNative(Container.FontFamily),
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                };
                firstnamelayout.Children.Add(FirstNameLabel);
                firstnamelayout.Children.Add(CreateHorizontalSeparator());
                FirstNameEntry = new EnhancedEntry()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    Placeholder = Container.Firstname.Hint,
                    IsEnabled = Container.Firstname.Enabled,
                    TextColor = Color.FromHex(Container.TextColor),
                    PlaceholderColor = Color.FromHex(Container.TextColor),
                    FontSize = Math.Max(DefaultFonts.Size + Container.FontSize, DefaultFonts.MinimumSize),
                    FontFamily = FontService.GetNative(Container.FontFamily),
                    BackgroundColor = Color.FromHex(Container.Firstname.BackgroundColor),
                };
                firstnamelayout.Children.Add(FirstNameEntry);
                MainLayout.Children.Add(firstnamelayout);
                MainLayout.Children.Add(CreateVerticalSeparator());
            }
            // Last-name row, which follows the same fill-and-diff pattern as the first-name row.
            if (Container.Lastname != null && Container.Lastname.Shown)
            {
                StackLayout lastnamelayout = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, Padding = 0 };
                LastNameLabel = new Label()
                {
                    WidthRequest = LABEL_WIDTH,
                    Text = Container.Lastname.Label,
                    TextColor = Color.FromHex(Container.TextColor),
                    FontSize = Math.Max(DefaultFonts.Size + Container.FontSize, DefaultFonts.MinimumSize),
                    FontFamily = FontService.GetNative(Container.FontFamily),
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                };
                lastnamelayout.Children.Add(LastNameLabel);
                lastnamelayout.Children.Add(CreateHorizontalSeparator());
                LastNameEntry = new EnhancedEntry()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    Placeholder = Container.Lastname.Hint,
                    IsEnabled = Container.Lastname.Enabled,
                    TextColor = Color.FromHex(Container.TextColor),
                    PlaceholderColor = Color.FromHex(Container.TextColor),
                    FontSize = Math.Max(DefaultFonts.Size + Container.FontSize, DefaultFonts.MinimumSize),
                    FontFamily = FontService.GetNative(Container.FontFamily),
                    BackgroundColor = Color.FromHex(Container.Lastname.BackgroundColor),
                };
                lastnamelayout.Children.Add(LastNameEntry);
                MainLayout.Children.Add(lastnamelayout);
                MainLayout.Children.Add(CreateVerticalSeparator());
            }
            // Email row. When shown, its trimmed text must be non-empty and must match
            // DefaultSettings.EmailPatternFormat before a save.
            if (Container.Email != null && Container.Email.Shown)
            {
                StackLayout emaillayout = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, Padding = 0 };
                EmailLabel = new Label()
                {
                    WidthRequest = LABEL_WIDTH,
                    Text = Container.Email.Label,
                    TextColor = Color.FromHex(Container.TextColor),
                    FontSize = Math.Max(DefaultFonts.Size + Container.FontSize, DefaultFonts.MinimumSize),
                    FontFamily = FontService.GetNative(Container.FontFamily),
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                };
                emaillayout.Children.Add(EmailLabel);
                emaillayout.Children.Add(CreateHorizontalSeparator());
                EmailEntry = new EnhancedEntry()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    Placeholder = Container.Email.Hint,
                    IsEnabled = Container.Email.Enabled,
                    TextColor = Color.FromHex(Container.TextColor),
                    PlaceholderColor = Color.FromHex(Container.TextColor),
                    FontSize = Math.Max(DefaultFonts.Size + Container.FontSize, DefaultFonts.MinimumSize),
                    FontFamily = FontService.GetNative(Container.FontFamily),
                    BackgroundColor = Color.FromHex(Container.Email.BackgroundColor),
                };
                emaillayout.Children.Add(EmailEntry);
                MainLayout.Children.Add(emaillayout);
                MainLayout.Children.Add(CreateVerticalSeparator());
            }
            // Mobile-number row, filled from MobilePhoneNumber and sent only when it is changed
            // and non-empty.
            if (Container.MobilePhoneNumber != null && Container.MobilePhoneNumber.Shown)
            {
                StackLayout mobilelayout = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, Padding = 0 };
                MobileNumberLabel = new Label()
                {
                    WidthRequest = LABEL_WIDTH,
                    Text = Container.MobilePhoneNumber.Label,
                    TextColor = Color.FromHex(Container.TextColor),
                    FontSize = Math.Max(DefaultFonts.Size + Container.FontSize, DefaultFonts.MinimumSize),
                    FontFamily = FontService.GetNative(Container.FontFamily),
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                };
                mobilelayout.Children.Add(MobileNumberLabel);
                mobilelayout.Children.Add(CreateHorizontalSeparator());
                MobileNumberEntry = new EnhancedEntry()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    Placeholder = Container.MobilePhoneNumber.Hint,
                    IsEnabled = Container.MobilePhoneNumber.Enabled,
                    TextColor = Color.FromHex(Container.TextColor),
                    PlaceholderColor = Color.FromHex(Container.TextColor),
                    FontSize = Math.Max(DefaultFonts.Size + Container.FontSize, DefaultFonts.MinimumSize),
                    FontFamily = FontService.GetNative(Container.FontFamily),
                    BackgroundColor = Color.FromHex(Container.MobilePhoneNumber.BackgroundColor),
                };
                mobilelayout.Children.Add(MobileNumberEntry);
                MainLayout.Children.Add(mobilelayout);
                MainLayout.Children.Add(CreateVerticalSeparator());
            }
            // Username row. When shown, the trimmed text must be non-empty for a save to proceed.
            if (Container.Username != null && Container.Username.Shown)
            {
                StackLayout usernamelayout = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, Padding = 0 };
                UserNameLabel = new Label()
                {
                    WidthRequest = LABEL_WIDTH,
                    Text = Container.Username.Label,
                    TextColor = Color.FromHex(Container.TextColor),
                    FontSize = Math.Max(DefaultFonts.Size + Container.FontSize, DefaultFonts.MinimumSize),
                    FontFamily = FontService.GetNative(Container.FontFamily),
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                };
                usernamelayout.Children.Add(UserNameLabel);
                usernamelayout.Children.Add(CreateHorizontalSeparator());
                UserNameEntry = new EnhancedEntry()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    Placeholder = Container.Username.Hint,
                    IsEnabled = Container.Username.Enabled,
                    TextColor = Color.FromHex(Container.TextColor),
                    PlaceholderColor = Color.FromHex(Container.TextColor),
                    FontSize = Math.Max(DefaultFonts.Size + Container.FontSize, DefaultFonts.MinimumSize),
                    FontFamily = FontService.GetNative(Container.FontFamily),
                    BackgroundColor = Color.FromHex(Container.Username.BackgroundColor),
                };
                usernamelayout.Children.Add(UserNameEntry);
                MainLayout.Children.Add(usernamelayout);
                MainLayout.Children.Add(CreateVerticalSeparator());
            }
            // Password
            if (Container.ChangePassword != null && Container.ChangePassword.Shown)
            {
                // The password row sets IsPassword, which masks the typed text, and it takes no
                // Enabled flag. Both password entries share one hint and one background. They are
                // never filled from loaded data, so a password is sent only when the user types it
                // into both entries.
                StackLayout passwordlayout = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, Padding = 0 };
                PasswordLabel = new Label()
                {
                    WidthRequest = LABEL_WIDTH,
                    Text = Container.ChangePassword.PasswordLabel,
                    TextColor = Color.FromHex(Container.TextColor),
                    FontSize = Math.Max(DefaultFonts.Size + Container.FontSize, DefaultFonts.MinimumSize),
                    FontFamily = FontService.GetNative(Container.FontFamily),
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                };
                passwordlayout.Children.Add(PasswordLabel);
                passwordlayout.Children.Add(CreateHorizontalSeparator());
                PasswordEntry = new EnhancedEntry()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    Placeholder = Container.ChangePassword.Hint,
                    IsPassword = true,
                    TextColor = Color.FromHex(Container.TextColor),
                    PlaceholderColor = Color.FromHex(Container.TextColor),
                    FontSize = Math.Max(DefaultFonts.Size + Container.FontSize, DefaultFonts.MinimumSize),
                    FontFamily = FontService.GetNative(Container.FontFamily),
                    BackgroundColor = Color.FromHex(Container.ChangePassword.BackgroundColor),
                };
                passwordlayout.Children.Add(PasswordEntry);
                MainLayout.Children.Add(passwordlayout);
                MainLayout.Children.Add(CreateVerticalSeparator());

                // A second masked entry for confirmation. AllConditionsMet requires it to equal
                // the first one.
                StackLayout passwordRepeatlayout = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, Padding = 0 };
                RepeatPasswordLabel = new Label()
                {
                    WidthRequest = LABEL_WIDTH,
                    Text = Container.ChangePassword.RepeatPasswordLabel,
                    TextColor = Color.FromHex(Container.TextColor),
                    FontSize = Math.Max(DefaultFonts.Size + Container.FontSize, DefaultFonts.MinimumSize),
                    FontFamily = FontService.GetNative(Container.FontFamily),
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                };
                passwordRepeatlayout.Children.Add(RepeatPasswordLabel);
                passwordRepeatlayout.Children.Add(CreateHorizontalSeparator());
                RepeatPasswordEntry = new EnhancedEntry()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    Placeholder = Container.ChangePassword.Hint,
                    IsPassword = true,
                    TextColor = Color.FromHex(Container.TextColor),
                    PlaceholderColor = Color.FromHex(Container.TextColor),
                    FontSize = Math.Max(DefaultFonts.Size + Container.FontSize, DefaultFonts.MinimumSize),
                    FontFamily = FontService.GetNative(Container.FontFamily),
                    BackgroundColor = Color.FromHex(Container.ChangePassword.BackgroundColor),
                };
                passwordRepeatlayout.Children.Add(RepeatPasswordEntry);
                MainLayout.Children.Add(passwordRepeatlayout);
                MainLayout.Children.Add(CreateVerticalSeparator());
            }
            // Time-zone row, filled from TimeZone on load. GenerateUserDetailRequest reads no text
            // from this entry.
            if (Container.Timezone != null && Container.Timezone.Shown)
            {
                StackLayout timezonelayout = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, Padding = 0 };
                TimeZoneLabel = new Label()
                {
                    WidthRequest = LABEL_WIDTH,
                    Text = Container.Timezone.Label,
                    TextColor = Color.FromHex(Container.TextColor),
                    FontSize = Math.Max(DefaultFonts.Size + Container.FontSize, DefaultFonts.MinimumSize),
                    FontFamily = FontService.GetNative(Container.FontFamily),
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                };
                timezonelayout.Children.Add(TimeZoneLabel);
                timezonelayout.Children.Add(CreateHorizontalSeparator());
                TimeZoneEntry = new EnhancedEntry()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    Placeholder = Container.Timezone.Hint,
                    IsEnabled = Container.Timezone.Enabled,
                    TextColor = Color.FromHex(Container.TextColor),
                    PlaceholderColor = Color.FromHex(Container.TextColor),
                    FontSize = Math.Max(DefaultFonts.Size + Container.FontSize, DefaultFonts.MinimumSize),
                    FontFamily = FontService.GetNative(Container.FontFamily),
                    BackgroundColor = Color.FromHex(Container.Timezone.BackgroundColor),
                };
                timezonelayout.Children.Add(TimeZoneEntry);
                MainLayout.Children.Add(timezonelayout);
                MainLayout.Children.Add(CreateVerticalSeparator());
            }
            // The submit button is always built, and Container.Submit is read without a null
            // check. Text colour, font family and background each fall back to the container-wide
            // value when the submit-specific string is null or empty. The font size uses the
            // button's own offset with the same minimum clamp.
            SubmitButton = new Button()
            {
                Text = Container.Submit.Label,
                TextColor = string.IsNullOrEmpty(Container.Submit.TextColor) ? Color.FromHex(Container.TextColor) : Color.FromHex(Container.Submit.TextColor),
                FontSize = Math.Max(DefaultFonts.Size + Container.Submit.FontSize, DefaultFonts.MinimumSize),
                FontFamily = string.IsNullOrEmpty(Container.Submit.FontFamily) ? FontService.GetNative(Container.FontFamily) : FontService.GetNative(Container.Submit.FontFamily),
                BackgroundColor = string.IsNullOrEmpty(Container.Submit.BackgroundColor) ? Color.FromHex(Container.BackgroundColor) : Color.FromHex(Container.Submit.BackgroundColor),
                FontAttributes = FontAttributes.Bold
            };
            SubmitButton.Clicked += OnButtonSave;
            // UITools turns the container's size setting into an absolute height and width for the
            // button.
            var size = UITools.CalculateAbsoluteSize(Container.Submit.Size, true);
            SubmitButton.HeightRequest = size.height;
            SubmitButton.WidthRequest = size.width;
            // The one relative-position value is converted separately into a horizontal alignment
            // and a vertical alignment.
            SubmitButton.HorizontalOptions = new LayoutOptions() { Alignment = AlignmentConverter.GetAlignmentHorizontal(Container.Submit.RelativePosition) };
            SubmitButton.VerticalOptions = new LayoutOptions() { Alignment = AlignmentConverter.GetAlignmentVertical(Container.Submit.RelativePosition) };
            MainLayout.Children.Add(SubmitButton);
            MainLayout.Children.Add(CreateVerticalSeparator());
        }

        /// <summary>
        /// Button tapped callback
        /// </summary>
        private void OnButtonSave(object sender, EventArgs e)
        {
            // The save work runs as an async lambda on the main thread, because it changes the
            // button and shows alerts.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The button stays disabled during validation and upload, so a second tap cannot
                // start an overlapping save. It is enabled again whether the checks pass or fail.
                SubmitButton.IsEnabled = false;
                if (await AllConditionsMet())
                {
                    await UploadDataAsync();
                }
                SubmitButton.IsEnabled = true;
            });
        }

        /// <summary>
        /// A box 0.5 units tall placed between rows; its width comes from the vertical stack
        /// layout.
        /// </summary>
        private BoxView CreateVerticalSeparator()
        {
            BoxView separator = new BoxView();
            separator.HeightRequest = SEPARATOR_SIZE;
            return separator;
        }

        /// <summary>
        /// A box 0.5 units wide placed between a row's label and its entry.
        /// </summary>
        private BoxView CreateHorizontalSeparator()
        {
            BoxView separator = new BoxView();
            separator.WidthRequest = SEPARATOR_SIZE;
            return separator;
        }

        /// <summary>
        /// Checks all conditions for a successful save, like valid username and password format. If an issue is found, sends an alert and returns false.
        /// </summary>
        private async Task<bool> AllConditionsMet()
        {
            // The username and email checks run only when the container defines the field and
            // shows it. A field that is not shown has no entry, so its text reads as empty here.
            if (Container.Username != null && Container.Username.Shown)
            {
                // The text is trimmed before the check, so a username of only spaces counts as
                // missing.
                if (string.IsNullOrEmpty(UserNameEntry?.Text?.Trim() ?? string.Empty))
                {
                    await BaseContentPage.Current.DisplayAlert(Language.Language.Instance.GetText("ERROR"), Language.Language.Instance.GetText("MISSING_USERNAME"), Language.Language.Instance.GetText("OK"));
                    return false;
                }
            }
            if (Container.Email != null && Container.Email.Shown)
            {
                // Trimmed before both the empty check and the pattern match, so surrounding spaces
                // do not fail the pattern.
                string email = EmailEntry?.Text?.Trim() ?? string.Empty;
                if (string.IsNullOrEmpty(email))
                {
                    await BaseContentPage.Current.DisplayAlert(Language.Language.Instance.GetText("ERROR"), Language.Language.Instance.GetText("MISSING_EMAIL"), Language.Language.Instance.GetText("OK"));
                    return false;
                }
                // Any exception from the regex match counts as a bad format instead of being
                // passed on. This covers a null or malformed pattern and a match timeout.
                bool emailValidFormat = true;
                try
                {
                    emailValidFormat = System.Text.RegularExpressions.Regex.IsMatch(email, DefaultSettings.EmailPatternFormat);
                }
                catch (Exception) { emailValidFormat = false; }
                if (!emailValidFormat)
                {
                    await BaseContentPage.Current.DisplayAlert(Language.Language.Instance.GetText("ERROR"), Language.Language.Instance.GetText("EMAIL_FORMAT_INCORRECT"), Language.Language.Instance.GetText("OK"));
                    return false;
                }
            }
            // The password checks depend only on ChangePassword being set, not on Shown. A hidden
            // pair has null entries, gives two empty strings and passes. Two empty entries mean
            // that no password change is requested.
            if (Container.ChangePassword != null)
            {
                string password = PasswordEntry?.Text?.Trim() ?? string.Empty;
                string repeatpassword = RepeatPasswordEntry?.Text?.Trim() ?? string.Empty;
                // When both entries are filled, length is checked before equality. For example,
                // "abc1234" and "abc1234" fail as too short, and "abcdefgh" against "abcdefgx"
                // fails as not matching.
                if (!string.IsNullOrEmpty(password) && !string.IsNullOrEmpty(repeatpassword))
                {
                    if (password.Length < MIN_PASSWORD_LENGTH)
                    {
                        await BaseContentPage.Current.DisplayAlert(Language.Language.Instance.GetText("ERROR"), Language.Language.Instance.GetText("PASSWORD_TOO_SHORT"), Language.Language.Instance.GetText("OK"));
                        return false;
                    }
                    else if (!password.Equals(repeatpassword))
                    {
                        await BaseContentPage.Current.DisplayAlert(Language.Language.Instance.GetText("ERROR"), Language.Language.Instance.GetText("PASSWORDS_DO_NOT_MATCH"), Language.Language.Instance.GetText("OK"));
                        return false;
                    }
                }
                else
                {
                    // Exactly one empty entry gives a specific alert that names which entry is
                    // missing.
                    if (string.IsNullOrEmpty(password) && !string.IsNullOrEmpty(repeatpassword))
                    {
                        await BaseContentPage.Current.DisplayAlert(Language.Language.Instance.GetText("ERROR"), Language.Language.Instance.GetText("MISSING_PASSWORD"), Language.Language.Instance.GetText("OK"));
                        return false;
                    }
                    else if (!string.IsNullOrEmpty(password) && string.IsNullOrEmpty(repeatpassword))
                    {
                        await BaseContentPage.Current.DisplayAlert(Language.Language.Instance.GetText("ERROR"), Language.Language.Instance.GetText("MISSING_PASSWORD_REPEAT"), Language.Language.Instance.GetText("OK"));
                        return false;
                    }
                }
            }
            // The device name is required only when its row is shown. A device field that is set
            // but hidden passes without a check.
            if (Container.DeviceData != null)
            {
                if (string.IsNullOrEmpty(DeviceNameEntry?.Text?.Trim() ?? string.Empty) && Container.DeviceData.Shown)
                {
                    await BaseContentPage.Current.DisplayAlert(Language.Language.Instance.GetText("ERROR"), Container.DeviceData.Hint + Language.Language.Instance.GetText("DATA_SUCCESFULLY_UPDATED"), Language.Language.Instance.GetText("OK"));
                    return false;
                }
            }
            // Reached only after every check has passed. The first failed check shows one alert
            // and returns false.
            return true;
        }

        /// <summary>
        /// When a callback URL is configured, the device detail is fetched and awaited before the
        /// user data load, so the device entry gets its text first. The user data is then loaded by
        /// the base implementation.
        /// </summary>
        protected override async Task<UserDetailGetResponse> DoLoadData()
        {
            //Load Device Data if exists
            if (Container.DeviceData != null && !string.IsNullOrEmpty(Container.DeviceData.Callback))
            {
                await LoadDeviceDataAsync();
            }
            //do classic User data load
            return await base.DoLoadData();
        }

        private async Task LoadDeviceDataAsync()
        {
            // The device detail is fetched from the container's callback. A null response leaves
            // currentDeviceDetail and the entry unchanged.
            var response = await NorsaLixClient.GetDataAsync<DeviceDetailResponse>(Container.DeviceData.Callback);
            if (response != null)
            {
                //set data to variable to pass to the entry fields
                UpdateDeviceDetails(response);
            }
        }

        /// <summary>
        /// This is shared by the initial load, by a successful device save (with the server's
        /// reply) and by a failed save (with the stored detail). A null response is ignored.
        /// </summary>
        private void UpdateDeviceDetails(DeviceDetailResponse response)
        {
            if(response!=null)
            {
                // The detail is stored even when the device row is hidden and its entry is null,
                // so a loaded device detail is still put back on save.
                currentDeviceDetail = response;
                if (DeviceNameEntry != null)
                {
                    // On a failed save this writes the stored name back into the entry, which
                    // discards the user's edit.
                    DeviceNameEntry.Text = currentDeviceDetail.Name;
                }
            }
        }


        /// <summary>
        /// Fills each shown entry from the user detail, and it needs data to be non-null.
        /// UploadDataAsync also calls it: with the server's reply after a success, and with the
        /// previous detail after a failure. The password entries are never touched here.
        /// </summary>
        protected override async Task OnDataReloaded(UserDetailGetResponse data)
        {
            // The detail is stored first, so the next request compares the entries against this
            // state.
            currentUserDetail = data;
            if (Container.ProfileImage != null && Container.ProfileImage.Shown && !string.IsNullOrEmpty(data.ProfileImage))
            {
                // The image is replaced only when the detail has a non-empty image value.
                // Otherwise the container's default image stays.
                ProfileImage.Source = ImageSource.FromUri(UITools.GetImageUri(data.ProfileImage));
            }
            if (Container.Username != null && Container.Username.Shown)
            {
                UserNameEntry.Text = data.UserName;
            }
            if (Container.Email != null && Container.Email.Shown)
            {
                EmailEntry.Text = data.Email;
            }
            if (Container.Firstname != null && Container.Firstname.Shown)
            {
                FirstNameEntry.Text = data.FirstName;
            }
            if (Container.Lastname != null && Container.Lastname.Shown)
            {
                LastNameEntry.Text = data.LastName;
            }
            if (Container.Timezone != null && Container.Timezone.Shown)
            {
                TimeZoneEntry.Text = data.TimeZone;
            }
            if (Container.MobilePhoneNumber != null && Container.MobilePhoneNumber.Shown)
            {
                MobileNumberEntry.Text = data.MobilePhoneNumber;
            }
            // The assignments above are synchronous. Task.Yield gives the async method something
            // to await.
            await Task.Yield();
        }

        /// <summary>
        /// This view does not use client data, so the override has an empty body.
        /// </summary>
        protected override async Task OnClientDataReloaded(ClientDataGenericResponse data)
        {
        }

        /// <summary>
        /// Because this is async void, the caller cannot await the alert. The message is used as a
        /// localization key.
        /// </summary>
        protected override async void OnDataErrorAsync(string message)
        {
            await BaseContentPage.Current.DisplayAlert(Language.Language.Instance.GetText("ERROR"), Language.Language.Instance.GetText(message), Language.Language.Instance.GetText("OK"));
        }

        /// <summary>
        /// The request starts from currentUserDetail, so that value must be non-null.
        /// UploadDataAsync calls this only in that case. Each field then takes the trimmed entry
        /// text only when that text is non-empty and differs from the loaded value. For example, a
        /// loaded FirstName "Ann" with entry " Anna " sends "Anna", while an empty entry never
        /// clears a value.
        /// </summary>
        private UserDetailRequest GenerateUserDetailRequest()
        {
            UserDetailRequest request = UserDetailRequest.FromUserDetailResponse(currentUserDetail);
            // This checks only that the field is set, not whether it is shown. A hidden field has
            // a null entry, gives an empty string and is skipped.
            if (Container.Username != null)
            {
                string username = UserNameEntry?.Text?.Trim() ?? string.Empty;
                // The loaded UserName may be null, so the static string.Equals is used.
                if (!string.IsNullOrEmpty(username) && !string.Equals(currentUserDetail.UserName, username))
                {
                    request.UserName = username;
                }
            }
            if (Container.Email != null)
            {
                string email = EmailEntry?.Text?.Trim() ?? string.Empty;
                // The loaded Email may be null.
                if (!string.IsNullOrEmpty(email) && !string.Equals(currentUserDetail.Email, email))
                {
                    request.Email = email;
                }
            }
            // A password is sent only when both entries are non-empty and equal as typed.
            // ShouldChangePassword marks the request, and both values are trimmed before being
            // stored in it.
            if (Container.ChangePassword != null && !string.IsNullOrEmpty(PasswordEntry?.Text) && !string.IsNullOrEmpty(RepeatPasswordEntry?.Text) && PasswordEntry.Text.Equals(RepeatPasswordEntry.Text))
            {
                request.ShouldChangePassword = true;
                request.Password = PasswordEntry.Text.Trim();
                request.PasswordRepeat = RepeatPasswordEntry.Text.Trim();
            }
            if (Container.Firstname != null)
            {
                string firstname = FirstNameEntry?.Text?.Trim() ?? string.Empty;
                // The loaded FirstName may be null.
                if (!string.IsNullOrEmpty(firstname) && !string.Equals(currentUserDetail.FirstName, firstname))
                {
                    request.FirstName = firstname;
                }
            }
            if (Container.Lastname != null)
            {
                string lastname = LastNameEntry?.Text?.Trim() ?? string.Empty;
                // The loaded LastName may be null.
                if (!string.IsNullOrEmpty(lastname) && !string.Equals(currentUserDetail.LastName, lastname))
                {
                    request.LastName = lastname;
                }
            }
            if (Container.MobilePhoneNumber != null)
            {
                string mobile = MobileNumberEntry?.Text?.Trim() ?? string.Empty;
                // The loaded MobilePhoneNumber may be null.
                if (!string.IsNullOrEmpty(mobile) && !string.Equals(currentUserDetail.MobilePhoneNumber, mobile))
                {
                    request.MobilePhoneNumber = mobile;
                }
            }
            return request;
        }

        /// <summary>
        /// Uses the same diff rule as the user request. The stored device detail is copied, and the
        /// name is replaced only by a non-empty trimmed name that differs from the loaded one.
        /// </summary>
        private DeviceDetailRequest GenerateDeviceDetailRequest()
        {
            var detailsRequest = DeviceDetailRequest.FromDeviceDetailResponse(currentDeviceDetail);
            string devicename = DeviceNameEntry?.Text?.Trim() ?? string.Empty;
            // This comparison requires a loaded device detail, whose Name may be null. The caller
            // only invokes this method once currentDeviceDetail is set.
            if (!string.IsNullOrEmpty(devicename) && !string.Equals(currentDeviceDetail.Name, devicename))
            {
                detailsRequest.Name = devicename;
            }
            return detailsRequest;
        }

        /// <summary>
        /// The device and user uploads run one after the other and do not depend on each other, so
        /// a failed device save does not stop the user save. Each success stores the server's
        /// reply. Each failure shows a localized error and resets the entries to the stored detail.
        /// The success alert appears only after the user save succeeds.
        /// </summary>
        private async Task UploadDataAsync()
        {
            //Upload device details
            if (currentDeviceDetail != null)
            {
                // currentDeviceDetail can be non-null only if the device callback path ran, so
                // Container.DeviceData is set here. The same callback URL serves both the fetch
                // and the put.
                var deviceResponse = await NorsaLixClient.PutDataAsync<DeviceDetailRequest, DeviceDetailResponse>(Container.DeviceData.Callback, GenerateDeviceDetailRequest());
                if (!deviceResponse.IsError())
                {
                    UpdateDeviceDetails(deviceResponse);
                }
                else
                {
                    // The response description is used as a localization key for the alert text.
                    // The stored detail is then re-applied so the entry shows the last saved name
                    // again.
                    await BaseContentPage.Current.DisplayAlert(Language.Language.Instance.GetText("ERROR"), Language.Language.Instance.GetText(deviceResponse.Description), Language.Language.Instance.GetText("OK"));
                    UpdateDeviceDetails(currentDeviceDetail);
                }
            }
            //Upload user details
            if (currentUserDetail != null)
            {
                // The user changes are put to the container's DataUrl, and the reply is read as a
                // full user detail.
                var userResponse = await NorsaLixClient.PutDataAsync<UserDetailRequest, UserDetailGetResponse>(Container.DataUrl, GenerateUserDetailRequest());
                if (!userResponse.IsError())
                {
                    // The server's reply replaces currentUserDetail and refreshes the entries
                    // before the success alert appears.
                    await OnDataReloaded(userResponse);
                    await BaseContentPage.Current.DisplayAlert(Language.Language.Instance.GetText("DATA_UPDATED_TITLE"), Language.Language.Instance.GetText("DATA_SUCCESSFULLY_UPDATED"), Language.Language.Instance.GetText("OK"));
                }
                else
                {
                    await BaseContentPage.Current.DisplayAlert(Language.Language.Instance.GetText("ERROR"), Language.Language.Instance.GetText(userResponse.GetErrorMessage()), Language.Language.Instance.GetText("OK"));
                    // The entries are reset to the last loaded values, so the rejected edits are
                    // discarded after the alert.
                    await OnDataReloaded(currentUserDetail);
                }
            }
        }
    }
}
