/*
 * Builds a settings page with two equal rows: a switch that turns the screen saver on or off, and
 * a combo box for picking the app language. The settings object is resolved once and cached; each
 * toggle of the switch writes the new value and saves it straight away. The combo box lists
 * languages by their native names. A new choice is turned back into its dictionary key, persisted,
 * made current and announced, and then the page is replaced with a fresh instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using NorsaLix.BaseKit.Language;
using NorsaLix.BaseKit.Notifications;
using NorsaLix.BaseKit.ViewModels;
using Syncfusion.SfPullToRefresh.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using XLabs.Ioc;
using Syncfusion.XForms.TextInputLayout;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;
using System.Runtime;

namespace NorsaLix.BaseKit.Pages
{
    public class ApplicationSettingsPage : BaseContentPage
    {
        /// <summary>
        /// Native name of the language that was active when the page was built; the selection
        /// handler compares against it to ignore picks of the same language.
        /// </summary>
        private string currentLanguage;

        ApplicationSettings applicationSettings;
        /// <summary>
        /// Resolved through the container on first access and cached in the field after that.
        /// </summary>
        ApplicationSettings ApplicationSettings
        {
            get
            {
                if (applicationSettings == null)
                {
                    applicationSettings = Resolver.Resolve<ApplicationSettings>();
                }

                return applicationSettings;
            }
        }

        public ApplicationSettingsPage() : base(false)
        {
            Title = Language.Language.Instance.GetText("SETTINGS_TITLE");

            var content = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };

            var container = new Grid();
            // Both rows use the same 2-star weight, so each gets 2/(2+2), which is half the grid
            // height.
            container.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            container.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            container.ColumnDefinitions.Add(new ColumnDefinition());

            container.Children.Add(CreateScreenSettings(), 0, 0);
            container.Children.Add(CreateLanguageSettings(), 0, 1);

            content.Children.Add(container);

            Content = content;
        }

        /// <summary>
        /// Adds no toolbar items, so the list passed by reference is left unchanged.
        /// </summary>
        protected override void OnCreateToolbar(ref List<ToolbarItem> items)
        {

        }

        private View CreateScreenSettings()
        {
            StackLayout layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(20),
                Spacing = 10
            };

            Switch screenSaverControl = new Switch
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 140,
                HeightRequest = 30,
                IsToggled = ApplicationSettings.AllowScreenSaver
            };
            screenSaverControl.Toggled += (object sender, ToggledEventArgs args) =>
                {
                    // Each toggle sets the value and saves at once, so there is no separate save
                    // step.
                    ApplicationSettings.AllowScreenSaver = args.Value;
                    applicationSettings.Save();
                };
            layout.Children.Add(screenSaverControl);

            layout.Children.Add(new Label
            {
                Text = Language.Language.Instance.GetText("SCREENSAVER_SETTING_HELPER"),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex(DefaultColors.DefaultText)
            });

            return layout;
        }

        private View CreateLanguageSettings()
        {
            StackLayout layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(20),
                Spacing = 10
            };

            SfComboBox languageSettingsPicker = new SfComboBox
            {
                WidthRequest = 140,
                HeightRequest = 40
            };

            currentLanguage = Language.Language.Instance.CurrentLanguage;
            // The current value is turned into a native name because the combo items are native
            // names; a raw value would never match them.
            currentLanguage = Language.Language.Instance.GetNativeNameFromLanguageTag(currentLanguage);
            List<string> languagesList = Language.Language.Instance.GetSupportedLanguagesByNativeName().Values.ToList();

            languageSettingsPicker.ComboBoxSource = languagesList;

            // Yields null when the current native name is not among the listed values, leaving
            // nothing selected.
            languageSettingsPicker.SelectedItem = languageSettingsPicker.ComboBoxSource.FirstOrDefault(lang => currentLanguage.Equals(lang));
            languageSettingsPicker.SelectedValue = languageSettingsPicker.ComboBoxSource.FirstOrDefault(lang => currentLanguage.Equals(lang));

            // Subscribed only after the initial selection is set, so that assignment cannot reach
            // the handler.
            languageSettingsPicker.SelectionChanged += language_SelectionChanged;

            layout.Children.Add(languageSettingsPicker);

            layout.Children.Add(new Label
            {
                Text = Language.Language.Instance.GetText("LANGUAGE_SETTING_HELPER"),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex(DefaultColors.DefaultText)
            });

            return layout;
        }

        private void language_SelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            SfComboBox picker = (SfComboBox)sender;
            ApplicationData appData = new ApplicationData();
            appData.Load();
            // The combo's text is the displayed native name, not the dictionary key.
            var selectedLang = picker.Text;

            // Skips an empty text and a pick of the language that is already active, so only a
            // real change is persisted and triggers navigation.
            if (!selectedLang.Equals("") && !currentLanguage.Equals(selectedLang))
            {
                var dataPersistence = Resolver.Resolve<Services.IDataPersistenceService>();
                var supportedLanguages = new Dictionary<string, string>();

                supportedLanguages = Language.Language.Instance.GetSupportedLanguagesByNativeName();

                // Reverse lookup: finds the entry whose value equals the chosen native name and
                // takes its key, the form that is stored and assigned below.
                selectedLang = supportedLanguages.FirstOrDefault(x => x.Value == selectedLang).Key;
                // Persisted under "app_language" so the choice outlasts this session.
                dataPersistence.Save("app_language", selectedLang);

                Language.Language.Instance.CurrentLanguage = selectedLang;
                // Raised after CurrentLanguage is updated, so anything that reacts reads the new
                // language.
                Language.Language.Instance.NotifyLanguageChange();

                // The page is popped and a new instance pushed so that every label is rebuilt in
                // the new language. Both steps run in one call on the main thread: the push waits
                // for the pop to finish and goes to the navigation page, which this page has left.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The cast requires the page's direct parent to be a NavigationPage; any other
                    // parent makes it throw.
                    var navigation = ((NavigationPage)Parent).Navigation;
                    await Navigation.PopAsync();
                    await navigation.PushAsync(_pageNavigation.GetPage<ApplicationSettingsPage>());
                });
            }
        }

    }

}
