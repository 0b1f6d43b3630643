/*
 * Submits a set of form elements. SendData validates and collects values from FormElements, merges
 * in the subclass's extra data, and hands the result to the background sender. It then runs each
 * element's after-send action, resets the elements, and, when a DataUrl exists, polls until
 * IsWorkflowDone or the retries run out. Next it waits up to about a minute for the sender's
 * "Finished" message, notifies the subclass through FinishWorkflow, reloads the workflow group,
 * and picks at most one alert. ValidationErrorMessages and BackgroundSenderFinished are shared
 * between these steps and are reset at the start of each send.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Language;
using NorsaLix.BaseKit.Pages;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.Impl;
using NorsaLix.BaseKit.Services.Impl.Responses;
using Xamarin.Forms;
using XLabs.Ioc;

namespace NorsaLix.BaseKit.Views
{
    public abstract class AbstractWorkflowView<GenericContainerType, DataResponseType> : AbstractDataView<GenericContainerType, DataResponseType, ClientDataGenericResponse>, IFormWrapper
        where GenericContainerType : ContainerDataAware
        where DataResponseType : WorkflowResponse, new()
    {
        /// <summary>
        /// The scanner, image and localisation services below are each resolved from the XLabs
        /// container on first use and then cached.
        /// </summary>
        protected ICodeScannerService CodeScannerService
        {
            get
            {
                if (codeScannerService == null)
                {
                    codeScannerService = Resolver.Resolve<ICodeScannerService>();
                }
                return codeScannerService;
            }
        }
        private ICodeScannerService codeScannerService;
        protected IImageService ImageService
        {
            get
            {
                if (imageService == null)
                {
                    imageService = Resolver.Resolve<IImageService>();
                }
                return imageService;
            }
        }
        private IImageService imageService;
        protected ILocaService Loca
        {
            get
            {
                if (loca == null)
                {
                    loca = Resolver.Resolve<ILocaService>();
                }
                return loca;
            }
        }
        private ILocaService loca;
        /// <summary>
        /// True when the container has a DataUrl. This turns on polling after the send and the
        /// OnWorkflowFinished path.
        /// </summary>
        private bool HasCallbackUrl { get; set; }
        protected ErrorMessageService ErrorMessageService;
        /// <summary>
        /// Polled by SendData's wait loop. It is set true by the "Finished" message, by an empty
        /// send, or by a validation failure.
        /// </summary>
        private bool BackgroundSenderFinished;

        public List<IFormElement> FormElements { get; set; }

        public bool Reset { get; set; }

        public bool IsInWorkflowGroup { get; private set; }

        /// <summary>
        /// Delegates built from the same element's method compare equal, so the set holds each
        /// element's SpecialFormHandling only once.
        /// </summary>
        private readonly HashSet<Func<Task>> AfterFormActions = new HashSet<Func<Task>>();

        private List<string> ValidationErrorMessages = new List<string>();
        private Dictionary<string, string> IdValueRelation = new Dictionary<string, string>();

        private IBackgroundSenderService backgroundSenderService;

        public abstract Task OnWorkflowFinished(DataResponseType data, bool navigate = true);
        public abstract Task OnWorkflowFinishedWithoutCallback(bool navigate = true);
        public abstract bool IsWorkflowDone(DataResponseType data);

        public abstract string SubmitFeedback { get; }

        public AbstractWorkflowView(GenericContainerType container) : base(container)
        {
            backgroundSenderService = Resolver.Resolve<IBackgroundSenderService>();


            HasCallbackUrl = !string.IsNullOrWhiteSpace(container.DataUrl);
            FormElements = new List<IFormElement>();
            // A non-blank CallbackGroup makes SendData show the activity indicator and reload the
            // group once the send finishes.
            IsInWorkflowGroup = !string.IsNullOrWhiteSpace(container.CallbackGroup);
            ErrorMessageService = Resolver.Resolve<ErrorMessageService>();
            // The background sender's "Finished" message releases the wait loop in SendData.
            MessagingCenter.Subscribe<BackgroundSenderServiceImpl>(this, "Finished", (BackgroundSenderServiceImpl sender) =>
            {
                BackgroundSenderFinished = true;
            }, null);
        }

        protected virtual async Task SendData()
        {
            ContentUIPage page = BaseContentPage.Current as ContentUIPage;
            bool openedActivityIndicator = false;
            ValidationErrorMessages = new List<string>();
            // Coordinates with data reloads through IsReloadingSemaphore. LeaveIsReloading in the
            // finally block is its counterpart.
            await IsReloadingSemaphore.WaitAsync(DataAwareSettings.reloadTimeout);
            if (IsInWorkflowGroup)
            {
                if (page != null)
                {
                    page.ToggleActivityIndicator(true);
                    openedActivityIndicator = true;
                }
            }
            DataResponseType data = null;
            bool workflowDone = false;
            bool sendingDone = false;
            bool sendFailed = false;
            BackgroundSenderFinished = false;
            try
            {
                // Online status is recorded at the start of the send. Offline sends still go
                // through SendInternal but end with the no-internet alert instead of the success
                // path.
                if (BaseContentPage.Current.IsAppOnline)
                {
                    sendingDone = true;
                }
                // A ValidationException from the form data is thrown before ResetFormElements, so
                // invalid input is not cleared.
                await SendInternal();
                ResetFormElements();

                int loopCount = 0;
                // The first poll waits reloadDelayMillisRetryOne and later polls wait
                // reloadDelayMillisRetryTwo. The loop loads at most RetryCount + 1 times; for
                // example, RetryCount 3 allows four loads.
                if (HasCallbackUrl && DoWorkflow)
                {
                    do
                    {
                        await Wait(GetReloadDelayMillis(loopCount));
                        data = await DoLoadData();
                        workflowDone = IsWorkflowDone(data);
                        loopCount++;
                    }
                    while (!workflowDone && loopCount <= RetryCount);
                }
            }
            catch (ValidationException ex)
            {
                if(data != null)
                {
                    data.ToggleIsEnabled = false;
                }
                // Keeping the messages steers FinishWorkflow and the final alert onto the
                // validation path. Setting the finished flag lets the wait loop end after its
                // first one-second step.
                ValidationErrorMessages = ex.Errors;
                BackgroundSenderFinished = true;
            }
            catch (Exception ex)
            {
                // While offline, the error is swallowed and sendFailed stays false, so the
                // no-internet alert below is shown instead.
                if (BaseContentPage.Current.IsAppOnline)
                {
                    sendFailed = true;
                    ErrorAlertModel alertDTO = ErrorMessageService.GetDisplayAlert(ex);
                    await BaseContentPage.Current.DisplayAlert(
                        alertDTO.Title,
                        alertDTO.Message,
                        alertDTO.Cancel
                    );
                }
            }
            finally
            {
                LeaveIsReloading();
            }
            // Because the check comes after the delay, the loop always waits at least one second.
            // It gives up after 60 one-second steps, about a minute, even if the sender never
            // reports.
            int counter = 0;
            do
            {
                await Wait(1000);
                counter++;
            }
            while (!BackgroundSenderFinished && counter < 60);
            // The subclass is notified before the group reload and before any alert.
            await FinishWorkflow(data);
            if (IsInWorkflowGroup && page != null)
            {
                // A grouped workflow reloads its group only when the current page is a
                // ContentUIPage.
                await page.ReloadWorkflowGroupAsync(this, CallbackGroup);
                if (openedActivityIndicator)
                {
                    page.ToggleActivityIndicator(false);
                }
            }
            // At most one alert is shown, and validation errors take precedence. A failed online
            // send shows only its error alert. With a DataUrl but DoWorkflow false, no alert is
            // shown here.
            if(ValidationErrorMessages.Count > 0)
            {
                await ShowValidationAlert(ValidationErrorMessages);
            }
            else if (HasCallbackUrl && DoWorkflow && !sendFailed)
            {
                if (sendingDone)
                {
                    // A success alert is shown only when polling reported the workflow done.
                    await FinalizeWorkflow(data, workflowDone);
                }
                else
                {
                    await ShowNoInternet();
                }
            }
            else if(!HasCallbackUrl && !sendFailed)
            {
                if (sendingDone)
                {
                    await FinalizeWorkflow(data, true);
                }
                else
                {
                    await ShowNoInternet();
                }
            }
        }

        /// <summary>
        /// The three outcomes are: validation errors finish without navigating; no DataUrl or a
        /// disabled workflow waits EnableDelayMillis and then navigates; otherwise
        /// OnWorkflowFinished receives the polled data, which is null if the send threw before
        /// polling.
        /// </summary>
        private async Task FinishWorkflow(DataResponseType data)
        {
            if(ValidationErrorMessages.Count > 0)
            {
                await OnWorkflowFinishedWithoutCallback(false);
            }
            else if (!HasCallbackUrl || !DoWorkflow)
            {
                await Wait(EnableDelayMillis);
                await OnWorkflowFinishedWithoutCallback(true);
            }
            else
            {
                await OnWorkflowFinished(data, true);
            }
        }

        /// <summary>
        /// If the workflow is neither done nor reported as an error, no alert is shown.
        /// </summary>
        private async Task FinalizeWorkflow(DataResponseType data, bool workflowDone)
        {
            if (ValidationErrorMessages.Count > 0)
            {
                await OnWorkflowFinishedWithoutCallback(false);
            }
            else if (workflowDone)
            {
                await ShowSuccessAlert();
            }
            else if (data != null && data.IsError())
            {
                await ShowErrorAlert();
            }
        }

        /// <summary>
        /// An empty payload marks the sender as finished at once, so the wait loop stops after its
        /// first check. The after-send actions then run one after another, and any action that
        /// returns a null task is skipped.
        /// </summary>
        private async Task SendInternal()
        {
            Dictionary<string, string> sendData = await BuildSendData();
            if (sendData.Count > 0)
            {
                await backgroundSenderService.SendManualUpdate(IgnorePosition, sendData);
            }
            else
            {
                BackgroundSenderFinished = true;
            }
            foreach (Func<Task> func in AfterFormActions)
            {
                Task task = func();
                if (task != null)
                {
                    await task;
                }
            }
        }

        protected abstract Dictionary<string, string> GetAdditionalSendData();
        protected abstract bool IgnorePosition { get; }

        /// <summary>
        /// Additional data overrides form values that share a key. Whitespace-only keys are dropped
        /// afterwards.
        /// </summary>
        private async Task<Dictionary<string, string>> BuildSendData()
        {
            Dictionary<string, string> sendData = await GetFormSendData();
            Dictionary<string, string> additionalSendData = GetAdditionalSendData();
            if (additionalSendData != null)
            {
                foreach (string key in additionalSendData.Keys)
                {
                    sendData[key] = additionalSendData[key];
                }
            }
            SanitizeParameters(ref sendData);
            return sendData;
        }

        private void SanitizeParameters(ref Dictionary<string, string> parameters)
        {
            if (parameters != null)
            {
                // Iterates a copy of the keys so that removing entries does not invalidate the
                // enumeration.
                foreach (string key in new List<string>(parameters.Keys))
                {
                    if (string.IsNullOrWhiteSpace(key))
                    {
                        parameters.Remove(key);
                    }
                }
            }
        }

        private void ResetFormElements()
        {
            if (Reset)
            {
                foreach (IFormElement form in FormElements)
                {
                    form.ResetFormValue();
                }
            }
        }

        /// <summary>
        /// Every element is checked, so all validation messages are gathered before the exception
        /// is thrown. A valid element's value is sent only for the FEATURE backend with a non-blank
        /// key, but its SpecialFormHandling is registered whatever the backend type.
        /// </summary>
        private async Task<Dictionary<string, string>> GetFormSendData()
        {
            List<string> errorMessages = new List<string>();
            Dictionary<string, string> formSendData = new Dictionary<string, string>();
            foreach (IFormElement formElement in FormElements)
            {
                if (await formElement.IsInputValid())
                {
                    string formKey = formElement.GetFormKey();
                    string formValue = formElement.GetFormValue();

                    if (!string.IsNullOrWhiteSpace(formKey) && Container.BackendDataType == BackendDataType.FEATURE)
                    {
                        formSendData[formKey] = formValue;
                    }
                    
                    AfterFormActions.Add(formElement.SpecialFormHandling);
                }
                else
                {
                    string errorMessage = formElement.GetValidationErrorMessage();
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        errorMessages.Add(errorMessage);
                    }
                }
            }
            if (errorMessages.Count > 0)
            {
                throw new ValidationException(errorMessages);
            }
            return formSendData;
        }

        private async Task ShowNoInternet()
        {
            await BaseContentPage.Current.DisplayAlert(Language.Language.Instance.GetText("ERROR"), Language.Language.Instance.GetText("ERROR_NO_INTERNET_CONNECTIONS"), Language.Language.Instance.GetText("OK"));
        }

        private async Task ShowErrorAlert()
        {
            await BaseContentPage.Current.DisplayAlert(Language.Language.Instance.GetText("ERROR"), Loca.Get("ErrorBackendNotResponding"), Language.Language.Instance.GetText("OK"));
        }

        private async Task ShowValidationAlert(List<string> errors)
        {
            if (errors != null && errors.Count > 0)
            {
                // Only the first validation message is shown.
                await BaseContentPage.Current.DisplayAlert(Language.Language.Instance.GetText("ERROR"), errors[0], Language.Language.Instance.GetText("OK"));
            }
        }

        private async Task ShowSuccessAlert()
        {
            // A blank SubmitFeedback suppresses the success alert.
            if (!string.IsNullOrWhiteSpace(SubmitFeedback))
            {
                await BaseContentPage.Current.DisplayAlert(Language.Language.Instance.GetText("FORM_SENT_TITLE"), SubmitFeedback, Language.Language.Instance.GetText("OK"));
            }
        }

        private async Task Wait(int millis)
        {
            await Task.Delay(millis);
        }

        protected virtual bool DoWorkflow { get => true; }
        protected virtual bool IsShowSuccessAlert()
        {
            return true;
        }
        public void AddFormElements(List<IFormElement> formElements)
        {
            FormElements.AddRange(formElements);
        }

        protected virtual int RetryCount { get => HybridWorkflowSettings.retryCount; }
        /// <summary>
        /// Retry 0 uses reloadDelayMillisRetryOne; every later retry uses
        /// reloadDelayMillisRetryTwo.
        /// </summary>
        protected virtual int GetReloadDelayMillis(int currentRetry)
        {
            if (currentRetry == 0)
            {
                return HybridWorkflowSettings.reloadDelayMillisRetryOne;
            }
            return HybridWorkflowSettings.reloadDelayMillisRetryTwo;
        }
        protected virtual int EnableDelayMillis { get => HybridWorkflowSettings.enableDelay; }


        /// <summary>
        /// Without complete settings (information, confirm and cancel text), this returns true with
        /// no dialog. Otherwise it returns true only when the user picks the confirm button.
        /// </summary>
        protected async Task<bool> WorkflowButtonConfirmationDialog(ConfirmationSettings confirmSettings)
        {
            if (confirmSettings == null || string.IsNullOrEmpty(confirmSettings.InformationText) || string.IsNullOrEmpty(confirmSettings.ConfirmationText) || string.IsNullOrEmpty(confirmSettings.CancelText))
            {
                return true;
            }

            return await BaseContentPage.Current.DisplayAlert(Language.Language.Instance.GetText("CONFIRMATION"), confirmSettings.InformationText, confirmSettings.ConfirmationText, confirmSettings.CancelText);
        }

        protected async Task<bool> CheckInput(ConfirmationSettings confirmSettings)
        {
            if (confirmSettings == null || string.IsNullOrEmpty(confirmSettings.InformationText) || string.IsNullOrEmpty(confirmSettings.ConfirmationText) || string.IsNullOrEmpty(confirmSettings.CancelText))
            {
                return true;
            }

            return await BaseContentPage.Current.DisplayAlert(Language.Language.Instance.GetText("CONFIRMATION"), confirmSettings.InformationText, confirmSettings.ConfirmationText, confirmSettings.CancelText);
        }

        /// <summary>
        /// Carries the messages collected in GetFormSendData to the catch in SendData.
        /// </summary>
        private class ValidationException : Exception
        {
            public List<string> Errors { get; set; }

            public ValidationException(List<string> errors)
            {
                Errors = errors;
            }
        }
    }
}
