/*
 * Lets the user type a device name, waits for a pause in typing, and then either selects the
 * device whose name matches exactly or opens a device selection page seeded with the typed text.
 * The constructor loads the device groups once. Entry_TextChanged arms or restarts a single
 * one-shot timer under timerLock, and TimerCallback disposes that timer before doing the lookup.
 * Programmatic writes to Entry.Text set blockTextChangedHandler around the write so they do not
 * start a new search. The selection page reports back through UpdateText, which puts the chosen
 * name into the entry on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Pages;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Views.OnBoarding;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XLabs.Ioc;

namespace NorsaLix.BaseKit.Views
{
    public class DeviceSelectionDirectInputView : InputTextView
    {
        Timer timer;
        readonly object timerLock = new object();
        /// <summary>
        /// Delay in milliseconds that each keystroke pushes the search back by: keystrokes at 0,
        /// 200 and 400 ms give a single search at about 900 ms.
        /// </summary>
        int textboxChangeTimeout = 500; //timeout for searching devices as you type
        bool blockTextChangedHandler = false; // when the views text is set from the timer we need to block the event that changes as a result of this
        ApplicationData appData = Resolver.Resolve<ApplicationData>();

        private LandaRialication LandaRialication { get; set; }

        private DeviceSelection DeviceSelection { get; set; }

        private List<DeviceGroup> DeviceGroups { get; set; }

        #region Setup

        public DeviceSelectionDirectInputView(DeviceSelectionDirectInputContainer container, Func<string, Task> navigationFunc,
            LandaRialication landaRia,
            DeviceSelection deviceSelection) : base(container)
        {
            this.LandaRialication = landaRia;
            this.DeviceSelection = deviceSelection;
            Entry.Text = this.GetSelectedDeviceName();


            //as the user types, this throws an event per letter change - we need to wait a bit for them to finish typing before we do the search
            this.Entry.TextChanged += Entry_TextChanged;

            // Blocks the constructor until the device list returns. On a null or error result the
            // list stays empty, so GetDeviceByName never matches and every search opens the
            // selection page.
            var deviceGroupSearchInitial = AsyncHelper.RunSync(() => this.NorsaLixClient.GetDevicesAsync(LandaRialication.Id, true, true, false));

            if (deviceGroupSearchInitial != null && !deviceGroupSearchInitial.IsError())
            {
                DeviceGroups = deviceGroupSearchInitial.ResultList;
            }
            else
            {
                DeviceGroups = new List<DeviceGroup>();
            }

        }
        #endregion 

        #region Timer Updates on Events

        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (blockTextChangedHandler)
            {
                return;
            }


            // The old value is compared untrimmed with the trimmed new value, so going from "abc"
            // to "abc " counts as no change and starts no timer.
            string deviceLookup = e.NewTextValue.Trim();
            if (string.IsNullOrEmpty(deviceLookup) || e.OldTextValue == deviceLookup)
            {
                return;
            }

            //when the user types, we don't want to search immediately, 
            //we want to change the timeout to 500 so they get a chance to finish typing
            //using a Timer would require a lot of removal before no recreation - this way can just be changed.
            lock (timerLock)
            {
                if (timer == null)
                {
                    // A period of 0 makes the timer fire once. The callback reads Entry.Text again
                    // rather than this state, so it always searches the latest text.
                    timer = new Timer(this.TimerCallback, deviceLookup, textboxChangeTimeout, 0);
                }
                else
                {
                    // Restarting the countdown on the existing timer means only the last keystroke
                    // in a burst leads to a search.
                    this.timer.Change(textboxChangeTimeout,0);
                }
            }
        }

        private void TimerCallback(object state)
        {
            if (blockTextChangedHandler)
            {
                return;
            }
            // The flag is raised before the lookup, so text changes made meanwhile (by a callback,
            // navigation or other code) neither re-arm the timer nor start a second search.
            blockTextChangedHandler = true;
            lock (timerLock)
            {
                timer?.Dispose();
                timer = null;
            }



            var deviceLookup = Entry.Text.Trim();
            if (String.IsNullOrWhiteSpace(deviceLookup))
            {
                blockTextChangedHandler = false;
                return;
            }

            // Only an exact name match selects a device directly; any partial name goes to the
            // selection page.
            var matchedDevice = this.GetDeviceByName(deviceLookup);
            if (matchedDevice != null)
            {
                this.SetDevice(matchedDevice);
            }
            else
            {
                this.NavigateToDeviceSelector(Entry.Text.Trim());
            }

            blockTextChangedHandler = false;

        }

        #endregion 

        #region Device Setters/Getters
        private DeviceDto GetDeviceByName(string deviceName)
        {
            foreach (var dg in this.DeviceGroups)
            {
                foreach (var dto in dg.Devices)
                {
                    // Case-sensitive, ordinal comparison, so "Pump" does not match "pump". The
                    // first match across all groups wins.
                    if (dto.Name.Equals(deviceName))
                    {
                        return dto;
                    }
                }
            }

            return null;
        }

        protected bool UpdateText(DeviceDto deviceDto)
        {
            if (deviceDto != null)
            {
                try
                {
                    // The flag is set inside the posted action, so the TextChanged event raised by
                    // this write on the main thread is the one that gets suppressed.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        this.blockTextChangedHandler = true;
                        Entry.Text = deviceDto.Name;
                        blockTextChangedHandler = false;

                    });
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                }
            }
            // Returns true even when deviceDto is null or the dispatch throws.
            return true;
        }

        protected void SetDevice(DeviceDto device)
        {
            this.appData.SelectDevice(LandaRialication.Id, device);
        }

        private string GetSelectedDeviceName()
        {
            if (appData.IsDeviceSelected(this.LandaRialication.Id))
                return appData.GetSelectedDevice(this.LandaRialication.Id).Name;

            // With no device selected, the placeholder string becomes the entry's actual text.
            return this.Container.Placeholder;
        }

        private void NavigateToDeviceSelector(string searchText)
        {
            var appId = this.LandaRialication.Id;
            var conf = this.DeviceSelection;
            Func<DeviceDto, bool> callback = this.UpdateText;
            var deviceSelectionPage = new DeviceSelectionPage(appId, conf, callback);
            // The search text is applied before the page is pushed, so the page opens already
            // filtered.
            deviceSelectionPage.InitPage(searchText);

            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PushAsync(deviceSelectionPage);

            });
        }
        #endregion 

        #region Event Responders

        public override void OnAppearing()
        {
            // Wrapping the refresh keeps the restored name from being treated as typing and
            // starting a search.
            blockTextChangedHandler = true;
            Entry.Text = GetSelectedDeviceName();
            blockTextChangedHandler = false;
        }

        public override void OnDisappearing()
        {
            // Only an empty entry is restored. This write is not wrapped in the flag, so it passes
            // through Entry_TextChanged like a typed change.
            if (string.IsNullOrEmpty(Entry.Text))
                Entry.Text = GetSelectedDeviceName();
        }

        #endregion 
    }
}
