/*
 * Picks tree rows for single-device selection and defines the cells and the converter they use.
 * DeviceGroup nodes get a HeaderCell, a bold label only. DeviceDto nodes get a ChildCell, a label
 * plus a checkbox bound two-way to IsChecked. Any other content falls back to the header. Both
 * cells take colour, font size and font family from the container style. Both tint their
 * background through MatchingSearchValueConverter while the bound MatchingSearch flag is true.
 */
using System;
using Syncfusion.TreeView.Engine;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Services;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Utils.Miscellaneous
{
    public class SingleDeviceTemplateSelector : DataTemplateSelector
    {
        public DataTemplate HeaderTemplate { get; set; }
        public DataTemplate ChildTemplate { get; set; }

        /// <summary>
        /// The container is captured by the template lambdas, so each cell created later reads its
        /// style at creation time.
        /// </summary>
        public SingleDeviceTemplateSelector(DeviceSelectionViewContainer container)
        {
            HeaderTemplate = new DataTemplate(() =>
            {
                return new HeaderCell(container);
            });

            ChildTemplate = new DataTemplate(() =>
            {
               return new ChildCell(container);
            });
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The item must be a TreeViewNode; otherwise child is null and reading Content throws.
            var child = item as TreeViewNode;
            if (child.Content is DeviceGroup)
            {
                return HeaderTemplate;
            }
            else if (child.Content is DeviceDto)
            {
                return ChildTemplate;
            }
            // Nodes that are neither groups nor devices are shown as non-checkable headers.
            return HeaderTemplate;
        }
    }

    public class HeaderCell : ViewCell
    {
        public HeaderCell(DeviceSelectionViewContainer container)
        {
            var layout = new Grid();
            layout.VerticalOptions = LayoutOptions.Center;
            layout.Padding = new Thickness(10, 0, 0, 0);
            // MatchingSearch must be a bool on the binding context; the converter casts it
            // directly.
            layout.SetBinding(VisualElement.BackgroundColorProperty, new Binding("MatchingSearch", converter: new MatchingSearchValueConverter()));
            
            var label = new Label();
            label.FontAttributes = FontAttributes.Bold;
            // The binding context is expected to expose DataContent.Name; the two-way mode lets
            // label text flow back to that property.
            label.SetBinding(Label.TextProperty, new Binding("DataContent.Name", BindingMode.TwoWay));
            label.TextColor = Color.FromHex(container.Style.ContextColor);
            // The style's FontSize acts as an offset to the default size, clamped from below. For
            // example, with a default of 14, an offset of -6 and a minimum of 10, the result is
            // max(8, 10) = 10.
            label.FontSize = Math.Max(DefaultFonts.Size + container.Style.FontSize, DefaultFonts.MinimumSize);
            label.VerticalOptions = LayoutOptions.Center;
            if (!string.IsNullOrEmpty(container.Style.FontFamily))
            {
                // Without a family in the style, the platform default font stays.
                label.FontFamily = FontService.GetNative(container.Style.FontFamily);
            }

            layout.Children.Add(label);
            View = layout;
        }
    }

    public class ChildCell : ViewCell
    {
        public ChildCell(DeviceSelectionViewContainer container)
        {
            var layout = new Grid();
            layout.VerticalOptions = LayoutOptions.Center;
            layout.HorizontalOptions = LayoutOptions.FillAndExpand;
            layout.SetBinding(VisualElement.BackgroundColorProperty, new Binding("MatchingSearch", converter: new MatchingSearchValueConverter()));
            layout.Padding = new Thickness(10, 0, 0, 0);
           
            var label = new Label();
            label.FontAttributes = FontAttributes.Bold;
            label.SetBinding(Label.TextProperty, new Binding("DataContent.Name", BindingMode.TwoWay));
            label.TextColor = Color.FromHex(container.Style.ContextColor);
            label.VerticalOptions = LayoutOptions.CenterAndExpand;
            label.FontSize = Math.Max(DefaultFonts.Size + container.Style.FontSize, DefaultFonts.MinimumSize);
            if (!string.IsNullOrEmpty(container.Style.FontFamily))
            {
                label.FontFamily = FontService.GetNative(container.Style.FontFamily);
            }

            // The label goes in column 0, row 0, and the checkbox in column 1, so the checkbox
            // sits to the right of the name.
            layout.Children.Add(label,0,0);

            var gridCheckBox = new Syncfusion.XForms.Buttons.SfCheckBox();
            gridCheckBox.CheckedColor = Color.FromHex(container.Style.CheckBoxColor);
            // The two-way binding writes the user's check state back to the node's IsChecked.
            gridCheckBox.SetBinding(Syncfusion.XForms.Buttons.ToggleButton.IsCheckedProperty, new Binding("IsChecked", BindingMode.TwoWay));
            gridCheckBox.VerticalOptions = LayoutOptions.Center;

            layout.Children.Add(gridCheckBox, 1,0);
            View = layout;
        }
    }

    /// <summary>
    /// Maps the MatchingSearch flag to a row background: true gives the hex colour 89DDA4, false
    /// gives transparent.
    /// </summary>
    public class MatchingSearchValueConverter : IValueConverter
    {
        

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            
            // A null or non-bool value makes this cast throw.
            if((bool)value)
            {
                return Color.FromHex("89DDA4");
            }
            return Color.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Used only in one-way bindings; any attempt to write a colour back to the source
            // throws.
            throw new NotSupportedException();
        }
    }
}
