// Stand-in for the Syncfusion SfComboBox (Syncfusion.XForms.ComboBox), not served by any registry here: only the members this project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
    public enum MultiSelectMode { None, Token, Delimiter }
    public enum SuggestionMode { StartsWith, Contains }
    public enum DeleteButtonPlacement { Start, End }
    public enum TokensWrapMode { None, Wrap }

    public class SelectionChangedEventArgs : EventArgs
    {
        public object Value { get; set; }
    }

    public class TokenSettings
    {
        public double FontSize { get; set; }
        public Color BackgroundColor { get; set; }
        public Color TextColor { get; set; }
        public Color SelectedBackgroundColor { get; set; }
        public Color DeleteButtonColor { get; set; }
        public bool IsCloseButtonVisible { get; set; }
        public int CornerRadius { get; set; }
        public DeleteButtonPlacement DeleteButtonPlacement { get; set; }
    }

    public class SfComboBox : ContentView
    {
        public static readonly BindableProperty DataSourceProperty = BindableProperty.Create(nameof(DataSource), typeof(IEnumerable<object>), typeof(SfComboBox), null, propertyChanged: (b, o, n) => ((SfComboBox)b).Observe(o, n));
        public static readonly BindableProperty ComboBoxSourceProperty = BindableProperty.Create(nameof(ComboBoxSource), typeof(List<string>), typeof(SfComboBox), null, propertyChanged: (b, o, n) => ((SfComboBox)b).Fill());
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfComboBox), -1, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfComboBox)b).Select((int)n));
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfComboBox), null, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfComboBox)b).Select(((SfComboBox)b).Source.IndexOf(n)));
        public static readonly BindableProperty SelectedValueProperty = BindableProperty.Create(nameof(SelectedValue), typeof(object), typeof(SfComboBox), null, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfComboBox)b).SelectValue(n));

        private readonly Picker _picker = new Picker();

        public SfComboBox()
        {
            Content = _picker;
            _picker.SelectedIndexChanged += (s, e) => Select(_picker.SelectedIndex);
        }

        public IEnumerable<object> DataSource { get => (IEnumerable<object>)GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }
        public List<string> ComboBoxSource { get => (List<string>)GetValue(ComboBoxSourceProperty); set => SetValue(ComboBoxSourceProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public object SelectedValue { get => GetValue(SelectedValueProperty); set => SetValue(SelectedValueProperty, value); }
        public string SelectedValuePath { get; set; }
        public string DisplayMemberPath { get; set; }
        public string Text => _picker.SelectedItem as string ?? "";
        public bool IsEditableMode { get; set; }
        public bool AllowFiltering { get; set; }
        public MultiSelectMode MultiSelectMode { get; set; }
        public SuggestionMode SuggestionMode { get; set; }
        public string Delimiter { get; set; }
        public TokenSettings TokenSettings { get; set; }
        public TokensWrapMode TokensWrapMode { get; set; }
        public bool ShowSuggestionsOnFocus { get; set; }
        public double MaximumDropDownHeight { get; set; }
        public double TextSize { get => _picker.FontSize; set => _picker.FontSize = value; }
        public double NoResultsFoundFontSize { get; set; }
        public double IndicatorTextSize { get; set; }
        public double DropDownTextSize { get; set; }
        public Color TextColor { get => _picker.TextColor; set => _picker.TextColor = value; }
        public Color BorderColor { get; set; }
        public Color DropDownBorderColor { get; set; }
        public Color DropDownTextColor { get; set; }
        public Color ClearButtonColor { get; set; }
        public Color SelectedDropDownItemColor { get; set; }
        public Color DropDownBackgroundColor { get; set; }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public void Clear() => SelectedIndex = -1;

        private IList Source => (IList)ComboBoxSource ?? DataSource?.ToList() ?? new List<object>();

        private static object Read(object item, string path) => string.IsNullOrEmpty(path) || item == null ? item : item.GetType().GetProperty(path)?.GetValue(item);

        // A data source that is a changing collection refills the list on each change.
        private void Observe(object oldSource, object newSource)
        {
            if (oldSource is System.Collections.Specialized.INotifyCollectionChanged o)
            {
                o.CollectionChanged -= Refill;
            }
            if (newSource is System.Collections.Specialized.INotifyCollectionChanged n)
            {
                n.CollectionChanged += Refill;
            }
            // A new source keeps the selected item only where it holds it.
            _selecting = true;
            SelectedIndex = Source.IndexOf(SelectedItem);
            _selecting = false;
            Fill();
        }

        private void Refill(object sender, EventArgs e) => Fill();

        private void Fill()
        {
            var index = SelectedIndex;
            _selecting = true;
            _picker.ItemsSource = Source.Cast<object>().Select(i => Read(i, DisplayMemberPath)?.ToString() ?? "").ToList();
            _selecting = false;
            Select(index);
        }

        private void SelectValue(object value)
        {
            var items = Source.Cast<object>().ToList();
            Select(items.FindIndex(i => Equals(Read(i, SelectedValuePath), value)));
        }

        private bool _selecting;

        private void Select(int index)
        {
            if (_selecting)
            {
                return;
            }
            var items = Source;
            if (index < -1 || index >= items.Count)
            {
                index = -1;
            }
            var item = index < 0 ? null : items[index];
            if (MultiSelectMode != MultiSelectMode.None && item != null)
            {
                // Multi-select: each pick adds a token; SelectedItem is the tokens, SelectedValue their values as text (as on Android).
                var tokens = SelectedItem as System.Collections.ObjectModel.ObservableCollection<object> ?? new System.Collections.ObjectModel.ObservableCollection<object>();
                if (!tokens.Contains(item))
                {
                    tokens.Add(item);
                }
                _selecting = true;
                _picker.SelectedIndex = index;
                SelectedIndex = index;
                SelectedItem = tokens;
                SelectedValue = tokens.Select(t => Convert.ToString(Read(t, SelectedValuePath))).ToList();
                _selecting = false;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs { Value = tokens });
                return;
            }
            var changed = index != _picker.SelectedIndex || !Equals(item, SelectedItem) || SelectedIndex != index;
            _selecting = true;
            _picker.SelectedIndex = index;
            SelectedIndex = index;
            SelectedItem = item;
            SelectedValue = Read(item, SelectedValuePath);
            _selecting = false;
            if (changed && index >= 0)
            {
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs { Value = item });
            }
        }
    }
}
