/*
 * A text entry view for string inputs that returns its typed text and checks it against the
 * container's form-check rules. Text is capped at the data type's maximum length when validated,
 * and is also filled from server data, client data rows and streamed device values. GetValue and
 * IsInputValid both read Entry.Text, but only GetValue applies PatternMatcher. IsInputValid may
 * also call a relation URL and accept the text only if that query returns rows. The entry is
 * cleared whenever the view appears.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs.Reporting;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Language;
using NorsaLix.BaseKit.Pages;
using NorsaLix.BaseKit.Services.Impl;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.Utils.Miscellaneous;
using NorsaLix.BaseKit.Utils.Tools;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views
{
    public class InputTextView : AbstractInputEntryView<string>, IViewLifecycle
    {
        /// <summary>
        /// Resolved once in the constructor through the XLabs IoC resolver.
        /// </summary>
        protected ErrorMessageService ErrorMessageService;

        protected override Keyboard Keyboard
        {
            get
            {
                return Keyboard.Text;
            }
        }

        protected override bool IsValidatedOnChange
        {
            get{
                return true;
            }
        }

        public InputTextView(InputContainer container) : base(container)
        {
            ErrorMessageService = XLabs.Ioc.Resolver.Resolve<ErrorMessageService>();
        }

        protected override string ValidateInput(string entryValue)
        {
            // Truncates only when a data type exists and MaxCharacters is positive, so zero or a
            // missing data type means no limit and null passes through. For example, MaxCharacters
            // 5 turns "abcdefgh" into "abcde".
            if(Container.DataType != null && Container.DataType.MaxCharacters > 0 && entryValue != null && entryValue.Length > Container.DataType.MaxCharacters)
            {
                return entryValue.Substring(0, Container.DataType.MaxCharacters);
            }
            return entryValue;
        }        

        public override string GetValue()
        {
            // The upper-case step runs only when ConvertCase is exactly "UPPER". A "LOWER" setting
            // has no effect here, unlike in IsInputValid.
            var inputValue = PatternMatcher.ReplaceValues(Entry.Text);
            if (Container.Formcheck != null &&
                Container.Formcheck.MustContainAny != null &&
                Container.Formcheck.MustContainAny.FilterValue != null &&
                Container.Formcheck.MustContainAny.FilterValue.ConvertCase != null &&
                Container.Formcheck.MustContainAny.FilterValue.ConvertCase == "UPPER")
            {
                inputValue = inputValue?.ToUpper();
            }
            return inputValue;
        }

        protected override async Task OnDataReloaded(NorsaLix.BaseKit.Services.Impl.Responses.InputResponse<string> data)
        {
            // Server values are assigned as received, without the length cap from ValidateInput.
            Entry.Text = data.Value;
            await Task.Yield();
        }


         protected override async Task OnClientDataReloaded(NorsaLix.BaseKit.Services.Impl.Responses.ClientDataInputResponse<string> data)
        {
            // Only the first client-data result is used. Its row and column ids are kept together
            // with the text.
            if (data.HasResult())
            {
                Entry.Text = data.getFirstResult().Value;
                this.ClientDataRowId = data.getFirstResult().rowId;
			    this.ClientDataColumnId = data.getFirstResult().columnId;
            }
            await Task.Yield();
         }

        public override async Task<bool> IsInputValid()
        {
            // Each rule runs only while returnValue is still true, so the first failed rule skips
            // the later ones, including the remote lookup.
            bool returnValue = true;
            if (Container.Formcheck.Enabled)
            {
                if (Container.Formcheck.Nonempty)
                {
                    returnValue &= !string.IsNullOrEmpty(Entry.Text);
                }

                if (returnValue && Container.Formcheck.Notdefault)
                {
                    // A text equal to the container's default value counts as not filled in.
                    returnValue &= Entry.Text != Container.DefaultValue;
                }
                if (returnValue && Container.Formcheck.MustContainAny != null &&
                    Container.Formcheck.MustContainAny != null &&
                    Container.Formcheck.MustContainAny.FilterValue != null &&
                    !string.IsNullOrEmpty(Container.Formcheck.MustContainAny.FilterValue.ColumnName) &&
                    !string.IsNullOrEmpty(Container.Formcheck.MustContainAny.RelationUrl))
                {
                    var relationUrl = Container.Formcheck.MustContainAny.RelationUrl;
                    // Makes sure the column filter can be appended as a query, so "items" with
                    // column "code" and text "ab" becomes "items?code=ab".
                    if (!relationUrl.EndsWith("?"))
                    {
                        relationUrl += "?";
                    }
                    // The input is used as typed (an untouched entry as empty). It is not URL-escaped
                    // and not passed through PatternMatcher.
                    var inputValue = Entry.Text ?? "";
                    // A ConvertCase value other than "UPPER" or "LOWER" leaves the text as typed.
                    if (Container.Formcheck.MustContainAny.FilterValue.ConvertCase != null)
                    {
                        switch (Container.Formcheck.MustContainAny.FilterValue.ConvertCase)
                        {
                            case "UPPER":
                                inputValue = inputValue.ToUpper();
                                break;
                            case "LOWER":
                                inputValue = inputValue.ToLower();
                                break;
                        }
                    }
                    relationUrl += Container.Formcheck.MustContainAny.FilterValue.ColumnName + "=" + inputValue;
                    ClientDataResponse result = await NorsaLixClient.GetDataAsync<ClientDataResponse>(relationUrl, null, null);
                    // An error response shows an alert before the row check below runs.
                    if (result.Errors != null && result.Errors.Any(m => !string.IsNullOrEmpty(m.Message)) && !string.IsNullOrEmpty(result.GetErrorMessage()))
                    {
                        await NorsaLix.BaseKit.Pages.BaseContentPage.Current.DisplayAlert(NorsaLix.BaseKit.Language.Language.Instance.GetText("ERROR"), "ERROR", NorsaLix.BaseKit.Language.Language.Instance.GetText("OK"));
                        returnValue = false;
                    }
                    // The final verdict comes from the row count alone: one or more returned rows
                    // makes the input valid, and none makes it invalid.
                    if (result.Results != null && result.Results.Count > 0)
                    {
                        returnValue = true;
                    }
                    else
                    {
                        returnValue = false;
                    }
                }
            }
            return returnValue;
        }

        public override async Task ProcessStreamData(System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<FeatureValue>> devicesWithFeatures)
        {
            // The entry update is queued on the UI thread, so this method can return before the
            // text has changed.
            Device.BeginInvokeOnMainThread(() =>{
                var (exists, firstDeviceWithFeatures) = DataViewTools.CheckIfStreamingFirstValueExistsAndReturnIt(devicesWithFeatures);
                if (exists)
                {
                    // Streamed values get the same length cap as typed input. If no first value
                    // exists, the entry is emptied instead.
                    this.Entry.Text = ValidateInput((string)firstDeviceWithFeatures.ToString());
                }
                else{
                    this.Entry.Text = string.Empty;
                }
                
            });

            await Task.Yield();
        }


        /// <summary>
        /// Clears any earlier text each time the view appears, so a reused view starts empty.
        /// </summary>
        public virtual void OnAppearing(){
            this.Entry.Text = string.Empty;
        }

        public virtual void OnDisappearing(){
        }
    }
}
