/*
 * Builds a screen for the device selected in the current app. It looks up that device's asset and
 * then the asset's cost center. For each contact of the cost center that has an email, it shows
 * editable name, mobile and email entries with its own update and remove buttons, plus a round add
 * button. The add path opens a form that either creates a new contact or picks existing ones from
 * a paged list in a multi-select combo box. CreateUI fills the fields CostCenter, Contacts,
 * InputStack and the button fields, and the click and text handlers read them later. Each change
 * is written through the client, and a cost center change is a PUT of its whole contact list.
 * After each action RefreshPage rebuilds the screen, either by reinitialising the hosting sub page
 * or by calling OnAppearing, which runs CreateUI again.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Elements.CostCenters;
using NorsaLix.BaseKit.Language;
using NorsaLix.BaseKit.Pages;
using NorsaLix.BaseKit.Reporting;
using NorsaLix.BaseKit.Reporting.Configurations;
using NorsaLix.BaseKit.Reporting.Utils;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.CostCenters;
using NorsaLix.BaseKit.Services.CostCenters.Assets;
using NorsaLix.BaseKit.Services.CostCenters.Contacts;
using NorsaLix.BaseKit.Services.CostCenters.Requests;
using NorsaLix.BaseKit.Services.Impl;
using NorsaLix.BaseKit.Utils.Tools;
using NorsaLix.BaseKit.ViewModels.CostCenters;
using Xamarin.Forms;
using XLabs.Ioc;

#endregion

namespace NorsaLix.BaseKit.Views.CostCenters
{
    #region

    using Language = NorsaLix.BaseKit.Language.Language;
    using Size = NorsaLix.BaseKit.Elements.Size;
    using SelectionChangedEventArgs = Syncfusion.XForms.ComboBox.SelectionChangedEventArgs;

    #endregion

    /// <summary>
    /// The whole view is rebuilt by CreateUI, so every field below is reassigned on each
    /// constructor call or OnAppearing call and holds no state across refreshes.
    /// </summary>
    public class CostCenterView : BaseView, IViewLifecycle
    {
        /// <summary>
        /// Holds the error label shown when there is no usable device or no cost center.
        /// </summary>
        private StackLayout StackLayout;
        /// <summary>
        /// The stack being filled. In list mode it is reassigned once per contact row, so
        /// afterwards it is the last row's stack. CreateNewContact clears and reuses it when the
        /// scroll view already has content.
        /// </summary>
        private StackLayout InputStack;
        private Grid MainGrid;
        private ScrollView ScrollView;
        /// <summary>
        /// The first cost center returned for the asset. The add and remove handlers change its
        /// Contacts list in place before UpdateCostCenter sends it.
        /// </summary>
        private CostCenter CostCenter;
        /// <summary>
        /// Every contact loaded page by page when picking existing contacts. It is used to resolve
        /// the name of each selected ID.
        /// </summary>
        private List<GetContactsResponse.Result> AllContacts;

        protected ErrorMessageService ErrorMessageService;
        protected ReportingComponentsMessenger ReportingMessenger;

        private DeviceMapReportingConfiguration DeviceMapReportingConfiguration;

        /// <summary>
        /// Editable copies of the displayed contacts. The TextChanged handlers keep them in step
        /// with the entries, and OnButtonUpdateClicked sends them as the update payload.
        /// </summary>
        private List<Contact> Contacts;

        /// <summary>
        /// These entries are reassigned for each contact row, so they end up referring to the last
        /// row. Each entry's ClassId is set to its contact ID.
        /// </summary>
        private Entry EntryName { get; set; }
        private Entry EntryEmail { get; set; }
        private Entry EntryMobile { get; set; }

        /// <summary>
        /// Inputs of the new-contact form built by CreateNewContact and validated in
        /// OnButtonAddSubmitClicked.
        /// </summary>
        private Entry AddNameEntry { get; set; }
        private Entry AddEmailEntry { get; set; }
        private Entry AddMobileEntry { get; set; }

        /// <summary>
        /// The update and remove buttons are reassigned for each row, so they refer to the last
        /// row's pair. Each of them carries its contact ID in CommandParameter.
        /// </summary>
        private SfButton ButtonUpdate { get; set; }
        private SfButton ButtonAdd { get; set; }
        private SfButton RemoveFromCostCenter { get; set; }
        private SfButton ButtonAddExistingContactSubmit { get; set; }
        private SfButton ButtonAddSubmit { get; set; }
        private SfButton ButtonCancel { get; set; }

        private SfComboBox ComboBox { get; set; }

        /// <summary>
        /// IDs currently picked in the combo box. The list is cleared and refilled on every
        /// selection change.
        /// </summary>
        private List<int> SelectedContactIDs;

        protected Size Size { get; set; }

        protected ApplicationData ApplicationDataObj { get; private set; }

        /// <summary>
        /// Source of size, text color, button configurations and the portal UUID sent with contact
        /// requests.
        /// </summary>
        private CostCentersContainer Container { get; set; }

        public string RendererId
        {
            get { return Container.Id; }
        }

        private ITMatixClient NorsaLixClient;

        /// <summary>
        /// The services are resolved and Container is assigned before CreateUI runs, because
        /// CreateUI reads ApplicationDataObj, the client and Container.Size.
        /// </summary>
        public CostCenterView(CostCentersContainer container)
        {
            ApplicationDataObj = Resolver.Resolve<ApplicationData>();
            ErrorMessageService = Resolver.Resolve<ErrorMessageService>();
            NorsaLixClient = Resolver.Resolve<ITMatixClient>();
            ReportingMessenger = Resolver.Resolve<ReportingComponentsMessenger>();
            SelectedContactIDs = new List<int>();
            Container = container;
            Content = CreateUI();
        }

        /// <summary>
        /// Builds a fresh MainGrid and ScrollView and picks one of these layouts. With no device it
        /// shows a message. With a cost center that has contacts with an email, it shows the
        /// contact list and the add button. With a cost center whose contacts all lack an email, it
        /// shows the create form. With no cost center it shows an alert and a message. The network
        /// calls are run with Task.Run and awaited synchronously through Result, so the method
        /// returns only when all lookups are done.
        /// </summary>
        private View CreateUI()
        {
            MainGrid = new Grid();
            MainGrid.RowDefinitions.Add(new RowDefinition());


            ScrollView = new ScrollView();

            Size = UITools.CalculateAbsoluteSize(Container.Size, true);

            var device = ApplicationDataObj.GetSelectedDevice(ApplicationDataObj.CurrentApp.Id);

            // No network call is made without a device UUID, because the asset lookup is keyed by
            // it.
            if (device == null || string.IsNullOrEmpty(device.UUID))
            {
                StackLayout = new StackLayout();
                var label = new Label
                {
                    TextColor = Color.FromHex(DefaultColors.LoginErrorLabelText),
                    Text = Language.Instance.GetText("COST-CENTER-DEVICE-NOT-SELECTED"),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                StackLayout.Children.Add(label);

                MainGrid.Children.Add(StackLayout);
                return MainGrid;
            }
            // The asset ID from this lookup is the key for the cost center lookup on the next
            // line.
            GetAssetResponse asset = Task.Run(async () => { return await GetAsset(device.UUID); }).Result;
            ListResponse<CostCenterResponse> costCenter = Task.Run(async () => { return await GetCostCenterForAsset(asset.AssetId); }).Result;
            // Only the first cost center in the result list is used, even if the asset has
            // several.
            if (costCenter != null && costCenter.ResultList != null && costCenter.ResultList.Count() > 0)
            {
                CostCenter = new CostCenter
                {
                    ID = costCenter.ResultList.First().Id,
                    Name = costCenter.ResultList.First().Name,
                    Description = costCenter.ResultList.First().Description,
                    Contacts = costCenter.ResultList.First().Contacts
                };

                List<GetContactResponse> response = new List<GetContactResponse>();
                // Contacts are fetched one at a time, and any contact whose email is empty is
                // dropped. For example, a cost center with three contacts, one of them without an
                // email, yields two rows.
                foreach (CostCenterContact cont in costCenter.ResultList.First().Contacts)
                {
                    Task<GetContactResponse> task = Task.Run(async () => { return await GetContact(cont.ContactId.ToString()); });

                    if (!string.IsNullOrEmpty(task.Result.Email))
                    {
                        response.Add(task.Result);
                    }
                }

                Contacts = new List<NorsaLix.BaseKit.Services.CostCenters.Contacts.Contact>();

                Grid grid = new Grid();
                if (response.Count() > 0)
                {
                    foreach (GetContactResponse r in response)
                    {
                        // One row is added per kept contact, and every row has the same 2-star
                        // weight, so the rows share the height equally.
                        grid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(2, GridUnitType.Star)});
                    }
                    grid.ColumnDefinitions.Add(new ColumnDefinition());

                    // i is the grid row index for the next contact's stack.
                    int i = 0;
                    foreach (GetContactResponse entry in response)
                    {
                        InputStack = new StackLayout();

                        EntryName = CreateEntry(Language.Instance.GetText("COST-CENTER-ENTRY-NAME"), entry.Name);
                        EntryName.ClassId = entry.ContactId.ToString();
                        EntryName.TextChanged += NameEntry_TextChanged;
                        InputStack.Children.Add(EntryName);

                        EntryMobile = CreateEntry(Language.Instance.GetText("COST-CENTER-ENTRY-MOBILE"), entry.MobilephoneNumber);
                        EntryMobile.ClassId = entry.ContactId.ToString();
                        EntryMobile.TextChanged += MobileEntry_TextChanged;
                        InputStack.Children.Add(EntryMobile);

                        EntryEmail = CreateEntry(Language.Instance.GetText("COST-CENTER-ENTRY-EMAIL"), entry.Email);
                        EntryEmail.ClassId = entry.ContactId.ToString();
                        EntryEmail.TextChanged += EmailEntry_TextChanged;
                        InputStack.Children.Add(EntryEmail);

                        Grid mgrid = new Grid();
                        mgrid.RowDefinitions.Add(new RowDefinition());
                        mgrid.ColumnDefinitions.Add(new ColumnDefinition());
                        mgrid.ColumnDefinitions.Add(new ColumnDefinition());

                        // The contact ID is stored as CommandParameter so the shared click
                        // handlers can tell which contact the button belongs to.
                        ButtonUpdate = CreateButton(Container.ButtonsConfiguration.SubmitButtonConfig, entry.ContactId);
                        ButtonUpdate.Clicked += OnButtonUpdateClicked;
                        Grid.SetRow(ButtonUpdate, 0);
                        Grid.SetColumn(ButtonUpdate, 0);
                        mgrid.Children.Add(ButtonUpdate);

                        RemoveFromCostCenter = CreateButton(Container.ButtonsConfiguration.RemoveFromCostCenterButtonConfig, entry.ContactId);
                        RemoveFromCostCenter.Clicked += OnButtonRemoveFromCostCenterClicked;
                        Grid.SetRow(RemoveFromCostCenter, 0);
                        Grid.SetColumn(RemoveFromCostCenter, 1);
                        mgrid.Children.Add(RemoveFromCostCenter);

                        InputStack.Children.Add(mgrid);
                        Grid.SetRow(InputStack,i);
                        grid.Children.Add(InputStack);
                        i++;

                        // The copy starts from the entries' text, which equals the fetched values.
                        // The TextChanged handlers can therefore find it by the old text.
                        Contact contact = new Contact 
                            {
                                Id = entry.ContactId,
                                Name = EntryName.Text,
                                MobilephoneNumber = EntryMobile.Text,
                                Email = EntryEmail.Text
                            };
                        Contacts.Add(contact);
                    }
                    
                    ScrollView.Content = grid;
                    
                    // Width and height of 70 with a corner radius of 35, half of 70, make the add
                    // button a circle anchored at the bottom end.
                    ButtonAdd = CreateButton(Container.ButtonsConfiguration.AddNewContactButtonConfig);
                    ButtonAdd.BorderWidth = 1;
                    ButtonAdd.FontAttributes = FontAttributes.Bold;
                    ButtonAdd.HorizontalOptions = LayoutOptions.End;
                    ButtonAdd.VerticalOptions = LayoutOptions.End;
                    ButtonAdd.WidthRequest = 70;
                    ButtonAdd.HeightRequest = 70;
                    ButtonAdd.Margin = new Thickness(0, 0, 20, 22);
                    ButtonAdd.CornerRadius = 35;
                    ButtonAdd.Clicked += OnButtonAddClicked;

                    // The scroll view comes first and the add button after it, so the button sits
                    // below the contact list.
                    StackLayout sl = new StackLayout();
                    sl.Children.Add(ScrollView);
                    sl.Children.Add(ButtonAdd);

                    MainGrid.Children.Add(sl);
                }
                else if (costCenter.ResultList.Count() > 0)
                {
                    // The cost center exists but none of its contacts has an email, so the create
                    // form is shown directly.
                    CreateNewContact();
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await BaseContentPage.Current.DisplayAlert(Language.Instance.GetText("ERROR"),
                            Language.Instance.GetText("COST-CENTER-NOT-SELECTED"),
                            Language.Instance.GetText("OK"));
                    });

                    StackLayout = new StackLayout();
                    var label = new Label
                    {
                        TextColor = Color.FromHex(DefaultColors.LoginErrorLabelText),
                        Text = Language.Instance.GetText("COST-CENTER-NOT-SELECTED"),
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment = TextAlignment.Center
                    };
                    StackLayout.Children.Add(label);

                    MainGrid.Children.Add(StackLayout);
                }
            }
            else
            {
                // This branch runs when the cost center lookup returned null, a null list or an
                // empty list. The alert is posted to the main thread while the label is built
                // here.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await BaseContentPage.Current.DisplayAlert(Language.Instance.GetText("ERROR"),
                        Language.Instance.GetText("COST-CENTER-NOT-SELECTED"),
                        Language.Instance.GetText("OK"));
                });

                StackLayout = new StackLayout();
                var label = new Label
                {
                    TextColor = Color.FromHex(DefaultColors.LoginErrorLabelText),
                    Text = Language.Instance.GetText("COST-CENTER-NOT-SELECTED"),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                StackLayout.Children.Add(label);

                MainGrid.Children.Add(StackLayout);
            }

            return MainGrid;
        }

        /// <summary>
        /// Fetches the unpaged cost center list with a single GET from a fixed URL.
        /// </summary>
        public async Task<CostCentersNoPageResponse> GetCostCenterNoPage()
        {
            CostCentersNoPageResponse CostCenterResponse = await NorsaLixClient.GetDataAsync<CostCentersNoPageResponse>(DefaultSettings.GetCostCentersNoPageUrl);
            return CostCenterResponse;
        }

        /// <summary>
        /// The device UUID is formatted into the asset URL.
        /// </summary>
        public async Task<GetAssetResponse> GetAsset(string deviceUUID)
        {
            var getAssetUrl = string.Format(DefaultSettings.GetAssetUrl, deviceUUID);
            GetAssetResponse AssetResponse = await NorsaLixClient.GetDataAsync<GetAssetResponse>(getAssetUrl);
            return AssetResponse;
        }

        public async Task<ListResponse<CostCenterResponse>> GetCostCenterForAsset(int assetId)
        {
            var getCostCenterForAssetUrl = string.Format(DefaultSettings.GetCostCenterForAssetUrl, assetId.ToString());
            ListResponse<CostCenterResponse> response = await NorsaLixClient.GetDataAsync<ListResponse<CostCenterResponse>>(getCostCenterForAssetUrl);
            return response;
        }

        /// <summary>
        /// The contact ID is formatted into the URL, and the container's portal UUID is sent with
        /// the request.
        /// </summary>
        public async Task<GetContactResponse> GetContact(string contactId)
        {
            var getContactsUrl = string.Format(DefaultSettings.GetContactUrl, contactId);
            GetContactResponse response = await NorsaLixClient.GetDataAsync<GetContactResponse>(getContactsUrl, portalUUID: Container.PortalUUID);
            return response;
        }

        /// <summary>
        /// The page index is formatted into the URL. The caller starts at 1.
        /// </summary>
        public async Task<GetContactsResponse> GetContacts(int pageIndex)
        {
            var getContactsUrl = string.Format(DefaultSettings.GetContactsUrl, pageIndex.ToString());
            GetContactsResponse response = await NorsaLixClient.GetDataAsync<GetContactsResponse>(getContactsUrl, portalUUID: Container.PortalUUID);
            return response;
        }

        /// <summary>
        /// If the scroll view still holds content, such as the contact list, the existing
        /// InputStack is cleared and refilled. Setting ScrollView.Content then replaces the list
        /// with the form. Otherwise a new stack and a new scroll view are created.
        /// </summary>
        private void CreateNewContact()
        {
            if (ScrollView.Children.Count == 0) {
                InputStack = new StackLayout();
                ScrollView = new ScrollView();
            }
            else
            {
                InputStack.Children.Clear();
            }

            AddNameEntry = CreateEntry(Language.Instance.GetText("COST-CENTER-ENTRY-NAME"));
            AddNameEntry.TextChanged += AddEntry_TextChanged;
            InputStack.Children.Add(AddNameEntry);

            AddMobileEntry = CreateEntry(Language.Instance.GetText("COST-CENTER-ENTRY-MOBILE"));
            AddMobileEntry.TextChanged += AddEntry_TextChanged;
            InputStack.Children.Add(AddMobileEntry);

            AddEmailEntry = CreateEntry(Language.Instance.GetText("COST-CENTER-ENTRY-EMAIL"));
            AddEmailEntry.TextChanged += AddEntry_TextChanged;
            InputStack.Children.Add(AddEmailEntry);

            Grid mgrid = new Grid();
            mgrid.RowDefinitions.Add(new RowDefinition());
            mgrid.ColumnDefinitions.Add(new ColumnDefinition());
            mgrid.ColumnDefinitions.Add(new ColumnDefinition());

            // The form's submit button takes its look from the add-new-contact configuration.
            ButtonAddSubmit = CreateButton(Container.ButtonsConfiguration.AddNewContactButtonConfig);
            ButtonAddSubmit.Clicked += OnButtonAddSubmitClicked;
            Grid.SetRow(ButtonAddSubmit, 0);
            Grid.SetColumn(ButtonAddSubmit, 0);
            mgrid.Children.Add(ButtonAddSubmit);

            ButtonAddExistingContactSubmit = CreateButton(Container.ButtonsConfiguration.AddExistingContactButtonConfig);
            ButtonAddExistingContactSubmit.Clicked += OnButtonAddExistingContactClicked;
            Grid.SetRow(ButtonAddExistingContactSubmit, 0);
            Grid.SetColumn(ButtonAddExistingContactSubmit, 1);
            mgrid.Children.Add(ButtonAddExistingContactSubmit);

            InputStack.Children.Add(mgrid);

            // Cancel sits below the two-column row of submit and add-existing buttons.
            ButtonCancel = CreateButton(Container.ButtonsConfiguration.CancelButtonConfig);
            ButtonCancel.Clicked += OnButtonCancelClicked;
            InputStack.Children.Add(ButtonCancel);

            ScrollView.Content = InputStack;
            // The scroll view is placed in row 0 of MainGrid, the grid's only row.
            Grid.SetRow(ScrollView, 0);
            MainGrid.Children.Add(ScrollView);
        }

        /// <summary>
        /// Sends the whole cost center, including its current Contacts list, with a PUT to a URL
        /// built from its ID. Adding or removing a contact is therefore applied by sending the
        /// changed list.
        /// </summary>
        public async Task<CostCenterUpdateResponse> UpdateCostCenter()
        {
            var updateCostCenterUrl = string.Format(DefaultSettings.UpdateCostCenterUrl, CostCenter.ID);

            var request = Resolver.Resolve<ReportingRequestPayloadBuilder>().BuildUpdateCostCentersRequestPayload(CostCenter);
            var json = JsonConvert.SerializeObject(request);

            CostCenterUpdateResponse response = await NorsaLixClient.PutDataAsync<CostCenterRequest, CostCenterUpdateResponse>(updateCostCenterUrl, request);
            return response;
        }

        /// <summary>
        /// A null textValue leaves the entry empty, so only the placeholder shows.
        /// </summary>
        public Entry CreateEntry(string placeholder, string textValue = null)
        {
            Entry entry = new Entry();
            entry.Placeholder = placeholder;
            entry.Margin = new Thickness(15, 1);
            entry.TextColor = Color.FromHex(Container.TextColor);
            entry.Text = textValue;

            return entry;
        }

        /// <summary>
        /// Style precedence is as follows. ShowImageAsIcon gives text plus an icon, and the icon
        /// appears only when images exist. Otherwise a non-empty default image becomes the
        /// background with no text. Otherwise the button shows plain text. A null config or an
        /// empty Color gives a white background. commandParameter is stored unchanged for the click
        /// handlers.
        /// </summary>
        public SfButton CreateButton(CostCentersContainer.ButtonConfig buttonConfig, object commandParameter = null)
        {
            SfButton button = new SfButton();

            if (buttonConfig != null)
            {
                if (buttonConfig.ShowImageAsIcon == true)
                {
                    if (buttonConfig.ButtonImages != null)
                    {
                        button.ImageSource = buttonConfig.ButtonImages.Default;
                        button.ShowIcon = true;
                    }
                    button.Text = buttonConfig.Text;
                    button.TextColor = Color.FromHex(buttonConfig.TextColor);
                    button.VerticalOptions = LayoutOptions.End;
                }
                else if (buttonConfig.ButtonImages != null && !string.IsNullOrEmpty(buttonConfig.ButtonImages.Default))
                {
                    button.BackgroundImage = buttonConfig.ButtonImages.Default;
                }
                else
                {
                    button.Text = buttonConfig.Text;
                    button.TextColor = Color.FromHex(buttonConfig.TextColor);
                }
            }
            button.Margin = new Thickness(15, 1);
            button.CornerRadius = 5;
            if (buttonConfig == null || string.IsNullOrEmpty(buttonConfig.Color))
            {
                button.BackgroundColor = Color.FromHex(Color.White.ToHex());
            }
            else
            {
                button.BackgroundColor = Color.FromHex(buttonConfig.Color);
            }
            button.HasShadow = true;
            button.CommandParameter = commandParameter;
            return button;
        }

        /// <summary>
        /// If the top page is an ApplicationSubPage, it is reinitialised, popped and pushed again
        /// wrapped in a NavigationPage. Otherwise this view rebuilds itself. Being async void, the
        /// method returns to its caller before the navigation finishes.
        /// </summary>
        private async void RefreshPage(INavigation navigation)
        {
            var subPage = navigation.NavigationStack.Last() as ApplicationSubPage;
            if (subPage != null)
            {
                await subPage.InitPage();
                await navigation.PopAsync();
                await navigation.PushAsync(new NavigationPage(subPage));
            }
            else
            {
                OnAppearing();
            }
        }

        /// <summary>
        /// Hides the round add button and the last row's update and remove buttons, then swaps the
        /// list for the create form.
        /// </summary>
        protected void OnButtonAddClicked(object sender, EventArgs e)
        {
            ButtonAdd.IsVisible = false;
            RemoveFromCostCenter.IsVisible = false;
            ButtonUpdate.IsVisible = false;

            CreateNewContact();
        }

        /// <summary>
        /// All three fields must be non-empty before the email is checked. The empty check also
        /// keeps MailAddress from receiving an empty string.
        /// </summary>
        protected async void OnButtonAddSubmitClicked(object sender, EventArgs e)
        {
            var button = (SfButton)sender;

            if (!string.IsNullOrEmpty(AddNameEntry.Text)
                && !string.IsNullOrEmpty(AddMobileEntry.Text)
                && !string.IsNullOrEmpty(AddEmailEntry.Text))
            {
                Contact contact = new Contact
                {
                    Name = AddNameEntry.Text,
                    MobilephoneNumber = AddMobileEntry.Text
                };

                MailAddress eMail = null;
                try
                {
                    eMail = new MailAddress(AddEmailEntry.Text);
                }
                catch (FormatException)
                {
                }
                if (eMail == null || !eMail.Host.Contains("."))
                {
                        await BaseContentPage.Current.DisplayAlert(Language.Instance.GetText("ERROR")
                        , Language.Instance.GetText("EMAIL_FORMAT_INCORRECT")
                        , Language.Instance.GetText("OK"));
                }
                else
                {
                    contact.Email = AddEmailEntry.Text;

                    // The contact is created first with a POST. The ID in the response is what the
                    // cost center update on the next step refers to.
                    CostCentersContactsRequest request = Resolver.Resolve<ReportingRequestPayloadBuilder>().BuildCostCentersContactsRequestPayload(contact);

                    GetContactResponse response = await NorsaLixClient.PostDataAsync<CostCentersContactsRequest, GetContactResponse>(DefaultSettings.AddContactUrl, request, portalUUID: Container.PortalUUID);

                    var costCenterContact = new CostCenterContact
                        {
                            ContactId = response.ContactId,
                            ContactName = response.Name
                        };
                    // The new contact is appended to the cost center's list, and the whole list is
                    // sent with a PUT before the page is refreshed.
                    CostCenter.Contacts.Add(costCenterContact);
                    await UpdateCostCenter();

                    RefreshPage(button.Navigation);
                }
            }
            else
            {
                await BaseContentPage.Current.DisplayAlert(Language.Instance.GetText("ERROR")
                    , Language.Instance.GetText("COST-CENTER-EMPTY-FIELDS")
                    , Language.Instance.GetText("OK"));
            }
        }

        /// <summary>
        /// Hides the create form's fields and buttons and loads every contact before building the
        /// picker below them.
        /// </summary>
        protected async void OnButtonAddExistingContactClicked(object sender, EventArgs e)
        { 
            ButtonAddExistingContactSubmit.IsVisible = false;
            AddNameEntry.IsVisible = false;
            AddMobileEntry.IsVisible = false;
            AddEmailEntry.IsVisible = false;
            ButtonAddSubmit.IsVisible = false;
            ButtonCancel.IsVisible = false;

            GetContactsResponse response = await GetContacts(pageIndex: 1);

            AllContacts = new List<GetContactsResponse.Result>();
            AllContacts = response.Results;

            // response.Count is taken as the total number of contacts. Pages are fetched until the
            // summed page sizes reach it. For a total of 45 with pages of 20, the sums are 20, 40
            // and 45, so pages 2 and 3 are fetched.
            int responseCount = response.Results.Count;
            int pageIndex = 1;
            while (response.Count > responseCount)
            {
                pageIndex = pageIndex + 1;
                GetContactsResponse newResponse = await GetContacts(pageIndex);
                AllContacts.AddRange(newResponse.Results);
                responseCount = responseCount + newResponse.Results.Count;
            }

            // Each loaded contact becomes an ID and name pair for the combo box's data source.
            var contactsViewModel = new ContactsViewModel();
            foreach (var contact in AllContacts)
            {
                var contactVM = new ContactsViewModel.ContactVM {ID = contact.Id, Name = contact.Name};
                contactsViewModel.ContactCollection.Add(contactVM);
            }

            // The combo box shows Name, yields ID as its selected value, filters by substring and
            // allows several selections shown as wrapping tokens.
            ComboBox = new SfComboBox
            {
                HeightRequest = 40,
                IsEditableMode = true,
                AllowFiltering = true,
                SuggestionMode = SuggestionMode.Contains,
                MultiSelectMode = MultiSelectMode.Token,
                TokenSettings = new TokenSettings
                {
                    FontSize = 16,
                    BackgroundColor = Color.FromHex("#66ccff"),
                    TextColor = Color.White,
                    SelectedBackgroundColor = Color.FromHex("#ffffe0"),
                    DeleteButtonColor = Color.Brown,
                    IsCloseButtonVisible = true,
                    CornerRadius = 15,
                    DeleteButtonPlacement = DeleteButtonPlacement.Start
                },
                TokensWrapMode = TokensWrapMode.Wrap,
                DisplayMemberPath = "Name",
                DataSource = contactsViewModel.ContactCollection,
                SelectedValuePath = "ID" 
            };

            ComboBox.SelectionChanged += comboBox_SelectionChanged;

            // The picker and its buttons are appended to InputStack below the now hidden form
            // fields.
            InputStack.Children.Add(ComboBox);

            Grid mgrid = new Grid();
            mgrid.RowDefinitions.Add(new RowDefinition());
            mgrid.ColumnDefinitions.Add(new ColumnDefinition());
            mgrid.ColumnDefinitions.Add(new ColumnDefinition());

            SfButton cancelButton = CreateButton(Container.ButtonsConfiguration.CancelButtonConfig);
            cancelButton.Clicked += OnButtonCancelClicked;
            Grid.SetRow(cancelButton, 0);
            Grid.SetColumn(cancelButton, 0);
            mgrid.Children.Add(cancelButton);

            SfButton submitButton = CreateButton(Container.ButtonsConfiguration.AddExistingContactSubmitButtonConfig);
            submitButton.Clicked += SubmitExistingContactToCostCenter_Clicked;
            Grid.SetRow(submitButton, 0);
            Grid.SetColumn(submitButton, 1);
            mgrid.Children.Add(submitButton);

            InputStack.Children.Add(mgrid);
        }

        /// <summary>
        /// Discards anything typed or picked and rebuilds the page.
        /// </summary>
        protected void OnButtonCancelClicked(object sender, EventArgs e)
        {
            var button = (SfButton)sender;
            RefreshPage(button.Navigation);
        }

        /// <summary>
        /// The selected value arrives as a list of strings on Android and a list of objects on iOS,
        /// and each item is parsed to an int. On any other platform the list stays empty after the
        /// clear.
        /// </summary>
        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = (SfComboBox)sender;
            SelectedContactIDs.Clear();

            if (Device.RuntimePlatform == "Android")
            {
                foreach (string cId in (comboBox.SelectedValue as List<string>))
                {
                    SelectedContactIDs.Add(int.Parse(cId.ToString()));
                }
            }
            else if (Device.RuntimePlatform == "iOS")
            {
                foreach (object cId in (comboBox.SelectedValue as List<object>))
                {
                    SelectedContactIDs.Add(int.Parse(cId.ToString()));
                }
            }

        }

        /// <summary>
        /// Selected IDs already in the cost center are skipped. With existing contacts 4 and 7 and
        /// a selection of 7 and 9, only 9 is added and addedContacts is 1.
        /// </summary>
        protected async void SubmitExistingContactToCostCenter_Clicked(object sender, EventArgs e)
        {
            var button = (SfButton)sender;
            List<int> alreadyContactsCostCenter = CostCenter.Contacts.Select(x => x.ContactId).ToList();
            int addedContacts = 0;

            foreach (int cId in SelectedContactIDs)
            {
                if (!alreadyContactsCostCenter.Contains(cId))
                {
                    // The selected ID is looked up in AllContacts to get the name stored on the
                    // cost center entry.
                    GetContactsResponse.Result contact = AllContacts.Where(x => x.Id.Equals(cId)).First();

                    var costCenterContact = new CostCenterContact
                    {
                        ContactId = contact.Id,
                        ContactName = contact.Name
                    };
                    CostCenter.Contacts.Add(costCenterContact);
                    addedContacts++;
                }
            }

            // The PUT is sent only when at least one contact was added. The page is refreshed
            // either way.
            if(addedContacts > 0) {
                await UpdateCostCenter();
            }

            RefreshPage(button.Navigation);
        }

        /// <summary>
        /// The button's CommandParameter gives the contact ID. The matching copy in Contacts, which
        /// holds any edits, is sent with a PUT to that contact's URL.
        /// </summary>
        protected async void OnButtonUpdateClicked(object sender, EventArgs e)
        {
            var button = (SfButton)sender;

            Contact contactToUpdate = Contacts.SingleOrDefault(x => x.Id.Equals(Int32.Parse(button.CommandParameter.ToString())));
            if (contactToUpdate != null)
            { 
                var request = Resolver.Resolve<ReportingRequestPayloadBuilder>().BuildCostCentersContactsRequestPayload(contactToUpdate);
                var updateContactUrl = string.Format(DefaultSettings.UpdateContactUrl, contactToUpdate.Id);

                GetContactResponse response = await NorsaLixClient.PutDataAsync<CostCentersContactsRequest, GetContactResponse>(updateContactUrl, request, portalUUID: Container.PortalUUID);
            }

            // Reapplies the submit configuration's image to ButtonUpdate as an icon or as a
            // background, depending on ShowImageAsIcon.
            if (Container.ButtonsConfiguration.SubmitButtonConfig.ButtonImages != null)
            {
                if (Container.ButtonsConfiguration.SubmitButtonConfig.ShowImageAsIcon == true)
                {
                    ButtonUpdate.ImageSource = Container.ButtonsConfiguration.SubmitButtonConfig.ButtonImages.Default;
                    ButtonUpdate.ShowIcon = true;
                }
                else
                {
                    ButtonUpdate.BackgroundImage = Container.ButtonsConfiguration.SubmitButtonConfig.ButtonImages.Default;
                    ButtonUpdate.IsEnabled = true;
                }
            }

            RefreshPage(button.Navigation);
        }

        /// <summary>
        /// Removal happens only after confirmation. The page is refreshed whether the user confirms
        /// or cancels.
        /// </summary>
        protected async void OnButtonRemoveFromCostCenterClicked(object sender, EventArgs e)
        {
            var button = (SfButton)sender;

            if (await Application.Current.MainPage.DisplayAlert(Language.Instance.GetText("COST-CENTER-DELETE-TITLE")
                                                                , Language.Instance.GetText("COST-CENTER-DELETE-MESSAGE")
                                                                , Language.Instance.GetText("OK")
                                                                , "CANCEL"))
            {
                int id = Int32.Parse(button.CommandParameter.ToString());
                // Single requires the ID to appear exactly once in the cost center's contacts.
                // After removal the changed list is sent with a PUT.
                CostCenterContact costCenterContactToDelete = CostCenter.Contacts.Single(x => x.ContactId == id);
                CostCenter.Contacts.Remove(costCenterContactToDelete);
                await UpdateCostCenter();
            }

            RefreshPage(button.Navigation);
        }

        /// <summary>
        /// The handler does not know which contact the entry belongs to, so it matches copies by
        /// the old text. Every contact whose name equals the old value takes the new one. Name must
        /// be non-null because Equals is called on it.
        /// </summary>
        private void NameEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            ((Entry)sender).Text = e.NewTextValue;
            Contacts.Where(x => x.Name.Equals(e.OldTextValue)).ToList().ForEach(y => y.Name = e.NewTextValue);
        }

        private void SearchItemEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            ((Entry)sender).Text = e.NewTextValue;
        }

        private void MobileEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            ((Entry)sender).Text = e.NewTextValue;
            // string.Equals is used here, so a contact with a null mobile number matches an old
            // value of null instead of throwing.
            Contacts.Where(x => string.Equals(x.MobilephoneNumber, e.OldTextValue)).ToList().ForEach(y => y.MobilephoneNumber = e.NewTextValue);
        }

        /// <summary>
        /// Only contacts with a non-empty email are kept in Contacts, so Email is non-null when
        /// Equals is called on it.
        /// </summary>
        private void EmailEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            ((Entry)sender).Text = e.NewTextValue;
            Contacts.Where(x => x.Email.Equals(e.OldTextValue)).ToList().ForEach(y => y.Email = e.NewTextValue);
        }

        private void AddEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            ((Entry)sender).Text = e.NewTextValue;
        }

        /// <summary>
        /// Rebuilds the whole screen, which repeats every lookup.
        /// </summary>
        public void OnAppearing()
        {
            Content = CreateUI();
        }

        public void OnDisappearing()
        {
        }
    }
}
