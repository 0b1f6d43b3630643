// Stand-in for the Syncfusion SfPopupLayout (Syncfusion.XForms.PopupLayout, Syncfusion.XForms.Core.CancelEventArgs), not served by any registry here: only the members this project calls.
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.XForms.Core
{
    public class CancelEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }
}

namespace Syncfusion.XForms.PopupLayout
{
    using Syncfusion.XForms.Core;

    public enum AutoSizeMode { None, Height }
    public enum AnimationMode { Zoom, SlideOnTopAlongWithFade }
    public enum AppearanceMode { OneButton, TwoButton }

    public class PopupStyle
    {
        public Color BorderColor { get; set; }
        public double BorderThickness { get; set; }
    }

    public class PopupView : ContentView
    {
        public AutoSizeMode AutoSizeMode { get; set; }
        public AnimationMode AnimationMode { get; set; }
        public int AnimationDuration { get; set; }
        public AppearanceMode AppearanceMode { get; set; }
        public string HeaderTitle { get; set; }
        public DataTemplate ContentTemplate { get; set; }
        public bool ShowHeader { get; set; } = true;
        public bool ShowFooter { get; set; } = true;
        public bool ShowCloseButton { get; set; }
        public string AcceptButtonText { get; set; } = "ACCEPT";
        public string DeclineButtonText { get; set; } = "DECLINE";
        public ICommand AcceptCommand { get; set; }
        public ICommand DeclineCommand { get; set; }
        public PopupStyle PopupStyle { get; } = new PopupStyle();

        internal void Build(SfPopupLayout owner)
        {
            var stack = new StackLayout { BackgroundColor = Color.White };
            if (ShowHeader)
            {
                stack.Children.Add(new Label { Text = HeaderTitle, FontAttributes = FontAttributes.Bold });
            }
            if (ContentTemplate?.CreateContent() is View body)
            {
                stack.Children.Add(body);
            }
            var footer = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.End };
            if (AppearanceMode == AppearanceMode.TwoButton)
            {
                footer.Children.Add(Button(DeclineButtonText, DeclineCommand, owner));
            }
            footer.Children.Add(Button(AcceptButtonText, AcceptCommand, owner));
            if (ShowFooter)
            {
                stack.Children.Add(footer);
            }
            if (ShowCloseButton)
            {
                stack.Children.Insert(0, Button("X", null, owner));
            }
            Content = stack;
        }

        private static Button Button(string text, ICommand command, SfPopupLayout owner)
        {
            return new Button
            {
                Text = text,
                Command = new Command(() =>
                {
                    if (command == null || command.CanExecute(null))
                    {
                        command?.Execute(null);
                        owner.IsOpen = false;
                    }
                })
            };
        }
    }

    public class SfPopupLayout : ContentView
    {
        public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SfPopupLayout), false, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfPopupLayout)b).Toggle((bool)n));

        private readonly Grid _grid = new Grid();
        private View _content;
        private ContentPage _modal;

        public SfPopupLayout()
        {
            base.Content = _grid;
        }

        public PopupView PopupView { get; set; } = new PopupView();
        public bool StaysOpen { get; set; }
        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }

        public new View Content
        {
            get => _content;
            set
            {
                if (_content != null)
                {
                    _grid.Children.Remove(_content);
                }
                _content = value;
                if (value != null)
                {
                    _grid.Children.Insert(0, value);
                }
            }
        }

        public event EventHandler Opened;
        public event EventHandler<CancelEventArgs> Closing;
        public event EventHandler Closed;

        public void Show(bool relative = false) => IsOpen = true;
        public void Show(double x, double y) => IsOpen = true;

        private bool _keep;

        private void Toggle(bool open)
        {
            if (_keep)
            {
                return;
            }
            if (open)
            {
                PopupView.Build(this);
                if (Parent == null && Application.Current?.MainPage != null)
                {
                    _modal = new ContentPage { Content = PopupView };
                    Application.Current.MainPage.Navigation.PushModalAsync(_modal, false);
                }
                else
                {
                    _grid.Children.Add(PopupView);
                }
                Opened?.Invoke(this, EventArgs.Empty);
                return;
            }
            var args = new CancelEventArgs();
            Closing?.Invoke(this, args);
            if (args.Cancel)
            {
                _keep = true;
                IsOpen = true;
                _keep = false;
                return;
            }
            _grid.Children.Remove(PopupView);
            if (_modal != null)
            {
                var navigation = Application.Current.MainPage.Navigation;
                if (navigation.ModalStack.Count > 0 && navigation.ModalStack[navigation.ModalStack.Count - 1] == _modal)
                {
                    navigation.PopModalAsync(false);
                }
                _modal.Content = null;
                _modal = null;
            }
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}
