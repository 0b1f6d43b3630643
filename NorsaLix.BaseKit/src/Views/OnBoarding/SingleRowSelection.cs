/*
 * Shows a single client-data row as a list of key/value entries and lets the user save it back.
 * OnCreateUIStructure resolves the filter value from the container's ColumnValue, builds the list
 * view once, and starts PrepareClientData. PrepareClientData fetches the container's data URL and
 * finds the first row whose column labelled ColumnName equals that filter value. It fills the
 * shared entries collection with that row minus its id. The chosen row is kept in _row, which the
 * save button needs for the row id in its PUT request.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Syncfusion.ListView.XForms;
using Newtonsoft.Json;

using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Language;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Services.Impl;
using NorsaLix.BaseKit.Services.Impl.Requests;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.Pages;
using NorsaLix.BaseKit.Utils.Miscellaneous;

namespace NorsaLix.BaseKit.Views.OnBoarding
{
    /// <summary>
    /// Single Row Selection View
    /// </summary>
    public class SingleRowSelection : AbstractDataView<SingleRowSelectionContainer, SingleRowSelectionResponse, ClientDataGenericResponse>
    {
        private SfListView _clientDataListView;
        private ObservableCollection<ClientDataEntry> _entries;
        private Field[] _fieldMapping;
        private Dictionary<string, string> _row;

        private OnBoardingButton _btnSave;

        /// <summary>
        /// Stays empty when the container has no ColumnValue, so only rows whose column value
        /// compares equal to an empty string can match.
        /// </summary>
        private string _filterValue = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="NorsaLix.BaseKit.Views.OnBoarding.SingleRowSelection"/> class.
        /// </summary>
        /// <param name="container">Container.</param>
        public SingleRowSelection(SingleRowSelectionContainer container) : base(container)
        {
        }

        protected override View OnCreateUIStructure(SingleRowSelectionContainer container)
        {
            ViewService.Instance.LoadProperties(container.Fields);

            if (!String.IsNullOrEmpty(container.ColumnValue))
            {
                _filterValue = PatternMatcher.ReplaceValues(container.ColumnValue);
            }
            // The list view, its entries and the data load are set up only on the first call.
            // Later calls reuse them but create a fresh save button.
            if (_clientDataListView == null)
            {
                _clientDataListView = new SfListView();
                _entries = new ObservableCollection<ClientDataEntry>();

                _clientDataListView = new SfListView
                {
                    ItemTemplate = new DataTemplate(() =>
                    {
                        // The template reads _fieldMapping when each cell is made, so cells
                        // created after PrepareClientData has run get the fetched field
                        // definitions.
                        return new ClientDataEntryCell(this.Container, _fieldMapping);
                    }),
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                _clientDataListView.AutoFitMode = AutoFitMode.Height;
                _clientDataListView.ItemsSource = _entries;

                // Not awaited, so the layout is returned before the data arrives and the list
                // fills in later.
                this.PrepareClientData();
            }

            _btnSave = new OnBoardingButton(this.Container);
            _btnSave.Text = Language.Language.Instance.GetText("SingleSelctionViewSave");
            _btnSave.Clicked += _btnSave_Clicked;

            // A read-only text box setting hides the save button, though the list is still shown.
            _btnSave.IsVisible = !container.TextBoxReadOnly;

            StackLayout layout = new StackLayout();
            layout.Children.Add(_clientDataListView);
            layout.Children.Add(_btnSave);

            return layout;
        }

        /// <summary>
        /// Writes the shown row back as the client-data grid updates a row: its values in field
        /// order, without the id (the row's last entry), with PUT to the relation's row.
        /// </summary>
        async void _btnSave_Clicked(object sender, EventArgs e)
        {
            // Until PrepareClientData finds a matching row, _row is null and the click does
            // nothing.
            if (_row == null) return;

            ClientDataDataAddRequest request = new ClientDataDataAddRequest()
            {
                RowData = _entries.Where(x => x.Key != _row.Last().Key).Select(x => x.Value).ToList()
            };
            string url = string.Format("m_clientdata/api/v2/relations/{0}/rows/{1}", this.Container.TableId, _row.Last().Value);
            ClientDataGenericResponse response = await NorsaLixClient.PutDataAsync<ClientDataDataAddRequest, ClientDataGenericResponse>(url, request);
            // A null response or one reporting an error shows the update-error alert; success
            // shows nothing.
            if (response == null || response.IsError())
            {
                await BaseContentPage.Current.DisplayAlert(Language.Language.Instance.GetText("REQUEST_ERROR"), Language.Language.Instance.GetText("CLIENT_DATA_INSTANCE_UPDATE_ERROR"), Language.Language.Instance.GetText("CLOSE"));
            }
        }

        /// <summary>
        /// Reloaded data is not used; the shown row comes only from PrepareClientData.
        /// </summary>
        protected override async Task OnDataReloaded(SingleRowSelectionResponse data)
        {
            await Task.Factory.StartNew(() => {});
        }

        protected override async Task OnClientDataReloaded(ClientDataGenericResponse data)
        {
        }

        /// <summary>
        /// Async void: load failures are not seen by the caller, and if the response carries an
        /// Error the list is left empty.
        /// </summary>
        private async void PrepareClientData()
        {
            _entries.Clear();

            ClientDataResponse result = await NorsaLixClient.GetDataAsync<ClientDataResponse>(this.Container.DataContext.Url);
            if (result.Error != null) return;

            _fieldMapping = result.Infos.Fields;

            // Get the key of the field
            var mapping = result.Results.Where(x => 
            {
                var f = result.Infos.Fields.Where(y => string.Equals(y.Label, this.Container.ColumnName));
                if (f.Count() > 0)
                {
                    if (x.ContainsKey(f.ToArray()[0].Key.ToString()))
                    {
                        return string.Compare(x[f.ToArray()[0].Key.ToString()], this._filterValue) == 0;
                    }
                }

                return false;
            });

            // Only the first matching row is shown. Its "id" pair is left out of the entries but
            // stays in _row.
            if (mapping.Count() > 0)
            {
                _entries.Clear();
                _row = mapping.ToArray()[0];
                foreach (KeyValuePair<string, string> e in _row)
                {
                    if (!string.Equals(e.Key, "id"))
                    {
                        _entries.Add(new ClientDataEntry()
                        {
                            Key = e.Key,
                            Value = e.Value
                        });
                    }
                }
                _clientDataListView.ItemsSource = _entries;
                _clientDataListView.ForceLayout();
            }
            else
            {
                _clientDataListView.ItemsSource = _entries;
            }
            // Item sizes are recomputed whether or not a row was found.
            _clientDataListView.ForceUpdateItemSize(-1);
        }
    }
}
