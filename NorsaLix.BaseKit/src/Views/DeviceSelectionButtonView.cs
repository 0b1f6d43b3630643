/*
 * A button that opens a device selection page for this application and device selection. The page
 * gets UpdateText as its callback, which refreshes the view through OnResumed.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Pages;
using XLabs.Ioc;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Language;

namespace NorsaLix.BaseKit.Views
{
    public class DeviceSelectionButtonView : ButtonView
    {
        private LandaRialication LandaRialication { get; set; }
        private DeviceSelection DeviceSelection { get;set; }

        public DeviceSelectionButtonView(DeviceSelectionButtonContainer container, Func<string, Task> navigationFunc,LandaRialication landaRia,DeviceSelection deviceSelection) : base(container, navigationFunc)
        {
            LandaRialication = landaRia;
            DeviceSelection = deviceSelection;

        }



        /// <summary>
        /// The passed device is not read here. The callback only triggers the refresh and reports
        /// true.
        /// </summary>
        protected bool UpdateText(DeviceDto deviceDto)
        {
            this.OnResumed();
            return true;
        }




        protected override async Task OnButtonClicked()
        {
           

            // The page is initialised before it is pushed onto this view's navigation stack.
            DeviceSelectionPage page = new DeviceSelectionPage(LandaRialication.Id, DeviceSelection, UpdateText);
            page.InitPage();

            await Navigation.PushAsync(page);

        }
    }
}
