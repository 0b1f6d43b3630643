/*
 * Shows a Xamarin.Forms screen for searching feature records of a TCU over a date range. The
 * constructor builds the whole layout tree once. After that the screen moves between its query,
 * TCU list, feature list and detail panels by toggling IsVisible. While a request runs, Content is
 * swapped for a loading view and then set back to AppGrepLayout. The input handlers store their
 * values in KeyValueStoreService under keys prefixed with CurrentAppId. GenerateURLParameters
 * turns those keys into the query string, and the fetched rows become TcuFeature items whose JSON
 * can be opened, copied and closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Language;
using NorsaLix.BaseKit.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views
{
    internal class AppGrep : AbstractContentView
    {
        /// <summary>
        /// Kept constant so that TcuFeaturesUrl can be reset to it before each search; without the
        /// reset, parameters from earlier searches would pile up in the URL.
        /// </summary>
        private const string TcuFeaturesBaseUrl = "m_webgrep/api/v1/search/?";
        /// <summary>
        /// Rebuilt by GenerateURLParameters on every search and then passed to GetDataAsync in
        /// createTcuItemData.
        /// </summary>
        private string TcuFeaturesUrl = "m_webgrep/api/v1/search/?";
        private const string TcuListUrl = "m_controldata/api/v1/tcus";

        private StackLayout QueryPanel;
        private StackLayout AppGrepLayout;
        private StackLayout TcuFeaturesListPanel;
        private StackLayout TcuListPanel;
        private StackLayout ControlLayout;
        private StackLayout FeatureDetail;
        private ListView TcuListView;
        private ListView TcuFeatureDataListView;
        private Label DetailLabel;
        private Label ErrorLabel;

        /// <summary>
        /// Holds the last TCU list response; its ResultList is the ItemsSource of TcuListView.
        /// </summary>
        private ListResponse<Tcu> TcuList;
        /// <summary>
        /// Holds the last mapped feature rows; it is the ItemsSource of TcuFeatureDataListView.
        /// </summary>
        private List<TcuFeature> TcuFeatures;

        private Entry tcuText;
        private DatePicker utInput;
        private DatePicker ftInput;

        public AppGrep()
        {
            CreateUIStructure();
        }

        /// <summary>
        /// Runs before any request is made. It needs a non-empty TCU entry and a "Date to" that is
        /// not earlier than "Date from". Because ticks are compared, the same date in both pickers
        /// passes. On failure it shows the message, re-shows the query panel and returns false.
        /// </summary>
        private bool validateParams()
        {

            if (string.IsNullOrEmpty(tcuText.Text))
            {
                ShowErrorMessage("Tcu can't be empty!");
                return false;
            }

            if (utInput.Date.Ticks < ftInput.Date.Ticks)
            {
                ShowErrorMessage("Finish date is older than start date!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the query string from every stored key that starts with CurrentAppId and returns
        /// false when none match.
        /// </summary>
        private bool GenerateURLParameters()
        {
            int paramCount = 0;
            TcuFeaturesUrl = TcuFeaturesBaseUrl;

            foreach (var key in KeyValueStoreService.Store.Keys)
            {
                if (key.StartsWith(CurrentAppId))
                {

                    // Removes the prefix and the underscore that the Save calls insert. For
                    // example, with CurrentAppId "app" and key "app_ft", Substring(4, 6 - 3 - 1)
                    // gives "ft".
                    var column = key.Substring(CurrentAppId.Length + 1, key.Length - CurrentAppId.Length - 1);

                    // Writes the full store key between the two delimiters instead of the stored
                    // value, so "app_ft" adds "ft=" + UrlDelimiter0 + "app_ft" + UrlDelimiter1 +
                    // "&". A trailing "&" stays after the last parameter.
                    TcuFeaturesUrl += $"{column}={DefaultSettings.UrlDelimiter0}{key}{DefaultSettings.UrlDelimiter1}" + "&";
                    paramCount += 1;
                }
            }
            return paramCount != 0;
        }

        /// <summary>
        /// Also makes the query panel visible again so the user can correct the input; the callers
        /// count on this to bring the screen back after a failed request.
        /// </summary>
        private void ShowErrorMessage(String text)
        {
            ErrorLabel.Text = text;
            ErrorLabel.IsVisible = true;
            QueryPanel.IsVisible = true;
        }

        private void createQueryPanel()
        {
            Button queryButton = new Button
            {
                Text = "TCU list",
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.LightGray,
                HeightRequest = 65,
            };

            // Fetches and shows the selectable list of TCUs.
            queryButton.Clicked += (sender, args) => createTcuList();

            Button tcuLoadButton = new Button
            {
                Text = "Load TCU data",
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.LightGray,
                HeightRequest = 65
            };

            // Validates the inputs, builds the parameters and fetches the feature rows.
            tcuLoadButton.Clicked += (sender, args) => createTcuItemData();

            Label ftLabel = new Label
            {
                Text = "Date from",
            };

            ftInput = new DatePicker
            {
                Format = "dd.MM.yyyy",
                HeightRequest = 50
            };
            // Stores the date under the "_ft" suffix, which GenerateURLParameters turns into the
            // "ft" column. The date is stored as "yyyy-MM-dd HH:mm:ss", not in the picker's
            // display format.
            ftInput.DateSelected += (s2, args2) =>
            {
                KeyValueStoreService.Save($"{CurrentAppId}_ft", args2.NewDate.ToString("yyyy-MM-dd HH:mm:ss"));
            };

            Label utLabel = new Label
            {
                Text = "Date to",
            };

            utInput = new DatePicker
            {
                HeightRequest = 50,
                Format = "dd.MM.yyyy"
            };

            // Mirrors the "from" handler under the "_ut" suffix, which becomes the "ut" column.
            utInput.DateSelected += (s3, args3) =>
            {
                KeyValueStoreService.Save($"{CurrentAppId}_ut", args3.NewDate.ToString("yyyy-MM-dd HH:mm:ss"));
            };

            Label tscLabel = new Label { Text = "Tcu" };

            tcuText = new Entry();
            tcuText.VerticalOptions = LayoutOptions.End;
            tcuText.HeightRequest = 50;
            // Saves non-empty text under "_tcus". It removes the key when the text is cleared, so
            // a cleared entry adds no "tcus" parameter.
            tcuText.TextChanged += (sender, args) =>
            {
                if (!String.IsNullOrEmpty(args.NewTextValue))
                {
                    KeyValueStoreService.Save($"{CurrentAppId}_tcus", args.NewTextValue);
                }
                else
                {
                    KeyValueStoreService.Remove($"{CurrentAppId}_tcus");
                }
            };


            // The order of children sets the on-screen order, top to bottom.
            QueryPanel = new StackLayout
            {
                Children = {
                    queryButton,
                    ftLabel,
                    ftInput,
                    utLabel,
                    utInput,
                    tscLabel,
                    tcuText,
                    tcuLoadButton
                }
            };
        }

        private void CreateUIStructure()
        {
            createQueryPanel();

            // Starts hidden; ShowErrorMessage makes it visible and the close and back handlers
            // hide it again.
            ErrorLabel = new Label()
            {
                IsVisible = false,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 16,
                HeightRequest = 65,
                BackgroundColor = Color.Orange,

            };

            ControlLayout = new StackLayout
            {
                Children = {
                    QueryPanel,
                    ErrorLabel,
                },
                IsEnabled = true
            };


            TcuListPanel = new StackLayout
            {
                Padding = 2,
                IsVisible = false,
                Spacing = 1,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            TcuFeaturesListPanel = new StackLayout
            {
                Padding = 2,
                Spacing = 1,
                IsVisible = false,
                VerticalOptions = LayoutOptions.FillAndExpand
            };


            // Shows the features JSON of the tapped row; the Copy button reads its Text.
            DetailLabel = new Label
            {
                HeightRequest = 400,
                LineBreakMode = LineBreakMode.TailTruncation,

            };


            Button closeButton = new Button
            {
                Text = "Close",
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Xamarin.Forms.Color.LightGray,
                HeightRequest = 65
            };

            Button copyButton = new Button
            {
                Text = "Copy",
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.LightGray,
                HeightRequest = 65
            };

            copyButton.Clicked += (sender, args) => ClipboardService.CopyToClipboard("Features", DetailLabel.Text);

            // Goes from the detail view back to the feature list without fetching again.
            closeButton.Clicked += (sender, e) =>
                {
                    TcuFeaturesListPanel.IsVisible = true;
                    TcuListPanel.IsVisible = false;
                    FeatureDetail.IsVisible = false;
                };

            FeatureDetail = new StackLayout
            {
                Padding = 1,
                IsVisible = false,
                Children = {
                    DetailLabel,
                    copyButton,
                    closeButton,
                }
            };


            // Holds every panel at once, so visibility alone decides which panel is on screen. It
            // stays disabled until construction is finished.
            AppGrepLayout = new StackLayout
            {
                Children = {
                    ControlLayout,
                    TcuListPanel,
                    TcuFeaturesListPanel,
                    FeatureDetail
                },
                IsEnabled = false,
            };

            // Bindings use property names as strings, so they must match the Tcu properties "Name"
            // and "TcuId".
            var tcuDataTemplate = new DataTemplate(() =>
            {
                Label Name = new Label() { FontAttributes = FontAttributes.Bold };
                Name.SetBinding(Label.TextProperty, "Name");

                Label TcuId = new Label();
                TcuId.SetBinding(Label.TextProperty, "TcuId");

                StackLayout Layout = new StackLayout
                {
                    Children = { Name, TcuId },
                    HeightRequest = 80
                };

                return new ViewCell { View = Layout };
            });

            // Binds to the TcuFeature properties "Timestamp" and "Features"; long feature JSON is
            // cut at the end of the line.
            var tcuFeaturesTemplate = new DataTemplate(() =>
            {
                Label Timestamp = new Label() { FontAttributes = FontAttributes.Bold, FontSize = 10 };
                Timestamp.SetBinding(Label.TextProperty, "Timestamp");

                Label Features = new Label() { FontSize = 12, LineBreakMode = LineBreakMode.TailTruncation };
                Features.SetBinding(Label.TextProperty, "Features");

                StackLayout Layout = new StackLayout { Margin = 1, HeightRequest = 120 };
                Layout.Children.Add(Timestamp);
                Layout.Children.Add(Features);

                return new ViewCell { View = Layout };
            });

            TcuListView = new ListView
            {
                ItemTemplate = tcuDataTemplate,
                RowHeight = 60,
                Margin = new Thickness(1, 1, 1, 1),
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // The cast holds because ItemsSource is only ever TcuList.ResultList. Setting
            // tcuText.Text also fires TextChanged, which saves the id under "_tcus" as well as the
            // SetParam call.
            TcuListView.ItemTapped += (sender, args) =>
            {
                SetParam("tcus", ((Tcu)args.Item).TcuId);
                TcuListPanel.IsVisible = false;
                QueryPanel.IsVisible = true;
                tcuText.Text = ((Tcu)args.Item).TcuId;
            };

            Button backButton = new Button
            {
                BackgroundColor = Color.LightGray,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                Text = "Back",
                HeightRequest = 65
            };

            // Leaves the TCU list without choosing an item, so the TCU entry keeps its current
            // text.
            backButton.Clicked += (sender, args) =>
            {
                QueryPanel.IsVisible = true;
                TcuListPanel.IsVisible = false;
                ErrorLabel.IsVisible = false;
            };



            TcuListPanel.Children.Add(backButton);
            TcuListPanel.Children.Add(TcuListView);


            TcuFeatureDataListView = new ListView
            {
                ItemTemplate = tcuFeaturesTemplate,
                RowHeight = 120,
                Margin = new Thickness(1, 1, 1, 1),
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            Button closeDataListButton = new Button
            {
                BackgroundColor = Color.LightGray,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                Text = "Close",
                HeightRequest = 65
            };

            closeDataListButton.Clicked += (sender, args) =>
            {
                // The chained assignment hides all three result panels in one statement.
                TcuListPanel.IsVisible = TcuFeaturesListPanel.IsVisible = FeatureDetail.IsVisible = false;
                QueryPanel.IsVisible = true;
                ErrorLabel.IsVisible = false;
            };

            TcuFeaturesListPanel.Children.Add(closeDataListButton);
            TcuFeaturesListPanel.Children.Add(TcuFeatureDataListView);

            // selectTcu reads SelectedItem rather than args.Item, so the tapped row must already
            // be selected when this handler runs.
            TcuFeatureDataListView.ItemTapped += (sender, args) =>
            {
                selectTcu();
            };

            Content = AppGrepLayout;
            AppGrepLayout.IsEnabled = true;

        }


        /// <summary>
        /// Shows the full features text of the selected row and hides the lists and any earlier
        /// error.
        /// </summary>
        private void selectTcu()
        {
            DetailLabel.Text = ((TcuFeature)TcuFeatureDataListView.SelectedItem).Features;
            TcuFeaturesListPanel.IsVisible = false;
            TcuListPanel.IsVisible = false;
            FeatureDetail.IsVisible = true;
            ErrorLabel.IsVisible = false;
        }

        /// <summary>
        /// Replaces Content outright. Each caller must set Content back to AppGrepLayout
        /// afterwards, and both loaders do this on every path.
        /// </summary>
        private void CreateLoadingView()
        {
            Content = new StackLayout
            {
                Children = {
                    new ActivityIndicator
                    {
                        IsRunning = true,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        Color = Color.FromHex(DefaultColors.ActivityIndicator)
                    },
                    new Label
                    {
                        Text = Language.Language.Instance.GetText("LOADING"),
                        HorizontalTextAlignment = TextAlignment.Center
                    }
                },
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
        }

        /// <summary>
        /// An async void event handler. Validation and parameter failures return before the loading
        /// view appears. Later, every error and success path reaches the Content restore at the
        /// end.
        /// </summary>
        async private void createTcuItemData()
        {

            if (!validateParams())
            {
                return;
            }

            if(!GenerateURLParameters())
            {
                ShowErrorMessage("No parameters defined");
                return;
            }

            var error = false;

            ErrorLabel.IsVisible = false;
            QueryPanel.IsVisible = false;

            // Clears the old rows first so they do not stay in the list while the new request
            // runs.
            TcuFeatureDataListView.ItemsSource = null;

            TcuFeaturesListPanel.IsVisible = false;
            TcuListPanel.IsVisible = false;
            FeatureDetail.IsVisible = false;

            CreateLoadingView();

            var response = await NorsalixClient.GetDataAsync<GeneralJsonResponse>(TcuFeaturesUrl);
            dynamic jsonResult = null;

            if (response.Error != null)
            {
                error = true;
                ShowErrorMessage(response.Error.ErrorDescription);
            }
            else
            {
                try
                {
                    // Reading "rows" through dynamic can throw at run time; that failure is
                    // reported as "No data" and the mapping is skipped.
                    jsonResult = response.rows;
                }
                catch
                {
                    error = true;
                    ShowErrorMessage("No data");
                }

                if (!error)
                {
                    TcuFeatures = new List<TcuFeature>();

                    // Each row is read by position: column 0 is the timestamp, formatted for
                    // display; column 1 is the TCU id; column 4 is serialized back into a JSON
                    // string for Features. Columns 2 and 3 are not used.
                    foreach (var data in jsonResult)
                    {
                        TcuFeatures.Add(new TcuFeature()
                        {
                            Timestamp = data[0].Value.ToString("dd.MM.yyyy HH:mm:ss"),
                            TcuID = data[1].Value,
                            Features = Newtonsoft.Json.JsonConvert.SerializeObject(data[4])
                        });
                    }
                    // The panel is shown even for an empty result, so in that case the empty list,
                    // the error message and the query panel all appear together.
                    TcuFeaturesListPanel.IsVisible = true;
                    TcuFeatureDataListView.ItemsSource = TcuFeatures;
                    if (TcuFeatures.Count > 0)
                    {
                        // Scrolls back to the first row so a new result does not open at the old
                        // scroll position.
                        TcuFeatureDataListView.ScrollTo(TcuFeatures[0], ScrollToPosition.MakeVisible, true);
                    }
                    else
                    {
                        ShowErrorMessage("No data");
                    }

                }
            }

            // Restores the main layout after the loading view, whether the request succeeded or
            // failed.
            Content = AppGrepLayout;

        }

        /// <summary>
        /// Fetches the TCUs the user can pick from. Both an error and an empty result show a
        /// message and leave the list panel hidden.
        /// </summary>
        async private void createTcuList()
        {
            TcuListView.ItemsSource = null;

            QueryPanel.IsVisible = false;
            ErrorLabel.IsVisible = false;
            var error = false;

            CreateLoadingView();

            // The response is kept in the TcuList field, so its ResultList stays available to the
            // tap handler.
            TcuList = await NorsalixClient.GetDataAsync<ListResponse<Tcu>>(TcuListUrl);

            if (TcuList.Error != null)
            {
                error = true;
                ShowErrorMessage(TcuList.Error.ErrorDescription);
                QueryPanel.IsVisible = true;
            }
            else
            {
                if(TcuList.ResultList.Count == 0)
                {
                    error = true;
                    ShowErrorMessage("No data");
                    QueryPanel.IsVisible = true;
                }
                if (!error)
                {
                    // The other result panels are hidden so that only the TCU list appears below
                    // the hidden query panel.
                    TcuListView.ItemsSource = TcuList.ResultList;
                    TcuFeaturesListPanel.IsVisible = false;
                    FeatureDetail.IsVisible = false;
                    TcuListPanel.IsVisible = true;
                    if (TcuList.ResultList.Count > 0)
                    {
                        TcuListView.ScrollTo(TcuList.ResultList[0], ScrollToPosition.MakeVisible, true);
                    }
                }
            }

            // Puts the layout back in place of the loading view on every path.
            Content = AppGrepLayout;
        }
    }
}
