/*
 * Company key page that only reuses the branded base page.
 */
using System.Net.Http;
using Xamarin.Forms;
using XLabs.Ioc;
using NorsaLix.BaseKit;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Pages.Branded;

namespace LandaRia.Pages
{
	public class NorsaLixCompanyKeyPage : BrandedCompanyKeyPage
	{
		public NorsaLixCompanyKeyPage()
			: base()
		{
		}
	}
}
