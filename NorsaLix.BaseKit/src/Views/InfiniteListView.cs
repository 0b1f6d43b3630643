/*
 * Extends ListView so that scrolling to the end asks for more items: when the item that appears is
 * the last one in an IList ItemsSource, the bindable LoadMoreCommand runs if it is set and can
 * execute.
 */
using System.Collections;
using System.Collections.Generic;

using Xamarin.Forms;
using System.Windows.Input;

namespace NorsaLix.BaseKit.Views
{
	public class InfiniteListView : ListView
	{
        public static readonly BindableProperty LoadMoreCommandProperty = BindableProperty.Create<InfiniteListView, ICommand>(bp => bp.LoadMoreCommand, default(ICommand), BindingMode.OneWay);
        public ICommand LoadMoreCommand
        {
            get { return (ICommand)GetValue(LoadMoreCommandProperty); }
            set { SetValue(LoadMoreCommandProperty, value); }
        }

        public InfiniteListView()
        {
            ItemAppearing += InfiniteListView_ItemAppearing;
        }

        void InfiniteListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {

            var items = ItemsSource as IList;

            // An ItemsSource that is not an IList never triggers loading, and the command is
            // checked with CanExecute(null) before it runs.
            if (items != null && e.Item == items[items.Count - 1])
            {
                if (LoadMoreCommand != null && LoadMoreCommand.CanExecute(null))
                {
                    LoadMoreCommand.Execute(null);
                }
            }
        }
    }
}
