/*
 * Shows a full-screen signature pad with an OK button, and passes the drawn signature to the
 * caller as a PNG stream with the workflow key. While the upload runs, the pad and button are
 * hidden, a spinner runs and the back button is removed. On success the page pops itself, and on
 * an exception it restores the controls and stays open.
 */
using SignaturePad.Forms;
using System.Collections.Generic;
using System;
using Xamarin.Forms;
using NorsaLix.BaseKit.Language;
using System.Threading.Tasks;
using System.IO;
using Syncfusion.XForms.Buttons;

namespace NorsaLix.BaseKit.Pages {
	public class SignaturePage : BaseContentPage {

		private SignaturePadView SignaturePadView { get; set; }

		private ActivityIndicator ActivityIndicator { get; set; }

		private Button Button { get; set; }

		/// <summary>
		/// The setter changes four things at once, so all three controls must exist before it is
		/// first called.
		/// </summary>
		private bool IsUploading {
			set {
				ActivityIndicator.IsRunning = value;
				Button.IsVisible = !value;
				SignaturePadView.IsVisible = !value;
				NavigationPage.SetHasBackButton(this, !value);
			}
        }

		public SignaturePage(string workFlowKey, Func<string, Stream, Task> uploadFunc) : base(false) {

			Title = Language.Language.Instance.GetText("SIGNATURE_PAGE_TITLE");
            SignaturePadView = new SignaturePadView();
			Button = new Button {
				Text = Language.Language.Instance.GetText("OK")
			};
			Button.Clicked += async (sender, args) => {
				// A blank pad makes the click do nothing, so no empty image is ever uploaded.
				if (!SignaturePadView.IsBlank) {
					IsUploading = true;
					try {
						var image = await SignaturePadView.GetImageStreamAsync(SignatureImageFormat.Png);
						await uploadFunc(workFlowKey, image);
					} catch (Exception) {
						// If the upload throws, the page leaves the uploading state and stays open
						// so the user can try again.
						IsUploading = false;
						return;
					}
					IsUploading = false;
					await Navigation.PopAsync();
				}
			};

			// The pad fills the top 90% of the page and the button the bottom 10%. The spinner
			// sits over the top 10%.
			RelativeLayout layout = new RelativeLayout();
            layout.Children.Add(SignaturePadView,
				Constraint.Constant(0),
				Constraint.Constant(0),
				Constraint.RelativeToParent(parent => parent.Width),
				Constraint.RelativeToParent(parent => parent.Height * 0.9));

			layout.Children.Add(Button,
				Constraint.Constant(0),
				Constraint.RelativeToParent(parent => parent.Height * 0.9),
				Constraint.RelativeToParent(parent => parent.Width),
				Constraint.RelativeToParent(parent => parent.Height * 0.1));

			ActivityIndicator = new ActivityIndicator();
			layout.Children.Add(ActivityIndicator,
				Constraint.Constant(0),
				Constraint.Constant(0),
				Constraint.RelativeToParent(parent => parent.Width),
				Constraint.RelativeToParent(parent => parent.Height * 0.1));
			// This call comes after all three controls are created, because the setter
			// dereferences each of them.
			IsUploading = false;
			Content = layout;
		}

		/// <summary>
		/// The empty override means this page adds no toolbar items of its own.
		/// </summary>
		protected override void OnCreateToolbar(ref List<ToolbarItem> items) {
		}

	}
}
