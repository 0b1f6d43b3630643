/*
 * Fills a Syncfusion combo box from a client-data relation table and exposes the chosen value to a
 * form. UpdateData optionally resolves the table id from a relation name, builds the data URL with
 * a row limit and a stored filter value, and turns each row into a SelectionViewEntry with a
 * joined display string, sorted by that text. Data responses, client data and streamed feature
 * values all first refresh the entries and then select the entry whose Value matches. Single mode
 * submits one Value; the "multi" and "deli" modes submit the selected Values joined by commas.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Language;
using NorsaLix.BaseKit.Pages;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.Impl.Requests;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.Utils.Miscellaneous;
using NorsaLix.BaseKit.Utils.Tools;
using Syncfusion.XForms.ComboBox;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views
{
    public class SelectionView : AbstractDataView<SelectionContainer, TextDataResponse, ClientDataResponse>, IFormElement
    {

        private SfComboBox _comboBox;

        private SelectionContainer _container;

        private IKeyValueStoreService keyValueStoreService;

        /// <summary>
        /// Resolved lazily from the XLabs IoC container on first use and cached in the field.
        /// </summary>
        protected IKeyValueStoreService KeyValueStoreService => keyValueStoreService ?? (keyValueStoreService = (IKeyValueStoreService)XLabs.Ioc.Resolver.Resolve(typeof(IKeyValueStoreService)));

        /// <summary>
        /// This same collection instance is bound as the combo box DataSource, so UpdateData clears
        /// and refills it instead of replacing it.
        /// </summary>
        public ObservableCollection<SelectionViewEntry> ComboBoxEntries
        {
            get;
            set;
        }

        public SelectionView(SelectionContainer container) : base(container)
        {
            _container = container;
        }

        public string GetFormKey()
        {
            return Container.FormKey;
        }

        public string GetFormValue()
        {
            if (_comboBox.MultiSelectMode != MultiSelectMode.None)
            {
                string text = "";
                int num = 0;
                // In multi-select modes SelectedItem holds the collection of selected entries; a
                // null collection yields "".
                ObservableCollection<object> observableCollection = (ObservableCollection<object>)_comboBox.SelectedItem;
                if (observableCollection != null)
                {
                    foreach (object item in observableCollection)
                    {
                        // A comma precedes every entry except the first, so entries with Values
                        // "3" and "7" give "3,7".
                        if (num > 0 && num < observableCollection.Count)
                        {
                            text += ",";
                        }
                        text += ((SelectionViewEntry)item).Value;
                        num++;
                    }
                }
                return text;
            }
            string text2 = "";
            if (_comboBox.SelectedItem != null)
            {
                // Single mode returns the selected entry's Value, or "" when nothing is selected.
                text2 = (_comboBox.SelectedItem as SelectionViewEntry).Value;
            }
            return text2;
        }

        public async Task<bool> IsInputValid()
        {
            // Invalid only when the form check is enabled, requires a non-empty value, and no
            // value is selected; disabling either flag makes any input valid.
            return !Container.Formcheck.Enabled || !Container.Formcheck.Nonempty || !string.IsNullOrEmpty(GetFormValue());
        }

        public void ResetFormValue()
        {
            clearSelectionView();
        }

        public string GetValidationErrorMessage()
        {
            return Container.Formcheck.Message;
        }

        protected override View OnCreateUIStructure(SelectionContainer container)
        {
            StackLayout stackLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start
            };
            ((VisualElement)stackLayout).BackgroundColor = Color.FromHex(Container.BackgroundColor);
            _comboBox = new SfComboBox
            {
                MaximumDropDownHeight = 200,
                HeightRequest = 40.0,
                TextSize = Math.Max(DefaultFonts.Size + container.FontSize, DefaultFonts.MinimumSize),
                NoResultsFoundFontSize = Math.Max(DefaultFonts.Size + container.FontSize, DefaultFonts.MinimumSize),
                IndicatorTextSize = Math.Max(DefaultFonts.Size + container.FontSize, DefaultFonts.MinimumSize),
                DropDownTextSize = Math.Max(DefaultFonts.Size + container.FontSize, DefaultFonts.MinimumSize),
                TextColor = Color.FromHex(Container.TextColor),
                BorderColor = Color.FromHex(container.BorderColor),
                DropDownBorderColor = Color.FromHex(container.BorderColor),
                ClearButtonColor = Color.FromHex(DefaultColors.ComboBoxClearButton),
                SelectedDropDownItemColor = Color.FromHex(container.BorderColor),
                DropDownBackgroundColor = Color.FromHex(container.ElementBackgroundColor),
                SuggestionMode = SuggestionMode.Contains
            };
            ComboBoxEntries = new ObservableCollection<SelectionViewEntry>();
            _comboBox.DataSource = (IEnumerable<object>)ComboBoxEntries;
            // The combo box shows each entry's Display text, while GetFormValue and
            // SetSelectedItem work with Value.
            _comboBox.DisplayMemberPath = "Display";
            // The mode comparison is case-sensitive: only "multi" (token mode) and "deli"
            // (delimiter mode) enable multi-selection, both with a comma delimiter; null or any
            // other text gives single selection with filtering off and suggestions shown on focus.
            if (container.SelectionMode != null && container.SelectionMode.Equals("multi"))
            {
                _comboBox.MultiSelectMode = MultiSelectMode.Token;
                _comboBox.Delimiter = ",";
                _comboBox.IsEditableMode = true;
            }
            else if (container.SelectionMode != null && container.SelectionMode.Equals("deli"))
            {
                _comboBox.MultiSelectMode = MultiSelectMode.Delimiter;
                _comboBox.Delimiter = ",";
                _comboBox.IsEditableMode = true;
            }
            else
            {
                _comboBox.MultiSelectMode = MultiSelectMode.None;
                _comboBox.IsEditableMode = true;
                _comboBox.AllowFiltering = false;
                _comboBox.ShowSuggestionsOnFocus = true;
            }
            stackLayout.Children.Add((View)_comboBox);
            return stackLayout;
        }

        public override async Task ProcessStreamData(Dictionary<string, List<NorsaLix.BaseKit.DTOs.Reporting.FeatureValue>> devicesWithFeatures)
        {
            // Entries are refreshed before the selection is applied, and the selection runs on the
            // main thread because it changes the combo box.
            await UpdateData();
            Device.BeginInvokeOnMainThread(() =>
            {
                (bool, object) tupleResult = DataViewTools.CheckIfStreamingFirstValueExistsAndReturnIt(devicesWithFeatures);
                bool item = tupleResult.Item1;
                object item2 = tupleResult.Item2;
                // Selects only when the helper reports that a first streamed value exists, matched
                // through its ToString form.
                if (item)
                {
                    SetSelectedItem(item2.ToString());
                }
            });
            await Task.Yield();
        }

        protected override async Task OnDataReloaded(TextDataResponse data)
        {
            await Task.Yield();
            // Refreshing first ensures the entry for data.Text is already in ComboBoxEntries when
            // it is matched.
            await UpdateData();
            if (data != null && data.Text != null)
            {
                SetSelectedItem(data.Text);
            }
        }

        protected override async Task OnClientDataReloaded(ClientDataResponse data)
        {
            await UpdateData();
            if (data != null && data.Value != null)
            {
                SetSelectedItem(data.Value.ToString());
            }

        }

        private void SetSelectedItem(string value)
        {
            // Matches by ordinal string equality on Value; with no match the current selection is
            // left as it is.
            SelectionViewEntry selectionViewEntry = ComboBoxEntries.FirstOrDefault((SelectionViewEntry x) => string.Equals(x.Value, value));
            if (selectionViewEntry != null)
            {
                _comboBox.SelectedItem = selectionViewEntry;
            }
        }

        private async Task UpdateData()
        {
            // The container's TableId is used unless both TableName and TableUrl are set, in which
            // case the id comes from the relation with that name.
            int tableId = Container.TableId;
            if (Container.TableName != null && Container.TableUrl != null)
            {
                // The configured name passes through PatternMatcher.ReplaceValues before it is
                // compared with relation names.
                string tableName = PatternMatcher.ReplaceValues(Container.TableName);
                ClientDataRelationList response = null;
                try
                {
                    response = await NorsaLixClient.GetDataAsync<ClientDataRelationList>(Container.TableUrl);
                }
                catch (Exception e)
                {
                    // The exception is only logged; response stays null and the check below
                    // reports it as an unknown error.
                    Console.WriteLine(e.Message);
                }
                if (response == null || response.IsError())
                {
                    // The server's error message is shown when there is one, otherwise a localized
                    // generic message.
                    string text = response?.GetErrorMessage();
                    if (string.IsNullOrEmpty(text))
                    {
                        text = Language.Language.Instance.GetText("REGISTERPAGE_ERROR_UNKNOWN");
                    }
                    await ((Page)BaseContentPage.Current).DisplayAlert(Language.Language.Instance.GetText("REQUEST_ERROR"), text, Language.Language.Instance.GetText("CLOSE"));
                    return;
                }
                if (response.GetClientDataRelations() == null || !response.GetClientDataRelations().Any())
                {
                    await ((Page)BaseContentPage.Current).DisplayAlert(Language.Language.Instance.GetText("REQUEST_ERROR"), Language.Language.Instance.GetText("CLIENT_DATA_NO_TEMPLATE_RELATION"), Language.Language.Instance.GetText("CLOSE"));
                    return;
                }
                List<ClientDataRelationList> clientDataRelations = response.GetClientDataRelations();
                bool found = false;
                foreach (ClientDataRelationList item in clientDataRelations)
                {
                    // Names are compared exactly, and the first matching relation's id is used.
                    if (item.Name == tableName)
                    {
                        found = true;
                        tableId = item.Id;
                        break;
                    }
                }
                if (!found)
                {
                    await ((Page)BaseContentPage.Current).DisplayAlert(Language.Language.Instance.GetText("REQUEST_ERROR"), Language.Language.Instance.GetText("CLIENT_DATA_NO_RELATION_WITH_ID"), Language.Language.Instance.GetText("CLOSE"));
                    return;
                }
            }
            // With tableId 12, ListCount 50 and a stored filter value "4" for column "site", the
            // URL becomes "/m_clientdata/api/v2/relations/12/data/?limit=50&site=4".
            string uri = string.Format("/m_clientdata/api/v2/relations/{0}/data/?", tableId);
            if (_container.ListCount > 0)
            {
                uri = uri + "limit=" + _container.ListCount + "&";
            }
            if (_container.ClientDataConfig != null && _container.ClientDataConfig.FilterValue != null && !string.IsNullOrEmpty(_container.ClientDataConfig.FilterValue.ColumnName) && !string.IsNullOrEmpty(_container.ClientDataConfig.FilterValue.ColumnValue))
            {
                // ColumnValue is used as part of a key-value store key prefixed with the current
                // app id, not as the filter value itself; an empty stored value adds no filter.
                string text2 = KeyValueStoreService.Load(AppDataContext.CurrentApp.Id + "_" + _container.ClientDataConfig.FilterValue.ColumnValue);
                if (!string.IsNullOrEmpty(text2))
                {
                    uri = uri + _container.ClientDataConfig.FilterValue.ColumnName + "=" + text2;
                }
            }
            ClientDataResponse response2 = await NorsaLixClient.GetDataAsync<ClientDataResponse>(uri);
            // On an error response the existing entries are kept unchanged.
            if (response2.Errors != null)
            {
                return;
            }
            if (response2.Results != null)
            {
                List<SelectionViewEntry> list = new List<SelectionViewEntry>();
                ComboBoxEntries.Clear();
                // Rows are keyed by the string form of ColumnIndex; rows lacking that key are
                // skipped and produce no entry.
                string text3 = Container.ColumnIndex.ToString();
                List<string> list2 = new List<string>();
                string text4 = "";
                // Display columns come from AdvancedColumnDisplay, joined with its ColumnJoiner;
                // otherwise a single column is shown, either ColumnIndexDisplay or the key column,
                // with an empty joiner.
                if (Container.AdvancedColumnDisplay != null && Container.AdvancedColumnDisplay.ColumnIndicies.Any())
                {
                    text4 = Container.AdvancedColumnDisplay.ColumnJoiner;
                    list2 = Container.AdvancedColumnDisplay.ColumnIndicies.ConvertAll((int x) => x.ToString());
                    if (!list2.Any())
                    {
                        list2.Add(text3);
                    }
                }
                else
                {
                    list2 = new List<string>(1);
                    list2.Add(Container.ColumnIndexDisplay.HasValue ? Container.ColumnIndexDisplay.ToString() : text3);
                }
                foreach (Dictionary<string, string> result in response2.Results)
                {
                    if (result.ContainsKey(text3))
                    {
                        SelectionViewEntry selectionViewEntry = new SelectionViewEntry
                        {
                            ColumnIndex = Container.ColumnIndex,
                            Value = result[text3]
                        };
                        List<string> list3 = new List<string>();
                        foreach (string item in list2)
                        {
                            // A missing display column falls back to the key value: with key "0",
                            // display columns 1 and 2, joiner " - " and row {"0":"A7","1":"Pump"},
                            // Display becomes "Pump - A7".
                            if (result.ContainsKey(item))
                            {
                                list3.Add(result[item]);
                            }
                            else
                            {
                                list3.Add(result[text3]);
                            }
                        }
                        selectionViewEntry.Display = string.Join(text4, list3);
                        list.Add(selectionViewEntry);
                    }
                }
                // Sorted with string.CompareTo, a culture-sensitive comparison, before being
                // copied into the bound collection.
                list.Sort((SelectionViewEntry x, SelectionViewEntry y) => x.Display.CompareTo(y.Display));
                foreach (SelectionViewEntry item2 in list)
                {
                    ComboBoxEntries.Add(item2);
                }
            }
        }

        public void clearSelectionView()
        {
            _comboBox.Clear();
        }

        public Task SpecialFormHandling()
        {
            return null;
        }
    }
}
