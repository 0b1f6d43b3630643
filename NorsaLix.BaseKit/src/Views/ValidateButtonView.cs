/*
 * A button that, when a validation URL is set, first fetches a ValidateButtonResponse from it. If
 * that response reports an error, it shows an alert. Otherwise it stores each returned key/value
 * pair and then runs the base button action. The services are resolved from the XLabs Resolver on
 * first use and cached in their backing fields. Without a URL it acts like the plain base button.
 */
using System.Threading.Tasks;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Language;
using NorsaLix.BaseKit.Pages;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.Impl.Responses;
using XLabs.Ioc;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views
{
    public class ValidateButtonView : ButtonView
    {
        private ITMatixClient norsalixClient;
        private IKeyValueStoreService keyValueStoreService;
        private ILocaService loca;

        private ITMatixClient NorsaLixClient
        {
            // Resolved on first access and cached, so later reads reuse the same instance.
            get { return this.norsalixClient ?? (this.norsalixClient = Resolver.Resolve<ITMatixClient>()); }
        }

        protected IKeyValueStoreService KeyValueStoreService
        {
            get { return this.keyValueStoreService ?? (this.keyValueStoreService = Resolver.Resolve<IKeyValueStoreService>()); }
        }

        protected ILocaService Loca
        {
            get { return this.loca ?? (this.loca = Resolver.Resolve<ILocaService>()); }
        }

        private string ValidateUrl { get; set; }

        public ValidateButtonView(ValidateButtonContainer container, System.Func<string, Task> navigationFunc)
            : base(container, navigationFunc)
        {
            this.ValidateUrl = container.ValidateUrl;
        }
        
        /// <summary>
        /// The button stays disabled and the indicator shown until the alert is dismissed or the
        /// base action finishes, which blocks repeated clicks while the request runs.
        /// </summary>
        protected override async Task OnButtonClicked()
        {
            if (!string.IsNullOrWhiteSpace(this.ValidateUrl))
            {
                this.IsEnabled = false;
                this.SetActivityIndicator(true);

                var response = await this.NorsaLixClient.GetDataAsync<ValidateButtonResponse>(this.ValidateUrl, null, null);
                // A null response is not treated as an error: nothing is saved, but the base
                // action still runs.
                if(response != null && response.IsError())
                {
                    // The response's error message is used as a key for the localisation service,
                    // while the title and button text come from the Language singleton.
                    await BaseContentPage.Current.DisplayAlert(Language.Language.Instance.GetText("ERROR"), this.Loca.Get(response.GetErrorMessage()), Language.Language.Instance.GetText("OK"));
                }
                else
                {
                    if(response?.Values != null)
                    {
                        // Every pair is stored before the base action runs.
                        foreach(var key in response.Values.Keys)
                        {
                            var value = response.Values[key];
                            this.KeyValueStoreService.Save(key, value);
                        }
                    }
                    await base.OnButtonClicked();
                }

                this.IsEnabled = true;
                this.SetActivityIndicator(false);
            }
            else
            {
                await base.OnButtonClicked();
            }
        }

        /// <summary>
        /// Does nothing when there is no ActivityIndicator; otherwise visibility and spinning
        /// follow the same flag.
        /// </summary>
        private void SetActivityIndicator(bool value)
        {
            if(this.ActivityIndicator != null)
            {
                this.ActivityIndicator.IsVisible = value;
                this.ActivityIndicator.IsRunning = value;
            }
        }
    }
}
