/*
 * Builds a tab strip on a Syncfusion SfTabView that fills this RelativeLayout, with one tab per
 * child of the TabContainer. Each child's content comes from AbstractContainerViewBuilder, and
 * each header is a TabButtonView. Tabs are keyed by child Id, and index maps link control indexes
 * to those Ids and to the header buttons. A header tap goes through OnTabClicked, which notifies
 * the old and new tab's lifecycle views before changing the selected index. The selection-changed
 * handler then moves the active button and reloads the new tab's data-aware views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Pages;
using NorsaLix.BaseKit.Utils.Tools;
using NorsaLix.BaseKit.Views.Builders;
using Xamarin.Forms;
using Syncfusion.XForms.TabView;
using Syncfusion.XForms.Core;
using Size = NorsaLix.BaseKit.Elements.Size;

namespace NorsaLix.BaseKit.Views
{
    public class TabView : RelativeLayout, IViewLifecycle
    {
        private TabContainer Container { get; set; }

        private Func<string, Task> NavigationFunc { get; set; }

        /// <summary>
        /// Dictionary supplied by the caller; every tab's data-aware views are added to it as well,
        /// so the caller can reach them by key.
        /// </summary>
        private Dictionary<string, IDataAware> GlobalDataAwareViews { get; set; }

        private Observeable<IAppStateAware> CallingPage { get; set; }

        private ViewContainer ParentContainer { get; set; }

        private LandaRialication LandaRialication { get; set; }

        private DeviceSelection DeviceSelection { get; set; }

        private string SelectedId { get; set; }

        /// <summary>
        /// Per-tab maps keyed by child container Id, filled in CreateTabContent and read by
        /// RefreshData so only the selected tab is reloaded.
        /// </summary>
        private Dictionary<string, Dictionary<string, IDataAware>> TabDataAwares { get; set; } = new Dictionary<string, Dictionary<string, IDataAware>>();

        /// <summary>
        /// Lifecycle views per child Id; OnTabClicked and OnAppearing notify only the selected
        /// tab's entries, while OnDisappearing notifies all of them.
        /// </summary>
        private Dictionary<string, Dictionary<string, IViewLifecycle>> TabLifeCycleViews { get; set; } = new Dictionary<string, Dictionary<string, IViewLifecycle>>();
        private Dictionary<string, View> SubViews { get; set; } = new Dictionary<string, View>();


        /// <summary>
        /// Header button for each tab index, used to switch the active state when the selection
        /// changes.
        /// </summary>
        private Dictionary<int, TabButtonView> TabViewIndexToTabButton { get; set; } = new Dictionary<int, TabButtonView>();
        /// <summary>
        /// Maps a tab index to its child container Id; OnTabClicked searches it in reverse to turn
        /// an Id into an index.
        /// </summary>
        private Dictionary<int, string> TabContentMapper = new Dictionary<int, string>();

        /// <summary>
        /// Button currently shown as active; it starts as the first tab's button.
        /// </summary>
        private TabButtonView CurrentlyActiveTab;
        private SfTabView SfTabView = new SfTabView();

        public TabView(TabContainer container, Func<string, Task> navigationFunc, Dictionary<string, IDataAware> dataAwareViews, Observeable<IAppStateAware> callingPage, ViewContainer parent, LandaRialication landaRia, DeviceSelection deviceSelection)
        {
            Container = container;
            NavigationFunc = navigationFunc;
            GlobalDataAwareViews = dataAwareViews;
            CallingPage = callingPage;
            ParentContainer = parent;
            LandaRialication = landaRia;
            DeviceSelection = deviceSelection;
            // Content is built before the handler is attached, so the index maps the handler reads
            // are already filled.
            CreateContent();
            SfTabView.SelectionChanged += SfTabView_SelectionChanged;

        }


        /// <summary>
        /// Requires at least one child and at least as many Tabs entries as Children, because
        /// headers read Tabs[i], the size reads Tabs[0] and the first button is looked up at index
        /// 0.
        /// </summary>
        private void CreateContent()
        {
            TabItemCollection tabItems = new TabItemCollection();

            // One size is computed for all headers, so every tab gets the same width.
            var sizeCalc = CalculateSize();

            for (var i = 0; i < Container.Children.Count; i++)
            {

                var view = CreateTabContent(i);
                var header = CreateTabHeader(i, sizeCalc);

                var tabItem = new SfTabItem
                {
                    Content = view,
                    HeaderContent = header,
                };
                tabItems.Add(tabItem);
            }
            SfTabView.Items = tabItems;
            // All headers stay visible at once, which matches the equal width share from
            // CalculateSize.
            SfTabView.VisibleHeaderCount = Container.Children.Count;
            SfTabView.SelectionIndicatorSettings = CreateSelectionIndicator(Container);
            GetTabHeaderStyle(Container);
            // With swiping off, the selection changes only through header buttons or
            // NavigateToTabWithId.
            SfTabView.EnableSwiping = false;
            CurrentlyActiveTab = TabViewIndexToTabButton[0];
            CurrentlyActiveTab.SetActive(true);

            // The tab control is pinned at the origin and sized to the layout's full width and
            // height.
            Children.Add(SfTabView,
                Constraint.Constant(0), //x
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => parent.Width),
                Constraint.RelativeToParent((parent) => parent.Height)
                );
        }

        private View CreateTabContent(int i)
        {

            // The builder fills these two dictionaries with the data-aware and lifecycle views it
            // creates for this child.
            var dataAware = new Dictionary<string, IDataAware>();
            var lifecycle = new Dictionary<string, IViewLifecycle>();

            var viewBuilderParams = new AbstractContainerViewBuilderParams
            {
                Container = Container.Children[i],
                NavigationFunc = NavigationFunc,
                DataAwareViews = dataAware,
                LifecycleViews = lifecycle,
                LandaRialication = LandaRialication,
                DeviceSelection = DeviceSelection,
                ParentContainer = Container,
                CallingPage = CallingPage
            };

            var view = new AbstractContainerViewBuilder(viewBuilderParams).Build();


            // Stored under the child's Id so selection changes can find this tab's views again.
            TabDataAwares[Container.Children[i].Id] = dataAware;
            TabContentMapper[i] = Container.Children[i].Id;

            // Dictionary.Add throws on a key already in the shared map, so data-aware keys must be
            // unique across tabs and the rest of the page.
            foreach (var item in dataAware)
            {
                GlobalDataAwareViews.Add(item.Key, item.Value);
            }

            TabLifeCycleViews[Container.Children[i].Id] = lifecycle;

            // When the calling page already has a scrollable element, the content is returned as
            // built instead of being wrapped in a ScrollView.
            if (viewBuilderParams.CallingPage.HasScrollableElement)
            {
                SubViews[Container.Children[i].Id] = view;
                view.BackgroundColor = Color.FromHex(Container.Children[i].BackgroundColor);
                return view;
            }

            // Otherwise the content is wrapped in a ScrollView; the wrapper gets the background
            // color and is what SubViews stores.
            var scrollView = new ScrollView { Content = view };
            SubViews[Container.Children[i].Id] = scrollView;
            scrollView.BackgroundColor = Color.FromHex(Container.Children[i].BackgroundColor);

            return scrollView;
        }

        private StackLayout CreateTabHeader(int i, Size size)
        {
            // Every call sets the same width, since all headers share one computed size.
            SfTabView.TabWidth = size.Width;

            TextInfo ti = new TextInfo();
            ti.Text = Container.Tabs[i].Name;
            ti.RelativePosition = Container.Tabs[i].RelativePosition;

            // The button gets the child Id and OnTabClicked, so a tap passes the Id back to select
            // this tab.
            var tabButton = new TabButtonView(
                Container.Tabs[i].FontSize,
                Container.Tabs[i].TextColor,
                Container.Tabs[i].BackgroundColor,
                Container.Tabs[i].FontFamily,
                Container.Tabs[i].Images,
                ti,
                OnTabClicked,
                new Size { Height = size.Height, Width = size.Width },
                Container.Children[i].Id,
                Container.Tabs[i].ImageAspect
            );

            TabViewIndexToTabButton[i] = tabButton;

            var c = new BoxView();
            c.HorizontalOptions = LayoutOptions.Center;

            var sl = new StackLayout { Spacing = 0 };
            sl.Children.Add(tabButton);
            sl.HorizontalOptions = LayoutOptions.FillAndExpand;

            return sl;
        }

        /// <summary>
        /// Turns a tab Id into an index and switches to it; an unknown Id yields the default key 0
        /// and selects the first tab. Lifecycle notifications fire only when the index actually
        /// changes: the old tab's views get OnDisappearing first, then the new tab's views get
        /// OnAppearing, and only after that is SelectedIndex set. Button state and data reload are
        /// handled in SfTabView_SelectionChanged.
        /// </summary>
        private async Task OnTabClicked(string id)
        {
            var selectedIndex = TabContentMapper.FirstOrDefault(x => x.Value == id).Key;

            if (selectedIndex != SfTabView.SelectedIndex && TabLifeCycleViews.ContainsKey(TabContentMapper[SfTabView.SelectedIndex]))
            {
                TabLifeCycleViews[TabContentMapper[SfTabView.SelectedIndex]].Values.ToList().ForEach(view => view.OnDisappearing());
            }

            if (selectedIndex != SfTabView.SelectedIndex && TabLifeCycleViews.ContainsKey(TabContentMapper[selectedIndex]))
            {

                TabLifeCycleViews[TabContentMapper[selectedIndex]].Values.ToList().ForEach(view => view.OnAppearing());
            }
            SfTabView.SelectedIndex = selectedIndex;
        }

        /// <summary>
        /// Runs on the control's selection change; the header buttons are updated first, then the
        /// new tab's data-aware views are reloaded by child Id.
        /// </summary>
        private async void SfTabView_SelectionChanged(object sender, Syncfusion.XForms.TabView.SelectionChangedEventArgs e)
        {
            ReassignActivationButtons(e.Index);
            await RefreshData(TabContentMapper[e.Index]);
        }
        /// <summary>
        /// Activates the new button before deactivating the old one, then records the new one as
        /// current.
        /// </summary>
        private void ReassignActivationButtons(int index)
        {
            TabViewIndexToTabButton[index].SetActive(true);
            CurrentlyActiveTab.SetActive(false);
            CurrentlyActiveTab = TabViewIndexToTabButton[index];
        }

        /// <summary>
        /// Reloads each data-aware view of the tab in turn, awaiting each before the next; every
        /// ReloadDataAsync call gets false.
        /// </summary>
        private async Task RefreshData(string id)
        {
            foreach (var item in TabDataAwares[id])
            {
                await item.Value.ReloadDataAsync(false);
            }
        }

        private SelectionIndicatorSettings CreateSelectionIndicator(TabContainer container)
        {
            var settings = new SelectionIndicatorSettings();
            settings.Color = Color.FromHex(container.SelectionIndicatorColor);
            settings.Position = SetSelectionIndicatorMode(container.SelectionIndicatorMode);
            return settings;
        }

        /// <summary>
        /// Comparison is exact and case-sensitive: only "bottom" and "top" match, and any other
        /// value, null included, gives Fill.
        /// </summary>
        private SelectionIndicatorPosition SetSelectionIndicatorMode(string mode)
        {
            if (mode == "bottom")
            {
                return SelectionIndicatorPosition.Bottom;
            }
            else if (mode == "top")
            {
                return SelectionIndicatorPosition.Top;
            }
            else
            {
                return SelectionIndicatorPosition.Fill;
            }
        }

        /// <summary>
        /// Selects a tab by child Id through the same path as a header tap, lifecycle notifications
        /// included.
        /// </summary>
        public void NavigateToTabWithId(string tabId)
        {
            OnTabClicked(tabId);
        }

        /// <summary>
        /// Header width is an equal share, 1/n, and height comes from the first tab only. With a
        /// parent container both are scaled by its size; e.g. four tabs in a parent whose
        /// Size.Width is 0.8 give 0.25 × 0.8 = 0.2. UITools.CalculateAbsoluteSize then converts the
        /// result.
        /// </summary>
        private Size CalculateSize()
        {
            var relativeSize = new Size
            {
                Width = 1.0 / Container.Children.Count,
                Height = Container.Tabs[0].Height
            };

            if (ParentContainer != null)
            {
                relativeSize.Width = ParentContainer.Size.Width *
                    relativeSize.Width;

                relativeSize.Height = ParentContainer.Size.Height *
                    relativeSize.Height;
            }

            return UITools.CalculateAbsoluteSize(relativeSize, false);
        }

        /// <summary>
        /// A null TabHeaderPosition leaves the control's own default. Otherwise only "bottom"
        /// (trimmed, any case) puts headers at the bottom, and every other text puts them on top. A
        /// null TabBackgroundColor falls back to DefaultColors.TabFocusedBackground.
        /// </summary>
        private void GetTabHeaderStyle(TabContainer container)
        {
            if (container.TabHeaderPosition != null)
            {
                if (container.TabHeaderPosition.Trim().ToLower() == "bottom")
                {
                    SfTabView.TabHeaderPosition = TabHeaderPosition.Bottom;
                }
                else
                {
                    SfTabView.TabHeaderPosition = TabHeaderPosition.Top;
                }
                
            }
            if (container.TabBackgroundColor != null)
            {
                SfTabView.TabHeaderBackgroundColor = Color.FromHex(container.TabBackgroundColor);
            }
            else
            {
                SfTabView.TabHeaderBackgroundColor = Color.FromHex(DefaultColors.TabFocusedBackground);
            }
        }

        /// <summary>
        /// Only the selected tab's lifecycle views are told to appear; the other tabs get
        /// OnAppearing later from OnTabClicked.
        /// </summary>
        public void OnAppearing()
        {
            if (TabLifeCycleViews != null && TabLifeCycleViews.ContainsKey(TabContentMapper[SfTabView.SelectedIndex]))
            {
                TabLifeCycleViews[TabContentMapper[SfTabView.SelectedIndex]].Values.ToList().ForEach(view => view.OnAppearing());
            }  
        }

        /// <summary>
        /// Every tab's lifecycle views are told to disappear, not only the selected tab's. An
        /// exception in one tab is caught and the loop goes on with the next tab, but views of that
        /// tab after the failing one are not notified.
        /// </summary>
        public void OnDisappearing()
        {
            if (TabLifeCycleViews != null)
            {
                foreach (var key in TabLifeCycleViews.Keys)
                {
                    try
                    {
                        TabLifeCycleViews[key].Values.ToList().ForEach(view => view.OnDisappearing());
                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }
    }
}
