/*
 * Exercises the installer's dashboard while signed in: each test seeds state on the server and in
 * the device's local job store, then reads or drives the screen through Phone. StoreLocal copies a
 * server job into local storage and overrides its state and unit number, so the dashboard counters
 * and the sync list have local work to show. Commands run through Phone.Do, and each test waits
 * for IsRefreshing or IsBusy to clear before asserting, since the view models finish their work
 * asynchronously. Counts turns a list of counter titles into the texts shown beside them, in the
 * same order.
 */
using System.Linq;
using System.Threading.Tasks;
using Scope.MLog.Api;
using Scope.MLog.Installer.Core.Models;
using Scope.MLog.Installer.Forms;
using Scope.MLog.Installer.Forms.Controls;
using Scope.MLog.Installer.Forms.Services.LocalStorage;
using Scope.MLog.Installer.Forms.ViewModels;
using Scope.MLog.Installer.LocalStore.Entities;
using Scope.MLog.Installer.Resources;
using Xamarin.Forms;
using Xunit;

namespace Scope.MLog.Installer.Tests
{
    /// <summary>
    /// The dashboard, its emergency call button and the sync list it opens, signed in as the
    /// seed's installer on a clean device.
    /// </summary>
    [Collection(MLogServerFixture.Collection)]
    public sealed class DashboardTests : SignedInTests
    {
        public DashboardTests(MLogServerFixture fixture) : base(fixture) { }

        /// <summary>
        /// The job must exist on the server, since it is fetched by id and stored whole first; the
        /// state and unit number set on the fetched local copy only reach storage through
        /// UpdateLocalJob.
        /// </summary>
        static async Task StoreLocal(int jobId, LocalState state, string unitNo)
        {
            var jobs = App.Resolve<ILocalJobService>();
            await jobs.StoreJob(await App.Resolve<IMLogClient>().GetInstallerJobById(jobId));
            var local = await jobs.GetLocalJob(jobId);
            (local.LocalState, local.UnitNo) = (state, unitNo);
            await jobs.UpdateLocalJob(local);
        }

        /// <summary>
        /// Task.WhenAll keeps the order of its tasks, so the returned texts line up with titles
        /// whatever order the lookups finish in.
        /// </summary>
        async Task<string[]> Counts(params string[] titles) => await Task.WhenAll(titles.Select(Phone.Beside));

        [Fact]
        public async Task DashboardCountsTodaysJobsAndLocalWorkAndStartsTheNextJob()
        {
            var titles = new[] { AppResources.Scheduled, AppResources.Completed, AppResources.Invalid, AppResources.Verified, AppResources.Pending, AppResources.Failed };
            // On the clean seed data only the Verified counter is non-zero, and J-0001 is offered
            // as the next job.
            Assert.Equal(new[] { "0", "0", "0", "1", "0", "0" }, await Counts(titles));
            Assert.Equal("J-0001", await Phone.Beside(AppResources.NextJob));

            // Expected after the refresh: Completed rises to 1 and Verified falls to 0 alongside
            // the server completion of job 3, Pending counts the two local Pending jobs 12 and 2,
            // and Failed counts the one Failed job 4.
            await App.Resolve<IMLogClient>().CompleteJob(3, new JobCompletionPutModel());
            await StoreLocal(12, LocalState.Pending, "BL218-1002");
            await StoreLocal(2, LocalState.Pending, "BL218-1003");
            await StoreLocal(4, LocalState.Failed, "BL218-2001");
            var dashboard = await Phone.Model<BaseViewModel>();
            // The counters are read again only on refresh, so the test refreshes and waits for
            // IsRefreshing to drop before reading them.
            await Phone.Do(() => dashboard.RefreshCommand.Execute(null));
            await Phone.Wait(() => !dashboard.IsRefreshing);
            Assert.Equal(new[] { "0", "1", "0", "0", "2", "1" }, await Counts(titles));

            // J-0001 is still next after these changes, and the wizard it opens carries job id 1.
            await Phone.Tap(AppResources.Start);
            var wizard = await Phone.Model<JobWizardViewModel>();
            Assert.Equal("1", wizard.JobId);
        }

        [Fact]
        public async Task EmergencyButtonDialsTheServiceProvider()
        {
            // Single fails the test unless the shell title view of the top page holds exactly one
            // EmergencyCallControl.
            var call = await Phone.Get(() => Phone.All(Shell.GetTitleView(Phone.Top)).OfType<EmergencyCallControl>().Single());
            Assert.True(call.IsVisible);

            // SendClicked raises the button's click as a tap would; Phone.Shown returns the output
            // written meanwhile, where the dial line is expected.
            var shown = await Phone.Shown(() => Phone.Do(() => ((IButtonController)call.Content).SendClicked()));

            Assert.Contains("[phone] dial +27115550100", shown);
        }

        [Fact]
        public async Task SyncListSendsPendingWorkAndResetsAFailedJob()
        {
            // Job 4 is Failed and gets a Pending attachment, so the reset below can be seen to
            // drop that attachment too.
            await StoreLocal(12, LocalState.Pending, "BL218-1002");
            await StoreLocal(4, LocalState.Failed, "BL218-2001");
            await App.Resolve<ILocalAttachmentService>().StoreAttachment(new LocalJobAttachment(new Attachment { JobId = 4, FileName = "seal.jpg" }) { LocalPath = "seal.jpg", LocalState = LocalState.Pending });

            await Phone.Tap(AppResources.SyncJobList);
            var list = await Phone.Loaded(await Phone.Model<SynchronizedJobListViewModel>());
            // The list groups local jobs under state titles, Pending before Failed, and each group
            // here holds a single job.
            Assert.Equal(new[] { (AppResources.Pending, "J-0012"), (AppResources.Failed, "J-0004") }, list.Jobs.Select(g => (g.Title, g.Single().JobNo)));

            // Jobs[1] is the Failed group, so this resets job 4; the wait ends once its group is
            // gone and the list is idle.
            await Phone.Do(() => list.ResetLocalJobCommand.Execute(list.Jobs[1].Single()));
            await Phone.Wait(() => list.Jobs.Count == 1 && !list.IsBusy);
            var reset = await App.Resolve<ILocalJobService>().GetLocalJob(4);
            // A reset job returns to Not_started with an empty unit number and the sync message
            // Job reset.
            Assert.Equal((LocalState.Not_started, "", "Job reset"), (reset.LocalState, reset.UnitNo, reset.SyncMessage));
            Assert.Empty(await App.Resolve<ILocalAttachmentService>().GetAttachments(4));

            // Syncing sends job 12, the last one listed; the server then reports it Completed,
            // with the local unit number as its dispatched unit.
            await Phone.Do(() => list.SyncWithServerCommand.Execute(null));
            await Phone.Wait(() => list.Jobs.Count == 0 && !list.IsBusy);
            var sent = await App.Resolve<IMLogClient>().GetInstallerJobById(12);
            Assert.Equal((Core.Models.Enum.JobStatus.Completed, "BL218-1002"), (sent.Status, sent.DispatchedUnit?.UnitNo));
        }
    }
}
