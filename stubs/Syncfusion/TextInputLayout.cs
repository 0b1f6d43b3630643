// Stand-in for the Syncfusion SfTextInputLayout (Syncfusion.XForms.TextInputLayout), not served by any registry here: only the members this project calls. It shows the hint, the input view with its trailing view, and the helper text.
using Xamarin.Forms;

namespace Syncfusion.XForms.TextInputLayout
{
    public enum ViewPosition { Inside, Outside }
    public enum ContainerType { Filled, Outlined, None }

    public class SfTextInputLayout : ContentView
    {
        public static readonly BindableProperty HintProperty = BindableProperty.Create(nameof(Hint), typeof(string), typeof(SfTextInputLayout), null, propertyChanged: (b, o, n) => ((SfTextInputLayout)b)._hint.Text = (string)n);
        public static readonly BindableProperty HelperTextProperty = BindableProperty.Create(nameof(HelperText), typeof(string), typeof(SfTextInputLayout), null, propertyChanged: (b, o, n) => ((SfTextInputLayout)b)._helper.Text = (string)n);

        private readonly Label _hint = new Label { FontSize = 12 };
        private readonly Label _helper = new Label { FontSize = 12 };
        private readonly StackLayout _row = new StackLayout { Orientation = StackOrientation.Horizontal };
        private View _inputView;
        private View _trailingView;
        private Button _toggle;

        public SfTextInputLayout()
        {
            Content = new StackLayout { Spacing = 2, Children = { _hint, _row, _helper } };
        }

        public string Hint { get => (string)GetValue(HintProperty); set => SetValue(HintProperty, value); }
        public string HelperText { get => (string)GetValue(HelperTextProperty); set => SetValue(HelperTextProperty, value); }
        public Color FocusedColor { get; set; }
        public Color UnfocusedColor { get; set; }
        public Color ContainerBackgroundColor { get => _row.BackgroundColor; set => _row.BackgroundColor = value; }
        public ContainerType ContainerType { get; set; }
        public double OutlineCornerRadius { get; set; }
        public ViewPosition TrailingViewPosition { get; set; }
        public bool EnableFloating { get; set; } = true;
        public bool EnableHintAnimation { get; set; } = true;
        public bool ReserveSpaceForAssistiveLabels { get; set; } = true;

        public View InputView
        {
            get => _inputView;
            set
            {
                if (_inputView != null)
                {
                    _row.Children.Remove(_inputView);
                }
                _inputView = value;
                if (value != null)
                {
                    value.HorizontalOptions = LayoutOptions.FillAndExpand;
                    _row.Children.Insert(0, value);
                }
            }
        }

        public View TrailingView
        {
            get => _trailingView;
            set
            {
                if (_trailingView != null)
                {
                    _row.Children.Remove(_trailingView);
                }
                _trailingView = value;
                if (value != null)
                {
                    _row.Children.Add(value);
                }
            }
        }

        public bool EnablePasswordVisibilityToggle
        {
            get => _toggle != null;
            set
            {
                if (value && _toggle == null)
                {
                    _toggle = new Button { Text = "👁", Command = new Command(() => { if (InputView is Entry entry) entry.IsPassword = !entry.IsPassword; }) };
                    _row.Children.Add(_toggle);
                }
                else if (!value && _toggle != null)
                {
                    _row.Children.Remove(_toggle);
                    _toggle = null;
                }
            }
        }
    }
}
