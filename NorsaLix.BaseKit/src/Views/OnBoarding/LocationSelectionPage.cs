/*
 * Lets the user pick one location for a device: it hosts a GroupManagementView built with manual
 * loading, loads a single-select checkbox tree with the device's current location checked, and on
 * leaving writes the choice to the device, reports its name through the callback and saves the
 * entry.
 */
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Language;
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using static NorsaLix.BaseKit.Views.ViewElements.TwoLevelPopup;
using Xamarin.Essentials;

namespace NorsaLix.BaseKit.Views.OnBoarding
{
    public class LocationSelectionPage : OnBoardingPage
    {
        private DeviceRecord _deviceRecord;
        private Func<string, bool> selectionCallback;
        public LocationSelectionPage(ComponentContainer container, DeviceRecord device, Func<string, bool> selectionCallback) : base(container)
        {
            this.selectionCallback = selectionCallback;
            _deviceRecord = device;
            // groupView already exists here, since the base constructor called CreateInitialView.
            InitPage();
        }

        private GroupManagementView groupView;
        private void InitPage()
        {
            OnboardingService.SwitchOnlineMode(true);
            int? selectedId = null;
            if (_deviceRecord != null)
            {
                selectedId = _deviceRecord.LocationId;
            }

            groupView.LoadTree(true, true, selectedId);
        }

        protected override View CreateInitialView()
        {
            // true keeps the view's constructor from building the tree, so InitPage can load it
            // with checkbox options.
            groupView = new GroupManagementView(_container, true);
            return groupView;
        }

        protected override void OnDisappearing()
        {
            // Null when no location is checked; the device is then left unchanged and the callback
            // is not invoked.
            var value = groupView.GetCheckedPayloadItem();
            if (value != null)
            {
                // The device is updated only when the page was opened with one.
                if (_deviceRecord != null)
                {
                    _deviceRecord.LocationId = (int)value.Id;
                    _deviceRecord.LocationName = value.Name;
                }
                selectionCallback.Invoke(value.Name);
            }


            // SaveEntry runs whether or not a location was chosen.
            OnboardingService.SaveEntry(_deviceRecord);
            base.OnDisappearing();
        }

        protected override void OnCreateToolbar(ref List<ToolbarItem> items)
        {

        }
    }
}
