/*
 * Drives the job details screen, its image gallery and its map through the Phone helper against
 * the test server, then checks what reached the server, the device's local attachment store and
 * the screen. Most tests begin with Job2, which fills the shared details field that Vehicle, Run
 * and the command lambdas all read, so it must run before them. FailsUntilSignedInAgain makes one
 * save fail with the unhandled-error snackbar and then signs in again, so repeating the same save
 * succeeds. Some tests set Connectivity to no network partway through to reach the offline paths.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Scope.MLog.Api;
using Scope.MLog.Installer.Core.Models;
using Scope.MLog.Installer.Core.Models.Enum;
using Scope.MLog.Installer.Forms;
using Scope.MLog.Installer.Forms.Models;
using Scope.MLog.Installer.Forms.Services.LocalStorage;
using Scope.MLog.Installer.Forms.ViewModels;
using Scope.MLog.Installer.LocalStore.Entities;
using Scope.MLog.Installer.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xunit;

namespace Scope.MLog.Installer.Tests
{
    /// <summary>
    /// Job details, their attachments, the image gallery and the job's map, signed in as the seed's
    /// installer on a clean device.
    /// </summary>
    [Collection(MLogServerFixture.Collection)]
    public sealed class JobDetailsTests : SignedInTests
    {
        public JobDetailsTests(MLogServerFixture fixture) : base(fixture) { }

        /// <summary>
        /// Navigates by route with the job id in the query, waits until the view model reports it
        /// has loaded, and returns it.
        /// </summary>
        static async Task<JobDetailsViewModel> Details(int jobId)
        {
            await Phone.Go($"jobDetails?jobId={jobId}");
            return await Phone.Loaded(await Phone.Model<JobDetailsViewModel>());
        }

        /// <summary>
        /// Set by Job2 or by a direct call to Details. Vehicle, Run and the asserts read whatever
        /// job was opened last.
        /// </summary>
        JobDetailsViewModel details;

        /// <summary>Job 2's details, with the seed's one image, vehicle.png.</summary>
        async Task Job2()
        {
            details = await Details(2);
            // AttachedImages can be null until the attachment load finishes, hence the
            // null-conditional. Waiting for exactly one entry makes later counts start from the
            // seeded image.
            await Phone.Wait(() => details.AttachedImages?.Count == 1);
        }

        /// <summary>
        /// Job 2's attachment names as the server holds them, sorted so asserts can compare whole
        /// arrays whatever order the server returns.
        /// </summary>
        static async Task<string[]> OnServer() =>
            (await App.Resolve<IMLogClient>().GetInstallerJobsAttachments(2)).Select(a => a.FileName).OrderBy(n => n).ToArray();

        /// <summary>
        /// Evaluated on each access, so it picks up the current list entry. Single throws if
        /// vehicle.png is missing or appears twice.
        /// </summary>
        JobAttachment Vehicle => details.AttachedImages.Single(a => a.FileName == "vehicle.png");

        /// <summary>Runs save while the server has forgotten the sign-in: it shows the error; then signs in again.</summary>
        async Task FailsUntilSignedInAgain(Action save)
        {
            // After this reload the next save fails and shows the unhandled-error snackbar. The
            // Login call below restores the client's session with the seed installer's
            // credentials.
            fixture.Server.Reload();
            await Phone.Do(save);
            await Phone.Snacked(AppResources.UnhandledError);
            await App.Resolve<IMLogClient>().Login("installer", "installer123");
        }

        /// <summary>
        /// Runs the command taken from the current details on the phone, with an optional
        /// parameter. It then waits for IsBusy to clear so the next check sees finished work.
        /// </summary>
        async Task Run(Func<JobDetailsViewModel, System.Windows.Input.ICommand> command, object parameter = null)
        {
            await Phone.Do(() => command(details).Execute(parameter));
            await Phone.Wait(() => !details.IsBusy);
        }

        [Fact]
        public async Task PhotoAndFileUploadOnlineOthersAreRefusedAndOfflineTheyAreKeptOnTheDevice()
        {
            await Job2();
            // Copies of earlier, larger files of the same names are left on the device.
            Directory.CreateDirectory(FileSystem.CacheDirectory);
            // Both leftovers are 10 bytes, while the uploaded and kept copies are checked for 3
            // bytes. This shows the handed file replaces a same-named leftover instead of reusing
            // it.
            File.WriteAllBytes(Path.Combine(FileSystem.CacheDirectory, "photo.jpg"), new byte[10]);
            File.WriteAllBytes(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "offline.png"), new byte[10]);
            Phone.Hand("photo.jpg");
            await Run(d => d.OpenCameraCommand);
            await Phone.Wait(() => details.AttachedImages.Count == 2);
            Phone.Hand("report.pdf");
            await Run(d => d.OpenAttachmentCommand);
            await Phone.Wait(() => details.Documents.Count == 1);
            // An .exe is refused with FileExtNotSupported. The server list below still has only
            // the photo, the PDF and the seeded image.
            Phone.Hand("tool.exe");
            await Run(d => d.OpenAttachmentCommand);
            await Phone.Snacked(AppResources.FileExtNotSupported);
            Assert.Equal(new[] { "photo.jpg", "report.pdf", "vehicle.png" }, await OnServer());
            var client = App.Resolve<IMLogClient>();
            var sent = new MemoryStream();
            // Looks up photo.jpg's id on the server and streams its content into memory, so the
            // size actually sent can be measured.
            await (await client.GetAttachmentStream(2, (await client.GetInstallerJobsAttachments(2)).Single(a => a.FileName == "photo.jpg").Id)).CopyToAsync(sent);
            Assert.Equal(3, sent.Length);

            // With no network, a camera picture is only stored locally as Pending, and the server
            // count stays at three.
            Connectivity.NetworkAccess = NetworkAccess.None;
            Phone.Hand("offline.png");
            await Run(d => d.OpenCameraCommand);
            await Phone.Wait(() => details.AttachedImages.Any(a => a.FileName == "offline.png"));
            var kept = (await App.Resolve<ILocalAttachmentService>().GetAttachments(2)).Single(a => a.FileName == "offline.png");
            Assert.Equal(LocalState.Pending, kept.LocalState);
            Assert.Equal(3, new FileInfo(kept.LocalPath).Length);
            Assert.Equal(3, (await OnServer()).Length);
        }

        [Fact]
        public async Task AttachmentIsRedescribedDownloadedAndDeletedAfterConfirmation()
        {
            await Job2();
            // Passing Vehicle as the parameter picks which attachment the description window
            // edits.
            await Run(d => d.OpenDescriptionEditCommand, Vehicle);
            Assert.True(details.IsDescriptionWindowOpen);
            await Phone.Do(() => details.CurrentModifiedAttch.Description = "Front view");
            // The failed save leaves the window open with the typed text, so the following Run
            // saves the same description.
            await FailsUntilSignedInAgain(() => details.UpdateDescriptionCommand.Execute(null));
            Assert.True(details.IsDescriptionWindowOpen);
            await Run(d => d.UpdateDescriptionCommand);
            await Phone.Wait(() => !details.IsDescriptionWindowOpen);
            Assert.Equal("Front view", (await App.Resolve<IMLogClient>().GetInstallerJobsAttachments(2)).Single().Description);
            // A successful save updates both the server record and the local store's copy.
            Assert.Equal("Front view", (await App.Resolve<ILocalAttachmentService>().GetAttachment(Vehicle.Id)).Description);

            await Run(d => d.DownloadAttachmentCommand, Vehicle);
            await Phone.Snacked(AppResources.FileDownloadSuccess);
            // The download is named after the new description, not after vehicle.png, and lands
            // under the device storage's Download folder.
            Assert.Equal(68, new FileInfo(Path.Combine(DeviceStorage.Folder, "storage", "Download", "Front view")).Length);

            await Run(d => d.ShowDeleteConfirmationCommand, Vehicle);
            // The question is the resource text plus " - " plus the attachment's description.
            Assert.Equal((true, AppResources.DeleteConfirmQuestion + " - Front view"), (details.DeleteConfirmationVisible, details.ConfiramtionQuestion));
            // No parameter is passed: the attachment to delete is the one chosen by
            // ShowDeleteConfirmationCommand.
            await Run(d => d.DeleteAttachmentCommand);
            await Phone.Wait(() => details.AttachedImages.Count == 0 && !details.DeleteConfirmationVisible);
            // Deletion removes the attachment from the server and from the local store, and closes
            // the confirmation.
            Assert.Empty(await OnServer());
            Assert.Empty(await App.Resolve<ILocalAttachmentService>().GetAttachments(2));
        }

        [Fact]
        public async Task FailedUploadIsOfferedForRetryWhichSaysSoWhenItFailsAgain()
        {
            await Job2();
            var path = Path.Combine(FileSystem.AppDataDirectory, "seal.jpg");
            // A Failed local record whose LocalPath points at a file that does not exist yet.
            await App.Resolve<ILocalAttachmentService>().StoreAttachment(new LocalJobAttachment(new Attachment { JobId = 2, FileName = "seal.jpg", MediaType = "image/jpeg" })
            {
                LocalPath = path,
                LocalState = LocalState.Failed
            });
            // Reloading the attachments makes the stored record appear next to vehicle.png.
            await Phone.Do(() => details.InitAttachmentLoad());
            await Phone.Wait(() => details.AttachedImages.Count == 2);
            var failed = details.AttachedImages.Single(a => a.FileName == "seal.jpg");
            Assert.True(failed.RetryAvailable);

            // The first retry fails with the unhandled-error snackbar while no file exists at the
            // path.
            await Run(d => d.UploadRetryCommand, failed);
            await Phone.Snacked(AppResources.UnhandledError);

            // With three bytes now at the path, the retry uploads. Afterwards no entry offers a
            // retry and the server holds both names.
            File.WriteAllBytes(path, new byte[] { 1, 2, 3 });
            await Run(d => d.UploadRetryCommand, details.AttachedImages.Single(a => a.FileName == "seal.jpg"));
            await Phone.Wait(() => details.AttachedImages.Count == 2 && details.AttachedImages.All(a => !a.RetryAvailable));
            Assert.Equal(new[] { "seal.jpg", "vehicle.png" }, await OnServer());
        }

        [Fact]
        public async Task GalleryRotatesAndRedescribesTheShownImageButOfflineNeedsAFileOnTheDevice()
        {
            await Job2();
            await Phone.Do(() => details.OpenGalleryCommand.Execute(Vehicle));
            var gallery = await Phone.Model<ImageGalleryViewModel>();
            Assert.Equal("vehicle.png", gallery.CurrentImageAttachment.FileName);
            // Each turn adds 90 degrees. The fourth reads 360 rather than 0, and the fifth wraps
            // to 90.
            var turns = new int[5];
            for (var i = 0; i < turns.Length; i++)
            {
                await Phone.Do(() => gallery.RotateImgCommand.Execute(null));
                turns[i] = gallery.CurrentImageAttachment.Rotation;
            }
            Assert.Equal(new[] { 90, 180, 270, 360, 90 }, turns);

            await Phone.Do(() => gallery.OpenDescriptionEditCommand.Execute(null));
            // The description is set inside the failing action, so both attempts send "Plate".
            await FailsUntilSignedInAgain(() => { gallery.CurrentImageAttachment.Description = "Plate"; gallery.UpdateDescriptionCommand.Execute(null); });
            Assert.True(gallery.IsDescriptionWindowOpen);
            await Phone.Do(() => gallery.UpdateDescriptionCommand.Execute(null));
            await Phone.Wait(() => !gallery.IsDescriptionWindowOpen);
            Assert.Equal("Plate", (await App.Resolve<IMLogClient>().GetInstallerJobsAttachments(2)).Single().Description);
            // The gallery is modal. Waiting for an empty modal stack makes the later reopen start
            // from the details page.
            await Phone.Do(() => gallery.NavigateBackCommand.Execute(null));
            await Phone.Wait(() => Shell.Current.Navigation.ModalStack.Count == 0);

            // Offline, the gallery needs the image on the device. On this device it shows
            // NoFilePreviewAvailable and opens no modal.
            Connectivity.NetworkAccess = NetworkAccess.None;
            await Phone.Do(() => details.OpenGalleryCommand.Execute(Vehicle));
            await Phone.Snacked(AppResources.NoFilePreviewAvailable);
            Assert.Empty(Shell.Current.Navigation.ModalStack);
        }

        [Fact]
        public async Task DetailsShowTheTimelineSaveTypedNotesCallTheSiteAndStartAJobInProgress()
        {
            details = await Details(8);
            // The seed gives job 8 a verified entry dated today and a completed entry dated
            // yesterday, and the job is not in progress.
            Assert.Equal(("J-0008", DateTime.Today, DateTime.Today.AddDays(-1)), (details.Item.JobNo, details.Verified.DateCreated.Date, details.Completed.DateCreated.Date));
            Assert.False(details.JobInWorkProgress);

            // Opens the notes window by tapping the button's visible text, as a person would.
            await Phone.Tap(AppResources.EditNotes);
            Assert.True(details.IsNotesWindowOpen);
            await FailsUntilSignedInAgain(() => { details.Item.Notes = "Keys at reception"; details.UpdateJobNotesCommand.Execute(null); });
            Assert.True(details.IsNotesWindowOpen);
            await Phone.Do(() => details.UpdateJobNotesCommand.Execute(null));
            await Phone.Wait(() => !details.IsNotesWindowOpen);
            Assert.Equal("Keys at reception", (await App.Resolve<IMLogClient>().GetInstallerJobById(8)).Notes);

            // Phone.Shown returns what the tapped action showed. The Call button must dial the
            // site's number.
            Assert.Contains("[phone] dial +27825550002", await Phone.Shown(() => Phone.Tap(AppResources.Call)));

            // Job 4 has no timeline entries and is in progress. Its Start button opens the job
            // wizard for job 4, with the id held as the string "4".
            details = await Details(4);
            Assert.Equal((null, null, true), (details.Verified, details.Completed, details.JobInWorkProgress));
            await Phone.Tap(AppResources.Start);
            Assert.Equal("4", (await Phone.Model<JobWizardViewModel>()).JobId);
        }

        [Fact]
        public async Task MapPinsTheJobsAddressAndOpensDirectionsOrWarnsWithoutAPosition()
        {
            await Details(2);
            await Phone.Tap(AppResources.Map);
            var map = await Phone.Model<JobDetailsMapViewModel>();
            // Map and its pins fill in after loading, hence the null-conditionals inside the wait.
            await Phone.Wait(() => map.Map?.CustomPins?.Count == 1);
            var pin = map.Map.CustomPins[0];
            var position = new Position(-25.9992, 28.1263);
            Assert.Equal((position, "J-0002", "12 Main Road, Midrand"), (pin.Position, pin.InfoWindow.Title, pin.InfoWindow.Subtitle));
            Assert.Equal(position, map.Map.VisibleRegion.Center);
            // The pattern accepts any digits after 28.126, so the check does not depend on how
            // many decimals the longitude prints.
            Assert.Matches(@"\[maps\] open -25\.9992,28\.126\d* mode Driving", await Phone.Shown(() => Phone.Do(() => map.OpenDirectionsCommand.Execute(null))));

            // Job 4 has no position: the map warns with LocationNotFound, shows no pin and hides
            // the directions icon. Waiting for J-0004 makes sure the checks read job 4's map, not
            // job 2's.
            await Details(4);
            await Phone.Tap(AppResources.Map);
            map = await Phone.Model<JobDetailsMapViewModel>();
            await Phone.Snacked(AppResources.LocationNotFound);
            await Phone.Wait(() => map.Map?.CustomPins?.Count == 0 && map.Job?.JobNo == "J-0004");
            Assert.False(map.Map.ShowDirectionIcon);
        }
    }
}
