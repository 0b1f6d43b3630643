/*
 * Login page that only reuses the branded base page.
 */
using Xamarin.Forms;

using XLabs.Ioc;
using NorsaLix.BaseKit;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Pages.Branded;

namespace LandaRia.Pages
{
	public class NorsaLixLoginPage : BrandedLoginPage
	{
		public NorsaLixLoginPage()
			: base()
		{
		}
	}
}
