/*
 * Shows one record of a remote client-data table as a two-column grid of label/value rows. A
 * drop-down above the grid picks which record is shown, and a popup offers add, clone, rename,
 * restore and delete actions. On reload, OnClientDataReloaded uses the data as given when an
 * instance id saved in the key-value store appears in the data URL. Otherwise, when the instance
 * creation mode is ALWAYS, CreateRelationFromTemplate finds or creates an instance relation from a
 * template and points Container.DataUrl at it. Picking a drop-down entry runs
 * SetDataIntoGridFields, whose FieldSpec on each row lets ValueTemplateSelector choose the cell
 * editor. IsInputValid checks the edited values and SpecialFormHandling writes them back with a
 * PUT, while the static requestedComboxIndex carries the wanted selection across the page reloads
 * that the actions start.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Syncfusion.SfDataGrid.XForms;
using Syncfusion.SfGauge.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.TextInputLayout;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Language;
using NorsaLix.BaseKit.Pages;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.Impl.Requests;
using NorsaLix.BaseKit.Services.Impl.Responses;
using Xamarin.Forms;
using NorsaLix.BaseKit.Utils.Miscellaneous;
using NorsaLix.BaseKit.Views.ViewElements;
using XLabs.Ioc;

namespace NorsaLix.BaseKit.Views
{
    /// <summary>
    /// A client-data view that is also a form element. GetFormValue reports the selected drop-down
    /// entry. IsInputValid and SpecialFormHandling work on the grid rows of that entry. Only
    /// transposed containers are filled: each record becomes one drop-down entry, and each of its
    /// fields becomes one grid row.
    /// </summary>
    public class ClientDataGridView: AbstractDataView<ClientDataGridContainer, GridResponse, ClientDataResponse> , IFormElement
    {
        #region Viewmodel

        /// <summary>
        /// One drop-down entry. The combo box shows Label through DisplayMemberPath "Label", and
        /// GetFormValue returns Value. Both are filled from the same FilterColumn cell of a result
        /// row.
        /// </summary>
        public class ComboxDataInfoModel
        {
            public string Label { get; set; }
            public string Value { get; set; }

            public ComboxDataInfoModel(string label, string val)
            {
                Label = label;
                Value = val;
            }
        }
        /// <summary>
        /// One grid row: a field label and its current string value, plus the optional FieldSpec
        /// that chooses the editor template and takes part in validation. Value is the binding
        /// target of the editors, so user edits land here and are read back by IsInputValid and
        /// SpecialFormHandling.
        /// </summary>
        public class GridContentDataModel
        {
            public string Label { get; set; }
            public string Value { get; set; }

            /// <summary>
            /// Null when the row has no spec with a non-empty ColumnLabel. Such a row is shown as
            /// an editable text entry.
            /// </summary>
            public ClientDataGridContainer.FieldSpec FieldSpec;

            /// <summary>
            /// A row is editable unless a FieldSpec exists and explicitly marks the field as not
            /// editable. A null spec means editable.
            /// </summary>
            public bool IsEditable
            {
                get
                {
                    if (FieldSpec != null && !FieldSpec.IsEditable)
                    {
                        return false;
                    }
                    return true;
                }
            }

            public bool IsReadOnly
            {
                get { return !IsEditable; }
            }

            /// <summary>
            /// Reads FieldSpec without a null check, so it may only be bound by the LIST template.
            /// ValueTemplateSelector picks that template only for rows with a non-null spec of type
            /// LIST.
            /// </summary>
            public List<string> SelectList {
                get
                {
                    return FieldSpec.SelectionList;
                }
            }

            /// <summary>
            /// Maps the string value to a check-box state. Only the exact string "1" is true; "0",
            /// empty, "true" or any other text read as false. Setting the property always stores
            /// "1" or "0".
            /// </summary>
            public bool BoolHandler {
                get
                {
                    if (Value == "1")
                    {
                        return true;
                    }
                    return false;
                }
                set
                {
                    if (value)
                    {
                        Value = "1";
                    }
                    else
                    {
                        Value = "0";
                    }

                }
            }

            public GridContentDataModel(string label, string val, ClientDataGridContainer.FieldSpec fieldSpec) {
                Label = label;
                Value = val;
                FieldSpec = fieldSpec;
            }
        }

        #endregion

        private readonly DeviceSelection _deviceSelection;
        private ActivityIndicator _activityIndicator;
        private SfDataGrid _dataGrid;
        private ClientDataResponse _clientData;
        private Grid _headerGrid;
        private TwoLevelPopup _popupCrudView;
        /// <summary>
        /// These static values are shared by every instance. OnCreateUIStructure overwrites them,
        /// and ValueTemplateSelector reads them whenever it builds a cell. Cells therefore take the
        /// font and colours last set by any instance.
        /// </summary>
        private static int FontSize = DefaultFonts.Size;
        private static Color FontColor = Color.Black;
        private static Color ElementBackgroundColor = Color.White;
        private LandaRialication _landaRia { get; set; }
        private ApplicationSubPage ParentPage = null;

        /// <summary>
        /// The selection to restore after the next reload, shared by all instances. The selection
        /// handler, the add and clone actions, ResetAllAction and RefreshGridAndCombobox all write
        /// it. OnClientDataReloaded reads it to re-select an entry, falling back to 0 when it is
        /// out of range.
        /// </summary>
        private static int requestedComboxIndex = 0;

        private SfComboBox _clientRowSelectionComboBox = new SfComboBox();
        /// <summary>
        /// Replaced by a new collection on every transposed reload, so code must use the current
        /// field rather than a reference kept from before.
        /// </summary>
        private ObservableCollection<ComboxDataInfoModel> _comboxEntries = new ObservableCollection<ComboxDataInfoModel>();

        /// <summary>
        /// Bound once as the grid's ItemsSource in OnCreateUIStructure. It is therefore only
        /// cleared and refilled, never replaced, or the grid would stop showing changes.
        /// </summary>
        private ObservableCollection<GridContentDataModel> _gridEntries = new ObservableCollection<GridContentDataModel>();
        /// <summary>
        /// The id of the instance relation in use, set by OnClientDataReloaded or
        /// CreateRelationFromTemplate. CheckActionAndReturnFilterColumn refuses every action while
        /// it is empty, and ResetAllAction sets it to null.
        /// </summary>
        private string ClientDataInstanceId = string.Empty;
        /// <summary>
        /// True only while OnClientDataReloaded runs its one retry, so a failure during that retry
        /// is not caught by the retry filter again.
        /// </summary>
        private bool _isRetryingTemplate;

        private IKeyValueStoreService keyValueStoreService;
        /// <summary>
        /// Resolved through the XLabs resolver on first use and cached in the backing field, so the
        /// service is looked up only once per view.
        /// </summary>
        protected IKeyValueStoreService KeyValueStoreService
        {
            get
            {
                if(keyValueStoreService == null)
                {
                    keyValueStoreService = XLabs.Ioc.Resolver.Resolve<IKeyValueStoreService>();
                }
                return keyValueStoreService; 
            }
        }

        /// <summary>
        /// The parent page is captured here and again in OnCreateUIStructure. Any ParentPage member
        /// used later depends on BaseContentPage.Current being an ApplicationSubPage at those
        /// moments.
        /// </summary>
        public ClientDataGridView(ClientDataGridContainer container, LandaRialication landaRia, DeviceSelection deviceSelection): base(container)
        {
            ParentPage = BaseContentPage.Current as ApplicationSubPage;
            _landaRia = landaRia;
            _deviceSelection = deviceSelection;
        }

        /// <summary>
        /// Set by IsInputValid to the message of the first failed check and returned by
        /// GetValidationErrorMessage. It is not cleared when a later validation passes.
        /// </summary>
        private string ErrorMessage = string.Empty;

        /// <summary>
        /// Builds the view: a header row with a settings button and the record drop-down, the grid
        /// below it, and a centred activity indicator on top. Columns are not created here;
        /// OnClientDataReloaded adds them on the first transposed load.
        /// </summary>
        protected override View OnCreateUIStructure(ClientDataGridContainer container)
        {
            // init
            ParentPage = BaseContentPage.Current as ApplicationSubPage;
            // The popup must exist before the settings button can be clicked, because the click
            // handler calls _popupCrudView directly.
            InitPopup();
            
            // constants defined by parent but overwrite-able by actual container instance
            FontSize = DefaultFonts.Size + Container.FontSize;
            // The static font and colour values are set before any cell template runs, so the grid
            // cells of this view use this container's settings.
            FontColor = Color.FromHex(Container.TextColor);
            // Element background colour, then container background colour, take priority. When
            // both are empty, the static keeps its earlier value: white, or whatever a previous
            // instance set.
            if (!string.IsNullOrEmpty(Container.ElementBackgroundColor))
            {
                ElementBackgroundColor = Color.FromHex(Container.ElementBackgroundColor);
            }
            else if (!string.IsNullOrEmpty(Container.BackgroundColor))
            {
                ElementBackgroundColor = Color.FromHex(Container.BackgroundColor);
            }

            RelativeLayout absoluteLayout = new RelativeLayout();
            StackLayout internalStackLayout = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(10, 0, 10, 0) };

            _activityIndicator = new ActivityIndicator
            {
                Color = !string.IsNullOrEmpty(DefaultColors.ActivityIndicator) ? Color.FromHex(DefaultColors.ActivityIndicator) : Color.Default
            };

            // AutoGenerateColumns is off, so the grid shows nothing until columns are added on the
            // first transposed reload. The grid stays bound to _gridEntries for its whole life.
            _dataGrid = new SfDataGrid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                LiveDataUpdateMode = Syncfusion.Data.LiveDataUpdateMode.AllowDataShaping,
                AutoGenerateColumns = false,
                AllowPullToRefresh = true,
                AllowResizingColumn = Container.AllowResizingColumn,
                BackgroundColor = Color.FromHex(container.BackgroundColor),
                ItemsSource = _gridEntries
            };

            // Two columns in one row: a fixed 40-unit column for the settings button and a star
            // column that gives the drop-down the rest of the width.
            _headerGrid = new Grid();
            _headerGrid.RowDefinitions.Add(new RowDefinition());
            _headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            _headerGrid.ColumnDefinitions.Add(new ColumnDefinition());


            // Remote client data dropdown.
            _clientRowSelectionComboBox.HeightRequest = 40;
            _clientRowSelectionComboBox.MaximumDropDownHeight = 200;
            _clientRowSelectionComboBox.IsEditableMode = false;       
            _clientRowSelectionComboBox.DisplayMemberPath = "Label";
            _clientRowSelectionComboBox.TextColor = Color.FromHex(Container.TextColor);
            _clientRowSelectionComboBox.TextSize = DefaultFonts.Size + Container.FontSize;
            _clientRowSelectionComboBox.DropDownTextSize = DefaultFonts.Size + Container.FontSize;
            _clientRowSelectionComboBox.DropDownTextColor = Color.FromHex(Container.TextColor);
            _clientRowSelectionComboBox.BackgroundColor = Color.White;
            // Every change of SelectedIndex, including those made in code by the reload, rename
            // and delete paths, comes through this handler. The handler rebuilds the grid and
            // records the index.
            _clientRowSelectionComboBox.SelectionChanged += _comboBox_SelectionChanged;

            // iOS takes the font family name, while the other platforms take the bundled font file
            // name.
            string fontAwesomeFamilyName = Device.RuntimePlatform == "iOS" ? "Font Awesome 5 Free" : "Font Awesome 5 Free-Solid-900.otf";
            SfButton instanceSettingBtn = new SfButton()
            {
                Text = "\uF013",
                Margin = new Thickness(1, 3, 5, 3),
                Padding = new Thickness(1, 1, 1, 1),
                TextColor = Color.FromHex(Container.TextColor),
                CornerRadius = 3,
                HasShadow = false,
                BorderWidth = 1,
                BorderColor = Color.FromHex(Container.TextColor).AddLuminosity(0.5),
                BackgroundColor= Color.FromHex(Container.BackgroundColor),
                FontFamily = fontAwesomeFamilyName,
                FontSize = 15
            };
            // Opens the action popup built by InitPopup. Its entries are the configured
            // interaction behaviours.
            instanceSettingBtn.Clicked += (sender, args) =>
            {
                _popupCrudView.ShowActionPopup();
            };

            _headerGrid.Children.Add(instanceSettingBtn, 0, 0);
            _headerGrid.Children.Add(_clientRowSelectionComboBox, 1, 0);
            _headerGrid.BackgroundColor = Color.FromHex(Container.BackgroundColor);

            internalStackLayout.Children.Add(_headerGrid);
            internalStackLayout.Children.Add(_dataGrid);

            absoluteLayout.Margin = new Thickness(0, 3, 0, 3);
            absoluteLayout.Children.Add(internalStackLayout, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent(parent => parent.Width), Constraint.RelativeToParent(parent => parent.Height));
            // The indicator is square, with Width used for both sides, and centred. With a parent
            // 300 wide and an indicator width of 40, x = 150 - 20 = 130.
            absoluteLayout.Children.Add(_activityIndicator, Constraint.RelativeToParent(parent => (parent.Width / 2.0) - (DefaultSizes.ActivityIndicator.Width / 2.0)), Constraint.RelativeToParent(parent => (parent.Height / 2.0) - (DefaultSizes.ActivityIndicator.Width / 2.0)), Constraint.Constant(DefaultSizes.ActivityIndicator.Width), Constraint.Constant(DefaultSizes.ActivityIndicator.Width));

            return absoluteLayout;
        }

        /// <summary>
        /// Picks the instance data to show, then fills the drop-down and the grid column layout.
        /// All exceptions are caught and written to the console. The page's activity indicator is
        /// switched on at the start and off in the finally block, both through the main thread.
        /// </summary>
        protected override async Task OnClientDataReloaded(ClientDataResponse data)
        {
            try {
                // ParentPage.ToggleActivityIndicator runs on the main thread here because this
                // method continues after awaits that may resume on another thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ParentPage.ToggleActivityIndicator(true);
                });

                ClientDataResponse actualInstanceData = null;

                // This one string is both the key-value store key for the instance id and the text
                // that replaces the InstanceKeyStoreName token in the template, row and callback
                // URLs. It is the concatenation of the application id, the container id and the
                // token name.
                string pageIdKeyStoreAndDataUrlKey = ParentPage.LandaRialication.Id + Container.Id + ClientDataGridContainer.TemplateSettingsInfo.InstanceKeyStoreName;
                // Empty or null when no instance has been stored yet for this application and
                // container.
                string savedPageId = KeyValueStoreService.Load(pageIdKeyStoreAndDataUrlKey);
                // if page already was loaded -> no template dialog should open and we need no id
                if (!string.IsNullOrEmpty(savedPageId) && Container.DataUrl.Contains(savedPageId))
                {
                    ClientDataInstanceId = savedPageId;
                    actualInstanceData = data;
                }
                else if (Container.TemplateSettings != null && Container.TemplateSettings.InstanceCreationMode == ClientDataGridContainer.TemplateSettingsInfo.InstanceCreationEnum.ALWAYS)
                {
                    // When CreateRelationFromTemplate throws, the stored id is removed and the
                    // whole reload runs once more with the flag set. Errors that it reports by
                    // alert and a null result do not throw, so they do not trigger this retry. A
                    // failure inside the retry falls to the general catch of the nested call and
                    // is only logged.
                    try
                    {
                        actualInstanceData = await CreateRelationFromTemplate(data, savedPageId, pageIdKeyStoreAndDataUrlKey);
                    }
                    catch when (!_isRetryingTemplate)
                    {
                        //if fails one time alwys case try again from scratch, once
                        KeyValueStoreService.Remove(pageIdKeyStoreAndDataUrlKey);
                        _isRetryingTemplate = true;
                        await OnClientDataReloaded(data);
                        _isRetryingTemplate = false;
                        return;
                    }
                }

                // Empty or failed data leaves the current drop-down and grid as they were. The
                // finally block still hides the activity indicator.
                if (actualInstanceData == null || actualInstanceData.IsError() || actualInstanceData.Results == null || !actualInstanceData.Results.Any())
                {
                    return;
                }



                // Kept as the cache that SetDataIntoGridFields reads and that rename, delete and
                // SpecialFormHandling modify in place.
                _clientData = actualInstanceData;

                if (Container.IsTransposed)
                {
                    // A new collection is built on each reload and becomes the drop-down's source,
                    // the one Rename and Delete edit.
                    _comboxEntries = new ObservableCollection<ComboxDataInfoModel>();
                    for (int i = 0; i < _clientData.Results.Count; i++)
                    {
                        // Label and Value are the same FilterColumn cell of each row, so entry i
                        // always belongs to Results[i]. Selection indices are used as result
                        // indices throughout the class.
                        _comboxEntries.Add(new ComboxDataInfoModel(_clientData.Results[i][Container.SelectionBehavior.FilterColumn], _clientData.Results[i][Container.SelectionBehavior.FilterColumn]));
                    }

                    // The combo box gets the new collection on every reload, so the actions always
                    // edit the list that is shown.
                    _clientRowSelectionComboBox.DataSource = _comboxEntries;

                    // Columns are added only once. Later reloads reuse them, so changes to
                    // Container labels or fonts made after the first load do not reach the
                    // headers.
                    if (_dataGrid.Columns == null || _dataGrid.Columns.Count == 0)
                    {
                        GridTextColumn gridColumnCol1 = new GridTextColumn();
                        gridColumnCol1.MappingName = "Label";
                        gridColumnCol1.HeaderText = Container.Col1Label;
                        gridColumnCol1.AllowEditing = false;                         
                        gridColumnCol1.RecordFont = this.Container.FontFamily;                
                        gridColumnCol1.CellTextSize = this.Container.FontSize + DefaultFonts.Size;
                        gridColumnCol1.HeaderFont = this.Container.FontFamily;
                        gridColumnCol1.HeaderCellTextSize = this.Container.FontSize + DefaultFonts.Size;
                        
                        GridTemplateColumn gridColumnCol2 = new GridTemplateColumn();
                        gridColumnCol2.MappingName = "Value";
                        gridColumnCol2.HeaderText = Container.Col2Label;
                        gridColumnCol2.AllowEditing = true;
                        // The value column has no fixed editor. ValueTemplateSelector chooses an
                        // entry, check box, numeric entry or list per row from its FieldSpec.
                        gridColumnCol2.CellTemplateSelector = new ValueTemplateSelector();
                        gridColumnCol2.RecordFont = this.Container.FontFamily;                
                        gridColumnCol2.CellTextSize = this.Container.FontSize + DefaultFonts.Size;
                        gridColumnCol2.HeaderFont = this.Container.FontFamily;
                        gridColumnCol2.HeaderCellTextSize = this.Container.FontSize + DefaultFonts.Size;
                        
                        _dataGrid.Columns.Add(gridColumnCol1);
                        _dataGrid.Columns.Add(gridColumnCol2);
                        
                        // Star sizing splits the width between the label and value columns. Cell
                        // navigation without selection lets users edit cells without selecting
                        // rows.
                        _dataGrid.ColumnSizer = ColumnSizer.Star;
                        _dataGrid.NavigationMode = NavigationMode.Cell;
                        _dataGrid.SelectionMode = Syncfusion.SfDataGrid.XForms.SelectionMode.None;
                    }

                    // The selection changes run on the main thread. Setting SelectedIndex raises
                    // the selection handler, which fills the grid from the new _clientData.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _clientRowSelectionComboBox.SelectedIndex = -1;

                        if (_comboxEntries.Any())
                        {
                            // This branch runs only when requestedComboxIndex is -1.
                            // SetDataIntoGridFields then gets -1, which it ignores, so nothing
                            // is shown.
                            if (requestedComboxIndex == _clientRowSelectionComboBox.SelectedIndex)
                            {
                                _gridEntries.Clear();
                                SetDataIntoGridFields(_clientRowSelectionComboBox.SelectedIndex);
                            }
                            else if (_comboxEntries.Count() > requestedComboxIndex)
                            {
                                // After AddNewAction with three entries, requestedComboxIndex is
                                // 3. If the reload returns four entries, index 3 selects the newly
                                // added last record.
                                _clientRowSelectionComboBox.SelectedIndex = requestedComboxIndex;
                            }
                            else
                            {
                                // Falls back to the first entry when the requested index is beyond
                                // the list, for example when an add failed and the list did not
                                // grow.
                                _clientRowSelectionComboBox.SelectedIndex = 0;
                            }
                            
                        }                        
                    });
                    return;

                }

                // Non-transposed containers end here. The exception is caught below, logged, and
                // the view stays empty.
                throw new NotSupportedException("only transposed client data elements are supported as of now");

            } catch (System.Exception e) {
                // Logging is the only error handling here. The user sees no alert from this catch.
                System.Console.WriteLine (e.Message);
                System.Console.WriteLine (e.StackTrace);

            } finally {
                // Runs on every exit path, including the early returns and the retry branch, so
                // each call hides the indicator it showed.
                Device.BeginInvokeOnMainThread (() => {
                    ParentPage.ToggleActivityIndicator (false);
                });
            }
        }

        /// <summary>
        /// Fills the grid first, then stores the index so the next reload restores the same record.
        /// A programmatic reset to -1 also stores -1 here.
        /// </summary>
        private void _comboBox_SelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            if (_clientRowSelectionComboBox != null)
            {
                SetDataIntoGridFields(_clientRowSelectionComboBox.SelectedIndex);
                requestedComboxIndex = _clientRowSelectionComboBox.SelectedIndex;
            }
        }

        /// <summary>
        /// Rebuilds the label/value rows for one record. A negative index, or one at or beyond the
        /// result count, is ignored.
        /// </summary>
        protected void SetDataIntoGridFields(int selectedIndex)
        {
            // Null grid entries, no data or no results also leave the grid untouched. Only a valid
            // index clears the grid and refills it.
            if (_gridEntries != null && _clientData != null && _clientData.Results != null && _clientData.Results.Count > selectedIndex && selectedIndex >= 0)
            {
                _gridEntries.Clear();
                var rowData = _clientData.Results[selectedIndex];
                // Fields are counted without the last one. A numeric key at or beyond that count,
                // such as the final column, never becomes a grid row.
                var count = _clientData.Infos.GetFieldsWithoutLast().Length;

                foreach (KeyValuePair<string, string> boundValuePair in rowData)
                {
                    int index;
                    // Only keys that parse as integers become rows, and they are taken in the
                    // order the row dictionary enumerates them. The add, clone, rename and save
                    // methods treat a row's position in _gridEntries as its column number.
                    if (int.TryParse(boundValuePair.Key, out index) && count > index)
                    {
                        string boundHeader = _clientData.Infos.Fields[index].Label;
                        // The spec is attached only when it has a non-empty ColumnLabel. A spec
                        // without one still supplies a Default below but leaves the row as a plain
                        // editable text field.
                        ClientDataGridContainer.FieldSpec fieldSpec = null;
                        if (Container.FieldSpecs.ContainsKey(boundValuePair.Key) && !string.IsNullOrEmpty(Container.FieldSpecs[boundValuePair.Key].ColumnLabel))
                        {
                            boundHeader = Container.FieldSpecs[boundValuePair.Key].ColumnLabel;
                            fieldSpec = Container.FieldSpecs[boundValuePair.Key];
                        }

                        string boundValue = boundValuePair.Value;
                        // A default fills only empty values. Key "2" with value "" and default
                        // "abc" gives a grid value of "abc", while a non-empty value is kept.
                        if (string.IsNullOrEmpty(boundValue) && Container.FieldSpecs.ContainsKey(boundValuePair.Key) && ! string.IsNullOrEmpty(Container.FieldSpecs[boundValuePair.Key].Default))
                        {
                            String defaultStr = Container.FieldSpecs[boundValuePair.Key].Default;
                            if (defaultStr == ClientDataGridContainer.FieldSpec.DEFALT_UNIQUE)
                            {
                                // A GUID in its default 36-character form has its last group
                                // starting at position 24. Substring(25) therefore yields the
                                // final 11 hex characters, which serve as a fresh generated value.
                                boundValue = Guid.NewGuid().ToString().Substring(25);
                            } else
                            {
                                boundValue = defaultStr;
                            }
                        }

                        GridContentDataModel model = new GridContentDataModel(boundHeader, boundValue, fieldSpec);
                        _gridEntries.Add(model);
                    }
                }
            }
        }

        #region NorsaLix Client Utility

        /// <summary>
        /// Adds one named field to the relation with the given id. The URL is the template URL,
        /// with a trailing slash ensured, followed by the id and "/fields/", with the store-name
        /// token replaced. It returns false for a null response, an error, or a non-positive field
        /// id.
        /// </summary>
        private async Task<bool> AddFieldToRelation(string relationId, string label)
        {
            string url = Container.TemplateSettings.TemplateUrl;
            if (!url.EndsWith("/"))
            {
                url += "/";
            }
            url = url + relationId + "/fields/";
            string pageIdKeyStoreAndDataUrlKey = ParentPage.LandaRialication.Id + Container.Id + ClientDataGridContainer.TemplateSettingsInfo.InstanceKeyStoreName;
            // The token is replaced after the id is appended, so the token may sit anywhere in the
            // configured template URL.
            url = url.Replace(ClientDataGridContainer.TemplateSettingsInfo.InstanceKeyStoreName, pageIdKeyStoreAndDataUrlKey);


            ClientDataFieldAddRequest request = new ClientDataFieldAddRequest()
            {
                Name = label
            };

            // Only a positive Id counts as a created field. An error-free response with Id 0 is
            // still a failure.
            ClientDataField response = await NorsaLixClient.PostDataAsync<ClientDataFieldAddRequest, ClientDataField>(url, request);
            if (response == null || response.IsError() || response.Id <= 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes one row of values to the instance relation. Without a rowId it POSTs to AddRowUrl
        /// to create a row. With a rowId it PUTs to AddRowUrl plus that id to replace the row.
        /// Values are positional, so list index n is column n.
        /// </summary>
        private async Task<bool> AddDataToRelation(string relationId, List<string> values, string rowId = null)
        {
            string url = Container.TemplateSettings.AddRowUrl;
            if (!url.EndsWith("/"))
            {
                url += "/";
            }

            string pageIdKeyStoreAndDataUrlKey = ParentPage.LandaRialication.Id + Container.Id + ClientDataGridContainer.TemplateSettingsInfo.InstanceKeyStoreName;
            url = url.Replace(ClientDataGridContainer.TemplateSettingsInfo.InstanceKeyStoreName, pageIdKeyStoreAndDataUrlKey);
            // The row id is appended after PatternMatcher.ReplaceValues, so it is passed through
            // unchanged by that step.
            url = PatternMatcher.ReplaceValues(url);


            ClientDataDataAddRequest request = new ClientDataDataAddRequest()
            {
                RowData = values
            };

            ClientDataGenericResponse response = null;
            // Rename and SpecialFormHandling pass the row's last value as rowId to update it,
            // while add, clone and template copying pass none and create rows.
            if (rowId != null)
            {
                url = url + rowId;
                response = await NorsaLixClient.PutDataAsync<ClientDataDataAddRequest, ClientDataGenericResponse>(url, request);
            }
            else
            {
                response = await NorsaLixClient.PostDataAsync<ClientDataDataAddRequest, ClientDataGenericResponse>(url, request);
            }

            
            if (response == null || response.IsError())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates a relation with the given name by POSTing to the template URL after token
        /// replacement, with no trailing slash added. It returns the new positive id, or null on
        /// any failure or non-positive id.
        /// </summary>
        private async Task<int?> CreateNewRelation(string relationName)
        {
            ClientDataCreationRequest request = new ClientDataCreationRequest()
            {
                Name = relationName
            };
            string pageIdKeyStoreAndDataUrlKey = ParentPage.LandaRialication.Id + Container.Id + ClientDataGridContainer.TemplateSettingsInfo.InstanceKeyStoreName;
            // This URL is not passed through PatternMatcher.ReplaceValues, unlike the row URLs.
            var url = Container.TemplateSettings.TemplateUrl.Replace(ClientDataGridContainer.TemplateSettingsInfo.InstanceKeyStoreName, pageIdKeyStoreAndDataUrlKey);

            ClientDataRelation response = await NorsaLixClient.PostDataAsync<ClientDataCreationRequest, ClientDataRelation>(url, request);
            if (response != null && !response.IsError())
            {
                if (response.Id > 0)
                {
                    return response.Id;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds or creates the instance relation for this container and returns its data, or null
        /// after showing an alert. It lists the relations and finds the template name by
        /// TemplateId. It then builds the instance name and reuses a relation of that name, or
        /// creates one with the template's fields. When the instance is new or empty, it copies the
        /// template rows and fetches again. On success, Container.DataUrl and the stored id point
        /// at the instance.
        /// </summary>
        private async Task<ClientDataResponse> CreateRelationFromTemplate(ClientDataResponse data, string clientDataInstanceId, string keyStoreName)
        {
            if (Container.TemplateSettings.InstanceName != null && Container.TemplateSettings.TemplateUrl != null)
            {
                string url = Container.TemplateSettings.TemplateUrl;
                if (!url.EndsWith("/"))
                {
                    url += "/";
                }

                // The relation list is fetched from the raw template URL, with no token
                // replacement and no PatternMatcher pass.
                ClientDataRelationList clientDataRelationList = await NorsaLixClient.GetDataAsync<ClientDataRelationList>(url);
                string error;
                if (clientDataRelationList == null || clientDataRelationList.IsError())
                {
                    error = clientDataRelationList?.GetErrorMessage();
                    if (string.IsNullOrEmpty(error))
                    {
                        error = Language.Language.Instance.GetText("REGISTERPAGE_ERROR_UNKNOWN");
                    }
                    await BaseContentPage.Current.DisplayAlert(Language.Language.Instance.GetText("REQUEST_ERROR"), error, Language.Language.Instance.GetText("CLOSE"));
                    return null;
                }

                // An empty list is treated as an error because the template must be one of the
                // listed relations.
                if (clientDataRelationList.GetClientDataRelations() == null || !clientDataRelationList.GetClientDataRelations().Any())
                {
                    await BaseContentPage.Current.DisplayAlert(Language.Language.Instance.GetText("REQUEST_ERROR"), Language.Language.Instance.GetText("CLIENT_DATA_NO_TEMPLATE_RELATION"), Language.Language.Instance.GetText("CLOSE"));
                    return null;
                }

                var relationList = clientDataRelationList.GetClientDataRelations();

                string templateName = string.Empty;
                // Takes the name of the first relation whose id equals TemplateId. A missing
                // match, or a matching relation with an empty name, both end in the alert below.
                foreach (var relationEntry in relationList)
                {
                    if (relationEntry.Id == Container.TemplateSettings.TemplateId)
                    {
                        templateName = relationEntry.Name;
                        break;
                    }
                }

                if (string.IsNullOrEmpty(templateName))
                {
                    await BaseContentPage.Current.DisplayAlert(Language.Language.Instance.GetText("REQUEST_ERROR"), Language.Language.Instance.GetText("CLIENT_DATA_NO_RELATION_WITH_ID"), Language.Language.Instance.GetText("CLOSE"));
                    return null;
                }

                // With an instance name of "___template-name___ copy" and a template called
                // "Base", the name becomes "Base copy" before PatternMatcher.ReplaceValues runs.
                string instanceName = Container.TemplateSettings.InstanceName.Replace("___template-name___", templateName);
                instanceName = PatternMatcher.ReplaceValues(instanceName);

                ClientDataResponse actualInstanceResponse = null;
                ClientDataResponse templateData = data;

                bool isInstanceFound = false;
                bool forceInstanceReload = false;

                // The first relation with exactly this name is taken as the instance. The instance
                // id is stored before its data is fetched.
                foreach (var relationEntry in relationList)
                {
                    if (relationEntry.Name == instanceName)
                    {
                        isInstanceFound = true;
                        clientDataInstanceId = relationEntry.Id.ToString();
                        ClientDataInstanceId = clientDataInstanceId;
                        // Saving here lets the next reload take the saved-id path, provided the
                        // new DataUrl contains this id.
                        KeyValueStoreService.Save(keyStoreName, clientDataInstanceId);


                        // Container.DataUrl is changed permanently, so later reloads fetch the
                        // instance rather than the template.
                        string instanceDataUrl = Container.TemplateSettings.CallbackUrlTemplate.Replace(ClientDataGridContainer.TemplateSettingsInfo.InstanceKeyStoreName, keyStoreName);
                        Container.DataUrl = PatternMatcher.ReplaceValues(instanceDataUrl);

                        actualInstanceResponse = await NorsaLixClient.GetDataAsync<ClientDataResponse>(Container.DataUrl);
                        data = actualInstanceResponse;
                        break;
                    }
                }

                // An existing instance that cannot be read ends the process with an alert, even
                // though its id is already stored.
                if (isInstanceFound)
                {
                    if (actualInstanceResponse == null || actualInstanceResponse.IsError())
                    {
                        await BaseContentPage.Current.DisplayAlert(Language.Language.Instance.GetText("REQUEST_ERROR"), Language.Language.Instance.GetText("CLIENT_DATA_ERROR_UNKNOWN_PROFILE"), Language.Language.Instance.GetText("CLOSE"));
                        return null;
                    }
                }

                // A new instance gets one field for each template field except the last, in
                // template order. Its id is stored only after all fields exist, so a failed field
                // leaves no stored id.
                if (!isInstanceFound)
                {
                    int? instanceId = await CreateNewRelation(instanceName);
                    if (instanceId == null)
                    {
                        await BaseContentPage.Current.DisplayAlert(Language.Language.Instance.GetText("REQUEST_ERROR"), Language.Language.Instance.GetText("CLIENT_DATA_INSTANCE_CREATION_ERROR"), Language.Language.Instance.GetText("CLOSE"));
                        return null;
                    }
                    clientDataInstanceId = instanceId.Value.ToString();
                    ClientDataInstanceId = clientDataInstanceId;

                    // At this point data is still the template response, so the new relation's
                    // fields copy the template's field labels.
                    foreach (var field in data.Infos.GetFieldsWithoutLast())
                    {
                        bool fieldAdded = await AddFieldToRelation(clientDataInstanceId, field.Label);
                        if (!fieldAdded)
                        {
                            await BaseContentPage.Current.DisplayAlert(Language.Language.Instance.GetText("REQUEST_ERROR"), Language.Language.Instance.GetText("CLIENT_DATA_FIELD_CREATION_ERROR"), Language.Language.Instance.GetText("CLOSE"));
                            return null;
                        }
                    }

                    // The stored id and DataUrl are set only now, after every field was added, so
                    // the row copying below writes into a fully built relation.
                    KeyValueStoreService.Save(keyStoreName, clientDataInstanceId);
                    string instanceDataUrl = Container.TemplateSettings.CallbackUrlTemplate.Replace(ClientDataGridContainer.TemplateSettingsInfo.InstanceKeyStoreName, keyStoreName);
                    Container.DataUrl = PatternMatcher.ReplaceValues(instanceDataUrl);

                    forceInstanceReload = true;
                }

                // The && binds tighter than ||. Rows are copied when an existing instance is empty
                // or when an instance was just created. Either way the template rows are copied.
                if (isInstanceFound && !actualInstanceResponse.Results.Any() || forceInstanceReload)
                {
                    // Each template row is posted with all of its values, in the row dictionary's
                    // order, as a new instance row. The first failed row stops the copy, leaving
                    // the rows already posted in place.
                    foreach (var instanceResult in templateData.Results)
                    {
                        bool dataAdded = await AddDataToRelation(clientDataInstanceId, instanceResult.Values.ToList());
                        if (!dataAdded)
                        {
                            await BaseContentPage.Current.DisplayAlert(Language.Language.Instance.GetText("REQUEST_ERROR"), Language.Language.Instance.GetText("CLIENT_DATA_FIELD_CREATION_ERROR"), Language.Language.Instance.GetText("CLOSE"));
                            return null;
                        }
                    }

                    // Fetches again so the returned data contains the copied rows and the server's
                    // row ids.
                    data = await NorsaLixClient.GetDataAsync<ClientDataResponse>(Container.DataUrl);
                }
            }
            else
            {
                await BaseContentPage.Current.DisplayAlert(Language.Language.Instance.GetText("REQUEST_ERROR"), Language.Language.Instance.GetText("CLIENT_DATA_CONFIG_ERROR"), Language.Language.Instance.GetText("CLOSE"));
                return null;
            }
            return data;
        }

        /// <summary>
        /// Returns the FilterColumn as an integer, or -1 to block an action. It blocks when no
        /// instance id is set, when FilterColumn is not an integer, or when the current instance is
        /// the template itself. Every action except the restore path uses the returned number as
        /// the grid position of the name field.
        /// </summary>
        private int CheckActionAndReturnFilterColumn()
        {
            if (!string.IsNullOrEmpty(ClientDataInstanceId) && int.TryParse(Container.SelectionBehavior.FilterColumn, out int displayField))
            {
                    if(ClientDataInstanceId == Container.TemplateSettings.TemplateId.ToString())
                    {
                        return -1;  // default instance is never to be edited
                    }
                    return displayField;
            }

            return -1;
        }

        #endregion

        #region Popup

        /// <summary>
        /// One popup entry is created for each configured behaviour, in the order add, clone,
        /// rename, restore, delete. A behaviour set to null gets no entry. Each entry pairs an
        /// action delegate taking the text entered, the button text used twice, and an explanation
        /// or question text.
        /// </summary>
        protected void InitPopup()
        {
            List<TwoLevelPopup.PopupContext> popupContexts = new List<TwoLevelPopup.PopupContext>(3);
            // AddNew
            if (Container.InteractionBehavior.AddNew != null)
            {
                popupContexts.Add(
                    new TwoLevelPopup.PopupContext(
                        AddNewAction,
                        Container.InteractionBehavior.AddNew.AddButtonText,
                        Container.InteractionBehavior.AddNew.AddButtonText,
                        Container.InteractionBehavior.AddNew.AddExplanationText,
                        Container.InteractionBehavior.AddNew.AddPlaceholderText)
                );
            }

            //Clone
            if (Container.InteractionBehavior.Clone != null)
            {
                popupContexts.Add(
                   new TwoLevelPopup.PopupContext(
                       CloneAction,
                       Container.InteractionBehavior.Clone.CloneButtonText,
                       Container.InteractionBehavior.Clone.CloneButtonText,
                       Container.InteractionBehavior.Clone.CloneExplanationText,
                       Container.InteractionBehavior.Clone.ClonePlaceholderText)
               );
            }

            // Rename
            if (Container.InteractionBehavior.Rename != null)
            {
                popupContexts.Add(
                   new TwoLevelPopup.PopupContext(
                       RenameAction,
                        Container.InteractionBehavior.Rename.RenameButtonText,
                       Container.InteractionBehavior.Rename.RenameButtonText,
                       Container.InteractionBehavior.Rename.RenameExplanationText,
                       Container.InteractionBehavior.Rename.RenamePlaceholderText)
               );
            }

            // Restore
            if (Container.InteractionBehavior.Restore != null)
            {
                popupContexts.Add(
                    new TwoLevelPopup.PopupContext(
                        ResetAllAction,
                        Container.InteractionBehavior.Restore.RestoreButtonText,
                        Container.InteractionBehavior.Restore.RestoreButtonText,
                        Container.InteractionBehavior.Restore.RestoreQuestion,
                        false)
                );
            }

            // Delete
            if (Container.InteractionBehavior.Delete != null)
            {
                popupContexts.Add(
                   new TwoLevelPopup.PopupContext(
                       DeleteAction,
                       Container.InteractionBehavior.Delete.DeleteButtonText,
                       Container.InteractionBehavior.Delete.DeleteButtonText,
                       Container.InteractionBehavior.Delete.DeleteConfirmQuestion,
                        false)
               );
            }

            // The popup uses the container's text and background colours, matching the header
            // button.
            _popupCrudView = new TwoLevelPopup(popupContexts, Color.FromHex(Container.TextColor), Color.FromHex(Container.BackgroundColor));
        }

        /// <summary>
        /// Deletes the whole instance relation, then reloads the page. The reload is meant to find
        /// or create the instance again from the template. The argument is not used. The method
        /// blocks on the DELETE request and treats only status 204 as success.
        /// </summary>
        protected bool ResetAllAction(string whatever)
        {
            try
            {
                ParentPage.ToggleActivityIndicator(true);
                if (CheckActionAndReturnFilterColumn() < 0)
                {
                    return false;
                }

                string url = Container.TemplateSettings.TemplateUrl;
                if (!url.EndsWith("/"))
                {
                    url += "/";
                }
                // The instance URL is the template URL, with a slash ensured, then the instance id
                // and a slash. The token is replaced and PatternMatcher applied afterwards.
                url = url + ClientDataInstanceId + "/";

                string pageIdKeyStoreAndDataUrlKey = ParentPage.LandaRialication.Id + Container.Id + ClientDataGridContainer.TemplateSettingsInfo.InstanceKeyStoreName;
                url = url.Replace(ClientDataGridContainer.TemplateSettingsInfo.InstanceKeyStoreName, pageIdKeyStoreAndDataUrlKey);
                url = PatternMatcher.ReplaceValues(url);

                // Task.Run with .Result makes this synchronous, because the popup calls the action
                // as a bool-returning delegate.
                var response = Task.Run( () =>  NorsaLixClient.DeleteAsync<ClientDataGenericResponse>(url)).Result;
                if (response.Code != 204)
                {
                    BaseContentPage.Current.DisplayAlert(
                        Language.Language.Instance.GetText("REQUEST_ERROR"),
                        Language.Language.Instance.GetText("CLIENT_DATA_INSTANCE_DELETE_ERROR"),
                        Language.Language.Instance.GetText("CLOSE")
                    );
                    return false;
                }

                // Resetting the static index to 0 selects the first record after the reload.
                // Clearing the instance id blocks further actions until the reload sets it again.
                requestedComboxIndex = 0;
                ClientDataInstanceId = null;
                Device.BeginInvokeOnMainThread(async () =>
                {    
                    await ParentPage.ReloadPageContent();
                });                                 
            }
            finally
            {
                ParentPage.ToggleActivityIndicator(false);
            }
            return true;
        }
        
        /// <summary>
        /// Creates a new record that has only its name set. The values list has one entry per grid
        /// row, holding the name at the filter-column position and empty strings elsewhere. The
        /// page then reloads with the new last entry requested.
        /// </summary>
        protected bool AddNewAction(string newName)
        { 
           int displayField = CheckActionAndReturnFilterColumn();
            if (displayField < 0)
            {
                // no filter column.. do nothing.
                return false;
            }
            List<string> newValues = new List<string>();

            // With four grid rows and displayField 1, the list is ["", name, "", ""]. The grid
            // must show a record for the list to have any length.
            int counter = 0;
            foreach (var entry in _gridEntries)
            {
                if (counter == displayField)
                {
                    newValues.Add(newName);
                    
                }
                else
                {
                     newValues.Add("");
                }

                counter++;
            }

            // Blocks until the POST finishes. A failure shows an alert, and the code still goes on
            // to request the new index and reload.
            var response = Task.Run(() => AddDataToRelation(ClientDataInstanceId, newValues)).Result;
            if (!response)
            {
                BaseContentPage.Current.DisplayAlert(
                    Language.Language.Instance.GetText("REQUEST_ERROR"),
                    Language.Language.Instance.GetText("CLIENT_DATA_INSTANCE_CREATION_ERROR"),
                    Language.Language.Instance.GetText("CLOSE")
                );

            }
            // The count before the reload is the index the new record gets if it is appended, so
            // the reload selects it. When nothing was added, the reload falls back to entry 0.
            requestedComboxIndex = _comboxEntries.Count;
            Device.BeginInvokeOnMainThread(async () =>
            {
                await ParentPage.ReloadPageContent();
            });
            return true;
        }

        /// <summary>
        /// Creates a new record from the shown one. It copies the current grid values and puts the
        /// new name at the filter-column position. Any field whose spec default is DEFALT_UNIQUE
        /// gets a fresh generated value so copies don't share it.
        /// </summary>
        protected bool CloneAction(string newName)
        {
            // Stops only when entries exist but none is selected. With an empty drop-down it goes
            // on to the filter-column check.
            if (_clientRowSelectionComboBox.SelectedIndex < 0 && _clientRowSelectionComboBox.DataSource.Any())
            {
                // comboBox selection is empty/nothing selected
                return false;
            }
            int displayField = CheckActionAndReturnFilterColumn();
            if (displayField < 0)
            {
                // no possible filter column.. do nothing.
                return false;
            }
            List<string> newValues = new List<string>();

            int counter = 0;
            foreach (var entry in _gridEntries)
            {
                if (counter == displayField)
                {
                    newValues.Add(newName);

                }
                else
                {
                    // check default in fieldspec
                    string defaultValue = entry.Value;
                    // A field whose spec has a default keeps its current value unless the value is
                    // empty, in which case the default fills it. A unique default always replaces
                    // the value.
                    if (entry.FieldSpec != null && !string.IsNullOrEmpty(entry.FieldSpec.Default))
                    {
                        // The spec's Default is lowercased before this comparison, while
                        // SetDataIntoGridFields compares it without lowercasing.
                        if (entry.FieldSpec.Default.ToLower() == ClientDataGridContainer.FieldSpec.DEFALT_UNIQUE)
                        {
                            defaultValue = Guid.NewGuid().ToString().Substring(25);
                        }
                        else if (string.IsNullOrEmpty(defaultValue))
                        {
                            defaultValue = entry.FieldSpec.Default;
                        }
                    }

                    newValues.Add(defaultValue);
                }

                counter++;
            }

            var response = Task.Run(() => AddDataToRelation(ClientDataInstanceId, newValues)).Result;
            if (!response)
            {
                BaseContentPage.Current.DisplayAlert(
                    Language.Language.Instance.GetText("REQUEST_ERROR"),
                    Language.Language.Instance.GetText("CLIENT_DATA_INSTANCE_CLONE_ERROR"),
                    Language.Language.Instance.GetText("CLOSE")
                );
                return false;
            }

            // As in AddNewAction, the current count becomes the requested index so the reload
            // selects the appended clone.
            requestedComboxIndex = _comboxEntries.Count;
            Device.BeginInvokeOnMainThread(async () =>
            {
                await ParentPage.ReloadPageContent();
            });

            return true;
        }

        /// <summary>
        /// Renames the selected record in place, without a reload. It changes the drop-down entry,
        /// the grid row and the cached result, then PUTs the whole row with the new name. Finally
        /// it re-selects the row so the grid rebuilds from the cache.
        /// </summary>
        protected bool RenameAction(string newName)
        {
            if (_clientRowSelectionComboBox.SelectedIndex < 0 || !_clientRowSelectionComboBox.DataSource.Any())
            {
                // comboBox selection is empty/nothing selected
                return false;
            }
            int displayField = CheckActionAndReturnFilterColumn();
            if (displayField < 0)
            {
                // no filter column.. do nothing
                return false;
            }
            int currentRow = _clientRowSelectionComboBox.SelectedIndex;
            var currentRowResult = _clientData.Results[currentRow];

            // The last value of a result row is used as its server row id. This matches
            // SetDataIntoGridFields leaving the last field out of the grid.
            string currentRowId = currentRowResult.Last().Value;

            // The local drop-down, grid and cache all change before the request. On a failed PUT
            // they keep the new name while the method returns false.
            _comboxEntries[currentRow] = new ComboxDataInfoModel(newName, newName);

            var fieldSpec = _gridEntries[displayField].FieldSpec;
            _gridEntries[displayField] = new GridContentDataModel(_gridEntries[displayField].Label, newName, fieldSpec);

            // hack to correctly update combo box entry
            _clientData.Results[currentRow][displayField.ToString()] = newName;
            

            List<string> newValues = new List<string>();
            int counter = 0;
            foreach (var entry in _gridEntries)
            {
                if (counter == displayField)
                {
                    newValues.Add(newName);

                }
                else
                {
                    newValues.Add(entry.Value);
                }

                counter++;
            }

            // The PUT replaces the row identified by currentRowId with the grid values in grid
            // order, including the new name.
            var response = Task.Run(() => AddDataToRelation(ClientDataInstanceId, newValues, currentRowId)).Result;
            if (!response)
            {
                BaseContentPage.Current.DisplayAlert(
                    Language.Language.Instance.GetText("REQUEST_ERROR"),
                    Language.Language.Instance.GetText("CLIENT_DATA_INSTANCE_UPDATE_ERROR"),
                    Language.Language.Instance.GetText("CLOSE")
                );
                return false;
            }

            // Going through -1 makes setting currentRow raise the selection handler again. The
            // handler then rebuilds the grid from the updated cache.
            _clientRowSelectionComboBox.SelectedIndex = -1;
            Task.Delay(10);
            _clientRowSelectionComboBox.SelectedIndex = currentRow;
            return true;
        }

        /// <summary>
        /// Deletes the selected record on the server and removes it from the local cache and
        /// drop-down without a reload. It then selects the first remaining entry. The argument is
        /// not used, and only status 204 counts as success.
        /// </summary>
        protected bool DeleteAction(string whatever) 
        {
            if(_clientRowSelectionComboBox == null || _clientRowSelectionComboBox.DataSource == null || !_clientRowSelectionComboBox.DataSource.Any() || _clientRowSelectionComboBox.SelectedIndex < 0)
            {
                // comboBox selection is empty/nothing selected
                return false;
            }

            int displayField = CheckActionAndReturnFilterColumn();
            if (displayField < 0)
            {
                // no filter column.. do nothing.
                return false;
            }

            int currentRow = _clientRowSelectionComboBox.SelectedIndex;
            var currentRowResult = _clientData.Results[currentRow];
            string currentRowId = currentRowResult.Last().Value;

            // The row URL is AddRowUrl with the token replaced, a slash ensured, and the row id
            // appended. PatternMatcher then runs over the whole URL.
            string url = Container.TemplateSettings.AddRowUrl;

            string pageIdKeyStoreAndDataUrlKey = ParentPage.LandaRialication.Id + Container.Id + ClientDataGridContainer.TemplateSettingsInfo.InstanceKeyStoreName;
            url = url.Replace(ClientDataGridContainer.TemplateSettingsInfo.InstanceKeyStoreName, pageIdKeyStoreAndDataUrlKey);

            if (!url.EndsWith("/"))
            {
                url += "/";
            }

            url += currentRowId;
            url = PatternMatcher.ReplaceValues(url);

            var response = Task.Run(() => NorsaLixClient.DeleteAsync<ClientDataGenericResponse>(url)).Result;
            if (response.Code != 204)
            {
                BaseContentPage.Current.DisplayAlert(
                    Language.Language.Instance.GetText("REQUEST_ERROR"),
                    Language.Language.Instance.GetText("CLIENT_DATA_INSTANCE_DELETE_ERROR"),
                    Language.Language.Instance.GetText("CLOSE")
                );
                return false;
            }

            // Both lists are removed at the same index so drop-down entry i stays tied to
            // Results[i].
            if (currentRow < _clientData.Results.Count && currentRow < _comboxEntries.Count)
            {
                _clientData.Results.RemoveAt(currentRow);
                _comboxEntries.RemoveAt(currentRow);
            }


            // Passing the deleted index means only deleting entry 0 fills the grid through the
            // explicit path. Other deletions select entry 0 and rely on the selection handler.
            RefreshGridAndCombobox(currentRow);
            
            return true;
        }

        /// <summary>
        /// Resets the drop-down and grid after a local list change. When entries remain, entry 0 is
        /// selected. Only when force is set, or selectedIndex is 0, the given index is selected and
        /// the grid refilled directly. For example, after deleting entry 2 of four, entry 0 is
        /// shown. With no entries left, the grid is emptied.
        /// </summary>
        private void RefreshGridAndCombobox(int selectedIndex, bool force = false)
        {
            _clientRowSelectionComboBox.SelectedIndex = -1;
            if (_clientRowSelectionComboBox.DataSource.Any())
            {
                _clientRowSelectionComboBox.SelectedIndex = 0;
                if (force || selectedIndex == _clientRowSelectionComboBox.SelectedIndex)
                {
                    _clientRowSelectionComboBox.SelectedIndex = selectedIndex;
                    SetDataIntoGridFields(selectedIndex);
                }
            }
            else
            {
                _gridEntries.Clear();
            }
            // Stores the final selection so a later reload restores the same record, or -1 when
            // the list is empty.
            requestedComboxIndex = _clientRowSelectionComboBox.SelectedIndex;
        }
        #endregion
        #region imcomplete

        protected override Task OnDataReloaded(GridResponse data)
        {
            return null;
        }


        #endregion

        #region IFormElement
        public string GetFormKey()
        {
            return Container.FormKey;
        }

        /// <summary>
        /// Returns the Value of the selected drop-down entry, which is its FilterColumn cell, or an
        /// empty string when nothing is selected.
        /// </summary>
        public string GetFormValue()
        {
            if (_clientRowSelectionComboBox != null && _clientRowSelectionComboBox.SelectedItem != null)
            {
                var entry = (ComboxDataInfoModel) _clientRowSelectionComboBox.SelectedItem;
                return entry.Value;
            }
            return "";
        }

        public void ResetFormValue()
        {

        }

        /// <summary>
        /// Checks the shown grid values against the container's field specs on a background task
        /// and stops at the first failure. Each spec key is read as a grid position, and keys that
        /// are not integers or lie beyond the grid are skipped. A failure sets ErrorMessage and
        /// returns false.
        /// </summary>
        public async Task<bool> IsInputValid()
        {
            return await Task.Run(() =>
           {
               bool returnValue = true;
               foreach (KeyValuePair<string, ClientDataGridContainer.FieldSpec> boundValuePair in Container.FieldSpecs)
               {
                   int index;

                   // The spec key is used as a position in _gridEntries, so this check relies on
                   // grid rows being in column order.
                   if (int.TryParse(boundValuePair.Key, out index) && index < _gridEntries.Count)
                   {
                       string boundValue = _gridEntries[index].Value;
                       ClientDataGridContainer.FieldSpec fieldSpec = boundValuePair.Value;

                       if (fieldSpec.FieldType == ClientDataGridContainer.FieldSpec.FieldTypeEnum.NUMBER)
                       {
                           double value;
                           if (double.TryParse(boundValue, out value))
                           {
                               // Min and Max are read with .Value, so a NUMBER spec needs both
                               // set. The strings are kept for the error message.
                               double minValue = fieldSpec.Min.Value;
                               double maxValue = fieldSpec.Max.Value;
                               string minValueStr = minValue.ToString();
                               string maxValueStr = maxValue.ToString();
                               int secondIndex;
                               // A referenced row narrows the lower bound only when its value is
                               // numeric and above Min. With Min 0, Max 100 and a referenced "20",
                               // the range becomes 20 to 100, reported as "20 (label)".
                               if (!string.IsNullOrEmpty(fieldSpec.RefMin) && int.TryParse(fieldSpec.RefMin, out secondIndex) && secondIndex < _gridEntries.Count)
                               {
                                   var refMinStr = _gridEntries[secondIndex].Value;
                                   double refMin;
                                   if (double.TryParse(refMinStr, out refMin) && refMin > minValue)
                                   {
                                       minValue = refMin;
                                       minValueStr = refMinStr + " (" + _gridEntries[secondIndex].Label + ")";
                                   }
                               }
                               int thirdIndex;
                               if (!string.IsNullOrEmpty(fieldSpec.RefMax) && int.TryParse(fieldSpec.RefMax, out thirdIndex) && thirdIndex < _gridEntries.Count)
                               {
                                   var refMaxStr = _gridEntries[thirdIndex].Value;
                                   double refMax;
                                   if (double.TryParse(refMaxStr, out refMax) && refMax < maxValue)
                                   {
                                       maxValue = refMax;
                                       maxValueStr = refMaxStr + " (" + _gridEntries[thirdIndex].Label + ")";
                                   }
                               }

                               if (value >= minValue && value <= maxValue)
                               {
                                    // everything good user is within bounds
                                    returnValue = returnValue;
                               }
                               else
                               {
                                   // The message type depends on the effective bounds. A minimum
                                   // equal to int.MinValue reports too large, a maximum equal to
                                   // int.MaxValue reports too small, and anything else reports out
                                   // of bounds.
                                   if (minValue == int.MinValue)
                                   {
                                       ErrorMessage = string.Format(Language.Language.Instance.GetText("GRID_ERROR_TOO_LARGE"), fieldSpec.ColumnLabel, maxValueStr);
                                   }
                                   else if (maxValue == int.MaxValue)
                                   {
                                       ErrorMessage = string.Format(Language.Language.Instance.GetText("GRID_ERROR_TOO_SMALL"), fieldSpec.ColumnLabel, minValueStr);
                                   }
                                   else
                                   {
                                       ErrorMessage = string.Format(Language.Language.Instance.GetText("GRID_ERROR_OUTSIDE_BOUNDS"), fieldSpec.ColumnLabel, minValueStr, maxValueStr);
                                   }
                                   returnValue = false;
                                   break;
                               }

                           } else
                           {
                               ErrorMessage = string.Format(Language.Language.Instance.GetText("GRID_ERROR_NOT_NUMBER"), fieldSpec.ColumnLabel);
                               returnValue = false;
                               break;
                           }
                       }
                       else if (fieldSpec.FieldType == ClientDataGridContainer.FieldSpec.FieldTypeEnum.LIST) // dropdown
                       {
                           // The value must be one of the spec's choices exactly. A missing or
                           // empty choice list fails every value.
                           if (fieldSpec.SelectionList != null && fieldSpec.SelectionList.Any() && fieldSpec.SelectionList.Contains(boundValue))
                           {
                               // user selected value exists in the choices .. user selected exactly the option.. everything good
                               returnValue = returnValue;
                           }
                           else
                           {
                               ErrorMessage = string.Format(Language.Language.Instance.GetText("GRID_ERROR_INVALID_INPUT"), fieldSpec.ColumnLabel);
                               returnValue = false;
                               break;
                           }
                       }
                       else if (fieldSpec.FieldType == ClientDataGridContainer.FieldSpec.FieldTypeEnum.TEXT) // textual
                       {
                           // The text limit starts at MaxChar and drops to a referenced row's
                           // integer value when that is smaller. With MaxChar 50 and a referenced
                           // "20", at most 20 characters pass.
                           var charCount = fieldSpec.MaxChar;
                           int charCountSecondIndex;
                           int secondCharCounter;
                           if (! string.IsNullOrEmpty(fieldSpec.RefMaxChar) && int.TryParse(fieldSpec.RefMaxChar, out charCountSecondIndex) && charCountSecondIndex < _gridEntries.Count &&
                                int.TryParse(_gridEntries[charCountSecondIndex].Value, out secondCharCounter) && secondCharCounter < charCount)
                           {
                               charCount = secondCharCounter;
                           }

                           // A limit of zero or less fails every value, including an empty one.
                           if (charCount > 0 && boundValue.Count() <= charCount)
                           {
                                 returnValue = returnValue;
                           }
                           else
                           {
                               // The message shows MaxChar even when a referenced row lowered the
                               // limit.
                               ErrorMessage = string.Format(Language.Language.Instance.GetText("GRID_ERROR_TEXT_TOO_LONG"), fieldSpec.ColumnLabel, fieldSpec.MaxChar);
                               returnValue = false;
                               break;
                           }
                       }
                       else if (fieldSpec.FieldType == ClientDataGridContainer.FieldSpec.FieldTypeEnum.BOOL)
                       {
                           // The empty-to-"0" change applies only to validation here, not to the
                           // stored grid value.
                           if (string.IsNullOrEmpty(boundValue)) // empty values count as unchecked
                           {
                               boundValue = "0";
                           }
                           if (boundValue.Trim() == "0" || boundValue.Trim() == "1")
                           {
                               returnValue = returnValue;
                           }
                           else
                           {
                               ErrorMessage = string.Format(Language.Language.Instance.GetText("GRID_ERROR_NOT_BOOL"), fieldSpec.ColumnLabel);
                               returnValue = false;
                               break;
                           }

                           string modelValue = boundValue;

                           // The expected state comes from ValidBool when it is set, and a
                           // referenced row holding "0" or "1" overrides it. With neither, the
                           // expected value equals the entered one and the check passes.
                           if (fieldSpec.ValidBool.HasValue)
                           {
                               modelValue = fieldSpec.ValidBool.Value ? "1" : "0";
                           }

                           string boolSource = "";

                           int thirdIndex;                 
                           // A referenced row must hold exactly "0" or "1" after trimming to
                           // override the expected state. Other values are ignored.
                           if (! string.IsNullOrEmpty(fieldSpec.RefValidBool) && int.TryParse(fieldSpec.RefValidBool, out thirdIndex) && thirdIndex < _gridEntries.Count)
                           {
                               var refValue = _gridEntries[thirdIndex].Value;
                               if (! string.IsNullOrEmpty(refValue))
                               {
                                   if (refValue.Trim() == "1" || refValue.Trim() == "0")
                                   {
                                       modelValue = refValue;
                                       boolSource = " (" + _gridEntries[thirdIndex].Label + ")";
                                   }
                               }
                           }

                           // With ValidBool true and an entered "0", the expected "1" differs, so
                           // the message names the field and asks for CHECKED, followed by the
                           // referenced row's label when that row set it.
                           if(modelValue != boundValue)
                           {
                               var expectedString = modelValue == "1" ? Language.Language.Instance.GetText("CHECKED") : Language.Language.Instance.GetText("UNCHECKED");
                               ErrorMessage = string.Format(Language.Language.Instance.GetText("GRID_ERROR_WRONG_BOOL"), fieldSpec.ColumnLabel, expectedString + boolSource);
                               returnValue = false;
                               break;
                           }
                           returnValue = returnValue;
                       }
                       else
                       {
                           // A spec with any other field type fails validation for its row.
                           ErrorMessage = string.Format(Language.Language.Instance.GetText("GRID_ERROR_INVALID_INPUT"), fieldSpec.ColumnLabel);
                           returnValue = false;
                           break;
                       }
                   }
               }
               return returnValue;
           });
        }

        /// <summary>
        /// Returns the message from the latest failing IsInputValid run. The message stays after a
        /// later run passes.
        /// </summary>
        public string GetValidationErrorMessage()
        {
                return ErrorMessage;
        }

        /// <summary>
        /// Saves the shown grid values as the selected record. Each value is written into the
        /// cached row at key "0", "1" and so on, by grid position, and then sent with a PUT to the
        /// row's id. Nothing happens when no entry is selected.
        /// </summary>
        public async Task SpecialFormHandling()
        {
            if (_clientRowSelectionComboBox.SelectedIndex < 0 || !_clientRowSelectionComboBox.DataSource.Any())
            {
                // comboBox selection is empty/nothing selected
                return;
            }

            var currentRowResult = _clientData.Results[_clientRowSelectionComboBox.SelectedIndex];
            string currentRowId = currentRowResult.Last().Value;

            List<string> newValues = new List<string>();
            int counter = 0;
            foreach (var entry in _gridEntries)
            {
                string formValue = entry.Value;

                // Boolean fields are sent as "1" only when their value is exactly "1". Any other
                // text, such as "true", is sent as "0".
                if (entry.FieldSpec != null && entry.FieldSpec.FieldType == ClientDataGridContainer.FieldSpec.FieldTypeEnum.BOOL)
                {
                    if (entry.BoolHandler)
                    {
                        formValue = "1";                        
                    } else
                    {
                        formValue = "0";
                    }  
                }

                newValues.Add(formValue);
                // The cache keys are grid positions turned into strings, so the cache matches the
                // server only while grid rows are in column order.
                _clientData.Results[_clientRowSelectionComboBox.SelectedIndex][counter.ToString()] = formValue;
                counter ++;
            }

            // A failed save shows an alert. The cached row keeps the new values.
            bool dataAdded = await AddDataToRelation(ClientDataInstanceId, newValues, currentRowId);
            if (!dataAdded)
            {
                await BaseContentPage.Current.DisplayAlert(Language.Language.Instance.GetText("REQUEST_ERROR"), Language.Language.Instance.GetText("CLIENT_DATA_FIELD_CREATION_ERROR"), Language.Language.Instance.GetText("CLOSE"));
            }
        }
        #endregion



        #region DataTemplateSelector

        /// <summary>
        /// Picks the value-cell editor for a GridContentDataModel from its FieldSpec's type. The
        /// four templates are built once per selector. Each reads the static font and colour values
        /// when it creates a cell, and binds to the row's Value and editability.
        /// </summary>
        public class ValueTemplateSelector : DataTemplateSelector
        {
            private DataTemplate EntryTemplate { get; set; }
            private DataTemplate NumberTemplate { get; set; }
            private DataTemplate BoolTemplate { get; set; }
            private DataTemplate ListTemplate { get; set; }                      

            public ValueTemplateSelector()
            {
                // Text cells bind IsReadOnly, while the check box and list bind IsEnabled to
                // IsEditable. A non-editable spec therefore locks these three editors.
                EntryTemplate = new DataTemplate(() =>
                {
                    Entry entry = new Entry()
                    {
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        Keyboard = Keyboard.Text,
                        TextColor = FontColor,
                        FontSize = FontSize,
                        BackgroundColor = ElementBackgroundColor,
                        Margin = new Thickness(1, 1, 1, 1)
                    };
                    entry.SetBinding(Entry.TextProperty, "Value");
                    entry.SetBinding(Entry.IsReadOnlyProperty, "IsReadOnly");                    
                    return entry;
                });

                BoolTemplate = new DataTemplate(() =>
                {
                    SfCheckBox checkBox = new SfCheckBox() { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, Margin= new Thickness(5,0,0,0) };
                    checkBox.TextColor = FontColor;
                    checkBox.FontSize = FontSize;
                    checkBox.SetBinding(SfCheckBox.IsCheckedProperty, "BoolHandler");
                    checkBox.SetBinding(SfCheckBox.IsEnabledProperty, "IsEditable");
                    return checkBox;
                });

                NumberTemplate = new DataTemplate(() =>
                {
                    Entry entry = new Entry()
                    {
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        Keyboard = Keyboard.Numeric,
                        TextColor = FontColor,
                        FontSize = FontSize,
                        BackgroundColor = ElementBackgroundColor,
                        Margin = new Thickness(1, 1, 1, 1)
                    };
                    entry.SetBinding(Entry.TextProperty, "Value");
                    return entry;
                });

                ListTemplate = new DataTemplate(() =>
                {
                    SfComboBox comboBoxView = new SfComboBox()
                    {                        
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        TextColor = FontColor,
                        TextSize = FontSize,
                        BackgroundColor = ElementBackgroundColor,
                        Margin = new Thickness(1, 1, 1, 1)
                    };
                    comboBoxView.SetBinding(SfComboBox.ComboBoxSourceProperty, "SelectList");
                    comboBoxView.SetBinding(SfComboBox.SelectedItemProperty, "Value");
                    comboBoxView.SetBinding(SfComboBox.IsEnabledProperty, "IsEditable");
                    return comboBoxView;
                });

            }
            /// <summary>
            /// A null FieldSpec or TEXT type gives a text entry, and any unknown type falls back to
            /// it as well. The LIST template is returned only for a non-null spec, which keeps the
            /// unchecked SelectList getter safe to bind.
            /// </summary>
            protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
            {
                var itemModel = item as GridContentDataModel;
                if (itemModel.FieldSpec == null || itemModel.FieldSpec.FieldType == ClientDataGridContainer.FieldSpec.FieldTypeEnum.TEXT)
                {
                    return EntryTemplate;
                }
                else if (itemModel.FieldSpec.FieldType == ClientDataGridContainer.FieldSpec.FieldTypeEnum.BOOL)
                {
                    return BoolTemplate;
                }
                else if (itemModel.FieldSpec.FieldType == ClientDataGridContainer.FieldSpec.FieldTypeEnum.NUMBER)
                {
                    return NumberTemplate;
                }
                else if (itemModel.FieldSpec.FieldType == ClientDataGridContainer.FieldSpec.FieldTypeEnum.LIST)
                {
                    return ListTemplate;
                }
                return EntryTemplate;
            }
        }
        #endregion
    }
}
