/*
 * Builds a branded company-key entry screen on top of CompanyKeyPage. The base class calls
 * CreateContentPanel, which builds the grid, the entry, the input wrapper and the OK button,
 * colours the centre panel, and puts the logo, input and button inside a rounded border in the
 * grid's middle row. The grid is stored in the inherited InnerLayout, and OnSizeAllocated later
 * resizes that layout and scales the logo from it. The OK button's click handler runs OnButtonOk,
 * which here only awaits the base implementation.
 */
using System.Threading.Tasks;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.TextInputLayout;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Utils.Tools;
using NorsaLix.BaseKit.Views.ViewElements;
using Xamarin.Forms;
using ContainerType = Syncfusion.XForms.TextInputLayout.ContainerType;

namespace NorsaLix.BaseKit.Pages.Branded
{
    public class BrandedCompanyKeyPage : CompanyKeyPage
    {
        private BrandedTextInput CompanyKeyTextInput;
        private BrandedButton LoginCompanyButton;

        private StackLayout CenterPanel;
        private Grid MiddleLayout;

        public BrandedCompanyKeyPage()
        {
        }

        public override void InitPage(System.Func<Task> postCompanyFuncAsync = null)
        {
            base.InitPage(postCompanyFuncAsync);
        }

        protected async override Task OnButtonOk()
        {
            await base.OnButtonOk();
        }

        protected override Layout CreateContentPanel()
        {
            // CreateUI must run first, because CreateBrand and SetUIElements both use CenterPanel
            // and MiddleLayout and would throw on null fields otherwise.
            CreateUI();
            CreateBrand();

            SetUIElements();

            // OnSizeAllocated returns early until InnerLayout is set here, so no sizing happens
            // before the content exists.
            InnerLayout = MiddleLayout;
            return MiddleLayout;
        }

        private void SetUIElements()
        {
            // The grid is cleared before the border is added, so it ends up with exactly one
            // child.
            MiddleLayout.Children.Clear();
            CenterPanel.Children.Add(imageLogo);
            CenterPanel.Children.Add(CompanyKeyTextInput);
            CenterPanel.Children.Add(LoginCompanyButton);

            var sfBorder = new SfBorder {
                CornerRadius = 8,
                BorderColor = Xamarin.Forms.Color.FromHex(DefaultColors.BackgroundColor),
                Margin = new Thickness(40, 10)
            };
            sfBorder.Content = CenterPanel;

            // Column 0, row 1 is the star-sized row between the 20-unit top strip and the 60-unit
            // bottom strip, so the bordered panel takes all the remaining height.
            MiddleLayout.Children.Add(sfBorder, 0, 1);
        }

        private void CreateBrand()
        {
            CenterPanel.BackgroundColor = Xamarin.Forms.Color.FromHex(DefaultColors.BackgroundColor);
        }

        private void CreateUI()
        {
            MiddleLayout = new Grid();
            MiddleLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(20, GridUnitType.Absolute) });
            MiddleLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            MiddleLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(60, GridUnitType.Absolute) });

            CenterPanel = new StackLayout();
            CenterPanel.Padding = new Thickness(5, 0, 5, 0);
            CenterPanel.VerticalOptions = LayoutOptions.FillAndExpand;

            EntryCompanyKey = new Entry
            {
                FontFamily = "Arial",
                PlaceholderColor = Xamarin.Forms.Color.FromHex(DefaultColors.BrandedLoginEntryPlaceholder),
                TextColor = Xamarin.Forms.Color.FromHex(DefaultColors.ContextOnSurface),
                FontSize = 14,
                VerticalOptions = LayoutOptions.Start
            };

            CompanyKeyTextInput = new BrandedTextInput();
            CompanyKeyTextInput.ContainerType = ContainerType.Outlined;
            CompanyKeyTextInput.UnfocusedColor = Xamarin.Forms.Color.FromHex(DefaultColors.BrandedLoginEntryUnfocused);
            // The Entry is assigned to the inherited EntryCompanyKey and then hosted as the
            // InputView, so the base page's OK logic and the outlined input share the same
            // control.
            CompanyKeyTextInput.InputView = EntryCompanyKey;
            CompanyKeyTextInput.HorizontalOptions = LayoutOptions.CenterAndExpand;
            CompanyKeyTextInput.Hint = "Company key";

            LoginCompanyButton = new BrandedButton
            {
                Text = "OK",
                CornerRadius = 8,
                FontSize = 16,
                Margin = new Thickness(0, 5, 0, 5),
                FontAttributes = FontAttributes.Bold
            };

            // The handler calls the virtual OnButtonOk, so any further override in a subclass runs
            // on click.
            LoginCompanyButton.Clicked += async (object sender, System.EventArgs args) => {
                await OnButtonOk();
            };
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (InnerLayout == null)
                return;

            var relative = new Elements.Size(1, 1);
            Elements.Size realSize = UITools.CalculateAbsoluteSize(relative, true);
            // Sizes are applied only when both computed dimensions are positive, which leaves the
            // requests unchanged if UITools yields zero.
            if (realSize.Width > 0 && realSize.Height > 0)
            {
                InnerLayout.HeightRequest = realSize.Height;
                InnerLayout.WidthRequest = realSize.Width;

                // The logo gets 30% of the layout's requested height, so a 800-unit layout gives a
                // 240-unit logo.
                imageLogo.HeightRequest = CalculateRelativeHeight(InnerLayout, 0.3);
            }
        }

        /// <summary>
        /// The result is based on HeightRequest, not the rendered Height, so it is only meaningful
        /// after a request has been set, as OnSizeAllocated does just before calling it.
        /// </summary>
        protected double CalculateRelativeHeight(Layout parent, double percentage)
        {
            return parent.HeightRequest * percentage;
        }
    }
}
