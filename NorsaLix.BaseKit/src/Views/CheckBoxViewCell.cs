/*
 * Builds a list row with a check icon beside a text label, both bound to the row's item. The icon
 * shows only while the item's IsSelected is true.
 */
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views
{
    public class CheckBoxViewCell : ViewCell
    {
        public CheckBoxViewCell()
        {
            var checkedImage = new Builders.ImageViewBuilder(ImageSource.FromResource("NorsaLix.BaseKit.Resources.icon_on.png")
                                , Builders.ImageType.Normal).Build();
            // The binding path is resolved against the row's BindingContext. Rows rely on items
            // exposing IsSelected and Value.
            checkedImage.SetBinding(VisualElement.IsVisibleProperty, "IsSelected");

            // The fixed 20x20 wrapper stays in the layout while the icon inside it is hidden, so
            // the label keeps its place when selection toggles.
            var imageView = new ContentView
            {
                WidthRequest = 20,
                HeightRequest = 20,
                MinimumHeightRequest = 20,
                MinimumWidthRequest = 20,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Content = checkedImage
            };


            var label = new Label { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            label.SetBinding(Label.TextProperty, "Value");
            // Left padding of 20 indents the icon, and StartAndExpand keeps the icon and label
            // aligned to the start of the row.
            var StackLayout = new StackLayout
            {
                Padding = new Thickness(20, 0, 0, 0),
                Children = { imageView, label },
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            View = StackLayout;
        }

        protected override void OnBindingContextChanged()
        {
            // The cell's BindingContext is copied onto its View before base runs, so the icon and
            // label bindings pick up the new item.
            View.BindingContext = BindingContext;
            base.OnBindingContextChanged();

        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
        }

    }
}
