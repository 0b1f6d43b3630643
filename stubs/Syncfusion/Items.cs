// Shared helper of the Syncfusion stand-ins (not a Syncfusion type): makes a view for one item from a DataTemplate or DataTemplateSelector.
using Xamarin.Forms;

namespace Syncfusion.XForms.Core
{
    internal static class Items
    {
        public static View Create(DataTemplate template, object item, BindableObject container, object context = null)
        {
            if (template is DataTemplateSelector selector)
            {
                template = selector.SelectTemplate(item, container);
            }
            var content = template?.CreateContent();
            if (content is ViewCell cell)
            {
                cell.BindingContext = context ?? item;
                content = cell.View;
            }
            var view = content as View ?? new Label { Text = item?.ToString() };
            view.BindingContext = context ?? item;
            return view;
        }
    }
}
