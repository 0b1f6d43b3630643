/*
 * Lets the user swap an old device for a new one by typing or scanning both device ids and
 * pressing Replace. A typed id ends with a check digit, and ProcessCRCEntry verifies it, strips it
 * and disables the entry. A scan fills and disables the entry directly, so a disabled entry marks
 * an id that is ready to use. BtnExChange_Clicked re-checks any still-enabled entry and makes sure
 * the new device exists online, creating it through the component service if not. It then stores a
 * replacement record locally, sends the old/new pair to the backend, and shows the backend's error
 * or info message.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

using XLabs.Ioc;

using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Language;
using NorsaLix.BaseKit.Utils.Miscellaneous;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.Impl;
using NorsaLix.BaseKit.DAL;
using NorsaLix.BaseKit.DTOs;

namespace NorsaLix.BaseKit.Views.OnBoarding
{
    public class ReplaceDevicesView : ComponentView<ReplaceDevicesContainer, AbstractResponse, IOnBoardingComponentService>
    {
        /// <summary>
        /// {0} takes the old device id and {1} the new one, in the order BtnExChange_Clicked
        /// formats them.
        /// </summary>
        private const string reaplaceUrl = "/m_controldata/api/v1/devicereplacement/{0}/{1}/";

        // Text boxes for input of the devices
        private OnBoardingTextBox _txtOldDevice;
        private OnBoardingTextBox _txtNewDevice;
        private ICodeScannerService _codeScannerService;
        /// <summary>
        /// Maps each Scan button to the entry it fills; built in CreateView and read by OnScan
        /// through the clicked sender.
        /// </summary>
        private Dictionary<Button, Entry> _barCodeInput;
        /// <summary>
        /// Used only to ask the backend whether the new device already exists.
        /// </summary>
        private PortalRepo OnlineRepo;

        public ReplaceDevicesView(ReplaceDevicesContainer container) : base(container)
        {
            OnlineRepo = new PortalRepo();
        }

        /// <summary>
        /// Gets the code scanner service.
        /// </summary>
        /// <value>The code scanner service.</value>
        private ICodeScannerService CodeScannerService
        {
            get
            {
                if (_codeScannerService != null)
                {
                    return _codeScannerService;
                }

                return _codeScannerService = Resolver.Resolve<ICodeScannerService>();
            }
        }

        /// <summary>
        /// When the resolver has no on-boarding service yet, registers one new
        /// OnBoardingComponentService as IOnBoardingComponentService, initialises it, then
        /// registers it as ISynchService. Returns whatever base.InitComponent produces.
        /// </summary>
        protected override IOnBoardingComponentService InitComponent()
        {
            if (Resolver.Resolve<IOnBoardingComponentService>() == null)
            {
                var onBoardingComponentService = new OnBoardingComponentService();
                Resolver.Resolve<SimpleContainer>().Register<IOnBoardingComponentService>(onBoardingComponentService);
                Resolver.Resolve<IOnBoardingComponentService>().InitComponent();
                Resolver.Resolve<SimpleContainer>().Register<ISynchService>(onBoardingComponentService);
            }
            return base.InitComponent();
        }

        protected override View OnCreateUIStructure(ReplaceDevicesContainer container)
        {
            return this.CreateView();
        }

        private View CreateView()
        {
            // The button-to-entry map is recreated on each build, so OnScan only looks up the
            // buttons of the latest layout.
            _barCodeInput = new Dictionary<Button, Entry>();

            StackLayout layout = new StackLayout();

            // Create an old device caption
            Label lblOldDevice = new Label();
            StackLayout oldInput = new StackLayout() { Orientation = StackOrientation.Horizontal };
            oldInput.HorizontalOptions = LayoutOptions.FillAndExpand;

            lblOldDevice.Text = "Old Device";

            // Old device text box
            _txtOldDevice = new OnBoardingTextBox(Container);
            // Pressing return in either box runs the check-digit validation through
            // ReplaceDevicesView_Completed.
            _txtOldDevice.InputView.Completed += ReplaceDevicesView_Completed; ;
            _txtOldDevice.HorizontalOptions = LayoutOptions.FillAndExpand;

            // Scan QR-Code for old device
            OnBoardingButton oldScanButton = new OnBoardingButton(Container);
            oldScanButton.Text = "Scan";
            oldScanButton.Clicked += OnScan;

            oldInput.Children.Add(_txtOldDevice);
            oldInput.Children.Add(oldScanButton);

            _barCodeInput.Add(oldScanButton, _txtOldDevice.InputView);

            // Create the exChange button
            OnBoardingButton btnExChange = new OnBoardingButton(Container);
            btnExChange.Clicked += BtnExChange_Clicked;


            btnExChange.Image = ImageSource.FromResource("LandaRia.Resources.sync_white.png") as FileImageSource;
            btnExChange.Text = "Replace";
            btnExChange.HorizontalOptions = LayoutOptions.Center;


            // Create a new device caption
            StackLayout newInput = new StackLayout() { Orientation = StackOrientation.Horizontal };
            newInput.HorizontalOptions = LayoutOptions.FillAndExpand;
            Label lblNewDevice = new Label();
            lblNewDevice.Text = "New Device";


            // New device text box
            _txtNewDevice = new OnBoardingTextBox(Container);
            _txtNewDevice.InputView.Completed += ReplaceDevicesView_Completed; ;
            _txtNewDevice.HorizontalOptions = LayoutOptions.FillAndExpand;

            // Scan QR-Code for new device
            OnBoardingButton newScanButton = new OnBoardingButton(Container);
            newScanButton.Clicked += OnScan;
            newScanButton.Text = "Scan";
            _barCodeInput.Add(newScanButton, _txtNewDevice.InputView);
            newInput.Children.Add(_txtNewDevice);
            newInput.Children.Add(newScanButton);

            // Create the final layout arranging all elements
            layout.Children.Add(lblOldDevice);
            layout.Children.Add(oldInput);
            layout.Children.Add(btnExChange);
            layout.Children.Add(lblNewDevice);
            layout.Children.Add(newInput);

            return layout;
        }

        /// <summary>
        /// Disabled entries are already validated and empty ones have no check digit, so both are
        /// ignored. The empty check also keeps ProcessCRCEntry away from text it cannot shorten.
        /// </summary>
        private void ReplaceDevicesView_Completed(object sender, EventArgs e)
        {
            if (!((Entry)sender).IsEnabled)
            {
                return;
            }
            if (String.IsNullOrEmpty(((Entry)sender).Text))
            {
                return;
            }
            ProcessCRCEntry((Entry)sender);
        }

        /// <summary>
        /// The last character is the check digit. The rest goes to
        /// SimpleCRC.GetChecksum_DigitCode128, and the last character of the checksum's string form
        /// must equal that digit. For example, if the checksum of "ABC" prints as 47, then "ABC7"
        /// is accepted and becomes "ABC", while "ABC5" stays editable and unchanged. Empty or null
        /// text makes Length or Remove throw.
        /// </summary>
        private void ProcessCRCEntry(Entry crcInputBox)
        {
            String input = crcInputBox.Text;
            char crc;
            crc = SimpleCRC.GetChecksum_DigitCode128(input.Remove(input.Length - 1, 1)).ToString().Last<char>();
            if (crc == input.Last<char>())
            {
                crcInputBox.IsEnabled = false;
                crcInputBox.Text = input.Remove(input.Length - 1, 1);
            }
            else
            {
                crcInputBox.IsEnabled = true;
            }
        }

        /// <summary>
        /// Any exception from validation, device creation, storage or the backend call ends in the
        /// catch's could-not-replace alert. That includes an empty enabled box that ProcessCRCEntry
        /// cannot shorten.
        /// </summary>
        private async void BtnExChange_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Entries still enabled were typed but not yet validated, so each gets its check
                // digit tested. If either stays enabled, the click ends without any alert.
                if (_txtNewDevice.InputView.IsEnabled)
                {
                    this.ProcessCRCEntry(_txtNewDevice.InputView);
                }
                if (_txtOldDevice.InputView.IsEnabled)
                {
                    this.ProcessCRCEntry(_txtOldDevice.InputView);
                }
                if (_txtNewDevice.InputView.IsEnabled || _txtOldDevice.InputView.IsEnabled)
                {
                    return;
                }
                if (!String.IsNullOrEmpty(_txtNewDevice.InputView.Text) &&
                   !String.IsNullOrEmpty(_txtOldDevice.InputView.Text) &&
                   _txtNewDevice.InputView.Text != _txtOldDevice.InputView.Text)
                {
                    // A 0 from CreateDeviceIfItDoesntExist stops the replacement before anything
                    // is stored or sent. An already existing device yields 1 and lets it go on.
                    if (await this.CreateDeviceIfItDoesntExist(_txtNewDevice.InputView.Text, _txtOldDevice.InputView.Text) == 0)
                    {
                        // No device created
                        return;
                    }
                    // An existing record for this old/new pair is reused but gets a fresh ID and
                    // timestamp. Either way, the saved record carries a new GUID and the current
                    // local time.
                    ReplacementRecord replacementRecord = this.ComponentService.LoadReplacementRecord(_txtOldDevice.InputView.Text, _txtNewDevice.InputView.Text);
                    if (replacementRecord == null)
                    {
                        replacementRecord = new ReplacementRecord()
                        {
                            ID = System.Guid.NewGuid().ToString(),
                            OldDeviceId = _txtOldDevice.InputView.Text,
                            NewDeviceId = _txtNewDevice.InputView.Text,
                            Replacement = DateTime.Now
                        };
                    }
                    else
                    {
                        replacementRecord.ID = System.Guid.NewGuid().ToString();
                        replacementRecord.OldDeviceId = _txtOldDevice.InputView.Text;
                        replacementRecord.NewDeviceId = _txtNewDevice.InputView.Text;
                        replacementRecord.Replacement = DateTime.Now;
                    }
                    // The record is saved locally before the backend call, so it stays stored even
                    // when the backend then reports an error.
                    _componentService.SaveReplacement(replacementRecord);

                    AbstractResponse response = await this.ComponentService.SendReplacementToBackend(string.Format(ReplaceDevicesView.reaplaceUrl, _txtOldDevice.InputView.Text, _txtNewDevice.InputView.Text));
                    // A single Error takes precedence over the Errors list, and only the first
                    // entry of Errors is displayed. In both cases the raw Message is shown when
                    // present; otherwise the ErrorDescription is looked up as a localisation key.
                    if (response.Error != null)
                    {
                        string messageToShow = string.IsNullOrEmpty(response.Error.Message) ? Language.Language.Instance.GetText(response.Error.ErrorDescription) : response.Error.Message;
                        await this.Navigation.NavigationStack.Last().DisplayAlert(Language.Language.Instance.GetText("ERROR"), messageToShow, Language.Language.Instance.GetText("OK"));
                        return;
                    }
                    else if (response.Errors != null && response.Errors.Count() > 0)
                    {
                        string messageToShow = string.IsNullOrEmpty(response.Errors[0].Message) ? Language.Language.Instance.GetText(response.Errors[0].ErrorDescription) : response.Errors[0].Message;
                        await this.Navigation.NavigationStack.Last().DisplayAlert(Language.Language.Instance.GetText("ERROR"), messageToShow, Language.Language.Instance.GetText("OK"));
                        return;
                    }
                    // On success, response.Message is itself treated as a localisation key.
                    await this.Navigation.NavigationStack.Last().DisplayAlert(Language.Language.Instance.GetText("INFO"), Language.Language.Instance.GetText(response.Message), Language.Language.Instance.GetText("OK"));
                }
                else
                {
                    // Reached when a box is empty or both texts are equal. The alert shows only when
                    // both texts are equal, which includes both being empty.
                    if(_txtNewDevice.InputView.Text == _txtOldDevice.InputView.Text)
                    {
                        await this.Navigation.NavigationStack.Last().DisplayAlert(Language.Language.Instance.GetText("INFO"), Language.Language.Instance.GetText("SELECT_DIFFERENT_DEVICES"), Language.Language.Instance.GetText("OK"));
                    }
                }
            }
            catch (Exception)
            {
                await this.Navigation.NavigationStack.Last().DisplayAlert(
                    Language.Language.Instance.GetText("InitPageMsgTitleInfo"),
                    Language.Language.Instance.GetText("InitPageMsgCouldNotReplace"),
                    Language.Language.Instance.GetText("InitPageMsgOK"));
            }
        }

        /// <summary>
        /// Returns 1 without creating anything when the backend already knows the new device.
        /// Otherwise it returns the result of CreateNewDeviceForReplacement for a DeviceRecord
        /// holding only the new id. The caller treats 0 as a stop.
        /// </summary>
        private async Task<int> CreateDeviceIfItDoesntExist(string newDeviceId, string oldDeviceId)
        {
            bool deviceExists = await OnlineRepo.CheckIfDeviceExists(newDeviceId);
            if (!deviceExists)
            {
                DeviceRecord newDevice = new DeviceRecord() { ID = newDeviceId };
                return await this.ComponentService.CreateNewDeviceForReplacement(newDevice, oldDeviceId);
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Scanned data is checked and stripped by SimpleCRC.CheckAndStripChecksum with a comma
        /// separator. A null result or any exception shows the input-required alert, which is not
        /// awaited.
        /// </summary>
        private async void OnScan(object sender, EventArgs a)
        {
            try
            {
                char sep = ',';
                String data = await this.CodeScannerService.ScanQRCodeAsync();
                if (!string.IsNullOrEmpty(data))
                {
                    string result = SimpleCRC.CheckAndStripChecksum(data, sep);
                    if (result == null)
                    {
                        DisplayAlert(this._languageService.GetText("InitPageInfoText"), this._languageService.GetText("InitPageInputRequired"), this._languageService.GetText("InitPageMsgOK"));
                        return;
                    }

                    // Only data containing a comma is written. The entry is then disabled, so the
                    // Replace button does not run the typed-value check digit test on it.
                    if (data != null && data.Contains(sep)) {
                    
                        _barCodeInput[sender as Button].Text = this.EvaluateResult(result, sep);
                        _barCodeInput[sender as Button].IsEnabled = false;
                    }
                }
            }
            catch (Exception)
            {
                DisplayAlert(this._languageService.GetText("InitPageInfoText"), this._languageService.GetText("InitPageInputRequired"), this._languageService.GetText("InitPageMsgOK"));
            }
        }

        /// <summary>
        /// Each comma-separated part is keyed by its first character and valued by the rest, so
        /// "1AB,2CD" gives '1'→"AB" and '2'→"CD" and returns "ABCD". A '1' part wins over a '4'
        /// part, each optionally followed by its '2' or '5' partner; with neither, the result is
        /// empty. Two parts starting with the same character make Dictionary.Add throw, which
        /// OnScan's catch turns into an alert.
        /// </summary>
        private string EvaluateResult(string result, char separator)
        {
            string[] parts = result.Split(separator);
            Dictionary<char, string> retVal = new Dictionary<char, string>();

            foreach (string it in parts)
            {
                if (it.Count() > 0)
                {
                    retVal.Add(it[0], it.Substring(1));
                }
            }

            if (retVal.Keys.Contains('1'))
            {
                return retVal['1'] + (retVal.Keys.Contains('2') ? retVal['2'] : string.Empty);
            }

            if (retVal.Keys.Contains('4'))
            {
                return retVal['4'] + (retVal.Keys.Contains('5') ? retVal['5'] : string.Empty);
            }

            return string.Empty;
        }

    }
}
