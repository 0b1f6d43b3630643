/*
 * A Xamarin.Forms form element that shows a container's SelectOption list either as a
 * single-choice Picker or, when the container asks for multi-selection, as a ListView of check-box
 * cells. OnCreateUIStructure builds one of the two controls, and LoadData then fills whichever one
 * exists, so the control has to be created before options are loaded. Static containers load their
 * own options from the constructor. A server data reload only sets the single selection and may
 * then query an enabled-state callback. The IFormElement methods read the choice back out of the
 * same Data list the controls show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Services.Impl.Requests;
using NorsaLix.BaseKit.Services.Impl.Responses;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views
{

    public class SelectView : AbstractDataView<SelectContainer, SelectResponse, ClientDataGenericResponse>, IFormElement
    {
        private int SingleSelectionIndex { get; set; }

        private string SingleSelectionValue { get; set; }

        private Picker SingleSelectionPicker { get; set; }

        private ListView MultiSelectionListView { get; set; }

        private List<SelectOption> Data { get; set; }

        public SelectView(SelectContainer container) : base(container)
        {
            // Static containers carry their options with them, so they are loaded at once; the
            // work is posted to the main thread because a constructor can't await and the controls
            // must be updated on the UI thread.
            if (Container.Static)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await LoadData(Container.Options);
                });
            }
        }

        protected override View OnCreateUIStructure(SelectContainer container)
        {

            // The choice of control is made here from the container, and later methods test
            // Container.IsMultiSelection again, so the two always refer to the same control.
            if (container.IsMultiSelection)
            {
                return CreateMultiSelectionView(container);
            }

            return CreateSingleSelectionView(container);
        }

        protected override async Task OnDataReloaded(SelectResponse response)
        {
            // In multi-selection mode the server's value is ignored; ticks come only from the
            // options and from taps.
            if (Container.IsMultiSelection)
            {
                return;
            }
            SingleSelectionValue = response.Value;
            // The selection is applied before the enabled check, so it still shows even when the
            // callback then disables the picker.
            SetSelecteditem();
            if (!string.IsNullOrEmpty(Container.EnabledCallback))
            {
                await CheckEnabledInputState();
            }
        }

        protected override async Task OnClientDataReloaded(ClientDataGenericResponse data)
        {

        }

        private async Task CheckEnabledInputState()
        {
            InputResponse<bool> inputResult = await NorsaLixClient.GetDataAsync<InputResponse<bool>>(Container.EnabledCallback);
            if (!inputResult.IsError())
            {
                SingleSelectionPicker.IsEnabled = inputResult.Value;
            }
            else
            {
                // An error from the callback leaves the picker disabled rather than editable.
                SingleSelectionPicker.IsEnabled = false;
            }
        }

        protected async Task LoadData(List<SelectOption> options)
        {
            // Data is shared state: the picker shows each option's Text in list order, the list
            // view binds the option objects themselves, and GetFormValue reads Value back by index
            // or by IsSelected.
            Data = options;
            if (Container.IsMultiSelection)
            {
                await ReloadDataMultiSelection();
            }
            else
            {
                await ReloadDataSingleSelection();
            }
        }

        private void SetSelecteditem()
        {
            // Matches by Value and selects the option's Text (what the picker items hold); with no
            // match, or with no options loaded, it falls back to the first item.
            if (Data != null && Data.Exists((SelectOption s) => s.Value.Equals(SingleSelectionValue)))
            {
                SingleSelectionPicker.SelectedItem = Data.Find((SelectOption s) => s.Value.Equals(SingleSelectionValue)).Text;
            }
            else
            {
                SingleSelectionPicker.SelectedIndex = 0;
            }
        }

        private async Task ReloadDataSingleSelection()
        {
            // Clearing first stops a reload from appending duplicates, and it keeps picker
            // positions aligned one-to-one with Data positions.
            SingleSelectionPicker.Items.Clear();
            if (Data != null)
            {
                foreach (SelectOption item in Data)
                {
                    SingleSelectionPicker.Items.Add(item.Text);
                    if (item.IsSelected)
                    {
                        // If several options are flagged, the last one wins; with A and B both
                        // selected, B ends up shown.
                        SingleSelectionPicker.SelectedItem = item.Text;
                    }
                }
            }
            await Task.Yield();
        }

        private View CreateSingleSelectionView(SelectContainer container)
        {
            Picker picker = SingleSelectionPicker = new Picker
            {
                TextColor = Color.FromHex(container.TextColor)
            };
            picker.BackgroundColor = Color.FromHex(container.BackgroundColor);
            picker.HorizontalOptions = LayoutOptions.CenterAndExpand;
            picker.VerticalOptions = LayoutOptions.CenterAndExpand;
            SingleSelectionPicker.SelectedIndexChanged += async delegate (object sender, EventArgs args)
            {
                // An index of -1, as after the items are cleared, is skipped, so the remembered
                // index keeps the last real choice for GetFormValue.
                if (SingleSelectionIndex != SingleSelectionPicker.SelectedIndex && SingleSelectionPicker.SelectedIndex != -1)
                {
                    SingleSelectionIndex = SingleSelectionPicker.SelectedIndex;
                }
            };

            return SingleSelectionPicker;
        }

        private SelectRequest CreateSelectRequestFromPicker()
        {
            // Every flag is cleared before one is set, so the request carries exactly one selected
            // option; with three options and picker index 1, only the second is flagged.
            foreach (SelectOption datum in Data)
            {
                datum.IsSelected = false;
            }
            if (Data.Count > SingleSelectionPicker.SelectedIndex)
            {
                Data[SingleSelectionPicker.SelectedIndex].IsSelected = true;
            }
            return new SelectRequest
            {
                Options = Data
            };
        }

        private View CreateMultiSelectionView(SelectContainer container)
        {
            ListView listView = MultiSelectionListView = new ListView
            {
                SeparatorVisibility = SeparatorVisibility.None,
                HasUnevenRows = false,
                Header = container.Name,
                IsPullToRefreshEnabled = false,
                ItemTemplate = new DataTemplate(typeof(CheckBoxViewCell))
            };
            MultiSelectionListView.ItemTapped += async delegate (object sender, ItemTappedEventArgs args)
            {
                SelectOption selectOption = args.Item as SelectOption;
                if (selectOption != null)
                {
                    // The tap toggles IsSelected on the bound option object itself, which is the
                    // same object GetFormValue later checks.
                    selectOption.IsSelected = !selectOption.IsSelected;
                }
            };

            return MultiSelectionListView;
        }

        private async Task ReloadDataMultiSelection()
        {
            // Setting null first makes the list rebind even when the same list instance is
            // assigned again.
            MultiSelectionListView.ItemsSource = null;
            MultiSelectionListView.ItemsSource = Data;
            await Task.Yield();
        }

        /// <summary>
        /// Returns the values of the ticked options, comma-separated, for several; else the value
        /// at the last remembered single-selection index, which starts at 0.
        /// </summary>
        public string GetFormValue()
        {
            if (Data != null)
            {
                if (Container.IsMultiSelection)
                {
                    // With options a, b and c where a and c are ticked, this returns "a,c"; with
                    // none ticked it returns an empty string.
                    return string.Join(",", Data.Where(option => option.IsSelected).Select(option => option.Value));
                }
                return Data[SingleSelectionIndex].Value;
            }
            return null;
        }

        public string GetFormKey()
        {
            return Container.FormKey;
        }

        public void ResetFormValue()
        {
        }

        public async Task<bool> IsInputValid()
        {
            // No rule is checked here, so every value counts as valid.
            return await Task.Run(() => true);
        }

        public string GetValidationErrorMessage()
        {
            return Container.Formcheck.Message;
        }

        public Task SpecialFormHandling()
        {
            return null;
        }
    }
}
