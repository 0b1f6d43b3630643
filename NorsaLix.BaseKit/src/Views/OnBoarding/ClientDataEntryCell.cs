/*
 * Shows one key/value pair of client data as a right-aligned label beside a text box, in a grid
 * split 30/70. The label binds to a ClientDataEntry's Key and the text box to its Value, two-way
 * so edits are written back to the item. Each time the label gets a new item, the key is looked up
 * in the supplied field mapping to replace the label with translated text and to decide whether
 * the row is shown and whether its text box can be edited.
 */
using System;
using System.Linq;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Language;
using NorsaLix.BaseKit.Services;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views.OnBoarding
{
    public class ClientDataEntryCell: ViewCell
    {
        OnBoardingLabel _lbl;
        OnBoardingTextBox _entry;
        private DTOs.Field[] _nameMapping;
        Grid _grid = new Grid();
 
        public ClientDataEntryCell(SingleRowSelectionContainer container, Field[] nameMapping)
        {
            _nameMapping = nameMapping;
            _lbl = new OnBoardingLabel(container) { HorizontalTextAlignment = TextAlignment.End, VerticalTextAlignment = TextAlignment.Center };
            _entry = new OnBoardingTextBox(container, false);

            _lbl.SetBinding(Label.TextProperty, new Binding(nameof(ClientDataEntry.Key)));
            _lbl.BindingContextChanged += _lbl_BindingContextChanged;

            ((Entry)_entry.InputView).SetBinding(Entry.TextProperty, new Binding(nameof(ClientDataEntry.Value), BindingMode.TwoWay));

            _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star) });
            _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.7, GridUnitType.Star) });
            _grid.Children.Add(_lbl, 0, 0);
            _grid.Children.Add(_entry, 1, 0);
 
            View = _grid;
        }

        /// <summary>
        /// A null context is skipped. A key with no matching field keeps the raw key as its label
        /// text, and the grid keeps whatever enabled and visible state it already had.
        /// </summary>
        private void _lbl_BindingContextChanged(object sender, EventArgs e)
        {
            if (((Label)sender).BindingContext == null)
                return;
            // The first field whose Key, converted to a string, equals the entry's Key supplies
            // the label text used for translation and for the visibility and read-only lookups.
            if (_nameMapping.Where(x => string.Equals(x.Key.ToString(), ((ClientDataEntry)((Label)sender).BindingContext).Key)).ToArray().Count() > 0)
            {
                ((Label)sender).Text = Language.Language.Instance.GetText(_nameMapping.Where(x => string.Equals(x.Key.ToString(), ((ClientDataEntry)((Label)sender).BindingContext).Key)).ToArray()[0].Label);
                _grid.IsEnabled = ViewService.Instance.GetVisibility(_nameMapping.Where(x => string.Equals(x.Key.ToString(), ((ClientDataEntry)((Label)sender).BindingContext).Key)).ToArray()[0].Label);
                // A row the view service reports as not visible is disabled and hidden. A visible
                // row stays editable unless that label is marked read-only.
                if (_grid.IsEnabled)
                {
                    _entry.IsEnabled = !(ViewService.Instance.GetReadOnly(_nameMapping.Where(x => string.Equals(x.Key.ToString(), ((ClientDataEntry)((Label)sender).BindingContext).Key)).ToArray()[0].Label));
                }else
                    _grid.IsVisible = false;
            }
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
        }
    }

    public class ClientDataEntry
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
