/*
 * Builds one filter row for a context menu: a switch beside a label with the filter's name. The
 * switch starts in the filter's selection state. Each toggle calls the supplied async filter
 * function with the container id, the filter id and the switch's new state.
 */
using System;
using Xamarin.Forms;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements;
using System.Threading.Tasks;

namespace NorsaLix.BaseKit.Views
{
    public class ContextMenuFilterToggle : BaseView
    {
        const double switchWidth = 100;
        const double switchHeight = 30;

        private Switch Switch { get; set; }

        public ContextMenuFilterToggle(string containerId, Func<string, string, bool, Task> filterFunc,FilterEntry filter,ContextMenuStyle contextMenuStyle)
        {
            Switch = new Switch
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.FromHex(contextMenuStyle.BackgroundColor),
                WidthRequest = switchWidth,
                HeightRequest = switchHeight,
                IsToggled = filter.IsSelected
            };

            // Switch.IsToggled is read when the handler runs, so it already holds the new state.
            // The async lambda hands control back to the UI loop before filterFunc has finished.
            Switch.Toggled += async (sender, e) =>
            {
                await filterFunc(containerId, filter.Id, Switch.IsToggled);
            };


            // The row and the label use the fixed menu background colour, while the switch takes
            // the style's background colour.
            StackLayout stackLayout = new StackLayout { BackgroundColor = Color.FromHex(DefaultColors.MenuBackground), Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Start };
            stackLayout.Children.Add(Switch);
            stackLayout.Children.Add(new Label
            {
                FontSize = DefaultFonts.Size,
                Text = filter.Name,
                TextColor = Color.FromHex(contextMenuStyle.TextColor),
                BackgroundColor = Color.FromHex(DefaultColors.MenuBackground),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            });



            this.Content = stackLayout;
        }
    }
}
