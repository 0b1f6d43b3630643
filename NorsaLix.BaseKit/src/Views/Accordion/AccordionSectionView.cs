/*
 * Renders one collapsible accordion section as a vertical stack: a tappable header row with an
 * arrow icon and the section name, followed by a content stack holding one view per entry. The
 * constructor builds everything once; the entry views come from the supplied template and are kept
 * in Views so callers can show or hide them one by one. Tapping the header, Open and Close all go
 * through OnTap, which flips IsOpen, the content visibility and the arrow image together so the
 * three stay in step. The section starts collapsed.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using System.Runtime.CompilerServices;
using System.Reflection;

namespace NorsaLix.BaseKit.Views.Accordion
{
    public class AccordionSectionView : StackLayout
    {
        public AccordionSection Section { get; set; }

        private IAccordionTemplate Template { get; set; }

        private StackLayout ContentLayout { get; set; }

        private bool IsOpen { get; set; }

        private Image Icon { get; set; }

        /// <summary>
        /// Entry views in the same order they were added to the content stack; filtering code walks
        /// this list instead of the layout children.
        /// </summary>
        public List<AccordionElementView> Views { get; private set; } = new List<AccordionElementView>();
		
        public AccordionSectionView(IAccordionTemplate template, AccordionSection section) : base()
        {
            Section = section;
            Template = template;
            Orientation = StackOrientation.Vertical;
            // Must exist before BuildSection runs, since BuildSection both attaches it under the
            // header and fills it.
            ContentLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
            };

            BuildSection();
        }

        private void BuildSection()
        {
            Children.Clear();
            Children.Add(BuildHeader());
            Children.Add(ContentLayout);

            BuildContent();
            // Sections start collapsed, matching IsOpen's default of false and the right-pointing
            // arrow set in the header.
            ContentLayout.IsVisible = false;
        }

        private View BuildHeader()
        {
            StackLayout layout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.FromHex(DefaultColors.DeviceSelectionGroupBackground),
                HeightRequest = 50,
                Padding = new Thickness(10, 0, 10, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            var icon = new Image
            {
                Source = ImageSource.FromResource("NorsaLix.BaseKit.Resources.arrow_right_white.png", typeof(AccordionSectionView).GetTypeInfo().Assembly),
                WidthRequest = 30,
                HeightRequest = 30
            };

            Icon = icon;

            var label = new Label
            {
                Text = Section.Name,
                TextColor = Color.FromHex(DefaultColors.DeviceSelectionGroupText),
                VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center,
            };

            layout.Children.Add(Icon);
            layout.Children.Add(label);

            layout.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(OnTap),
            });

            return layout;
        }

        private void BuildContent()
        {
            Views.Clear();

            // Views follow the dictionary's enumeration order; a null Elements dictionary, or a
            // null Template with at least one element, throws NullReferenceException.
            foreach (var element in Section.Elements)
            {
                var view = Template.CreateView(element.Value);
                Views.Add(view);
                ContentLayout.Children.Add(view);
            }
        }

        public void Open()
        {
            // Toggles only when closed, so calling Open on an open section does nothing; Close
            // mirrors this for a closed one.
            if (!IsOpen)
                OnTap();
        }

        public void Close()
        {
            if (IsOpen)
                OnTap();
        }

        private async void OnTap()
        {
            // Closing shows the right arrow and hides the content; opening shows the down arrow
            // and reveals it.
            if (IsOpen)
            {
                Icon.Source = ImageSource.FromResource("NorsaLix.BaseKit.Resources.arrow_right_white.png", typeof(AccordionSectionView).GetTypeInfo().Assembly);
                ContentLayout.IsVisible = false;
                IsOpen = false;
            }
            else
            {
                Icon.Source = ImageSource.FromResource("NorsaLix.BaseKit.Resources.arrow_down_white.png", typeof(AccordionSectionView).GetTypeInfo().Assembly);
                ContentLayout.IsVisible = true;
                IsOpen = true;
            }
        }
    }
}
