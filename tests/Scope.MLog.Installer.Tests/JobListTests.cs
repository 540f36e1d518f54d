/*
 * Covers the work list, the job list with its date filters, and the monthly job schedule, signed
 * in as the seed installer. Open navigates by route and returns the loaded view model of the given
 * type. Scan opens the barcode scanner, makes its camera see the given text and waits for the
 * modal to close, so the search the scan started can be checked. JobNos flattens the work list's
 * day groups into sorted job numbers for whole-list comparisons.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Scope.MLog.Api;
using Scope.MLog.Installer.Core.Models;
using Scope.MLog.Installer.Core.Models.Enum;
using Scope.MLog.Installer.Forms;
using Scope.MLog.Installer.Forms.Services.LocalStorage;
using Scope.MLog.Installer.Forms.ViewModels;
using Scope.MLog.Installer.LocalStore.Entities;
using Scope.MLog.Installer.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using ZXing.Net.Mobile.Forms;

namespace Scope.MLog.Installer.Tests
{
    /// <summary>
    /// The work list, the job list and the job schedule, signed in as the seed's installer on a
    /// clean device.
    /// </summary>
    [Collection(MLogServerFixture.Collection)]
    public sealed class JobListTests : SignedInTests
    {
        public JobListTests(MLogServerFixture fixture) : base(fixture) { }

        static async Task<T> Open<T>(string route) where T : BaseViewModel
        {
            await Phone.Go(route);
            return await Phone.Loaded(await Phone.Model<T>());
        }

        static string[] JobNos(WorkListViewModel work) => work.Jobs.SelectMany(g => g).Select(j => j.JobNo).OrderBy(n => n).ToArray();

        /// <summary>The scanner opened by the list's button sees text and closes.</summary>
        static async Task Scan(Action open, string text)
        {
            await Phone.Do(open);
            await Phone.Model<BarcodeScannerViewModel>();
            // The scanner view must report that it accepted the text.
            Assert.True(await Phone.Get(() => ZXingScannerView.CameraSees(text)));
            await Phone.Wait(() => Shell.Current.Navigation.ModalStack.Count == 0);
        }

        [Fact]
        public async Task WorkListGroupsJobsByDaySearchesAndScans()
        {
            var work = await Open<WorkListViewModel>("//main/work");
            var today = DateTime.UtcNow.Date;
            // Groups must appear in this order, skipping any that are empty. A job's scheduled UTC
            // day compared with today decides its group: the same day is on time, later is
            // upcoming, earlier is late. For example, a job scheduled tomorrow has sign 1 and
            // belongs in Upcoming.
            var order = new[] { AppResources.OnTime, AppResources.Upcoming, AppResources.Late };
            Assert.Equal(order.Where(t => work.Jobs.Any(g => g.Title == t)), work.Jobs.Select(g => g.Title));
            Assert.All(work.Jobs, g => Assert.All(g, j => Assert.Equal(new[] { 0, 1, -1 }[Array.IndexOf(order, g.Title)], Math.Sign((j.DateScheduled.Value.Date - today).Days))));
            Assert.Contains(work.Jobs[0], j => j.JobNo == "J-0004");
            Assert.Contains(work.Jobs[1], j => j.JobNo == "J-0012");
            Assert.DoesNotContain("J-0003", JobNos(work));
            var all = JobNos(work);

            // A lowercase search for the job's TR number finds J-0004.
            await Phone.Do(() => { work.Search = "tr-5004"; work.SearchJobsCommand.Execute(work.Search); });
            await Phone.Wait(() => JobNos(work).SequenceEqual(new[] { "J-0004" }) && !work.IsBusy);
            // Only the search text is cleared here, with no command run. The full list must still
            // come back.
            await Phone.Do(() => work.Search = "");
            await Phone.Wait(() => JobNos(work).SequenceEqual(all) && !work.IsBusy);

            await Scan(() => work.OpenBarcodeScanerCommand.Execute(null), "TR-5012");
            await Phone.Wait(() => JobNos(work).SequenceEqual(new[] { "J-0012" }) && !work.IsBusy);
            // A scan puts the scanned text into the search box.
            Assert.Equal("TR-5012", work.Search);
        }

        [Fact]
        public async Task WorkListStoredLocallyIsTheOfflineListAndARefreshOnlineSendsItsWork()
        {
            var work = await Open<WorkListViewModel>("//main/work");
            var online = JobNos(work);

            await Phone.Do(() => work.StoreLocalCommand.Execute(null));
            await Phone.Snacked(AppResources.JobsLocallyStored);
            var jobs = App.Resolve<ILocalJobService>();
            Assert.Equal(online, (await jobs.GetLocalJobs()).Select(j => j.JobNo).OrderBy(n => n));
            Assert.Equal("vehicle.png", (await App.Resolve<ILocalAttachmentService>().GetAttachments(2)).Single().FileName);
            // Storing locally saves the listed jobs, job 2's attachment record and the dispatch
            // units.
            Assert.Equal(new[] { "BL218-1001", "BL218-1002", "BL218-1003", "MR100-1004", "MR100-1005" },
                (await App.Resolve<ILocalDispatchUnitService>().GetUnits()).Select(u => u.UnitNo).OrderBy(n => n));

            // Job 12 is marked Pending with a unit, as if it had been finished offline.
            var finished = await jobs.GetLocalJob(12);
            (finished.LocalState, finished.UnitNo) = (LocalState.Pending, "BL218-1002");
            await jobs.UpdateLocalJob(finished);
            Connectivity.NetworkAccess = NetworkAccess.None;
            // An offline refresh loads the stored list, shows LocalDataLoaded and offers no
            // download.
            await Phone.Do(() => work.RefreshCommand.Execute(null));
            await Phone.Snacked(AppResources.LocalDataLoaded);
            await Phone.Wait(() => !work.IsRefreshing && !work.DownloadAvailable);
            Assert.Equal(online, JobNos(work));
            await Phone.Do(() => { work.Search = "V-0102"; work.SearchJobsCommand.Execute(work.Search); });
            await Phone.Wait(() => !work.IsBusy && JobNos(work).Length > 0);
            // Offline, a search by vehicle number returns only that vehicle's jobs.
            Assert.All(work.Jobs.SelectMany(g => g), j => Assert.Equal("V-0102", j.Vehicle.VehicleNo));

            Connectivity.NetworkAccess = NetworkAccess.Internet;
            // Back online, the refresh sends job 12's work: the server marks it Completed and it
            // leaves the work list.
            await Phone.Do(() => { work.Search = ""; work.RefreshCommand.Execute(null); });
            await Phone.Wait(() => !work.IsRefreshing && work.DownloadAvailable && !JobNos(work).Contains("J-0012"));
            Assert.Equal(JobStatus.Completed, (await App.Resolve<IMLogClient>().GetInstallerJobById(12)).Status);
        }

        [Fact]
        public async Task JobListFiltersByEachDateRangeAndSearchesAndScans()
        {
            var list = await Open<JobListViewModel>("//main/jobs");
            var today = DateTime.Today;
            // Steps back to Monday: Sunday gives (0 + 6) % 7 = 6 days back, and Wednesday gives (3
            // + 6) % 7 = 2.
            var monday = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
            // Each filter covers from its start up to one tick before start plus days. Where a job
            // is named, that job must appear under the filter.
            var filters = new (string button, DateTime from, int days, string job)[]
            {
                (AppResources.Yesterday, today.AddDays(-1), 1, "J-0005"), (AppResources.Tomorrow, today.AddDays(1), 1, "J-0001"),
                (AppResources.ThisWeek, monday, 7, null), (AppResources.PreviousWeek, monday.AddDays(-7), 7, null),
                (AppResources.NextWeek, monday.AddDays(7), 7, "J-0011"), (AppResources.Today, today, 1, "J-0002")
            };
            foreach (var (button, from, days, job) in filters)
            {
                await Phone.Tap(button);
                await Phone.Wait(() => !list.IsBusy, button);
                // Scheduled dates are converted to local time because the ranges are built from
                // local days.
                Assert.All(list.Items, j => Assert.InRange(j.DateScheduled.Value.ToLocalTime(), from, from.AddDays(days).AddTicks(-1)));
                Assert.True(job == null || list.Items.Any(j => j.JobNo == job), button);
            }

            // The search matches free text, not only job numbers: "gate code" finds only J-0002.
            await Phone.Do(() => { list.Search = "gate code"; list.SearchJobsCommand.Execute(list.Search); });
            await Phone.Wait(() => !list.IsBusy && list.Items.Select(j => j.JobNo).SequenceEqual(new[] { "J-0002" }));

            await Scan(() => list.OpenBarcodeScanerCommand.Execute(null), "TR-5003");
            await Phone.Wait(() => !list.IsBusy && list.Items.Select(j => j.JobNo).SequenceEqual(new[] { "J-0003" }));
        }

        [Fact]
        public async Task ScrollToTopShowsPastTheTwentiethJobAndScrollsToTheFirst()
        {
            var list = await Open<JobListViewModel>("//main/jobs");
            await Phone.Tap(AppResources.ThisWeek);
            await Phone.Wait(() => !list.IsBusy && list.Items.Count == 20);
            // Finds the top page's one CollectionView and records the index of any scroll it is
            // asked to make.
            var view = await Phone.Get(() => Phone.All(Phone.Top).OfType<CollectionView>().Single());
            int? scrolledTo = null;
            view.ScrollToRequested += (sender, e) => scrolledTo = e.Index;

            // Reporting item 21 as the last one visible, past the first page of 20, shows the
            // scroll-to-top button.
            await Phone.Do(() => view.SendScrolled(new ItemsViewScrolledEventArgs { LastVisibleItemIndex = 21 }));
            Assert.True(list.ScrollTopVisible);
            // The button is found by its icon glyph. Tapping it must scroll to index 0.
            await Phone.Tap("\uF062");
            Assert.Equal(0, scrolledTo);

            // Changing the filter hides the button again.
            await Phone.Tap(AppResources.Today);
            Assert.False(list.ScrollTopVisible);
        }

        [Fact]
        public async Task ScheduleMarksTheMonthsJobDaysMovesByMonthAndListsAndOpensTheChosenDaysJobs()
        {
            var list = await Open<JobListViewModel>("//main/jobs");
            await Phone.Do(() => list.NavigateToScheduleCommand.Execute(null));
            var schedule = await Phone.Loaded(await Phone.Model<JobScheduleViewModel>());
            var today = DateTime.Today;
            // The schedule opens on today, and the last entry of JobDates is today's date. The
            // later checks therefore leave that last entry out.
            Assert.Equal((today, today), (schedule.Date.Value.Date, schedule.JobDates.Last().Date.Date));
            Assert.All(schedule.JobDates, d => Assert.Equal(today.Month, d.Date.Month));
            Assert.All(schedule.Items, j => Assert.Equal(today, j.DateScheduled.Value.ToLocalTime().Date));
            // The month's jobs read page by page: every day that has one is marked, however many there are.
            var client = App.Resolve<IMLogClient>();
            var month = new DateTime(today.Year, today.Month, 1);
            var jobs = new List<Job>();
            for (List<Job> page; (page = await client.GetInstallerJobs(scheduledFrom: month.ToUniversalTime(), scheduledTo: month.AddMonths(1).AddSeconds(-1).ToUniversalTime(), skip: jobs.Count)).Count > 0;)
                jobs.AddRange(page);
            var days = jobs.Select(j => j.DateScheduled.Value.ToLocalTime().Date).ToList();
            // Every day of the month that has a job must be marked, and no other day.
            Assert.Equal(days.Distinct().OrderBy(d => d), schedule.JobDates.SkipLast(1).Select(d => d.Date.Date).Distinct().OrderBy(d => d));
            Assert.Equal(days.Count(d => d == today), schedule.Items.Count);

            // The month arrows are found by these names. Going forward and back must return the
            // schedule to today once loading ends.
            await Phone.Tap("CalendarNextMonth");
            var next = today.AddMonths(1).Month;
            await Phone.Wait(() => schedule.Date?.Month == next && !schedule.IsBusy);
            Assert.All(schedule.JobDates.SkipLast(1), d => Assert.Equal(next, d.Date.Month));
            await Phone.Tap("CalendarPreviousMonth");
            await Phone.Wait(() => schedule.Date?.Date == today && !schedule.IsBusy);

            var day = schedule.JobDates.First().Date.Date;
            // Days are tapped by their invariant yyyy-MM-dd text. The first marked day's jobs must
            // all be scheduled on that day.
            await Phone.Tap(day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            await Phone.Wait(() => schedule.Items.Count > 0);
            Assert.All(schedule.Items, j => Assert.Equal(day, j.DateScheduled.Value.ToLocalTime().Date));
            var shown = schedule.Items.First();
            // Choosing a listed job opens its details, and the details' JobId is the job's id as
            // an invariant string.
            await Phone.Do(() => schedule.SelectedItemCommand.Execute(shown));
            var details = await Phone.Model<JobDetailsViewModel>();
            Assert.Equal(shown.Id.ToString(CultureInfo.InvariantCulture), details.JobId);
        }
    }
}
