using System;
using System.Threading.Tasks;
using NorsaLix.BaseKit.Elements;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views
{
    /// <summary>
    /// A button whose click runs a replaceable Action.
    /// </summary>
    public class RefreshButton : ButtonView
    {
        public RefreshButton(ButtonContainer container, Action onClick) : base(container, null)
        {
            OnClick = onClick;
        }

        public Action OnClick { get; set; }


        protected override async Task OnButtonClicked()
        {
             // The action runs on the calling (UI) thread. An async lambda assigned here is not
             // awaited, so the click task completes before the work it starts does.
             OnClick();
             await Task.CompletedTask;
        }
    }
}
