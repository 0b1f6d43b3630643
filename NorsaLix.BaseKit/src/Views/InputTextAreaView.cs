/*
 * Wraps a multi-line Editor as a text input for a form. OnCreateUIStructure builds the editor and
 * stores it in the Editor property, which the other members read or write, so they depend on it
 * having run first. Text reaches the editor from server reloads, from client data (which also
 * records the row and column ids) or from streamed values applied on the main thread. GetValue and
 * GetFormValue both return the raw editor text. Saving to the key-value store happens only at
 * creation, on completion and on reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.Utils.Tools;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views
{
    /// <summary>
    /// View holding a multi text entry
    /// </summary>
    public class InputTextAreaView : AbstractInputView<string>, IViewLifecycle
    {
        protected Services.Impl.ErrorMessageService ErrorMessageService;

        public InputTextAreaView(InputContainer container) : base(container)
        {
            ErrorMessageService = XLabs.Ioc.Resolver.Resolve<Services.Impl.ErrorMessageService>();
        }

        public override string GetFormValue()
        {
            return Editor.Text;
        }

        /// <summary>
        /// The font size adds the container's offset to the default size but is never smaller than
        /// DefaultFonts.MinimumSize.
        /// </summary>
        protected override View OnCreateUIStructure(InputContainer container)
        {
            Editor editor = new Editor
            {
                IsEnabled = !container.IsReadOnly,
                Text = GetInitialValue(),
                FontSize = Math.Max(DefaultFonts.Size + container.FontSize, DefaultFonts.MinimumSize),
                BackgroundColor = Color.FromHex(container.BackgroundColor),
                TextColor = Color.FromHex(container.TextColor),
                FontFamily = Services.FontService.GetNative(container.FontFamily)
            };

            Editor = editor;

            // The text is saved to the key-value store when editing completes and once at
            // creation, so the stored value begins with the initial text.
            Editor.Completed += (sender, args) =>
            {
                SaveToKeyValueStore();
            };

            SaveToKeyValueStore();
            return Editor;
        }

        /// <summary>
        /// Replaces the text with the server value without saving it to the key-value store.
        /// </summary>
        protected override async Task OnDataReloaded(InputResponse<string> data)
        {
            Editor.Text = data.Value;
            await Task.Yield();
        }

        /// <summary>
        /// A response with no result leaves the text and the stored client ids unchanged.
        /// </summary>
        protected override async Task OnClientDataReloaded(ClientDataInputResponse<string> data)
        {
            if (data.HasResult())
            {
                Editor.Text = data.getFirstResult().Value;
                ClientDataRowId = data.getFirstResult().rowId;
                ClientDataColumnId = data.getFirstResult().columnId;
            }
            await Task.Yield();
        }

        /// <summary>
        /// A missing stream value clears the text instead of keeping the previous one.
        /// </summary>
        public override async Task ProcessStreamData(
            System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<DTOs.Reporting.FeatureValue>>
                devicesWithFeatures)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var (exists, firstValue) = DataViewTools.CheckIfStreamingFirstValueExistsAndReturnIt(devicesWithFeatures);
                if (exists)
                {
                    Editor.Text = firstValue.ToString();
                }
                else
                {
                    Editor.Text = string.Empty;
                }
            });
            await Task.Yield();
        }

        public override void ResetFormValue()
        {
            // Resets to the container default and stores it right away.
            Editor.Text = Container.DefaultValue;
            SaveToKeyValueStore();
        }

        public override async Task<bool> IsInputValid()
        {
            return await Task.Run(() =>
            {
                // Only Nonempty is checked, and only when Formcheck is enabled; Formcheck itself
                // is not null-checked.
                return Container.Formcheck.Enabled && Container.Formcheck.Nonempty ? !string.IsNullOrEmpty(Editor.Text) : true;
            });
        }

        /// <summary>
        /// Assigned only in OnCreateUIStructure; null before that.
        /// </summary>
        private Editor Editor { get; set; }

        public override string GetValue()
        {
            return Editor.Text;
        }

        /// <summary>
        /// Clears the text without saving, so the key-value store keeps the last saved text.
        /// </summary>
        public void OnAppearing()
        {
            Editor.Text = string.Empty;
        }

        public void OnDisappearing()
        {
        }
    }
}
