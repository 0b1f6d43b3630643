using Xamarin.Forms;

namespace NorsaLix.BaseKit.Layouts
{
    /// <summary>
    /// Holds a content view and shows one popup view over it until DismissPopup.
    /// </summary>
    public class PopupLayout : ContentView
    {
        public enum PopupLocation
        {
            RightTop
        }

        private readonly RelativeLayout _layout = new RelativeLayout();
        private View _content;
        private View _popup;

        public PopupLayout()
        {
            base.Content = _layout;
        }

        public new View Content
        {
            get => _content;
            set
            {
                if (_content != null)
                {
                    _layout.Children.Remove(_content);
                }
                _content = value;
                if (_content != null)
                {
                    _layout.Children.Insert(0, _content);
                    RelativeLayout.SetWidthConstraint(_content, Constraint.RelativeToParent(parent => parent.Width));
                    RelativeLayout.SetHeightConstraint(_content, Constraint.RelativeToParent(parent => parent.Height));
                }
            }
        }

        public bool IsPopupActive => _popup != null;

        /// <summary>
        /// Shows the popup in the given corner of the layout, moved inwards by the padding; a
        /// popup already shown is replaced.
        /// </summary>
        public void ShowPopup(View popupView, View presenter, PopupLocation location, float paddingX = 0, float paddingY = 0)
        {
            DismissPopup();
            _popup = popupView;
            _layout.Children.Add(popupView,
                Constraint.RelativeToParent(parent => parent.Width - Width(popupView, parent) - paddingX),
                Constraint.Constant(paddingY),
                Constraint.RelativeToParent(parent => Width(popupView, parent)));
        }

        public void DismissPopup()
        {
            if (_popup != null)
            {
                _layout.Children.Remove(_popup);
                _popup = null;
            }
        }

        private static double Width(View popupView, RelativeLayout parent)
        {
            return popupView.WidthRequest > 0 ? popupView.WidthRequest : parent.Width;
        }
    }
}
