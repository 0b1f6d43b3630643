/*
 * Picks the row template for a device tree that allows choosing several devices. Both templates
 * build a ChildCell, a label with a checkbox, from the shared container style. Every branch of
 * OnSelectTemplate returns ChildTemplate, so groups and devices alike render as checkable rows.
 */
using Syncfusion.TreeView.Engine;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Services;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Utils.Miscellaneous
{
    public class MultiDeviceTemplateSelector : DataTemplateSelector
    {
        public DataTemplate HeaderTemplate { get; set; }
        public DataTemplate ChildTemplate { get; set; }

        public MultiDeviceTemplateSelector(DeviceSelectionViewContainer container)
        {
            HeaderTemplate = new DataTemplate(() =>
            {
                return new ChildCell(container);
            });

            ChildTemplate = new DataTemplate(() =>
            {
                return new ChildCell(container);
         
            });
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The item must be a TreeViewNode; for any other item child is null and reading
            // Content throws.
            var child = item as TreeViewNode;
            if (child.Content is DeviceGroup)
            {
                return ChildTemplate;
            }
            else if (child.Content is DeviceDto device)
            {
                return ChildTemplate;
            }
            return ChildTemplate;
        }
    }
}
