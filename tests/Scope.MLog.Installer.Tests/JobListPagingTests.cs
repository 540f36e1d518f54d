/*
 * Checks the job list's paging as the user scrolls, paging after a search, and what a logout
 * clears or keeps. Each test signs in itself. ThisWeek opens the jobs tab with the this-week
 * filter, and ScrollToTheEnd repeats the scroll-threshold command until a page adds nothing. The
 * asserts expect pages of 20 jobs. WorkedOffline leaves one stored job waiting to sync, which the
 * logout tests use to see whose data survives the next sign-in.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Scope.MLog.Installer.Core.Extensions;
using Scope.MLog.Installer.Forms;
using Scope.MLog.Installer.Forms.Services.LocalStorage;
using Scope.MLog.Installer.LocalStore.Entities;
using Scope.MLog.Installer.Forms.ViewModels;
using Scope.MLog.Installer.Forms.Views;
using Scope.MLog.Api;
using Xamarin.Forms;
using Xunit;
using static Scope.MLog.Installer.Tests.Phone;

namespace Scope.MLog.Installer.Tests
{
    /// <summary>
    /// The job list's pages as the user scrolls, after a search, and what stays across a logout.
    /// </summary>
    [Collection(MLogServerFixture.Collection)]
    public sealed class JobListPagingTests : StartedTests
    {
        public JobListPagingTests(MLogServerFixture fixture) : base(fixture) { }

        static async Task<JobListViewModel> ThisWeek()
        {
            // The page's binding context is the list's view model, and later asserts hold on to
            // that same instance.
            var list = (JobListViewModel)(await Open<JobListPage>("//main/jobs")).BindingContext;
            await Run(list.DateFilterCommand, "ThisWeek");
            return list;
        }

        /// <summary>
        /// Reaches the end of the list until no page adds a job.
        /// </summary>
        static async Task ScrollToTheEnd(JobListViewModel list)
        {
            // Starting at -1 makes the loop run at least once. It stops when a threshold call
            // leaves the count unchanged, for example 20, then 40, then 45, then 45 again.
            for (int shown = -1; shown != list.Items.Count;)
            {
                shown = list.Items.Count;
                await Run(list.RemainingItemsThresholdReachedCommand);
            }
        }

        [Fact]
        public async Task ScrollingShowsEveryJobOfTheWeekOnce()
        {
            await SignIn();
            var list = await ThisWeek();
            var monday = DateTime.Now.FirstDayOfWeek(DayOfWeek.Monday).Date;
            // Asks the server for the same week, Monday 00:00 local to the last second of Sunday,
            // sent as UTC, so its jobs can be compared with the list's.
            var week = await App.Resolve<IMLogClient>().GetInstallerJobsDetailed(null, monday.ToUniversalTime(), monday.AddDays(7).AddSeconds(-1).ToUniversalTime());
            // More than 20 jobs guarantees at least a second page to load.
            Assert.True(week.Count > 20);
            Assert.Equal(20, list.Items.Count);

            await Run(list.RemainingItemsThresholdReachedCommand);
            // Math.Min keeps the check right when the week holds fewer than 40 jobs.
            Assert.Equal(Math.Min(40, week.Count), list.Items.Count);

            await ScrollToTheEnd(list);
            // The comparison ignores order, and matching counts show no job was added twice across
            // pages.
            Assert.Equal(week.Select(j => j.Id).OrderBy(i => i), list.Items.Select(j => j.Id).OrderBy(i => i));
        }

        [Fact]
        public async Task AfterASearchTheEndOfTheListLoadsTheNextPage()
        {
            await SignIn();
            var list = await ThisWeek();
            list.Search = "J-01";
            await Run(list.SearchJobsCommand, list.Search);
            Assert.Equal(20, list.Items.Count);

            await ScrollToTheEnd(list);
            // The seed's matches for "J-01" fill one page of 20 and then 15 more.
            Assert.Equal(35, list.Items.Count);
        }

        [Fact]
        public async Task AfterLogoutTheNextUserSeesNoneOfTheFirstUsersData()
        {
            await SignIn();
            var dashboard = (DashboardViewModel)(await Open<DashboardPage>("//main/dashboard")).BindingContext;
            Assert.NotNull(dashboard.NextJob);
            var work = (WorkListViewModel)(await Open<WorkListPage>("//main/work")).BindingContext;
            Assert.NotEmpty(work.Jobs);
            var list = await ThisWeek();
            list.Search = "J-0002";
            await Run(list.SearchJobsCommand, list.Search);
            Assert.Single(list.Items);
            await Open<JobDetailsPage>("jobDetails?jobId=2");
            await WorkedOffline(work);

            // Logout must clear the shared view models' search text, lists and dashboard fields,
            // because the same instances are shown to the next user.
            await Run(App.Resolve<AppShellViewModel>().ExecuteLogout);
            await Wait(() => Route == "//login");
            Assert.Equal(("", 0, null, null), (list.Search, list.Items.Count, dashboard.NextJob, dashboard.ScheduledJobs));
            Assert.Equal(("", null), (work.Search, work.Jobs));

            // Signs in as the second seed installer by typing into the login screen.
            await TypeLogin("installer2", "installer234");
            await Wait(() => Route.StartsWith("//main"));
            // The jobs tab, tapped as a person does, shows its list again.
            await Do(() => Shell.Current.CurrentItem.CurrentItem = Shell.Current.CurrentItem.Items.Single(tab => tab.Route == "jobs"));
            await Wait(() => Top is JobListPage);
            // The jobs tab shows the same view model instance, now filled with the second user's
            // jobs only.
            Assert.Same(list, Top.BindingContext);
            await Wait(() => list.Items.Count > 0 && !list.IsBusy);
            Assert.All(list.Items, job => Assert.Equal("J-0050", job.JobNo));
            await Open<DashboardPage>("//main/dashboard");
            // The first user's job waiting to sync is neither counted nor listed for the second
            // user.
            Assert.Equal(0, dashboard.PendingSyncJobs);
            var sync = (SynchronizedJobListViewModel)(await Open<SynchronizedJobListPage>("syncJobList")).BindingContext;
            Assert.Empty(sync.Jobs);
        }

        [Fact]
        public async Task SigningInAgainKeepsTheUsersOfflineWork()
        {
            await SignIn();
            await WorkedOffline((WorkListViewModel)(await Open<WorkListPage>("//main/work")).BindingContext);
            var dashboard = (DashboardViewModel)(await Open<DashboardPage>("//main/dashboard")).BindingContext;

            await Run(App.Resolve<AppShellViewModel>().ExecuteLogout);
            await SignIn();
            // The dashboard fills PendingSyncJobs after loading, so the test waits for a value
            // before checking that the same user still sees the one waiting job.
            await Wait(() => dashboard.PendingSyncJobs != null);
            Assert.Equal(1, dashboard.PendingSyncJobs);
        }

        /// <summary>Stores the work list on the device and leaves one job waiting to sync, as an offline completion does.</summary>
        static async Task WorkedOffline(WorkListViewModel work)
        {
            // Stores the work list locally, then marks the first stored job Waiting_to_sync and
            // writes it back.
            await Run(work.StoreLocalCommand);
            var store = App.Resolve<ILocalJobService>();
            var job = (await store.GetLocalJobs()).First();
            job.LocalState = LocalState.Waiting_to_sync;
            await store.UpdateLocalJob(job);
        }
    }
}
