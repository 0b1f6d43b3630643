// Stand-in for the Syncfusion buttons (Syncfusion.XForms.Buttons: SfButton, SfCheckBox, ToggleButton), not served by any registry here: only the members this project calls.
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class SfButton : Button
    {
        public new Thickness CornerRadius { get => new Thickness(base.CornerRadius); set => base.CornerRadius = (int)value.Left; }
        public bool ShowIcon { get; set; }
        public bool HasShadow { get; set; }
        public ImageSource BackgroundImage { get => ImageSource; set => ImageSource = value; }
    }

    public class ToggleButton : ContentView
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool?), typeof(ToggleButton), false, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((ToggleButton)b)._box.IsChecked = n as bool? == true);
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(ToggleButton), null, propertyChanged: (b, o, n) => ((ToggleButton)b)._label.Text = (string)n);

        private readonly CheckBox _box = new CheckBox { VerticalOptions = LayoutOptions.Center };
        private readonly Label _label = new Label { VerticalOptions = LayoutOptions.Center };

        public ToggleButton()
        {
            _box.CheckedChanged += (s, e) => IsChecked = e.Value;
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { _box, _label } };
        }

        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => _label.TextColor; set => _label.TextColor = value; }
        public double FontSize { get => _label.FontSize; set => _label.FontSize = value; }
        public Color CheckedColor { get => _box.Color; set => _box.Color = value; }
    }

    public class SfCheckBox : ToggleButton
    {
    }
}
