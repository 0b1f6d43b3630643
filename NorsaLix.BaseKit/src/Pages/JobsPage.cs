/*
 * Resolves the job service, shows a spinner, then loads jobs on the main thread and swaps in a
 * list of job titles. Choosing a job hands it to the service along with LoadJobs as a callback.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NorsaLix.BaseKit.Language;
using NorsaLix.BaseKit.Services;
using Xamarin.Forms;
using XLabs.Ioc;

namespace NorsaLix.BaseKit.Pages
{
    public class JobsPage : BaseContentPage
    {
        private IJobService JobService { get; set; }

        private ListView ListView { get; set; }

        public JobsPage() : base(false)
        {
            JobService = Resolver.Resolve<IJobService>();
            
            Content = new ActivityIndicator {
                Color = Color.FromHex(DefaultColors.ActivityIndicator)
            };

            ListView = new ListView
            {
                SeparatorVisibility = SeparatorVisibility.Default,
                HasUnevenRows = false,
                IsPullToRefreshEnabled = false,
                ItemTemplate = new DataTemplate(typeof(TextCell))
            };

            // Each row is a TextCell showing the item's Title property.
            ListView.ItemTemplate.Bindings.Add(TextCell.TextProperty, new Binding("Title"));
            ListView.ItemSelected += (object sender, SelectedItemChangedEventArgs args) => 
            {
                // Clearing the selection below raises this event again with null, which this type
                // check skips.
                if (args.SelectedItem is DTOs.Job)
                {
                    OnJobSelected(args.SelectedItem as DTOs.Job);
                }
                // Resetting lets the same job be chosen again, since the event fires only on a
                // change.
                ListView.SelectedItem = null;
            };
            LoadJobs();
        }

        protected override void OnCreateToolbar(ref List<ToolbarItem> items)
        {
            
        }

        private void LoadJobs()
        {
            // Not awaited, so callers return before the jobs arrive.
            Device.BeginInvokeOnMainThread(async () => { await LoadJobsAsync(); });
        }

        private void OnJobSelected(DTOs.Job job)
        {
            JobService.ShowPush(job, LoadJobs, true);
        }

        private async Task LoadJobsAsync()
        {
            // The spinner replaces the list on every reload.
            Content = new ActivityIndicator
            {
                Color = Color.FromHex(DefaultColors.ActivityIndicator)
            };

            var jobs = await JobService.GetJobsAsync();
            
            ListView.ItemsSource = jobs;
            Content = ListView;
        }
    }
}
