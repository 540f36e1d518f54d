/*
 * Works job wizards through their steps against the live app, signed in by SignedInTests. Open
 * navigates to a job's wizard and keeps its view model in the shared wizard field, which every
 * helper below reads. Next moves the way the user does and waits for the step to allow it. Jump
 * sets a step directly. Shown gives the current step's controls, so the tests can tap real lists,
 * check boxes and entries. OnServer reads the job from the server to confirm what the wizard sent.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Scope.MLog.Api;
using Scope.MLog.Installer.Core.Models;
using Scope.MLog.Installer.Core.Models.Enum;
using Scope.MLog.Installer.Forms;
using Scope.MLog.Installer.Forms.Models.Wizard;
using Scope.MLog.Installer.Forms.Services.LocalStorage;
using Scope.MLog.Installer.Forms.ViewModels;
using Scope.MLog.Installer.Forms.ViewModels.Wizard;
using Scope.MLog.Installer.LocalStore.Entities;
using Scope.MLog.Installer.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using ZXing.Net.Mobile.Forms;
using static Scope.MLog.Installer.Forms.Models.Wizard.StepType;

namespace Scope.MLog.Installer.Tests
{
    /// <summary>
    /// The job wizard and its steps, signed in as the seed's installer on a clean device. Job 12 is
    /// a dispatch job in progress whose category asks for two tasks and two photos.
    /// </summary>
    [Collection(MLogServerFixture.Collection)]
    public sealed class WizardTests : SignedInTests
    {
        /// <summary>
        /// Replaced by every Open; the helpers always act on the most recently opened wizard.
        /// </summary>
        JobWizardViewModel wizard;

        public WizardTests(MLogServerFixture fixture) : base(fixture) { }

        async Task Open(int jobId)
        {
            // The route is relative, so the wizard is pushed on top of the current page. An
            // offline completion later leaves the route at //main/dashboard/jobWizard.
            await Phone.Go($"jobWizard?jobId={jobId}");
            wizard = await Phone.Model<JobWizardViewModel>();
            // The view model exists before its steps are set up, so the helpers wait for a current
            // step.
            await Phone.Wait(() => wizard.CurrentWizardStep != null);
        }

        StepType[] Steps => wizard.WizardStepItems.Select(s => s.StepType).ToArray();

        /// <summary>
        /// The cast goes through object because T is unconstrained here, and a direct cast from the
        /// step's view model type would not compile.
        /// </summary>
        T Step<T>() => (T)(object)wizard.CurrentWizardStep.StepViewModel;

        /// <summary>Taps Next once the step allows it; the new step's view model.</summary>
        async Task<T> Next<T>() where T : WizardStepViewModel
        {
            // Fails with the step's type if Next never becomes enabled.
            await Phone.Wait(() => wizard.CurrentWizardStep.StepViewModel.NextEnabled, wizard.CurrentWizardStep.StepType + " keeps Next off");
            await Phone.Do(() => wizard.NextCommand.Execute(null));
            await Phone.Wait(() => wizard.CurrentWizardStep.StepViewModel is T);
            // Steps load their data without being awaited.
            await Phone.Settled();
            return Step<T>();
        }

        /// <summary>Straight to a step, as Next and Back move (without the earlier steps' checks).</summary>
        async Task<T> Jump<T>(StepType type) where T : WizardStepViewModel
        {
            // The item is set on the main thread, then the test waits for the step to settle so it
            // has loaded.
            await Phone.Do(() => wizard.SetCurrentItem(wizard.WizardStepItems.Single(s => s.StepType == type)));
            await Phone.Settled();
            return Step<T>();
        }

        /// <summary>
        /// The controls are read on the main thread, because the element tree belongs to it.
        /// </summary>
        Task<Element[]> Shown => Phone.Get(() => Phone.All(wizard.CurrentWizardStep.StepContentView).ToArray());

        /// <summary>
        /// The client comes from the app's container and uses its signed-in session, so this reads
        /// the server, not the device store.
        /// </summary>
        static Task<Job> OnServer(int jobId) => App.Resolve<IMLogClient>().GetInstallerJobById(jobId);

        [Fact]
        public async Task WizardWorksADispatchJobThroughEveryStepAndCompletesItOnline()
        {
            await Open(12);
            // The dispatch job has eight steps, including unit dispatch and the MProfiler status.
            Assert.Equal(new[] { JobDetails, LocateVehicle, InstallationPlacement, UnitDispatch, MProfilerStatus, Diagnostics, Attachments, Completion }, Steps);
            // Next reads Start on the first step and Complete on the last one.
            Assert.Equal(AppResources.Start, wizard.NextText);
            var details = Step<StepVehicleDetailsViewModel>();
            await Phone.Wait(() => details.LocalJob?.JobNo == "J-0012");

            await Next<StepLocateViewModel>();
            // No location is found for job 12, and the step shows a snackbar about it.
            await Phone.Snacked(AppResources.LocationNotFound);

            var placement = await Next<StepInstallationPlacementViewModel>();
            var lists = (await Shown).OfType<ListView>().ToArray();
            // The row index is the enum's integer value, so rows follow the enum's order.
            // Placement needs both a place and a side, so Next stays off after the first tap.
            await Phone.Do(() => lists[0].NotifyRowTapped((int)InstallationPlace.Fusebox));
            Assert.False(placement.NextEnabled);
            await Phone.Do(() => lists[1].NotifyRowTapped((int)InstallationSide.Left));

            var dispatch = await Next<StepDispatchViewModel>();
            // An empty device number shows EnterDeviceNo until one is typed.
            await Phone.Wait(() => dispatch.ValidationMessage == AppResources.EnterDeviceNo);
            await Phone.Do(() => dispatch.DeviceNo = "BL218-1001");

            var status = await Next<StepMProfilerStatusViewModel>();
            // The status step loads the typed unit's newest event and connection.
            await Phone.Wait(() => status.LastEvent?.UnitId == "BL218-1001" && status.UnitConnection.IsOnline && !status.IsBusy);

            var checklist = await Next<StepChecklistViewModel>();
            var boxes = (await Shown).OfType<CheckBox>().ToArray();
            // Both check boxes are needed; Next stays off with one ticked.
            await Phone.Do(() => boxes[0].IsChecked = true);
            Assert.False(checklist.NextEnabled);
            await Phone.Do(() => boxes[1].IsChecked = true);

            var attachments = await Next<StepAttachmentViewModel>();
            await Phone.Wait(() => attachments.RequiredAttachmentSettings?.Count == 2 && !attachments.IsBusy);
            // The list is copied because each photo taken removes its entry from
            // RequiredAttachmentSettings. Each camera call takes the file that Phone.Hand queued
            // just before it.
            foreach (var required in attachments.RequiredAttachmentSettings.ToArray())
            {
                Assert.False(attachments.NextEnabled);
                Phone.Hand(required.Key + ".jpg");
                await Phone.Do(() => attachments.RequiredAttachmentCameraCommand.Execute(required));
                await Phone.Wait(() => !attachments.RequiredAttachmentSettings.Contains(required) && !attachments.IsBusy);
            }

            var completion = await Next<StepJobCompletionViewModel>();
            Assert.Equal(AppResources.Complete, wizard.NextText);
            var odometer = (await Shown).OfType<Entry>().Single();
            // Typing into the odometer entry stores the value in the device's local job before
            // completion, which is checked below.
            await Phone.Do(() => { odometer.Text = "15230"; completion.AdditionalNotes = "Fitted under the dash"; });
            await Phone.Settled();
            Assert.Equal(15230, (await App.Resolve<ILocalJobService>().GetLocalJob(12)).Odometer);
            await Phone.Do(() => wizard.NextCommand.Execute(null));

            // An online completion returns to the dashboard, and the server's job then holds the
            // unit, notes and placement.
            await Phone.Wait(() => Phone.Route == "//main/dashboard");
            var job = await OnServer(12);
            Assert.Equal((JobStatus.Completed, "BL218-1001", "Fitted under the dash", InstallationPlace.Fusebox, InstallationSide.Left),
                (job.Status, job.DispatchedUnit?.UnitNo, job.Notes, job.InstallationPlace, job.InstallationSide));
            // Keys are sorted before comparing, so the upload order does not matter.
            Assert.Equal(new[] { "unit", "vehicle" }, (await App.Resolve<IMLogClient>().GetInstallerJobsAttachments(12)).Select(a => a.Key).OrderBy(k => k));
        }

        [Fact]
        public async Task WizardOffersTheStepsOfTheJobsTypeAndTheMProfilerStatusOnlyOnline()
        {
            await Open(12);
            Assert.Equal(new[] { JobDetails, LocateVehicle, InstallationPlacement, UnitDispatch, MProfilerStatus, Diagnostics, Attachments, Completion }, Steps);
            await Open(4);
            // Job 4 gets a unit receipt step in place of placement and dispatch.
            Assert.Equal(new[] { JobDetails, LocateVehicle, UnitReceipt, Diagnostics, Attachments, Completion }, Steps);
            var receipt = await Jump<StepReceiptViewModel>(UnitReceipt);
            // The receipt step allows Next without any input and shows the unit type.
            Assert.Equal((true, "BL218"), (receipt.NextEnabled, receipt.UnitType));
            await Open(2);
            Assert.Equal(new[] { JobDetails, LocateVehicle, InstallationPlacement, UnitDispatch, Diagnostics, Attachments, Completion }, Steps);
            await Open(10);
            // Job 10 has neither placement nor unit steps.
            Assert.Equal(new[] { JobDetails, LocateVehicle, Diagnostics, Attachments, Completion }, Steps);

            Connectivity.NetworkAccess = NetworkAccess.None;
            await Open(12);
            // Offline, the same job 12 loses the MProfiler status step.
            Assert.Equal(new[] { JobDetails, LocateVehicle, InstallationPlacement, UnitDispatch, Diagnostics, Attachments, Completion }, Steps);
        }

        [Fact]
        public async Task DispatchUnitIsCheckedByTheServerOnlineByTheStoredUnitsOfflineAndCanBeScanned()
        {
            await Open(12);
            var dispatch = await Jump<StepDispatchViewModel>(UnitDispatch);
            // Sets the device number, then waits until the message matches. Next is enabled
            // exactly when there is no message.
            async Task Typed(string unitNo, string message)
            {
                await Phone.Do(() => dispatch.DeviceNo = unitNo);
                await Phone.Wait(() => dispatch.ValidationMessage == message && dispatch.NextEnabled == (message == null), unitNo);
            }
            await Typed("BL218-9999", AppResources.UnitNotFound);
            await Typed("BL218-2001", AppResources.UnitOfOtherTenant);
            await Typed("MR100-1009", AppResources.UnitAlreadyInUse);
            await Typed("BL218-1002", null);

            var status = await Next<StepMProfilerStatusViewModel>();
            // A configuration issue only shows a snackbar; Next stays enabled.
            await Phone.Snacked(AppResources.MProfilerConfigIssue);
            Assert.True(status.NextEnabled);

            Connectivity.NetworkAccess = NetworkAccess.None;
            await Phone.Do(() => wizard.BackCommand.Execute(null));
            // Going back keeps the same dispatch view model with its typed number.
            await Phone.Wait(() => dispatch.DeviceNo == "BL218-1002" && dispatch.NextEnabled);
            // Offline, numbers are checked against units stored on the device. The other tenant's
            // unit gets the offline not-found message, while a lower-case free unit is accepted.
            await Typed("BL218-2001", AppResources.UnitNotFoundOffline);
            await Typed("bl218-1003", null);

            await Phone.Do(() => dispatch.OpenBarcodeScanerCommand.Execute(null));
            await Phone.Model<BarcodeScannerViewModel>();
            // The camera is made to see a code. The scanner modal then closes and fills DeviceNo
            // on the same dispatch step, which is not rebuilt.
            Assert.True(await Phone.Get(() => ZXingScannerView.CameraSees("BL218-1001")));
            await Phone.Wait(() => Shell.Current.Navigation.ModalStack.Count == 0 && dispatch.DeviceNo == "BL218-1001" && dispatch.NextEnabled);
            Assert.Same(dispatch, Step<StepDispatchViewModel>());
        }

        [Fact]
        public async Task OfflineAUnitIsStillAcceptedAfterAJobWithoutAUnitWasCompletedOffline()
        {
            await Open(12);
            // Both jobs are opened while online, so each has been loaded once before the network
            // goes away.
            await Open(4);
            Connectivity.NetworkAccess = NetworkAccess.None;
            await Jump<StepJobCompletionViewModel>(Completion);
            await Phone.Do(() => wizard.NextCommand.Execute(null));
            await Phone.Wait(() => Phone.Route == "//main/dashboard/jobWizard");
            // Job 4 was completed offline without any unit, so its local record has no unit
            // number.
            Assert.Null((await App.Resolve<ILocalJobService>().GetLocalJob(4)).UnitNo);

            await Open(12);
            var dispatch = await Jump<StepDispatchViewModel>(UnitDispatch);
            await Phone.Do(() => dispatch.DeviceNo = "BL218-1003");
            // Completing job 4 that way does not stop a free unit from being accepted offline for
            // job 12.
            await Phone.Wait(() => dispatch.NextEnabled && dispatch.ValidationMessage == null, "BL218-1003");
        }

        [Fact]
        public async Task RequiredFilesShowUploadProgressAndPhotosKeptOfflineCountToo()
        {
            await Open(12);
            var attachments = await Jump<StepAttachmentViewModel>(Attachments);
            await Phone.Wait(() => attachments.RequiredAttachmentSettings?.Count == 2 && !attachments.IsBusy);
            var rows = 0;
            // Records the most rows PendingFiles ever held, counted on the main thread as the
            // collection changes.
            await Phone.Do(() => attachments.PendingFiles.CollectionChanged += (sender, e) => rows = Math.Max(rows, attachments.PendingFiles.Count));

            // 2 << 20 gives a 2 MiB file of 2,097,152 bytes.
            Phone.Hand("unit.pdf", 2 << 20);
            await Phone.Do(() => attachments.RequiredDocumentUploadCommand.Execute(attachments.RequiredAttachmentSettings.Single(r => r.Key == "unit")));
            await Phone.Wait(() => attachments.Documents?.Count == 1 && attachments.PendingFiles.Count == 0 && !attachments.IsBusy);
            // A single pending row was shown during the upload and was gone once the document was
            // listed.
            Assert.Equal(1, rows);
            // Once the unit document is uploaded, only the vehicle requirement remains.
            Assert.Equal("vehicle", attachments.RequiredAttachmentSettings.Single().Key);

            Connectivity.NetworkAccess = NetworkAccess.None;
            var photo = Phone.Hand("vehicle-offline.jpg");
            await Phone.Do(() => attachments.RequiredAttachmentCameraCommand.Execute(attachments.RequiredAttachmentSettings.Single()));
            await Phone.Wait(() => attachments.NextEnabled && attachments.RequiredAttachmentSettings.Count == 0);
            var kept = (await App.Resolve<ILocalAttachmentService>().GetAttachments(12)).Single(a => a.FileName == photo);
            // The offline photo is kept on the device as Pending under the requirement's key, and
            // it still satisfies that requirement.
            Assert.Equal(("vehicle", LocalState.Pending), (kept.Key, kept.LocalState));
        }

        [Fact]
        public async Task CompletionIsKeptOfflineRecompletesAJobInErrorAndStaysOnTheStepWhenRefused()
        {
            await Open(12);
            Connectivity.NetworkAccess = NetworkAccess.None;
            var completion = await Jump<StepJobCompletionViewModel>(Completion);
            await Phone.Do(() => { completion.AdditionalNotes = "Done offline"; completion.Odometer = 900; });
            await Phone.Settled();
            await Phone.Do(() => wizard.NextCommand.Execute(null));
            await Phone.Wait(() => Phone.Route == "//main/dashboard");
            var kept = await App.Resolve<ILocalJobService>().GetLocalJob(12);
            // The offline completion is kept locally as Pending with its notes and odometer, while
            // the server's job stays in progress.
            Assert.Equal((LocalState.Pending, "Done offline", 900), (kept.LocalState, kept.AdditionalNotes, kept.Odometer));
            Assert.Equal(JobStatus.InProgress, (await OnServer(12)).Status);

            Connectivity.NetworkAccess = NetworkAccess.Internet;
            // Back online, job 10, which the server allows to be completed again, is completed
            // through the wizard.
            await Open(10);
            await Jump<StepJobCompletionViewModel>(Completion);
            await Phone.Do(() => wizard.NextCommand.Execute(null));
            await Phone.Wait(() => Phone.Route == "//main/dashboard");
            Assert.Equal(JobStatus.Completed, (await OnServer(10)).Status);

            await Open(2);
            // Job 2 is completed directly on the server first, so the wizard's completion is
            // refused. The reason code appears in a snackbar and the wizard stays open.
            await App.Resolve<IMLogClient>().CompleteJob(2, new JobCompletionPutModel());
            await Jump<StepJobCompletionViewModel>(Completion);
            await Phone.Do(() => wizard.NextCommand.Execute(null));
            await Phone.Snacked("JobAlreadyCompleted");
            Assert.Contains("jobWizard", Phone.Route);
        }

        [Fact]
        public async Task VehicleDetailsCallTheSiteAndOpenItsMapAndTheLocateStepPinsIt()
        {
            await Open(3);
            var details = Step<StepVehicleDetailsViewModel>();
            // Console output is captured while the call command runs. The second case shows that
            // spaces are dropped from the number before dialling.
            Assert.Contains("[phone] dial +27825550002", await Phone.Shown(() => Phone.Do(() => details.CallAddressCommand.Execute("+27825550002"))));
            Assert.Contains("[phone] dial +1(555)123-4567", await Phone.Shown(() => Phone.Do(() => details.CallAddressCommand.Execute("+1 (555) 123-4567"))));

            var locate = await Next<StepLocateViewModel>();
            await Phone.Wait(() => locate.Map?.CustomPins?.Count == 1);
            // The pin's title is the job number, and the longitude is rounded to 4 places. The
            // pattern below likewise accepts extra longitude digits.
            Assert.Equal(("J-0003", -33.9068, 18.4201), (locate.Map.CustomPins[0].InfoWindow.Title, locate.Map.CustomPins[0].Position.Latitude, Math.Round(locate.Map.CustomPins[0].Position.Longitude, 4)));
            Assert.Matches(@"\[maps\] open -33\.9068,18\.420\d* mode Driving", await Phone.Shown(() => Phone.Do(() => locate.OpenDirectionsCommand.Execute(null))));

            // Back returns to the details step, and the details view model read at the start opens
            // the job's map.
            await Phone.Do(() => wizard.BackCommand.Execute(null));
            await Phone.Do(() => details.OpenMapCommand.Execute(null));
            var map = await Phone.Model<JobDetailsMapViewModel>();
            await Phone.Wait(() => map.Map?.CustomPins?.Count == 1 && map.Job.JobNo == "J-0003");
        }
    }
}
