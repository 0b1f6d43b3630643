/*
 * Shows and edits one device's details: an optional tappable image, an optional name field and a
 * submit button, all styled from the container. Details loaded by the base class are kept in
 * currentDeviceDetail and copied into the controls. Tapping the image picks a gallery photo whose
 * bytes and name wait for submit. Submit checks the name, uploads any pending image, then PUTs the
 * details. The resulting details are stored as the application's selected device. Errors appear as
 * alerts whose text is looked up as a localization key.
 */
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.Threading.Tasks;

using Xamarin.Forms;

using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Language;
using NorsaLix.BaseKit.DTOs;

using XLabs.Ioc;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.Services.Impl.Requests;
using NorsaLix.BaseKit.Views.Utils;
using NorsaLix.BaseKit.Pages;
using NorsaLix.BaseKit.Utils.Tools;
using System;

using FFImageLoading.Forms;


namespace NorsaLix.BaseKit.Views
{
    public class DeviceDataView : AbstractDataView<DeviceDataContainer, DeviceDetailResponse, ClientDataGenericResponse>
    {
        private StackLayout MainLayout { get; set; }
        /// <summary>
        /// Its Id is the key under which the selected device is stored in ApplicationData.
        /// </summary>
        private LandaRialication _landaRialication { get; set; }

        const double SEPARATOR_SIZE = 0.5;
        const double LABEL_WIDTH = 100;

        /// <summary>
        /// The image is only created when the container shows it, and only then is the tap that
        /// sets ImageValue wired. So the code that touches DeviceImage runs only once it exists.
        /// </summary>
        private CachedImage DeviceImage;
        private Label DeviceNameLabel;
        /// <summary>
        /// This is null when the name row is hidden, and every use checks for that. Without it,
        /// validation passes and the request keeps the stored name.
        /// </summary>
        private Entry DeviceNameEntry;

        private Button SubmitButton;

        /// <summary>
        /// These hold the pending picked image. Both are set on tap and cleared only after a
        /// successful upload, so a failed upload keeps them for the next submit.
        /// </summary>
        private byte[] ImageValue { get; set; }
        private string ImageName { get; set; }

        /// <summary>
        /// These are the last known details, set by a data reload or a server response. While it is
        /// null, submit sends neither the image nor the data.
        /// </summary>
        private DeviceDetailResponse currentDeviceDetail;

        public DeviceDataView(DeviceDataContainer container,LandaRialication landaRialication) : base(container)
        {
            _landaRialication = landaRialication;

        }

        protected override View OnCreateUIStructure(DeviceDataContainer container)
        {
            MainLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(10),
                BackgroundColor = Color.FromHex(Container.BackgroundColor)
            };


            BuildContentUserData();

            return MainLayout;
        }




        private void BuildContentUserData()
        {

            // Clearing first makes the layout hold only the rows built below.
            MainLayout.Children.Clear();

            if (Container.DeviceImage != null && Container.DeviceImage.Shown)
            {
                DeviceImage = new CachedImage
                {
                    WidthRequest = LABEL_WIDTH,
                    HeightRequest = LABEL_WIDTH,
                    Source = ImageSource.FromUri(UITools.GetImageUri(Container.DeviceImage.DefaultImage))
                };

                // Tapping the image opens the gallery picker through OnImageTap.
                DeviceImage.GestureRecognizers.Add(new TapGestureRecognizer(OnImageTap));


                MainLayout.Children.Add(DeviceImage);


                Label labelChangeImage = new Label
                {
                    Text = Language.Language.Instance.GetText("CLICK_IMAGE_TO_CHANGE"),
                    TextColor = Color.FromHex(Container.TextColor),
                    FontSize = Math.Max(DefaultFonts.Size + Container.FontSize, DefaultFonts.MinimumSize),
                    FontFamily = FontService.GetNative(Container.FontFamily),
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };

                MainLayout.Children.Add(labelChangeImage);


                MainLayout.Children.Add(CreateVerticalSeparator());
            }


            if (Container.DeviceName != null && Container.DeviceName.Shown)
            {
                var nameLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0)
                };

                DeviceNameLabel = new Label
                {
                    WidthRequest = LABEL_WIDTH,
                    Text = Container.DeviceName.Label,
                    TextColor = Color.FromHex(Container.TextColor),
                    FontSize = Math.Max(DefaultFonts.Size + Container.FontSize, DefaultFonts.MinimumSize),
                    FontFamily = FontService.GetNative(Container.FontFamily),
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start
                };

                nameLayout.Children.Add(DeviceNameLabel);

                nameLayout.Children.Add(CreateHorizontalSeparator());


                // The entry is editable only if the container enables it. Its placeholder is the
                // hint that the empty-name alert also shows.
                DeviceNameEntry = new Entry
                {

                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Placeholder = Container.DeviceName.Hint,
                    IsEnabled = Container.DeviceName.Enabled,
                    TextColor = Color.FromHex(Container.TextColor),
                    PlaceholderColor = Color.FromHex(Container.TextColor),
                    FontSize = Math.Max(DefaultFonts.Size + Container.FontSize, DefaultFonts.MinimumSize),
                    FontFamily = FontService.GetNative(Container.FontFamily),
                    BackgroundColor = Color.FromHex(Container.DeviceName.BackgroundColor)
                };

                nameLayout.Children.Add(DeviceNameEntry);

                MainLayout.Children.Add(nameLayout);
                MainLayout.Children.Add(CreateVerticalSeparator());
            }

            // Text colour, font family and background fall back to the container's values when the
            // button's own are empty. Font size is the default plus the button's offset but at
            // least the minimum; for example, a default of 14 and an offset of -6 give 8 unless
            // the minimum is larger.
            SubmitButton = new Button
            {
                Text = Container.Submit.Label,
                TextColor = string.IsNullOrEmpty(Container.Submit.TextColor) ? Color.FromHex(Container.TextColor) : Color.FromHex(Container.Submit.TextColor),
                FontSize = Math.Max(DefaultFonts.Size + Container.Submit.FontSize, DefaultFonts.MinimumSize),
                FontFamily = string.IsNullOrEmpty(Container.Submit.FontFamily) ? FontService.GetNative(Container.FontFamily) : FontService.GetNative(Container.Submit.FontFamily),
                BackgroundColor = string.IsNullOrEmpty(Container.Submit.BackgroundColor) ? Color.FromHex(Container.BackgroundColor) : Color.FromHex(Container.Submit.BackgroundColor),
                FontAttributes = FontAttributes.Bold
            };

            if (!string.IsNullOrEmpty(Container.Submit.BackgroundImage))
            {
                SubmitButton.ImageSource = ImageSource.FromUri(UITools.GetImageUri(Container.Submit.BackgroundImage));
            }
            SubmitButton.Clicked += OnButtonSave;

            var submitButton_size = UITools.CalculateAbsoluteSize(Container.Submit.Size, true);

            SubmitButton.HeightRequest = submitButton_size.height;
            SubmitButton.WidthRequest = submitButton_size.width;
            // Both axes take their alignment from the same relative-position value.
            SubmitButton.HorizontalOptions = new LayoutOptions { Alignment = AlignmentConverter.GetAlignmentHorizontal(Container.Submit.RelativePosition) };

            SubmitButton.VerticalOptions = new LayoutOptions { Alignment = AlignmentConverter.GetAlignmentVertical(Container.Submit.RelativePosition) };

            MainLayout.Children.Add(SubmitButton);

            MainLayout.Children.Add(CreateVerticalSeparator());
        }

        private void OnButtonSave(object sender, EventArgs e)
        {
            // The work runs on the main thread. The button stays disabled until validation and
            // both uploads have finished, so a second tap cannot start another submit meanwhile.
            Device.BeginInvokeOnMainThread(async () =>
            {
                SubmitButton.IsEnabled = false;

                bool valid = await AllConditionsMet();

                if (valid)
                {
                    // The image goes first, so a successful upload writes the new URL into
                    // currentDeviceDetail.Image before the details request is built from it.
                    await UploadImageAsync();
                    await UploadDataAsync();
                }

                SubmitButton.IsEnabled = true;
            });
        }

        private async Task UploadImageAsync()
        {
            // This does nothing unless details are loaded and a photo has been picked.
            if (currentDeviceDetail != null && ImageValue != null && ImageName != null)
            {
                ImageResponse response = await NorsaLixClient.UploadImageFileAsync(Container.DeviceImage.Callback, ImageValue, ImageName);

                if (!response.IsError())
                {
                    ImageName = null;
                    ImageValue = null;
                    currentDeviceDetail.Image = response.URL;

                    // The preview switches to the image at the server's URL, replacing the local
                    // stream.
                    DeviceImage.Source = ImageSource.FromUri(UITools.GetImageUri(response.URL));
                }
                else
                {
                    await BaseContentPage.Current.DisplayAlert(Language.Language.Instance.GetText("ERROR"), Language.Language.Instance.GetText(response.GetErrorMessage()), Language.Language.Instance.GetText("OK"));

                    // After a failure the current details are stored again and the name field
                    // keeps the name the user typed.
                    var typedName = DeviceNameEntry?.Text;
                    UpdateDeviceDetails(currentDeviceDetail);
                    if (DeviceNameEntry != null)
                        DeviceNameEntry.Text = typedName;
                }
            }
        }

        private DeviceDetailRequest GenerateDeviceDetailRequest()
        {
            // The request starts from the current details, so an image URL set by a successful
            // upload is included.
            DeviceDetailRequest request = DeviceDetailRequest.FromDeviceDetailResponse(currentDeviceDetail);

            // The name is replaced only when the trimmed entry text is non-empty and differs from
            // the stored name. For example, " Pump 2 " against a stored "Pump 2" trims to an equal
            // string and keeps the stored name.
            var name = DeviceNameEntry?.Text?.Trim();
            if (!string.IsNullOrEmpty(name))
            {
                if (!string.Equals(currentDeviceDetail.Name, name))
                {
                    request.Name = name;
                }
            }

            return request;
        }

        private async Task UploadDataAsync()
        {
            if (currentDeviceDetail != null)
            {
                // The details are PUT to the container's data URL.
                DeviceDetailResponse response = await NorsaLixClient.PutDataAsync<DeviceDetailRequest, DeviceDetailResponse>(Container.DataUrl, GenerateDeviceDetailRequest());

                if (!response.IsError())
                {
                
                    // The server's answer becomes the current details and is stored as the
                    // selected device. The entry then shows the server's name.
                    UpdateDeviceDetails(response);
                    await BaseContentPage.Current.DisplayAlert(Language.Language.Instance.GetText("DATA_UPDATED_TITLE"), Language.Language.Instance.GetText("DATA_SUCCESSFULLY_UPDATED"), Language.Language.Instance.GetText("OK"));
                }
                else
                {
                    await BaseContentPage.Current.DisplayAlert(Language.Language.Instance.GetText("ERROR"), Language.Language.Instance.GetText(response.GetErrorMessage()), Language.Language.Instance.GetText("OK"));

                    // The unchanged current details are stored again, which also resets the entry
                    // to the stored name and drops what was typed.
                    UpdateDeviceDetails(currentDeviceDetail);
                }
            }
        }

        /// <summary>
        /// Null is ignored. Otherwise the details become current, a selected DeviceDto built from
        /// them goes to SelectDevice under this application's Id, and the name is copied into the
        /// entry if it exists.
        /// </summary>
        private void UpdateDeviceDetails(DeviceDetailResponse response)
        {
            if (response != null)
            {
                currentDeviceDetail = response;
                var application = new ApplicationData();
                application.Load();
                 

                application.SelectDevice(_landaRialication.Id, new DeviceDto { Id = currentDeviceDetail.Id, Image = currentDeviceDetail.Image, IsSelected = true, Name = currentDeviceDetail.Name, UUID = currentDeviceDetail.UUID });

                if(DeviceNameEntry!=null)
                    DeviceNameEntry.Text = currentDeviceDetail.Name;
            }
        }

        private async Task<bool> AllConditionsMet()
        {

           
            if (DeviceNameEntry != null)
            {
                // Whitespace-only text counts as empty. The alert shows the field's hint followed
                // by the localized "cannot be empty" text.
                if (string.IsNullOrEmpty(DeviceNameEntry.Text != null ? DeviceNameEntry.Text.Trim() : string.Empty))
                {
                    await BaseContentPage.Current.DisplayAlert(Language.Language.Instance.GetText("ERROR"), Container.DeviceName.Hint + Language.Language.Instance.GetText("CANNOT_BE_EMPTY"), Language.Language.Instance.GetText("OK"));
                    return false;
                }
            }

            return true;
        }

        private async void OnImageTap(Xamarin.Forms.View arg1, object arg2)
        {
            await Plugin.Media.CrossMedia.Current.Initialize();

            var permissionStatus = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Storage);

            // Storage permission is requested only when it is not already granted. The Storage
            // entry of the returned dictionary decides whether to go on.
            permissionStatus = permissionStatus == Plugin.Permissions.Abstractions.PermissionStatus.Granted ? permissionStatus : (await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Storage))[Plugin.Permissions.Abstractions.Permission.Storage];


            if (permissionStatus == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {

                var mediaFile = await Plugin.Media.CrossMedia.Current.PickPhotoAsync();

				// Null means the picker was closed without a choice, so the pending image stays as
				// it was.
				if (mediaFile == null)
				{
					return;
				}

	            ImageName = Path.GetFileName(mediaFile.Path);

				var imageService = Resolver.Resolve<IImageService>();


	            // The bytes are read when the photo is picked and held until submit sends them.
	            ImageValue = imageService.ConvertFileToByteArrayAsync(mediaFile.Path, 9e6);

	            // The factory is called when the image loads, so the file stream is opened only
	            // then.
	            DeviceImage.Source = ImageSource.FromStream(() =>
	            {
		            var stream = mediaFile.GetStream();
		            mediaFile.Dispose();
		            return stream;
	            });
	        }
		}

        private BoxView CreateVerticalSeparator()
        {
            // This is a thin line between stacked rows, since only its height is set.
            BoxView separator = new BoxView
            {
                HeightRequest = SEPARATOR_SIZE
            };

            return separator;
        }

        private BoxView CreateHorizontalSeparator()
        {
            // This is a thin gap inside a row, since only its width is set.
            BoxView separator = new BoxView
            {
                WidthRequest = SEPARATOR_SIZE
            };

            return separator;
        }

        protected override async Task OnDataReloaded(DeviceDetailResponse data)
        {
            // This replaces the current details with the loaded ones.
            currentDeviceDetail = data;

			// The server image is shown only when the image row exists and no picked image is
			// waiting. A reload therefore never overwrites an unsent preview.
			if (Container.DeviceImage != null && Container.DeviceImage.Shown && !string.IsNullOrEmpty(data.Image) && ImageValue == null)
                {
            	    DeviceImage.Source = ImageSource.FromUri(UITools.GetImageUri(data.Image));
			    }

                // The entry always takes the loaded name, replacing any unsaved typing.
                if (DeviceNameEntry != null)
                    DeviceNameEntry.Text = currentDeviceDetail.Name;
            
            await Task.Yield();
        }

        protected override async Task OnClientDataReloaded(ClientDataGenericResponse data)
        {
            
        }

        /// <summary>
        /// The message is looked up as a localization key before it is shown.
        /// </summary>
        protected override async void OnDataErrorAsync(string message)
        {
            await BaseContentPage.Current.DisplayAlert(Language.Language.Instance.GetText("ERROR"), Language.Language.Instance.GetText(message), Language.Language.Instance.GetText("OK"));
        }
    }
}
