/*
 * Base page for onboarding screens: the constructor stores the container and language instance,
 * sets the title and takes its content from CreateInitialView; the onboarding and code scanner
 * services are resolved on first use and cached.
 */
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Language;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.Impl.Responses;
using Xamarin.Forms;
using XLabs.Ioc;
using System;
using NorsaLix.BaseKit.Pages;

namespace NorsaLix.BaseKit.Views.OnBoarding
{
	public abstract class OnBoardingPage : BaseContentPage
	{
		protected ComponentContainer _container;
		protected Language.Language _languageService;


		public OnBoardingPage(ComponentContainer container) : base(false)
		{
			_container = container;
			_languageService = Language.Language.Instance;
			// Title is the type name cut before "Page", e.g. "LocationSelectionPage" gives
			// "LocationSelection"; a name without "Page" makes Substring throw.
			Title = this.GetType().Name.Substring(0, this.GetType().Name.IndexOf("Page"));
			// This runs before a subclass constructor body, so subclass fields set there are still
			// unassigned inside CreateInitialView.
			Content = CreateInitialView();
		}

		private IOnBoardingComponentService onboardingService;
		protected IOnBoardingComponentService OnboardingService
		{
			get
			{
				if (onboardingService != null)
				{
					return onboardingService;
				}

				return onboardingService = Resolver.Resolve<IOnBoardingComponentService>();
			}
		}

		private ICodeScannerService codeScannerService;
		protected ICodeScannerService CodeScannerService
		{
			get
			{
				if (codeScannerService != null)
				{
					return codeScannerService;
				}

				return codeScannerService = Resolver.Resolve<ICodeScannerService>();
			}
		}

		abstract protected View CreateInitialView();
	}
}
