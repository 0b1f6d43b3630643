/*
 * A single-line text entry. The keyboard is chosen from Container.KeyboardType, and text is cut to
 * Container.MaxLength whenever it passes through ValidateInput. Server, client-data and streaming
 * reloads all write into the same Entry, and GetFormValue turns null text into an empty string for
 * submission.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Services.Formatter;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.Utils.Tools;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views
{
	/// <summary>
	/// View holding a single text entry
	/// </summary>
	public class InputTextView : AbstractInputEntryView<string>, IViewLifecycle
	{
		protected Services.Impl.ErrorMessageService ErrorMessageService;

		public InputTextView(InputContainer container) : base(container)
		{
            ErrorMessageService = XLabs.Ioc.Resolver.Resolve<Services.Impl.ErrorMessageService>();
		}

		/// <summary>
		/// Null gives Chat, and a Keyboard member name in any case is used as it stands. "phone" in
		/// any case maps to Telephone, and anything else falls back to Chat.
		/// </summary>
		protected override Keyboard Keyboard
		{
			get
			{
				Keyboard standardKeyboard;
				if (Container.KeyboardType == null) 
				{
					return Keyboard.Chat;
				}
				if (Enum.TryParse<Keyboard>(Container.KeyboardType, true, out standardKeyboard)) 
				{
					return standardKeyboard;
				}
				switch (Container.KeyboardType.ToUpper())
				{
					case "PHONE":
						return Keyboard.Telephone;
					default:
						return Keyboard.Chat;
				}
			}
		}

		/// <summary>
		/// With MaxLength 5, "abcdefg" becomes "abcde"; null and shorter text pass through
		/// unchanged.
		/// </summary>
		protected override string ValidateInput(string value)
		{
			if (value != null && value.Length > Container.MaxLength)
			{
				value = value.Substring(0, Container.MaxLength);
			}
			return value;
		}

		public override string GetValue()
		{
			return Entry.Text;
		}

        public override string GetFormValue()
        {
            return GetValue() ?? string.Empty;
        }

        protected override async Task OnDataReloaded(InputResponse<string> data)
		{
			Entry.Text = data.Value;
			await Task.Yield();
		}

		protected override async Task OnClientDataReloaded(ClientDataInputResponse<string> data)
		{
			if (data.HasResult())
			{
				Entry.Text = data.getFirstResult().Value;
				ClientDataRowId = data.getFirstResult().rowId;
				ClientDataColumnId = data.getFirstResult().columnId;
			}
			await Task.Yield();
		}

		/// <summary>
		/// Queued on the UI thread and not awaited. A streamed value is truncated like typed input,
		/// and when no value arrives the entry is cleared.
		/// </summary>
		public override async Task ProcessStreamData(System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<DTOs.Reporting.FeatureValue>> devicesWithFeatures)
		{
			Device.BeginInvokeOnMainThread(() => 
			{
                var (exists, firstValue) = DataViewTools.CheckIfStreamingFirstValueExistsAndReturnIt(devicesWithFeatures);
                if (exists)
				{
					Entry.Text = ValidateInput(firstValue.ToString());
				}
				else
				{
					Entry.Text = string.Empty;
				}
			});
			await Task.Yield();
		}

        /// <summary>
        /// Rejects input only when Formcheck is enabled with Nonempty, and then only empty or null
        /// text; whitespace passes.
        /// </summary>
        public override async Task<bool> IsInputValid()
        {
            return await Task.Run(() =>
            {
                return Container.Formcheck.Enabled && Container.Formcheck.Nonempty ? !string.IsNullOrEmpty(Entry.Text) : true;
            });
        }

        /// <summary>
        /// Clears the entry every time the page appears.
        /// </summary>
        public void OnAppearing()
        {
            Entry.Text = string.Empty;
        }

        public void OnDisappearing()
        {
        }
    }
}
