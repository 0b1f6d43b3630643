/*
 * Builds a page's UI from a server-supplied container tree and handles navigation between the
 * containers in it. Construction stores the tree, and InitPage then maps container ids, builds the
 * side drawer and Hamburger menu, and asks the subclass to render content. Rendering fills three
 * shared view registries: data-aware, live-data and lifecycle views. The page lifecycle,
 * orientation changes and RefreshUI all drive those registries to reload, pause or close their
 * views. Reporting streams are opened per stream configuration when the page appears or resumes
 * and are closed when it disappears or is suspended. Incoming stream messages are routed to the
 * matching data-aware views, and each view processes one message at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Collections.Concurrent;

using Xamarin.Forms;
using NorsaLix.BaseKit.Layouts;
using NorsaLix.BaseKit.Reporting;
using Newtonsoft.Json;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.DTOs.Reporting;
using NorsaLix.BaseKit.Infrastructure.Messaging;
using XLabs.Ioc;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Views;
using NorsaLix.BaseKit.Utils.Converters;
using Syncfusion.XForms.ComboBox;
using NorsaLix.BaseKit.Language;
using NorsaLix.BaseKit.Utils.Tools;
using Plugin.Media;
using Syncfusion.XForms.Buttons;
using NorsaLix.BaseKit.Services.Impl.Responses;
using Syncfusion.ListView.XForms;
using NorsaLix.BaseKit.Services.Impl;

namespace NorsaLix.BaseKit.Pages
{
    /// <summary>
    /// Represents a page dynamically created from JSON and customized by the user using the NorsaLix Session-Screen configurator
    /// </summary>
    public abstract class ContentUIPage : BaseContentPage, IAppStateAware, Observeable<IAppStateAware>
    {
        /// <summary>
        /// how deep do we navigate before we leave - 2 is the root UI page
        /// </summary>
        private const int contentUIPagesRootNavigationDepth = 2;

        /// <summary>
        /// Maps container ids to containers for id-based navigation. It is filled by
        /// MapNavigationIds from the root container's descendants and from the additional page
        /// containers. A duplicate id keeps the container mapped last.
        /// </summary>
        protected Dictionary<string, ViewContainer> IdToContainerMapping = new Dictionary<string, ViewContainer> ();

        protected StackLayout HeaderListView;
        protected SfListView MenuListView;
        protected SfListView FooterListView;
        //Error msg Service
        protected ErrorMessageService ErrorMessageService;
        public bool StreamHasData = false;

        /// <summary>
        /// Tab host used when a navigation target's parent is a TabContainer; NavigateToIdAsync
        /// switches tabs on it instead of pushing a page.
        /// </summary>
        public TabView BottomNavigationContainer;

        /// <summary>
        /// Method implementing view structure creation
        /// </summary>
        /// <returns>View structure as needed for XF</returns>
        protected abstract View OnCreateUIStructure(ViewContainer container,
            Dictionary<string, IDataAware> dataAwareViews,
            Dictionary<string, ILiveDataAware> liveDataAwareViews,
            Dictionary<string, IViewLifecycle> lifecycleViews);
        
        /// <summary>
        /// Root container of the container tree rendered on any page
        /// </summary>
        protected ViewContainer Container { get; set; }
        /// <summary>
        /// The Hamburger menu, may be null, in case the page has no menu configured
        /// </summary>
        protected ContextMenuLayout ContextMenu { get; private set; }

        /// <summary>
        /// Additional containers to be pre-loaded for additional pages
        /// </summary>
        protected List<ViewContainer> PageContainers { get; private set; }
        /// <summary>
        /// Global Main Menu, imported from server during start up
        /// </summary>
        private MainMenu MainMenu { get; set; }
        public string currentPageLink;

        public LandaRialication LandaRialication { get; private set; }
        private bool isContextMenuVisible = false;
        /// <summary>
        /// Shows or hides the Hamburger menu. It opens the navigation drawer when the device config
        /// asks for a custom menu and a drawer exists, and otherwise uses a popup.
        /// </summary>
        protected bool IsContextMenuVisible
        {
            get
            {
                return isContextMenuVisible;
            }
            set
            {
                // Acts only on an actual change, so setting the current value again never toggles
                // the drawer a second time, which would reverse its state.
                if (isContextMenuVisible != value)
                {
                    isContextMenuVisible = value;
                    if (isContextMenuVisible)
                    {
                        // Custom-menu case: the drawer is toggled only when it is closed, which
                        // keeps toggle and visibility in step.
                        if (uiBase != null && uiBase.DeviceSelection.ContextMenuConfig != null && uiBase.DeviceSelection.ContextMenuConfig.UseCustomMenu && navigationDrawer != null)
                        {
                            if (!navigationDrawer.IsOpen)
                                navigationDrawer.ToggleDrawer();
                        }
                        else
                        {
                            // Filters are rebuilt each time the popup menu opens, so they reflect
                            // the current container's filter configuration.
                            ReloadContextMenuFilters();
                            PopupLayout.ShowPopup(ContextMenu, PopupLayout, PopupLayout.PopupLocation.RightTop);
                        }
                    }
                    else //popup should be hidden
                    {
                        if (uiBase != null && uiBase.DeviceSelection.ContextMenuConfig != null && uiBase.DeviceSelection.ContextMenuConfig.UseCustomMenu && navigationDrawer != null)
                        {
                            if (navigationDrawer.IsOpen)
                                navigationDrawer.ToggleDrawer();
                        }
                        else
                        {
                            PopupLayout.DismissPopup();
                        }
                   }
                }
            }
        }
        /// <summary>
        /// Closes the navigation drawer if it is open; the selected item itself is not inspected.
        /// </summary>
        void listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (navigationDrawer != null)
            {
                if (navigationDrawer.IsOpen)
                    navigationDrawer.ToggleDrawer();
            }
        }


        protected ContextMenuStyle ContextMenuStyle { get; private set; }

        private Dictionary<string, IDataAware> DataAwareViews { get; set; }

        private Dictionary<string, ILiveDataAware> LiveDataAwareViews { get; set; }

        private Dictionary<string, IViewLifecycle> LifecycleViews { get; set; }

        /// <summary>
        /// Live reporting clients keyed by stream configuration key. The dictionary is null or
        /// empty until InitReportingStreams opens streams, and StopReportingStreams replaces it
        /// with an empty one.
        /// </summary>
        private Dictionary<string, ReportingClientSSE> SSEReportingClients { get; set; }

        /// <summary>
        /// Holds the latest ProcessStreamData task for each data-aware view id, so each view
        /// handles at most one stream message at a time.
        /// </summary>
        private ConcurrentDictionary<string, Task> StreamProcessTasks { get; } = new ConcurrentDictionary<string, Task>();

        private ToolbarItem ContextMenuToolbarItem { get; set; }

        /// <summary>
        /// Views registered through Attach that receive OnResumed and OnSuspended. It is emptied on
        /// disappearing, on orientation change and on RefreshUI.
        /// </summary>
        private List<IAppStateAware> AppStateAwareViews { get; set; } = new List<IAppStateAware>();

        protected DeviceSelection DeviceSelection { get; set; }

        private bool _HasScrollableElement = false;
        public bool HasScrollableElement { get { return _HasScrollableElement; } set { this._HasScrollableElement = value; } }

        public ContentUIPage(ViewContainer container, MainMenu mainMenu, ContextMenuStyle contextMenuStyle, LandaRialication application, DeviceSelection deviceSelection, List<ViewContainer> additionalContainers = null)
            : base(false)
        {
            Container = container;
            MainMenu = mainMenu;
            ContextMenuStyle = contextMenuStyle;
            LandaRialication = application;
            DeviceSelection = deviceSelection;
            this.PageContainers = additionalContainers;
            // The error message service is resolved once from the IoC container here and used to
            // report stream configuration errors.
            this.ErrorMessageService = Resolver.Resolve<ErrorMessageService>();
        }

        /// <summary>
        /// The stored page type is read by the language switch handler when it decides which pages
        /// to pop from the navigation stack.
        /// </summary>
        public override void SetPageType(BaseContentPage.PageTypes type)
        {
            this.pageType = type;
        }

        /// <summary>
        /// The order matters: InitFirst creates the view registries and id mappings that
        /// CreateUIStructure hands to OnCreateUIStructure for filling, and only then are the async
        /// init steps awaited.
        /// </summary>
        public virtual async Task InitPage()
        {
            InitFirst();
            CreateUIStructure(Container);
            await InitSecond();
            await InitLast();
        }

        protected virtual async Task InitLast()
        { 
        
        }

        protected virtual async Task InitSecond()
        {
           // Checks reachability for the application id before InitLast runs.
           await IsNorsalixServerReachable(LandaRialication.Id);
        }

        protected virtual void InitFirst()
        {
            InitContainerViews();

            // A null source means a TitleMessage from any sender under the "title" key replaces
            // this page's title.
            MessagingCenter.Subscribe<TitleMessage>(this, "title", (t) =>
            {
                    this.Title = t.Data;
            }, null);
        }

   
        protected virtual void InitContainerViews()
        {
            // Fresh registries are created on every call; the subclass's OnCreateUIStructure adds
            // rendered views to them by id.
            this.DataAwareViews = new Dictionary<string, IDataAware>();
            this.LiveDataAwareViews = new Dictionary<string, ILiveDataAware>();
            this.LifecycleViews = new Dictionary<string, IViewLifecycle>();
            this.InitContainerViewMappings();
        }

        protected void InitContainerViewMappings()
        {
            // Additional page containers are mapped before the root, so when ids collide the
            // root's descendants overwrite them.
            if (PageContainers != null)
            {
                foreach (ViewContainer c in PageContainers)
                {
                    MapNavigationIds(c);
                }
            }
            // The root itself is not added to the mapping (isRoot), but its descendants are;
            // navigating to the root id is handled separately by NavigateToIdAsync.
            MapNavigationIds(Container, true);
        }


        private async void CreateUIStructure(ViewContainer container)
        {
            // The drawer and menu are built before the content. The method is called again on
            // orientation change and on RefreshUI to rebuild the whole page from Container.
            BuildContextMenu(container);
            this.Content = OnCreateUIStructure(Container, this.DataAwareViews, this.LiveDataAwareViews, this.LifecycleViews);
        }

        protected void BuildContextMenu(ViewContainer container)
        {
            HeaderListView = GetHeaderMenuItems();

            // The header height is derived from its row count. For example, a user hint (two
            // labels) plus the language box (one row) gives 3 × 45 = 135.
            navigationDrawer.DrawerHeaderHeight = HeaderListView.Children.Count * 45;
            navigationDrawer.DrawerHeaderView = HeaderListView;
            
            MenuListView = GetMenuItems();

            navigationDrawer.DrawerContentView = MenuListView;

            FooterListView = GetFooterMenuItems();
            // The footer height follows the entry count: one pinned refresh entry gives 50, and a
            // null source gives 0.
            var items = (System.Collections.IList)FooterListView.ItemsSource;
            if (items != null)
            {
                navigationDrawer.DrawerFooterHeight = items.Count * 50; // 50 is itemSize of listview
            }
            else
            {
                navigationDrawer.DrawerFooterHeight = 0;
            }
            navigationDrawer.DrawerFooterView = FooterListView;
            // With the Hamburger item hidden, every toolbar item is removed and no context menu is
            // created, so ContextMenu keeps its previous value.
            if(container.HideHamburgerMenuItem)
            {
                ToolbarItems.Clear();
                return;
            }

            // The menu gets NavigateToIdAsync and HideContextMenu as callbacks, so its entries
            // navigate through this page and close the menu themselves.
            ContextMenu = new ContextMenuLayout(MainMenu, container.ContextMenu, NavigateToIdAsync, this.HideContextMenu, ContextMenuStyle, GetSystemMenu());

            if (ContextMenu.IsEmpty)
            {
                ToolbarItems.Remove(ContextMenuToolbarItem);
            }
        }

        protected override void OnCreateToolbar(ref List<ToolbarItem> items)
        {
                // The secondary toolbar item flips IsContextMenuVisible on each tap, and that
                // setter opens or closes the drawer or popup.
                var toolbarItem = new ToolbarItem
                {
                    Order = ToolbarItemOrder.Secondary,
                    Text = Loca.Get("☰"),
                    Command = new Command(() =>
                    {
                        IsContextMenuVisible = !IsContextMenuVisible;
                    })
                };
                items.Add(toolbarItem);
        }

        

        /// <summary>
        /// Builds the drawer header. It is empty unless the device's context menu config has a
        /// header section, which can add a logged-in hint and a language picker.
        /// </summary>
        protected virtual StackLayout GetHeaderMenuItems()
        {
                StackLayout headerMenuListView = new StackLayout();
                headerMenuListView.Orientation = StackOrientation.Vertical;
                headerMenuListView.BackgroundColor = Color.White;
                ContextMenuConfig menuConfig = null;
                if(uiBase!=null && uiBase.DeviceSelection != null && uiBase.DeviceSelection.ContextMenuConfig!=null)
                {
                    menuConfig = uiBase.DeviceSelection.ContextMenuConfig;
                }

                if (menuConfig != null)
                {
                    if (menuConfig.HeaderMenu != null)
                    {
                        if (menuConfig.HeaderMenu.ShowUserHint)
                        {
                            // The shown identity depends on the login type: with stored SSO
                            // credentials it is the saved user email, otherwise it is the current
                            // client user's name.
                            var norsaLixClient = Resolver.Resolve<ITMatixClient>();
                            var applicationData = new ApplicationData();
                            applicationData.Load();
                            var user = norsaLixClient.GetCurrentUser();
                            var sso = applicationData.SSOCredentials;
                            string loggedInHint = "";
                            if (sso != null)
                            {
                                loggedInHint = applicationData.UserEmail;
                            }
                            else
                            {
                                loggedInHint = user.UserName;
                            }
                            Label lblUserHint = new Label();
                            lblUserHint.Text = Language.Language.Instance.GetText("SETTINGS_MENU_LOGGED_IN_HINT");
		                    lblUserHint.FontSize = 12;
		                    lblUserHint.TextColor = Color.Red;
                            lblUserHint.HorizontalTextAlignment = TextAlignment.Start;
		                    headerMenuListView.Children.Add(lblUserHint);

                            headerMenuListView.Padding = new Thickness(15, 20, 15, 5);

                            //Logged in with
                            Label lblLoggedInHint = new Label();
                            lblLoggedInHint.Text = loggedInHint;
                            lblLoggedInHint.MaxLines = 1;
                            lblLoggedInHint.LineBreakMode = LineBreakMode.TailTruncation;
                            lblLoggedInHint.FontSize = 16;
                            lblLoggedInHint.FontAttributes = FontAttributes.Bold;
                            lblLoggedInHint.TextColor = Color.Black;
                            lblLoggedInHint.HorizontalTextAlignment = TextAlignment.Start; ;
                            headerMenuListView.Children.Add(lblLoggedInHint);
                        }
                        if (menuConfig.HeaderMenu.ShowLanguageBox)
                        {
                            StackLayout languageContainer = new StackLayout()
                            {
                                Orientation = StackOrientation.Horizontal
                            };
                            SfComboBox language = new SfComboBox();
                            language.HeightRequest = 40;
                            language.WidthRequest = 200;
                            language.Margin = new Thickness(0, 10, 10, 0);
                            languageContainer.Children.Add(language);
                            headerMenuListView.Children.Add(languageContainer);
                            // The current language tag is converted to its native name, because
                            // the combo box lists native names and the selection handler compares
                            // against this field.
                            currentLanguage = Language.Language.Instance.CurrentLanguage;
                            currentLanguage = Language.Language.Instance.GetNativeNameFromLanguageTag(currentLanguage);
                            List<string> langs = Language.Language.Instance.GetSupportedLanguagesByNativeName().Values.ToList();

                            language.ComboBoxSource = langs;
                            // The current language is preselected by matching native names; if
                            // none matches, the selection stays null.
                            language.SelectedItem = language.ComboBoxSource.FirstOrDefault(lang => currentLanguage.Equals(lang));
                            language.SelectedValue = language.ComboBoxSource.FirstOrDefault(lang => currentLanguage.Equals(lang));
                            language.SelectionChanged += language_SelectionChanged;
                        }
                    }
                }

                return headerMenuListView;
        }

        private string currentLanguage;

        /// <summary>
        /// Switches the app language when the user picks a different native name. It saves the
        /// matching language tag, notifies listeners, and unwinds the navigation stack back to the
        /// applications page.
        /// </summary>
        void language_SelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            SfComboBox cBox = (SfComboBox)sender;
            var applicationData = new ApplicationData();
            applicationData.Load();

            string selectedLang = cBox.Text;
            // An empty combo text, or a choice equal to the current language, does nothing.
            if (!selectedLang.Equals(""))
            {
                if (!(currentLanguage.Equals(selectedLang)))
                {
                    if (navigationDrawer != null)
                    {
                        if (navigationDrawer.IsOpen)
                            navigationDrawer.ToggleDrawer();
                    }
                    var dataService = Resolver.Resolve<IDataPersistenceService>();

                    Dictionary<string, string> dict = new Dictionary<string, string>();
                    dict = Language.Language.Instance.GetSupportedLanguagesByNativeName();
                    // Reverse lookup from native name to language tag: the first dictionary entry
                    // whose value matches gives its key, or null if none matches.
                    selectedLang = dict.FirstOrDefault(x => x.Value == selectedLang).Key;
                    // Stored under "app_language" through the persistence service before the
                    // language is switched in memory.
                    dataService.Save("app_language", selectedLang);
                    Language.Language.Instance.CurrentLanguage=selectedLang;
                    Language.Language.Instance.NotifyLanguageChange();
                    List<BaseContentPage> navigationStack = new List<BaseContentPage>();

                    foreach (BaseContentPage page in this.Navigation.NavigationStack)
                    {
                        navigationStack.Add(page);
                    }
                    // The stack is walked from the top down. For example, [Login, Applications,
                    // UIPage, SubPage] queues pops for SubPage and UIPage, then flags Applications
                    // to reload its last app and stops.
                    navigationStack.Reverse();

                    foreach (BaseContentPage page in navigationStack)
                    {
                        if (page.pageType == BaseContentPage.PageTypes.APPLICATIONSPAGE)
                        {
                            (page as ApplicationsPage).LoadLastApp = true;
                            break;
                        }
                        else if (page.pageType != BaseContentPage.PageTypes.LOGINPAGE)
                        {
                            // Each pop is queued on the main thread rather than awaited, so all
                            // pops are scheduled before any has run.
                            Device.BeginInvokeOnMainThread(async () => await Navigation.PopAsync());
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Builds the main drawer list. It optionally groups entries by their group string, adds
        /// one entry per main-menu link, and adds a refresh entry when it is not pinned to the
        /// footer.
        /// </summary>
        protected virtual SfListView GetMenuItems()
        {
            var menuListView = new SfListView();
            ContextMenuConfig menuConfig = null;
            if (uiBase != null && uiBase.DeviceSelection != null && uiBase.DeviceSelection.ContextMenuConfig != null)
            {
                menuConfig = uiBase.DeviceSelection.ContextMenuConfig;
            }

            ObservableCollection<MenuEntry> menuEntries = new ObservableCollection<MenuEntry>();

            // Default group header with an expand icon; it is replaced below when grouping is
            // configured.
            menuListView.GroupHeaderTemplate = new DataTemplate(() =>
            {
                var groupHeadertextView = new StackLayout();
                groupHeadertextView.Orientation = StackOrientation.Horizontal;
                groupHeadertextView.Padding = new Thickness(10, 0, 10, 0);
                var expandIconBinding = new Binding("IsExpand");
                expandIconBinding.Converter = new ExpandedIconConverter();
                Label lblExpandIcon = new Label();
                lblExpandIcon.SetBinding(Label.TextProperty, expandIconBinding);
                groupHeadertextView.Children.Add(lblExpandIcon);

                Label lblGroupKey = new Label();
                lblGroupKey.FontAttributes = FontAttributes.Bold;
                lblGroupKey.SetBinding(Label.TextProperty, new Binding("Key"));
                groupHeadertextView.Children.Add(lblGroupKey);

                return groupHeadertextView;
            });

            menuListView.ItemSize = 50;
            menuListView.ItemsSource = menuEntries;
            menuListView.SelectionGesture = TouchGesture.Tap;
            menuListView.SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Single;
            menuListView.SelectionChanged += ListView_SelectionChanged;
            menuListView.IsScrollingEnabled = true;
            menuListView.BackgroundColor = Color.White;
            menuListView.ItemTemplate = new DataTemplate(() =>
                {
                    var itemTemplateView = new StackLayout();
                    itemTemplateView.Orientation = StackOrientation.Horizontal;
                    itemTemplateView.Padding = new Thickness(25, 0, 10, 0);
                    Label nameLabel = new Label();
                    nameLabel.SetBinding(Label.TextProperty, new Binding("entryName"));
                    itemTemplateView.Children.Add(nameLabel);
                    return itemTemplateView;
                });

            if (menuConfig != null)
            {
                // Entries are grouped by entryGroupString, so links and system actions appear
                // under their localized group titles.
                if (menuConfig.GroupingConfig.GroupMenuItems)
                {
                    menuListView.DataSource.GroupDescriptors.Add(new Syncfusion.DataSource.GroupDescriptor()
                    {
                        PropertyName = "entryGroupString"
                    });

                    menuListView.GroupHeaderTemplate = new DataTemplate(() =>
                    {
                        var groupHeadertextView = new StackLayout();
                        groupHeadertextView.Margin = new Thickness(15, 0, 10, 0);
                        groupHeadertextView.Orientation = StackOrientation.Horizontal;
                        // The expand icon is shown only when groups can be collapsed, which
                        // matches setting AllowGroupExpandCollapse below.
                        if(menuConfig.GroupingConfig.GroupExpandable)
                        {
                            var expandIconBinding = new Binding("IsExpand");
                            expandIconBinding.Converter = new ExpandedIconConverter();
                            Label lblExpandIcon = new Label();
                            lblExpandIcon.SetBinding(Label.TextProperty, expandIconBinding);
                            groupHeadertextView.Children.Add(lblExpandIcon);
                        }

                        Label lblGroupKey = new Label();
                        lblGroupKey.FontAttributes = FontAttributes.Bold;
                        lblGroupKey.SetBinding(Label.TextProperty, new Binding("Key"));
                        groupHeadertextView.Children.Add(lblGroupKey);
                        return groupHeadertextView;
                    });
                    if (menuConfig.GroupingConfig.GroupExpandable)
                    {
                        menuListView.AllowGroupExpandCollapse = true; 
                    }
                }

                // Both link entries and the unpinned refresh entry are added only when the
                // navigation menu is active.
                if (menuConfig.NavMenu.IsActive)
                {
                    var mainMenu = uiBase.UIStructure.MainMenu;
                    if (menuConfig != null)
                    {
                        foreach (var link in mainMenu.Links)
                        {
                            menuEntries.Add(new MenuEntry()
                            {
                                entryIcon = null,
                                entryName = link.Text,
                                entryCommand = new Command(async () =>
                                {
                                    // Each link's command captures that iteration's link and
                                    // navigates to its target id.
                                    await this.NavigateToIdAsync(link.Link);
                                }),
                                entryGroupID = 4,
                                entryGroupString = Language.Language.Instance.GetText("LINK_MENU")
                            });
                        }
                    }

                    if (menuConfig.ActionMenu.RefreshData.ShowItem && !menuConfig.ActionMenu.RefreshData.PinToBottom)
                    {
                        menuEntries.Add(new MenuEntry()
                        {
                            entryIcon = null,
                            entryName = Language.Language.Instance.GetText("REFRESH_DATA"),
                            entryCommand = new Command(async () =>
                            {
                                await this.RefreshData();
                            }),
                            entryGroupID = 3,
                            entryGroupString = Language.Language.Instance.GetText("SYSTEM_MENU")
                        });
                    }
                }   
            }

            return menuListView;
        }
        /// <summary>
        /// Builds the footer list, which holds only the refresh entry when it is pinned to the
        /// bottom; otherwise the list stays empty and its height is set to zero.
        /// </summary>
        protected virtual SfListView GetFooterMenuItems()
        {
            var menuListView = new SfListView();
            ContextMenuConfig menuConfig = null;
            if (uiBase != null && uiBase.DeviceSelection != null && uiBase.DeviceSelection.ContextMenuConfig != null)
            {
                menuConfig = uiBase.DeviceSelection.ContextMenuConfig;
            }
            ObservableCollection<MenuEntry> menuEntries = new ObservableCollection<MenuEntry>();
            menuListView.ItemSize = 50;
            menuListView.ItemsSource = menuEntries;
            menuListView.BackgroundColor = Color.White;
            menuListView.SelectionGesture = TouchGesture.Tap;
            menuListView.SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Single;
            menuListView.SelectionChanged += ListView_SelectionChanged;
            menuListView.IsScrollingEnabled = true;
            menuListView.ItemTemplate = new DataTemplate(() =>
            {
                var itemTemplateView = new StackLayout();
                itemTemplateView.Orientation = StackOrientation.Horizontal;
                itemTemplateView.Padding = new Thickness(25, 0, 10, 0);

                Label nameLabel = new Label();
                nameLabel.SetBinding(Label.TextProperty, new Binding("entryName"));
                itemTemplateView.Children.Add(nameLabel);
                return itemTemplateView;
            });
            if (menuConfig != null)
            {
                if (menuConfig.ActionMenu.RefreshData.ShowItem && menuConfig.ActionMenu.RefreshData.PinToBottom)
                {
                    menuEntries.Add(new MenuEntry()
                    {
                        entryIcon = null,
                        entryName = Language.Language.Instance.GetText("REFRESH_DATA"),
                        entryCommand = new Command(async () =>
                        {
                            await this.RefreshData();
                        }),
                        entryGroupID = 3
                    });
                }
            }
            return menuListView;
        }

        /// <summary>
        /// Runs the tapped entry's command after closing the menu. It then clears the selection, so
        /// the list keeps no selected entry.
        /// </summary>
        private void ListView_SelectionChanged(object sender, ItemSelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                MenuEntry menuItem = e.AddedItems[0] as MenuEntry;
                if(IsContextMenuVisible)
                IsContextMenuVisible = false;
                menuItem.entryCommand.Execute(null);
                ((sender as SfListView).SelectedItems as ObservableCollection<object>).Clear();
            }
        }

        /// <summary>
        /// No system entries by default; subclasses return label-to-command pairs for the context
        /// menu.
        /// </summary>
        protected virtual Dictionary<string, Command> GetSystemMenu()
        {
            return new Dictionary<string, Command>(0);
        }

        protected virtual async Task RefreshData()
        {
            this.HideContextMenu();
            this.ToggleActivityIndicator(true);
            // The reload is forced. Because of ConfigureAwait(false) the code that follows may not
            // run on the UI thread, so the activity indicator is hidden via the main thread.
            await ReloadDataAsync(true).ConfigureAwait(false);
            Device.BeginInvokeOnMainThread(() => this.ToggleActivityIndicator(false));
        }

        private void ReloadContextMenuFilters()
        {
            if (Container.ContextMenu != null && Container.ContextMenu.Filters != null)
            {
                // Filters are reloaded only when the root container defines a context menu with
                // filters, and they call back into FilterDataInViewAsync.
                this.ContextMenu.ReloadFilters(this.Container.Id, FilterDataInViewAsync, Container.ContextMenu.Filters, this.ContextMenuStyle);
            }
        }

        private async Task ShowJobsAsync()
        {
            await Navigation.PushAsync(this._pageNavigation.GetPage<JobsPage>());
        }

        /// <summary>
        /// Opens reporting streams, optionally re-renders after a server visibility check, resumes
        /// all views, then reloads data. The reload is forced only on the first appearance after a
        /// device selection.
        /// </summary>
        protected async override void OnAppearing()
        {
            await InitReportingStreams();
            if (Container.CheckVisibilityOnCreate)
            {
                // When the visibility check is used, the check and the re-render are queued on the
                // main thread. In this branch base.OnAppearing is not called.
                Device.BeginInvokeOnMainThread(async () =>
            {
                    await CheckContainerVisibility(Container);
                    Content = OnCreateUIStructure(Container, this.DataAwareViews, this.LiveDataAwareViews, this.LifecycleViews);
                });
            }
            else
            {  
                base.OnAppearing();
            }

            // OnResumed is async void, so its own InitReportingStreams call is not awaited. After
            // the call above it opens streams again only if no client was registered.
            OnResumed();
            foreach (IViewLifecycle viewLifecycle in LifecycleViews.Values)
            {
                viewLifecycle.OnAppearing();
            }
            foreach (IDataAware dataAwareView in DataAwareViews.Values)
            {
                dataAwareView.ResumeReload();
            }

            // The device-selection flag is consumed here, so only the first appearance after
            // selecting a device forces a full reload.
            if (IsDeviceSelectionPage)
            {
                IsDeviceSelectionPage = false;
                await this.ReloadDataAsync(true).ConfigureAwait(false);
            }
            else
            {
                await this.ReloadDataAsync(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Starts every data-aware reload at once and then awaits them in order; live views restart
        /// their streams synchronously in between.
        /// </summary>
        public virtual async Task ReloadDataAsync(bool force)
        {

            List<Task> tasks = new List<Task>();

            try
            {
                foreach (IDataAware dataAwareView in this.DataAwareViews.Values)
                {
                    tasks.Add(dataAwareView.ReloadDataAsync(force));
                }

                foreach (ILiveDataAware liveView in this.LiveDataAwareViews.Values)
                {
                    liveView.ReloadStream();
                }

                // An exception from any awaited reload is caught below, and the tasks after it in
                // the list are no longer awaited.
                foreach (var task in tasks)
                {
                    await task.ConfigureAwait(false);
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reloads only the data-aware views whose CallbackGroup equals wfGroup. Views without a
        /// group never match, even when wfGroup is blank.
        /// </summary>
        public virtual async Task ReloadWorkflowGroupAsync(View sender, string wfGroup)
        {
            List<Task> tasks = new List<Task>();

            try
            {
                foreach (IDataAware dataAwareView in this.DataAwareViews.Values)
                {
                    if (!string.IsNullOrWhiteSpace(dataAwareView.CallbackGroup) && dataAwareView.CallbackGroup == wfGroup)
                    {
                        tasks.Add(dataAwareView.ReloadDataAsync(false));
                    }
                }

                for (int i = 0; i < tasks.Count; i++)
                {
                    await tasks[i].ConfigureAwait(false);
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Applies a context menu filter to one view and reloads it without forcing. An id with no
        /// registered view is ignored.
        /// </summary>
        private async Task FilterDataInViewAsync(string id, string filterId, bool enabled)
        {
            if (this.DataAwareViews.ContainsKey(id))
            {
                this.DataAwareViews[id].SetFilter(filterId, enabled);
                await this.DataAwareViews[id].ReloadDataAsync(false);
            }
        }

        /// <summary>
        /// Streams are stopped first, then the menu is closed, lifecycle views are notified, and
        /// pending reloads are cancelled. Views implementing ICloseable are also closed.
        /// </summary>
        protected override void OnDisappearing()
        {
            this.StopReportingStreams();
            base.OnDisappearing();
            this.IsContextMenuVisible = false;

            foreach (IViewLifecycle viewLifecycle in LifecycleViews.Values)
            {
                viewLifecycle.OnDisappearing();
            }

            if (this.DataAwareViews != null)
            {
                foreach (IDataAware dataAwareView in this.DataAwareViews.Values)
                {
                    dataAwareView.CancelReload();
                    var closeableView = dataAwareView as ICloseable;
                    if (closeableView != null)
                    {
                        closeableView.Close();
                    }
                }
            }

            // After this, OnResumed and OnSuspended reach no views until they are attached again.
            AppStateAwareViews.Clear();

        }

        /// <summary>
        /// Recursively registers container ids. Blank ids end the walk for that subtree.
        /// "container" children are plain descendants, and "tabcontainer" children also get their
        /// ParentContainer set, which makes NavigateToIdAsync switch tabs for them.
        /// </summary>
        private void MapNavigationIds(ViewContainer container, bool isRoot = false)
        {
            if (String.IsNullOrWhiteSpace(container.Id))
            {
                return;
            }
            if (!isRoot)
            {
                this.IdToContainerMapping[container.Id] = container;
            }

            if (container.ContainerType == "container")
            {
                var baseContainer = container as BaseContainer;
                if (baseContainer != null && baseContainer.Children != null)
                {
                    foreach (var child in baseContainer.Children)
                    {
                        if(!string.IsNullOrWhiteSpace(child.Id))
                        {
                            // The child is registered here and again at the start of its own
                            // recursive call; both write the same entry.
                            this.IdToContainerMapping[child.Id] = child;
                            MapNavigationIds(child);
                        }
                        
                    }
                }
            }
            if (container.ContainerType == "tabcontainer")
            {
                var baseContainer = container as TabContainer;

                foreach (var child in baseContainer.Children)
                {
                    if (!string.IsNullOrWhiteSpace(child.Id))
                    {
                        this.IdToContainerMapping[child.Id] = child;
                        child.ParentContainer = baseContainer;
                        MapNavigationIds(child);
                    }
                }
            }
        }

 
        /// <summary>
        /// Also closes the drawer directly, which covers the case where the drawer was opened
        /// without going through IsContextMenuVisible.
        /// </summary>
        protected void HideContextMenu()
        {
            this.IsContextMenuVisible = false;
            if (navigationDrawer != null)
            {
                if (navigationDrawer.IsOpen)
                    navigationDrawer.ToggleDrawer();
            }
        }

        /// <summary>
        /// Navigate to the page containing a view referenced by its id
        /// </summary>
        /// <param name="id"></param> The unique id of the view
        /// <returns></returns>
        public async Task NavigateToIdAsync(string id)
        {
            await NavigateToIdAsync(id, null);
        }

        /// <summary>
        /// Resolves an id in order: the current root does nothing, a tab child switches tabs, and a
        /// known container opens a sub page. Otherwise the navigation stack is searched for a page
        /// that owns the id.
        /// </summary>
        public async Task NavigateToIdAsync(string id, ContentUIPage callingPage)
        {
            if (IsContextMenuVisible)
                IsContextMenuVisible = false;
            if (id == null)
            {
                await DisplayAlert("Navigation Error", "Id is null", "Ok");
                return;
            }
            // The page already shows this container, so there is nothing to navigate to.
            if (Container.Id == id)
            {
                return;
            }

            if (IdToContainerMapping.ContainsKey(id) && IdToContainerMapping[id].ParentContainer is TabContainer)
            {
                BottomNavigationContainer.NavigateToTabWithId(id);
            }
            else if (IdToContainerMapping.ContainsKey(id))
            {
                var nextContainer = IdToContainerMapping[id];
                if(this.IdToContainerMapping[id].ParentContainer != null && this.IdToContainerMapping[id].ParentContainer.ContainerType == "tabcontainer")
                {
                    // A container whose parent is marked "tabcontainer" but is not a TabContainer
                    // instance opens a sub page for the parent instead of itself.
                    nextContainer = this.IdToContainerMapping[id].ParentContainer;
                }

                if (callingPage != null)
                {
                    // we are triggered by a container on another page -> navigate to subpage with current context
                    ApplicationSubPage page = new ApplicationSubPage(nextContainer, MainMenu, ContextMenuStyle, LandaRialication, DeviceSelection);
                    await page.InitPage();
                    await callingPage.Navigation.PushAsync(page, false);
                }
                else
                {
                    // we navigate to a sub container of a known view via click on menu entry, button, navigation string command (e.g. from click reaction)
                    ApplicationSubPage page = new ApplicationSubPage(nextContainer, MainMenu, ContextMenuStyle, LandaRialication, DeviceSelection);
                    await page.InitPage();
                    await Navigation.PushAsync(page, false);
                }

            }
            else
            {
                // Walks down the stack from the page under this one, and never checks the bottom
                // page at index 0. For example, with 5 pages the walk checks index 3 first, then
                // index 2, then index 1.
                bool found = false;
                int currentDepth = this.Navigation.NavigationStack.Count;
                while (currentDepth > contentUIPagesRootNavigationDepth)
                {
                    Page currentPageToCheck = this.Navigation.NavigationStack[currentDepth - 2];
                    ContentUIPage pageToCheck = currentPageToCheck as ContentUIPage;
                    if (pageToCheck != null)
                    {
                        currentDepth--;
                        if (pageToCheck.Container.Id == id)
                        {
                            // container with id is on this page
                            found = true;
                            // remove any potential intermediate pages
                            // e.g using jumpToId inside an activity listview to jump back to a overview page
                            int depth = this.Navigation.NavigationStack.Count - currentDepth - 1;
                            // depth counts the pages between the match and this page. For example,
                            // with 5 pages and a match at index 2, currentDepth is 3 and depth is
                            // 5 − 3 − 1 = 1, so index 3 is removed before this page is popped.
                            if (depth > 0)
                            {
                                int currentStackSize = this.Navigation.NavigationStack.Count;
                                for (int pageToRemove = 1; pageToRemove <= depth; pageToRemove++)
                                {
                                    this.Navigation.RemovePage(this.Navigation.NavigationStack[currentStackSize - (pageToRemove + 1)]);
                                }
                            }

                            await Navigation.PopAsync();
                            break;
                        }

                        // The owning page navigates on behalf of the original caller, so the sub
                        // page is pushed onto the calling page's navigation.
                        if (pageToCheck.HasChildWithId(id))
                        {
                            found = true;
                            if (callingPage != null)
                            {
                                await pageToCheck.NavigateToIdAsync(id, callingPage);
                            }
                            else
                            {
                                await pageToCheck.NavigateToIdAsync(id, this);
                            }
                            break;
                        }
                    }
                    else
                    {
                        // Pages that are not ContentUIPage are skipped after the alert, and the
                        // search continues below them.
                        currentDepth--;
                        await DisplayAlert("Navigation Error", "Implementation error, UI pages must inherit from AbstractContentUIPage - type was: " + currentPageToCheck.GetType(), "Ok");
                    }
                }
                if (!found)
                {
                    await DisplayAlert("Navigation Error", "Unable to find view with id " + id, "Ok");
                }
            }
        }

        /// <summary>
        /// On rotation the page is resized to the layout size, the menu is closed, and the
        /// data-aware, lifecycle and app-state registries are cleared. The UI is then rebuilt from
        /// Container and reloaded without forcing.
        /// </summary>
        protected override void OnOrientationChanged()
        {
            base.WidthRequest = UITools.LayoutWidth;
            base.HeightRequest = UITools.LayoutHeight;

            if (this.IsContextMenuVisible)
            {
                this.IsContextMenuVisible = false;
            }

            // screen has been rotated
            // we cannot rely on the xf layout engine as it has the habit of calling callbacks multiple times
            // hence handle this callMundo entirely on our own

            DataAwareViews.Clear();
            LifecycleViews.Clear();
            AppStateAwareViews.Clear();

            CreateUIStructure(Container);
            Device.BeginInvokeOnMainThread(async () => await ReloadDataAsync(false));

        }

        /// <summary>
        /// IAppStateAware callback: reopens reporting streams and forwards resume to every attached
        /// view.
        /// </summary>
        public async void OnResumed()
        {
            await InitReportingStreams();
            foreach (IAppStateAware view in AppStateAwareViews)
            {
                view.OnResumed();
            }
        }

        /// <summary>
        /// Streams are stopped before the attached views are suspended.
        /// </summary>
        public void OnSuspended()
        {
            this.StopReportingStreams();
            foreach (IAppStateAware view in AppStateAwareViews)
            {
                view.OnSuspended();
            }
        }

        public void Attach(IAppStateAware appStateAware)
        {
            AppStateAwareViews.Add(appStateAware);
        }

        /// <summary>
        /// Used by NavigateToIdAsync on lower pages; only ids in this page's mapping count, and the
        /// page's own root id is not in it.
        /// </summary>
        private bool HasChildWithId(string id)
        {
            return this.IdToContainerMapping.ContainsKey(id);
        }

        protected async Task CheckContainerVisibility(ViewContainer container)
        {
            await this.NorsaLixClient.CheckVisibility(container);
        }

        /// <summary>
        /// Fetches the application's UI structure again and swaps in the element with screenId. It
        /// then rebuilds the id mappings and, on the main thread, the registries and content,
        /// followed by a forced reload.
        /// </summary>
        protected async Task RefreshUI(string screenId)
        {
            var result = await this.NorsaLixClient.GetUIStructureAsync(this.LandaRialication.Id, false);

            ViewContainer newContainer = result.UIBase.UIStructure.Elements.Find(e => e.Id == screenId);
            // If the id is not in the new structure, an alert is shown and the current UI stays
            // unchanged.
            if (newContainer == null)
            {
                await DisplayAlert("Refresh error.", "Unable to find view with id " + screenId, "Ok");
                return;
            }

            // The new layout replaces the container, and navigation id mappings are rebuilt.
            this.Container = newContainer;
            this.IdToContainerMapping.Clear();
            // Mappings are rebuilt before the UI, because the rebuilt menu and content navigate
            // through them.
            this.InitContainerViewMappings();
            Device.BeginInvokeOnMainThread(() =>
            {
                DataAwareViews.Clear();
                LiveDataAwareViews.Clear();
                LifecycleViews.Clear();
                AppStateAwareViews.Clear();

                CreateUIStructure(Container);
                ReloadDataAsync(true).ConfigureAwait(false);
            });
        }

        /// <summary>
        /// Opens one reporting client per stream configuration of the root container. This happens
        /// only when no client is currently registered, so repeated appear and resume calls do not
        /// open duplicates.
        /// </summary>
        protected virtual async Task InitReportingStreams()
        {
            if (Container.StreamConfigurations != null)
            {
                if (this.SSEReportingClients == null || this.SSEReportingClients.Keys.Count == 0)
                {
                    this.SSEReportingClients = new Dictionary<string, ReportingClientSSE>();
                    // Device list for every stream: only the stored selected device, or all of the
                    // application's devices.
                    List<string> DeviceUUIDs = await this.PrepareDeviceUUIDsOfInterest(Container.DisplaySelectedDeviceOnly);

                    List<Exception> streamDefinitionExceptions = new List<Exception>();
                    foreach (string configKey in Container.StreamConfigurations.Keys)
                    {
                        ReportingClientSSE reportingClientInstance = new ReportingClientSSE(configKey, this.LandaRialication);
                        ReportingClientConfig config = new ReportingClientConfig
                        {
                            DeviceUUIDs = DeviceUUIDs,
                            FeatureIds = Container.StreamConfigurations[configKey].Features,
                            DatasourceUUID = Container.StreamConfigurations[configKey].DatasourceUUID
                        };
                        try
                        {
                            // First pass: each configuration is validated by a separate client
                            // instance, and failures are collected instead of stopping the loop.
                            await reportingClientInstance.ValidateReportingClientConfig(config);
                        }
                        catch (Exception ex)
                        {
                            streamDefinitionExceptions.Add(ex);
                        }
                    }

                    if (streamDefinitionExceptions.Any())
                    {
                        // Errors are grouped by message, so each distinct message is shown once.
                        // For example, three failing configs with two distinct messages produce
                        // two error messages.
                        var exceptionGroups = streamDefinitionExceptions.GroupBy(x => x.Message);
                        foreach (var exceptionGroup in exceptionGroups)
                        {
                            ErrorMessageService.ShowErrorMessage(exceptionGroup.First());
                            DataViewTools.SetHasData(false); //prevent MS from loading
                        }
                    }
                    else
                    {
                            DataViewTools.SetHasData(true);
                    }

                    // Second pass: new client instances are created for streaming. Nothing is
                    // registered when the device list is empty, so the next call tries again.
                    foreach (string configKey in Container.StreamConfigurations.Keys)
                    {
                        ReportingClientSSE reportingClientInstance = new ReportingClientSSE(configKey, this.LandaRialication);
                        ReportingClientConfig config = new ReportingClientConfig
                        {
                            DeviceUUIDs = DeviceUUIDs,
                            FeatureIds = Container.StreamConfigurations[configKey].Features,
                            DatasourceUUID = Container.StreamConfigurations[configKey].DatasourceUUID
                        };
                        if (config.DeviceUUIDs != null
                            && config.DeviceUUIDs.Count > 0)
                        {
                            reportingClientInstance.MessageReceived += ProcessNewMessage;
                            SSEReportingClients.Add(configKey, reportingClientInstance);
                            // The stream is started on a thread-pool task that is not awaited, and
                            // exceptions thrown while starting it are discarded.
                            Task.Run(async () =>
                            {
                                try
                                {
                                        await reportingClientInstance.SetConfigAndStartDataStream(config);
                                }
                                catch (Exception)
                                {
                                }
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stops every client, unsubscribes this page, and leaves an empty dictionary, which lets
        /// the next InitReportingStreams open fresh clients.
        /// </summary>
        protected virtual void StopReportingStreams()
        {
            if (this.SSEReportingClients != null)
            {
                foreach (KeyValuePair<string, ReportingClientSSE>entry in this.SSEReportingClients)
                {
                    entry.Value.StopDataStream();
                    entry.Value.MessageReceived -= ProcessNewMessage;
                }
                this.SSEReportingClients = new Dictionary<string, ReportingClientSSE>();
            }
        }

        /// <summary>
        /// Routes a stream message to each data-aware view whose stream config key matches the
        /// sending client. This happens only when the container shows the selected device only.
        /// </summary>
        public async void ProcessNewMessage(object sender, ReportingMessageBase message)
        {
            ReportingClientSSE rcli = sender as ReportingClientSSE;
            if (rcli != null)
            {
                StreamData streamData = JsonConvert.DeserializeObject<StreamData>(message.jsonRawData);
                var streamConfig = rcli.StreamConfigKey;
                if (streamData.deviceFeatures == null || !streamData.deviceFeatures.Any())
                {
                    return;
                }

                Task processTask = null;
                var viewsSnapshot = new TaskCompletionSource<List<KeyValuePair<string, IDataAware>>>();
                // The view registry is read on the main thread, where rebuilds clear and refill
                // it, and the loop works on that snapshot.
                Device.BeginInvokeOnMainThread(() => viewsSnapshot.SetResult(this.DataAwareViews.ToList()));
                foreach (KeyValuePair<string, IDataAware> entry in await viewsSnapshot.Task)
                {
                    StreamDataConfig viewStreamConfig = entry.Value.GetStreamConfig();
                    if (viewStreamConfig != null && viewStreamConfig.ConfigKey == streamConfig && this.Container.DisplaySelectedDeviceOnly)
                    {
                        StreamProcessTasks.TryGetValue(entry.Key, out processTask);
                        // A view whose previous processing task is still running skips this
                        // message. For example, two messages arriving during one long
                        // ProcessStreamData call are both dropped for that view.
                        if (processTask == null || processTask.IsCompleted || processTask.IsFaulted || processTask.IsCanceled)
                        {
                                    var reducedDeviceFeatures = new Dictionary<string, List<FeatureValue>>();
                                    // Only the first device in the message is read (ElementAt(0)),
                                    // and only when the container shows the selected device only;
                                    // its features are cut to those the view's stream config
                                    // lists. Messages without device features were skipped above.
                                    var listFeatureValues = streamData.deviceFeatures.ElementAt(0).Value.Where((FeatureValue f) => viewStreamConfig.Features.Contains(f.featureId)).ToList();
                                    reducedDeviceFeatures.Add(streamData.deviceFeatures.Keys.ElementAt(0), listFeatureValues);
                                    // The new task replaces the stored one, so the next message
                                    // for this view waits on this task's completion check.
                                    processTask = entry.Value.ProcessStreamData(reducedDeviceFeatures);
                                    StreamProcessTasks[entry.Key] = processTask;
                                    // Short pause between views after handing off a message.
                                    await Task.Delay(10);
                        }
                        else
                        {
                            await Task.Delay(10);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a one-element list holding the stored selected device UUID, or every device UUID
        /// across all device groups of the application.
        /// </summary>
        private async Task<List<string>> PrepareDeviceUUIDsOfInterest(bool displaySelectedDeviceOnly)
        {
            if (displaySelectedDeviceOnly)
            {
                string selectedDeviceUUID = Resolver.Resolve<IKeyValueStoreService>().Load(DefaultSettings.UrlPlaceholderDeviceUUID);
                return new List<string> { selectedDeviceUUID };
            }
            // Device groups are flattened into one list, and only the UUIDs are kept.
            return (await this.NorsaLixClient.GetDevicesAsync(this.LandaRialication.Id, true, true, false)).ResultList
                .SelectMany((DeviceGroup g) => g.Devices).ToList().Select(d => d.UUID).ToList();
        }
    }   
}
