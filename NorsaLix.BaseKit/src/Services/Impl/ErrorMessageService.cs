/*
 * Shows error popups and builds localized alert models from error codes and exceptions. Each
 * ShowErrorMessage overload reduces its input to a message string for the string overload. That
 * overload suppresses a message equal to the one currently shown, and the marker is cleared when
 * the popup closes. GetDisplayAlert turns an Error into a title carrying its code. It turns an
 * exception into texts chosen by its error type, with default title and cancel texts when these
 * come back empty.
 */
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Exceptions;
using NorsaLix.BaseKit.Language;
using NorsaLix.BaseKit.Views.Utils;
using Xamarin.Forms;
using XLabs.Ioc;
using Syncfusion.XForms.PopupLayout;

namespace NorsaLix.BaseKit.Services.Impl
{
    public class ErrorMessageService
    {
        /// <summary>
        /// Text of the popup last shown, or empty after a popup closes; used only to drop repeats
        /// of the same message.
        /// </summary>
        private string _currentMessage = string.Empty;
        protected PopupService PopupService;

        public ErrorMessageService()
        {
            PopupService = Resolver.Resolve<PopupService>();
        }

        public async Task ShowErrorMessage(Error error)
        {
            var alertDTO = GetDisplayAlert(error);
            // Only the message reaches the popup; the title and cancel text built for the alert
            // are not shown.
            await ShowErrorMessage(alertDTO.Message);
        }

        public async Task ShowErrorMessage(System.Exception exception)
        {
            var alertDTO = GetDisplayAlert(exception);
            await ShowErrorMessage(alertDTO.Message);
        }

        public async Task ShowErrorMessage(ErrorAlertModel error)
        {
            await ShowErrorMessage(error.Message);
        }

        public async Task ShowErrorMessage(string error, int duration = 3000)
        {
            // A repeat of the current message is ignored until a popup closes, so two identical
            // failures in quick succession show one popup. A different message replaces the
            // marker, so closing an earlier popup also clears the marker for a later one still
            // open.
            if (_currentMessage == error)
            {
                return;
            }
            _currentMessage = error;

            SfPopupLayout errorPopup = PopupGenerator.GenerateErrorPopup(error);
            // Each generated popup gets this handler, and its Closed event resets the marker.
            errorPopup.Closed += Popup_Closed;

            await PopupService.ShowNotificationPopup(errorPopup, true, duration);
        }

        private void Popup_Closed(object sender, System.EventArgs e)
        {
            _currentMessage = string.Empty;
        }

        /// <summary>
        /// The title appends the code in parentheses, so code 12 gives the localized ERROR text
        /// followed by " (12)". The message is the error's own description, not a localized text.
        /// </summary>
        public ErrorAlertModel GetDisplayAlert(Error error)
        {
            return new ErrorAlertModel(
                Language.Language.Instance.GetText("ERROR") + " (" + error.Code.ToString() + ")",
                error.ErrorDescription,
                Language.Language.Instance.GetText("OK")
            );
        }

        public ErrorAlertModel GetDisplayAlert(System.Exception exception)
        {
            var errorAlertModel = new ErrorAlertModel();
            // The NorsaLixException overload is private, so this is the only route to the
            // error-type texts.
            if (exception is NorsaLixException)
            {
                var NorsaLixEx = exception as NorsaLixException;
                errorAlertModel = GetDisplayAlert(NorsaLixEx);
            }
            else
            {
                // Any other exception type gets the unknown-error text, and its own message is not
                // shown.
                errorAlertModel = new ErrorAlertModel(
                    Language.Language.Instance.GetText("ERROR"),
                    Language.Language.Instance.GetText("ERROR_UNKOWN"),
                    Language.Language.Instance.GetText("OK")
                );
            }

            // If the title and cancel not set add the default setting!
            if (string.IsNullOrEmpty(errorAlertModel.Title))
            {
                errorAlertModel.Title = DefaultSettings.DefaultAlertErrorTitle;
            }
            if (string.IsNullOrEmpty(errorAlertModel.Cancel))
            {
                errorAlertModel.Cancel = DefaultSettings.DefaultAlertCancelText;
            }

            return errorAlertModel;
        }

        /// <summary>
        /// Maps six error types to their localized message keys; any other type gets the
        /// unknown-error text. Every case uses the same title and button texts.
        /// </summary>
        private ErrorAlertModel GetDisplayAlert(NorsaLixException exception)
        {
            if (exception.Error == ErrorTypes.ResponseEmpty)
            {

                return new ErrorAlertModel(
                    Language.Language.Instance.GetText("ERROR"),
                    Language.Language.Instance.GetText("ERROR_RESPONSE_EMPTY"),
                    Language.Language.Instance.GetText("OK")
                );
            }
            else if (exception.Error == ErrorTypes.DatasourceNotFound)
            {

                return new ErrorAlertModel(
                    Language.Language.Instance.GetText("ERROR"),
                    Language.Language.Instance.GetText("SSE_ERROR_DATASOURCE_NOT_FOUND"),
                    Language.Language.Instance.GetText("OK")
                );
            }
            else if (exception.Error == ErrorTypes.DeviceGroupNotInStreamDefinition)
            {

                return new ErrorAlertModel(
                    Language.Language.Instance.GetText("ERROR"),
                    Language.Language.Instance.GetText("SSE_ERROR_DEVICEGROUP_NOT_INCLUDED"),
                    Language.Language.Instance.GetText("OK")
                );
            }
            else if (exception.Error == ErrorTypes.FeatureNotInStreamDefinition)
            {

                return new ErrorAlertModel(
                    Language.Language.Instance.GetText("ERROR"),
                    Language.Language.Instance.GetText("SSE_ERROR_FEATURE_NOT_INCLUDED"),
                    Language.Language.Instance.GetText("OK")
                );
            }
            else if (exception.Error == ErrorTypes.NoDatasourceForCustomer)
            {

                return new ErrorAlertModel(
                    Language.Language.Instance.GetText("ERROR"),
                    Language.Language.Instance.GetText("SSE_ERROR_NO_DATASOURCE_FOR_CUSTOMER"),
                    Language.Language.Instance.GetText("OK")
                );
            }
            else if (exception.Error == ErrorTypes.NoDevicesSelected)
            {

                return new ErrorAlertModel(
                    Language.Language.Instance.GetText("ERROR"),
                    Language.Language.Instance.GetText("ERROR_NO_DEVICES_SELECTED"),
                    Language.Language.Instance.GetText("OK")
                );
            }
            else
            {

                return new ErrorAlertModel(
                    Language.Language.Instance.GetText("ERROR"),
                    Language.Language.Instance.GetText("ERROR_UNKOWN"),
                    Language.Language.Instance.GetText("OK")
                );
            }
        }
    }
}
