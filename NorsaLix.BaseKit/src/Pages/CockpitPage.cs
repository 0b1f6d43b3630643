using System.Collections.Generic;
using NorsaLix.BaseKit.Views;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Pages
{
    /// <summary>
    /// Shows the company's cockpit dashboard (CockpitView) in a page of its own.
    /// </summary>
    public class CockpitPage : BaseContentPage
    {
        private readonly CockpitView _cockpitView;

        public CockpitPage() : base(false)
        {
            Title = Language.Language.Instance.GetText("COCKPIT");
            _cockpitView = new CockpitView();
            Content = _cockpitView;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _cockpitView.Cleanup();
        }

        protected override void OnCreateToolbar(ref List<ToolbarItem> items)
        {
        }
    }
}
