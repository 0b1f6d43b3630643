/*
 * Applications page whose overrides only call the base implementation. It is the start page after
 * a valid session is found.
 */
using System.Net.Http.Headers;
using System.Net.Http;

using Xamarin.Forms;
using XLabs.Ioc;

using NorsaLix.BaseKit;
using NorsaLix.BaseKit.Pages;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Pages.Navigation;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Language;

namespace LandaRia.Pages
{
	public class LandaRialicationsPage : ApplicationsPage
	{
		public LandaRialicationsPage()
			: base()
		{
		}

		public override void InitPage()
		{
			base.InitPage();
		}

		protected override View CreateLoadingView()
		{
			return base.CreateLoadingView();
		}

		protected override void LoadData()
		{
			base.LoadData();
		}

		protected override void FinalVerification()
		{
			base.FinalVerification();
		}
	}
}
