/*
 * Builds a slide-in context menu as one horizontal row. On the left is a transparent button that
 * hides the menu when tapped. On the right is a bordered, vertically scrolling panel that holds up
 * to three sections, all assembled once in the constructor: an optional foldable main menu of
 * navigation links, an optional foldable system menu of commands, and an optional filter area
 * under the context menu's heading. Fold state lives in two flags whose setters toggle a section's
 * visibility and swap its arrow label, so those labels must exist before the setters run. The
 * filter area starts empty and is filled, and refilled, only through ReloadFilters, which needs
 * the constructor to have received a context menu.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Views;
using Xamarin.Forms;
using XLabs.Ioc;
using NorsaLix.BaseKit.Utils.Tools;
using Size = NorsaLix.BaseKit.Elements.Size;

namespace NorsaLix.BaseKit.Layouts
{
    public class ContextMenuLayout: StackLayout
    {
        /// <summary>
        /// Share of the width given to the menu panel; the hide button gets the remaining share (1
        /// - 0.8 = 0.2).
        /// </summary>
        private const double contextMenuWidthFactor = 0.8;

        /// <summary>
        /// Arrow glyphs that show fold state; the system menu heading uses the same pair.
        /// </summary>
        private const string mainMenuFoldedIndicator = "▶";
        private const string mainMenuUnfoldedIndicator = "▼";

        /// <summary>
        /// Both flags start false, which matches the unfolded arrow each heading shows when it is
        /// built.
        /// </summary>
        private bool isMainMenuFolded;
        private bool isSystemMenuFolded;
        
        private StackLayout LayoutMainMenu { get; set; }
        private StackLayout LayoutSystemMenu { get; set; }

        private ScrollView ScrollViewContainerMenu { get; set; }
        private StackLayout LayoutContainerMenu { get; set; }
        private Label LabelFoldIndicator { get; set; }
        private Label LabelSystemFoldIndicator { get; set; }

        /// <summary>
        /// LayoutMainMenu is null when the main menu had no links, so then only the arrow changes.
        /// LabelFoldIndicator must already exist; that holds because this setter is only called
        /// after the main menu heading is built.
        /// </summary>
        private bool IsMainMenuFolded 
        {
            get => isMainMenuFolded;
            set {
                isMainMenuFolded = value;
                if (LayoutMainMenu != null)
                    LayoutMainMenu.IsVisible = !value;
                LabelFoldIndicator.Text = value ? mainMenuFoldedIndicator : mainMenuUnfoldedIndicator;
            }
        }

        /// <summary>
        /// Unlike the main menu setter this has no null check; it relies on CreateSystemMenu having
        /// created LayoutSystemMenu, which happens whenever that method gets a non-null dictionary.
        /// </summary>
        private bool IsSystemMenuFolded
        {
            get => isSystemMenuFolded;
            set
            {
                isSystemMenuFolded = value;
                LayoutSystemMenu.IsVisible = !value;
                LabelSystemFoldIndicator.Text = value ? mainMenuFoldedIndicator : mainMenuUnfoldedIndicator;
            }
        }

        /// <summary>
        /// True only when the constructor added none of the three sections (main menu, non-empty
        /// system menu, context menu).
        /// </summary>
        public bool IsEmpty { get; private set; }

        public ContextMenuLayout(MainMenu mainMenu, ContextMenu contextMenu, Func<string, Task> navigationFunc, Action hideContextMenuAction, ContextMenuStyle contextMenuStyle, Dictionary<string, Command> systemMenu = null)
        {
            // Starts true and is cleared by each section that gets added below.
            IsEmpty = true;
            Orientation = StackOrientation.Horizontal;

            // Sizes this whole row first; the two parts below then split its width 0.8 to 0.2.
            CalculateSize();

            // The panel gets 80 percent of the width and full height, the hide area the other 20
            // percent; the two calls pass different flags, so each size is computed on its own
            // rather than by subtraction.
            Size absoluteSize = UITools.CalculateAbsoluteSize(new Size(contextMenuWidthFactor, 1), false);
            Size absoluteSizeModal = UITools.CalculateAbsoluteSize(new Size(1 - contextMenuWidthFactor, 1), true);

            // Invisible button filling the area outside the panel; a tap there closes the menu
            // through hideContextMenuAction. It is added first, so it sits to the left of the
            // panel in the horizontal row.
            Button buttonHideContextMenu = new Button()
            {
                BackgroundColor = Color.Transparent,
                Text = string.Empty,
                Command = new Command(() => { hideContextMenuAction(); }),
                WidthRequest = absoluteSizeModal.Width,
                HeightRequest = absoluteSizeModal.Height
            };
            Children.Add(buttonHideContextMenu);

            StackLayout stackLayoutContextMenu = new StackLayout();

            // The inner scroll area is smaller than its frame by the border: with a 300x600 frame
            // and BorderSize 2 it requests 298x596.
            ScrollView scrollViewContextMenu = new ScrollView()
            {
                Orientation = ScrollOrientation.Vertical,
                WidthRequest = absoluteSize.Width - contextMenuStyle.BorderSize,
                HeightRequest = absoluteSize.Height - contextMenuStyle.BorderSize * 2,
                BackgroundColor = Color.FromHex(contextMenuStyle.LayoutBackgroundColor)
            };

            // Its background in the border color shows around the inset scroll view and forms the
            // visible border.
            RelativeLayout relativeLayoutContextMenu = new RelativeLayout
            {
                WidthRequest = absoluteSize.Width,
                HeightRequest = absoluteSize.Height,
                BackgroundColor = Color.FromHex(contextMenuStyle.BorderColor),
            };
            // Placed at (BorderSize, BorderSize) with width Width - BorderSize, so it reaches the
            // right edge: the border shows on the left, top and bottom only.
            relativeLayoutContextMenu.Children.Add(scrollViewContextMenu, Constraint.Constant(contextMenuStyle.BorderSize), Constraint.Constant(contextMenuStyle.BorderSize), Constraint.Constant(absoluteSize.Width - contextMenuStyle.BorderSize), Constraint.Constant(absoluteSize.Height - contextMenuStyle.BorderSize * 2));
            Children.Add(relativeLayoutContextMenu);

            // Matches the scroll view's inner width so rows stretch across the panel.
            stackLayoutContextMenu.WidthRequest = absoluteSize.Width - contextMenuStyle.BorderSize;

            stackLayoutContextMenu.BackgroundColor = Color.FromHex(contextMenuStyle.LayoutBackgroundColor);
            stackLayoutContextMenu.Orientation = StackOrientation.Vertical;
            stackLayoutContextMenu.VerticalOptions = LayoutOptions.StartAndExpand;

            if (mainMenu != null)
            {
                IsEmpty = false;
                StackLayout heading = new StackLayout
                {
                    Padding = new Thickness(10, 0, 10, 0),
                    Orientation = StackOrientation.Horizontal,
                    BackgroundColor = Color.FromHex(contextMenuStyle.BackgroundColor)
                };

                // Created before any call to the IsMainMenuFolded setter, which writes to it.
                LabelFoldIndicator = new Label
                {
                    Text = mainMenuUnfoldedIndicator,
                    BackgroundColor = Color.Transparent,
                    TextColor = Color.FromHex(contextMenuStyle.TextColor),
                    WidthRequest = 25,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                heading.Children.Add(LabelFoldIndicator);

                // Tapping the heading title flips the fold state, which hides or shows
                // LayoutMainMenu and swaps the arrow.
                heading.Children.Add(new Button {
                            Text = mainMenu.Heading,
                            TextColor = Color.FromHex(contextMenuStyle.TextColor),
                            BackgroundColor = Color.Transparent,
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            CornerRadius = 0,
                            BorderWidth = 0,
                            BorderColor = Color.Transparent,
                            Command = new Command(() => IsMainMenuFolded = !IsMainMenuFolded)
                });

                stackLayoutContextMenu.Children.Add(heading);

                // Without links no LayoutMainMenu is built, and folding then only changes the
                // arrow.
                if (mainMenu.Links != null)
                {
                    LayoutMainMenu = new StackLayout
                    {
                        Padding = new Thickness(10, 0, 10, 0),
                    };

                    foreach (LinkEntry link in mainMenu.Links)
                    {
                        // Each link is drawn as a label with a text-less transparent button laid
                        // over it, so the whole row is tappable while the label sets font and
                        // color.
                        Label label = new Label
                        {
                            Text = link.Text,
                            TextColor = Color.FromHex(contextMenuStyle.TextColor),
                            FontFamily = FontService.GetNative(contextMenuStyle.FontFamily),
                        };

                        Button button = new Button()
                        {
                            BorderColor = Color.Transparent,
                            CornerRadius = 0,
                            BorderWidth = 0,
                            FontAttributes = link.IsBold ? FontAttributes.Bold : FontAttributes.None,
                            BackgroundColor = Color.Transparent,
                            Command = new Command(async () =>
                            {
                                // Each loop iteration captures its own link, so every button
                                // navigates to the link it was built for.
                                await navigationFunc(link.Link);
                            })
                        };

                        // Proportional bounds (0,0,1,1) with all flags stretch the button over the
                        // whole AbsoluteLayout; because it is added after the label, it lies on
                        // top and receives the taps.
                        AbsoluteLayout.SetLayoutBounds(button, new Rectangle(0, 0, 1, 1));
                        AbsoluteLayout.SetLayoutFlags(button, AbsoluteLayoutFlags.All);
                        AbsoluteLayout absoluteLayout = new AbsoluteLayout
                        {
                            HorizontalOptions = LayoutOptions.Fill
                        };
                        absoluteLayout.Children.Add(label);
                        absoluteLayout.Children.Add(button);

                        LayoutMainMenu.Children.Add(absoluteLayout);
                    }

                    stackLayoutContextMenu.Children.Add(LayoutMainMenu);
                }

                // The main menu opens folded only when a context menu with at least one filter is
                // present; otherwise it stays unfolded.
                IsMainMenuFolded = contextMenu != null && contextMenu.Filters.Count != 0;
            }

            // An empty dictionary adds no system menu and leaves IsEmpty unchanged.
            if (systemMenu != null && systemMenu.Count > 0)
            {
                IsEmpty = false;
                CreateSystemMenu(contextMenuStyle, stackLayoutContextMenu, systemMenu);
            }

            // The filter section is added even when the context menu has no filters yet; its
            // separator, heading and empty list show until ReloadFilters fills it.
            if (contextMenu != null)
            {
                IsEmpty = false;
                // A 5-unit-high separator in the context menu separator color sets the filter
                // section apart from the menus above.
                stackLayoutContextMenu.Children.Add(
                    new BoxView
                    {
                        WidthRequest = 1,
                        HeightRequest = 5,
                        Color = Color.FromHex(DefaultColors.SeparatorColorContextMenu)
                    });
                stackLayoutContextMenu.Children.Add(
                    new Label
                    {
                        Text = contextMenu.Heading,
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontAttributes = FontAttributes.Bold,
                    });

                // Nested scroll view holding LayoutContainerMenu, the list that ReloadFilters
                // clears and refills.
                ScrollViewContainerMenu = new ScrollView { Orientation = ScrollOrientation.Vertical };
                stackLayoutContextMenu.Children.Add(ScrollViewContainerMenu);

                LayoutContainerMenu = new StackLayout { WidthRequest = absoluteSize.Width - contextMenuStyle.BorderSize };
                ScrollViewContainerMenu.Content = LayoutContainerMenu;
            }

            // Content is attached last, after all sections have been added to the column.
            scrollViewContextMenu.Content = stackLayoutContextMenu;
        }

        /// <summary>
        /// Builds the system menu heading and entries into the given column, in the same shape as
        /// the main menu; it sets LabelSystemFoldIndicator and LayoutSystemMenu, which the
        /// IsSystemMenuFolded setter uses.
        /// </summary>
        private void CreateSystemMenu(ContextMenuStyle contextMenuStyle, StackLayout stackLayoutContextMenu, Dictionary<string, Command> systemMenu = null)
        {
            ILocaService localeService = Resolver.Resolve<ILocaService>();

            StackLayout heading = new StackLayout
            {
                Padding = new Thickness(10, 0, 10, 0),
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.FromHex(contextMenuStyle.BackgroundColor)
            };

            // Literal unfolded arrow, matching isSystemMenuFolded starting false, so the system
            // menu always opens unfolded.
            LabelSystemFoldIndicator = new Label
            {
                Text = "▼",
                WidthRequest = 25,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.FromHex(contextMenuStyle.TextColor),
            };
            heading.Children.Add(LabelSystemFoldIndicator);

            // Heading text comes from the language table under SYSTEM_MENU; tapping it flips
            // IsSystemMenuFolded.
            heading.Children.Add(new Button
            {
                Text = Language.Language.Instance.GetText("SYSTEM_MENU"),
                BackgroundColor = Color.FromHex(contextMenuStyle.BackgroundColor),
                TextColor = Color.FromHex(contextMenuStyle.TextColor),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                CornerRadius = 0,
                BorderColor = Color.Transparent,
                BorderWidth = 0,
                Command = new Command(() => IsSystemMenuFolded = !IsSystemMenuFolded),
            });

            stackLayoutContextMenu.Children.Add(heading);

            if (systemMenu != null)
            {
                LayoutSystemMenu = new StackLayout { Padding = new Thickness(10, 0, 10, 0)};

                // Entries appear in the dictionary's enumeration order; the key is the visible
                // text and the value is bound directly as the tap command.
                foreach (var menuEntry in systemMenu)
                {
                    Label label = new Label
                    {
                        Text = menuEntry.Key,
                        TextColor = Color.FromHex(contextMenuStyle.TextColor),
                        FontFamily = FontService.GetNative(contextMenuStyle.FontFamily)
                    };

                    Button button = new Button
                    {
                        BorderColor = Color.Transparent,
                        CornerRadius = 0,
                        BorderWidth = 0,
                        BackgroundColor = Color.Transparent,                        
                        Command = menuEntry.Value
                    };

                    // Same overlay as the main menu links: the full-size button covers the label
                    // and takes the tap.
                    AbsoluteLayout.SetLayoutBounds(button, new Rectangle(0, 0, 1, 1));
                    AbsoluteLayout.SetLayoutFlags(button, AbsoluteLayoutFlags.All);
                    AbsoluteLayout absoluteLayout = new AbsoluteLayout
                    {
                        HorizontalOptions = LayoutOptions.Fill
                    };
                    absoluteLayout.Children.Add(label);
                    absoluteLayout.Children.Add(button);

                    LayoutSystemMenu.Children.Add(absoluteLayout);
                }
                
                stackLayoutContextMenu.Children.Add(LayoutSystemMenu);
            }
        }

        /// <summary>
        /// Requests the full absolute size (factor 1 by 1) for the whole row, which the panel and
        /// hide area then split.
        /// </summary>
        private void CalculateSize()
        {
            Size absoluteSize = UITools.CalculateAbsoluteSize(new Size(1, 1), true);

            WidthRequest = absoluteSize.Width;
            HeightRequest = absoluteSize.Height;
        }

        /// <summary>
        /// Replaces the filter list with one ContextMenuFilterToggle per entry, in list order, each
        /// given containerId, filterFunc and the style. LayoutContainerMenu exists only when the
        /// constructor received a non-null contextMenu; otherwise this call throws. An empty list
        /// leaves the section blank.
        /// </summary>
        public void ReloadFilters(string containerId, Func<string, string, bool, Task> filterFunc, List<FilterEntry> filters, ContextMenuStyle contextMenuStyle)
        {
            // Clearing first keeps repeated reloads from stacking new toggles under old ones.
            LayoutContainerMenu.Children.Clear();
            foreach (FilterEntry entry in filters)
            {
                LayoutContainerMenu.Children.Add(new ContextMenuFilterToggle(containerId, filterFunc, entry, contextMenuStyle));
            }
        }
    }
}
