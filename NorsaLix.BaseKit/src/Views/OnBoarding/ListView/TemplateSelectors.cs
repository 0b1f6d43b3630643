/*
 * Picks a row template for device groups: a group whose Name is null or empty gets
 * EmptyDeviceGroup, any other gets DeviceGroup, while the base selector returns no template.
 */
using NorsaLix.BaseKit.DTOs;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views.OnBoarding.ListView
{
    public class DataTemplateSelector
    {
        public virtual DataTemplate SelectTemplate(object item, BindableObject container)
        {
            return null;
        }
    }

    public class DeviceGroupTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DeviceGroup { get; set; }
        public DataTemplate EmptyDeviceGroup { get; set; }

        public override DataTemplate SelectTemplate(object item, BindableObject container)
        {
			return string.IsNullOrEmpty((item as ExtendedDeviceGroup).Name)
				? EmptyDeviceGroup
                : (DataTemplate) DeviceGroup;
        }
    }
}
