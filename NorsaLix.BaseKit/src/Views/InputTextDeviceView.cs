/*
 * Edits a device's name. OnDataReloaded caches the device detail from the loaded data.
 * SpecialFormHandling sends that detail back with the entered name through PutDataAsync, then
 * refreshes the device list with GetDevicesAsync.
 */
using System;
using System.Threading.Tasks;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Services.Impl.Requests;
using NorsaLix.BaseKit.Services.Impl.Responses;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views
{
    /// <summary>
    /// View holding a device name entry
    /// </summary>
    public class InputTextDeviceView : InputTextView
    {
        private DeviceDetailResponse currentDeviceDetail = null;

        public InputTextDeviceView(InputContainer container) : base(container)
        {
        }

        public override async Task SpecialFormHandling()
        {
            System.Console.WriteLine("device data send " + GetFormValue());
            // The typed name is saved before ReloadDataAsync and restored after it, because
            // OnDataReloaded writes the stored name into Entry.Text.
            if (currentDeviceDetail == null)
            {
                var name = Entry.Text;
                await ReloadDataAsync();
                Entry.Text = name;
            }
            var data = await NorsaLixClient.PutDataAsync<DeviceDetailRequest, DeviceDetailResponse>(Container.DataUrl, GenerateDeviceDetailRequest(), null);
            await NorsaLixClient.GetDevicesAsync(CurrentAppId, false, true, false);
        }

        /// <summary>
        /// SpecialFormHandling loads the detail first when it is missing.
        /// </summary>
        private DeviceDetailRequest GenerateDeviceDetailRequest()
        {
            // Every field is copied from the cache. The name changes only when the entry is
            // non-empty and different, so an empty entry keeps the stored name.
            var request = DeviceDetailRequest.FromDeviceDetailResponse(currentDeviceDetail);
            var value = GetFormValue();
            if (!string.IsNullOrEmpty(value) && !string.Equals(currentDeviceDetail.Name, value))
            {
                request.Name = value;
            }
            return request;
        }

        protected override async Task OnDataReloaded(InputResponse<string> data)
        {
            // Caches the full detail so the PUT request carries every field, not just the name.
            currentDeviceDetail = new DeviceDetailResponse
            {
                Code = data.Code,
                UUID = data.UUID,
                Description = data.Description,
                IsEnabled = data.IsEnabled,
                Id = data.Id,
                Image = data.Image,
                Name = data.Name,
                FeatureGroups = data.FeatureGroups,
                TCUs = data.TCUs,
                Groups = data.Groups
            };

            Entry.Text = data.Name;
            await Task.Yield();
        }
    }
}
