/*
 * Calls MLogClient directly against the server that MLogServerFixture starts in-process, with no
 * app screens involved. xUnit builds a new instance for every test. The constructor therefore
 * reloads the server's seed data and clears the shared Session before each one. Most tests first
 * call SignIn as the seed's installer. Refusal turns an expected UnsuccessfulResponseException
 * into its Reason, so a test can compare the server's refusal code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Scope.MLog.Api;
using Scope.MLog.Api.Exceptions;
using Scope.MLog.Api.Progress;
using Scope.MLog.Installer.Core.Extensions;
using Scope.MLog.Installer.Core.Models;
using Scope.MLog.Installer.Core.Models.Enum;
using Xunit;

namespace Scope.MLog.Installer.Tests
{
    /// <summary>
    /// The real MLogClient against the server stand-in, each test from the seed and signed out.
    /// </summary>
    [Collection(MLogServerFixture.Collection)]
    public class MLogClientTests
    {
        /// <summary>
        /// One client per test instance, since xUnit constructs the class anew for each test.
        /// </summary>
        readonly MLogClient client = new MLogClient();

        public MLogClientTests(MLogServerFixture fixture)
        {
            // Completions, notes and attachments from earlier tests would otherwise still be on
            // the server.
            fixture.Server.Reload();
            // Session.Instance is static and shared by every test in the collection, so a token
            // left by another test must not carry over.
            Session.Instance.ClearToken();
        }

        Task SignIn() => client.Login("installer", "installer123");

        /// <summary>
        /// xUnit's ThrowsAsync requires exactly this exception type, not a subclass. The result is
        /// the server's reason code, such as "JobNotFound".
        /// </summary>
        static async Task<string> Refusal(Func<Task> call) =>
            (await Assert.ThrowsAsync<UnsuccessfulResponseException>(call)).Reason;

        [Fact]
        public async Task LoginKeepsTokenAndInstallerInSession()
        {
            await SignIn();

            Assert.NotEmpty((await Session.Instance.GetToken()).AccessToken);
            Assert.Equal("installer", Session.Instance.Self.Username);
            Assert.Equal("+27115550100", Session.Instance.Self.Settings.ServiceProviderEmergencyPhoneNo);
        }

        [Fact]
        public async Task WrongPasswordIsRefused()
        {
            // A wrong password fails while the token is being fetched, and afterwards the client
            // reports no authentication.
            await Assert.ThrowsAsync<GetTokenException>(() => client.Login("installer", "installer124"));
            Assert.False(await client.IsAuthenticated());
        }

        [Fact]
        public async Task UserOfAnotherTenantTypeGetsNoSession()
        {
            // The customer's password is right, but the missing installer role makes the login
            // throw. No token may be left in the session afterwards.
            await Assert.ThrowsAsync<InstallerRoleMissingExcpetion>(() => client.Login("customer", "customer123"));
            Assert.Null(await Session.Instance.GetToken());
        }

        [Fact]
        public async Task LogoutEndsTheSessionAndCallsWithoutTokenAreRefused()
        {
            await SignIn();
            client.Logout();

            Assert.False(await client.IsAuthenticated());
            Assert.Null(Session.Instance.Self);
            // A fresh MLogClient is used, so the refusal does not depend on the instance that
            // logged out.
            var refused = await Assert.ThrowsAsync<UnsuccessfulResponseException>(() => new MLogClient().GetInstallerJobById(2));
            Assert.Contains("Unauthorized", refused.Message);
        }

        [Fact]
        public async Task JobsOfTheWeekAreFilteredByStatusAndDateAndPaged()
        {
            await SignIn();
            var statuses = new[] { JobStatus.Committed, JobStatus.InProgress };
            var from = DateTime.Today.FirstDayOfWeek(DayOfWeek.Monday);
            // The window runs from the first Monday through six days, 23 hours, 59 minutes and 59
            // seconds later. For a Monday at 00:00, the window ends the following Sunday at
            // 23:59:59.
            var to = from.AddDays(7).AddSeconds(-1);

            var all = await client.GetInstallerJobsDetailed(statuses, from, to);
            // Pages of 20 starting at 0 and at 20. Because the full list holds 21 to 40 jobs,
            // these two pages cover it and the second one is partial. Their joined ids must match
            // the unpaged call in the same order.
            var pages = (await client.GetInstallerJobs(statuses, from, to, 0, 20)).Concat(await client.GetInstallerJobs(statuses, from, to, 20, 20));

            Assert.InRange(all.Count, 21, 40);
            Assert.Equal(all.Select(j => j.Id), pages.Select(j => j.Id));
            // The unpaged list must already be sorted by scheduled date, with ties broken by id.
            Assert.Equal(all.OrderBy(j => j.DateScheduled).ThenBy(j => j.Id), all);
            Assert.All(all, j =>
            {
                Assert.Contains(j.Status, statuses);
                Assert.InRange(j.DateScheduled.Value, from, to);
                // Every job returned belongs to tenant 10, the signed-in installer's tenant.
                Assert.Equal(10, j.TenantId);
            });
        }

        [Fact]
        public async Task SearchTextIsTakenWholeAndIgnoresCase()
        {
            await SignIn();

            // The text mixes punctuation and an upper-case word. Only job 2 matches, which shows
            // the text is matched as one piece and without regard to case.
            var found = await client.GetInstallerJobs(search: "& 5, ASK for");

            Assert.Equal(2, Assert.Single(found).Id);
        }

        [Fact]
        public async Task JobOfAnotherInstallerIsNotFound()
        {
            await SignIn();

            Assert.Equal("J-0002", (await client.GetInstallerJobById(2)).JobNo);
            // Job 50 is another installer's job, and the server answers with "JobNotFound" for it.
            Assert.Equal("JobNotFound", await Refusal(() => client.GetInstallerJobById(50)));
        }

        [Fact]
        public async Task NotesAreReplaced()
        {
            await SignIn();

            // Embedded double quotes check that the notes arrive unchanged and replace the old
            // ones.
            await client.UpdateInstallerJobNotes(2, "Key \"under\" the mat");

            Assert.Equal("Key \"under\" the mat", (await client.GetInstallerJobById(2)).Notes);
        }

        /// <summary>
        /// Each row runs as its own test on freshly reloaded seed data.
        /// </summary>
        [Theory]
        [InlineData("BL218-9999", "UnitNotFound")]
        [InlineData("BL218-2001", "UnitOfOtherTenant")]
        [InlineData("MR100-1009", "UnitAlreadyInUse")]
        public async Task DeviceValidationGivesTheReason(string unitNo, string reason)
        {
            await SignIn();

            Assert.Equal(reason, await Refusal(() => client.ValidateDevice(2, unitNo)));
        }

        [Fact]
        public async Task FreeUnitOrTheJobsOwnUnitIsValid()
        {
            await SignIn();

            // A lower-case unit number is accepted for job 2. MR100-1009, refused for job 2 as
            // already in use, is valid for job 7, whose own unit it is.
            await client.ValidateDevice(2, "bl218-1003");
            await client.ValidateDevice(7, "MR100-1009");
        }

        [Fact]
        public async Task DispatchUnitsAreTheTenantsFreeOnes()
        {
            await SignIn();

            var units = await client.GetDispatchUnits();

            // The free units are compared as an exact, ordered list of unit numbers.
            Assert.Equal(new[] { "BL218-1001", "BL218-1002", "BL218-1003", "MR100-1004", "MR100-1005" }, units.Select(u => u.UnitNo));
        }

        [Fact]
        public async Task CompletionFitsTheUnitOnce()
        {
            await SignIn();
            // Before completion, job 3 has no fitted unit.
            Assert.Equal("UnitNotFound", await Refusal(() => client.GetCurrentVehicleUnitByJobById(3)));
            // The unit number is given in lower case. The fitted unit read back below is upper
            // case.
            var model = new JobCompletionPutModel { UnitNo = "bl218-1002", Odometer = 120500, Note = "Fitted", InstallationPlace = InstallationPlace.Fusebox, InstallationSide = InstallationSide.Left };

            await client.CompleteJob(3, model);

            var job = await client.GetInstallerJobById(3);
            // Both the job's status and its latest status entry become Completed, and the
            // completion note becomes the job's notes.
            Assert.Equal((JobStatus.Completed, JobStatus.Completed, "Fitted"), (job.Status, job.JobStatuses.Last().Status, job.Notes));
            var unit = await client.GetCurrentVehicleUnitByJobById(3);
            Assert.Equal(("BL218-1002", InstallationPlace.Fusebox), (unit.UnitNo, unit.InstallationPlace));
            // Once fitted, the unit drops out of the free dispatch units.
            Assert.DoesNotContain(await client.GetDispatchUnits(), u => u.UnitNo == "BL218-1002");
            // Sending the same completion again is refused.
            Assert.Equal("JobAlreadyCompleted", await Refusal(() => client.CompleteJob(3, model)));
        }

        [Fact]
        public async Task OnlyJobsInErrorOrOnHoldAreRecompleted()
        {
            await SignIn();

            // Job 10 can be completed again, while job 2 cannot.
            await client.RecompleteJob(10, new JobCompletionPutModel { Note = "Retried" });

            Assert.Equal(JobStatus.Completed, (await client.GetInstallerJobById(10)).Status);
            Assert.Equal("JobNotRecompletable", await Refusal(() => client.RecompleteJob(2, new JobCompletionPutModel())));
        }

        [Fact]
        public async Task AttachmentIsUploadedWithProgressListedDownloadedDescribedAndDeleted()
        {
            await SignIn();
            // 300 KiB from a fixed seed of 7 gives the same bytes on every run and is large enough
            // to produce several progress reports.
            var bytes = new byte[300 * 1024];
            new Random(7).NextBytes(bytes);
            var progress = new ProgressLog();

            await client.UploadAttachmentWithProgress(4, "unit.jpg", new MemoryStream(bytes), "image/jpeg", progress, "unit");

            var sent = progress.Reports.Select(p => p.BytesSended).ToList();
            Assert.True(sent.Count > 1);
            // Equality with the distinct, sorted copy means the sent counts strictly increase with
            // no repeats. For example, 64, 128, 64 would fail.
            Assert.Equal(sent.Distinct().OrderBy(b => b), sent);
            Assert.True(progress.Reports.Last().IsFinished);
            // The total may exceed the file by up to 1 KiB of request bytes around the file
            // content.
            Assert.InRange(progress.Reports.Last().TotalBytes, bytes.Length, bytes.Length + 1024);

            var attachment = Assert.Single(await client.GetInstallerJobsAttachments(4));
            Assert.Equal(("unit.jpg", "unit", "image/jpeg"), (attachment.Description, attachment.Key, attachment.MediaType));
            // A listed attachment carries the session's current access token.
            Assert.Equal((await Session.Instance.GetToken()).AccessToken, attachment.AccessToken);
            using (var stream = await client.GetAttachmentStream(4, attachment.Id))
            {
                var copy = new MemoryStream();
                await stream.CopyToAsync(copy);
                Assert.Equal(bytes, copy.ToArray());
            }

            await client.UpdateInstallerJobsAttachments(new AttachmentPutModel { JobId = 4, AttachmentId = attachment.Id, Description = "Unit behind the fusebox" });
            Assert.Equal("Unit behind the fusebox", Assert.Single(await client.GetInstallerJobsAttachments(4)).Description);

            await client.DeleteAttachment(4, attachment.Id);
            Assert.Empty(await client.GetInstallerJobsAttachments(4));
            // Deleting the same attachment twice is refused the second time.
            Assert.Equal("AttachmentNotFound", await Refusal(() => client.DeleteAttachment(4, attachment.Id)));
        }

        [Fact]
        public async Task PlainUploadKeepsItsKeyAndIsRefusedForAnotherInstallersJob()
        {
            await SignIn();

            await client.UploadAttachment(2, "plate.png", new MemoryStream(new byte[] { 1, 2, 3 }), "image/png", "vehicle");

            Assert.Contains(await client.GetInstallerJobsAttachments(2), a => a.FileName == "plate.png" && a.Key == "vehicle");
            // For another installer's job the plain upload fails with HttpRequestException, not
            // with the UnsuccessfulResponseException the other calls raise.
            await Assert.ThrowsAsync<HttpRequestException>(() => client.UploadAttachment(50, "plate.png", new MemoryStream(new byte[] { 1 }), "image/png"));
        }

        [Fact]
        public async Task MProfilerGivesNewestEventsOrItsConfigurationReason()
        {
            await SignIn();

            Assert.True((await client.GetMProfilerUnitConnection(3, "BL218-1001")).IsOnline);
            // The unit number is given in lower case. Two newest events are asked for.
            var events = await client.GetMProfilerIncomingData(3, "bl218-1001", 2);

            Assert.Equal(2, events.Count);
            // Events come newest first. The second one must lie between half an hour ago and the
            // first one's timestamp.
            Assert.InRange(events[1].Timestamp, DateTime.Now.AddMinutes(-30), events[0].Timestamp);
            // The other unit's refusal reason is a configuration issue rather than missing data.
            Assert.Equal("MProfilerConfigurationIssue", await Refusal(() => client.GetMProfilerIncomingData(3, "BL218-1002")));
        }

        /// <summary>
        /// Keeps every progress report in the order Report is called, so the test can check their
        /// sequence afterwards.
        /// </summary>
        class ProgressLog : IProgress<UploadBytesProgress>
        {
            public List<UploadBytesProgress> Reports { get; } = new List<UploadBytesProgress>();

            public void Report(UploadBytesProgress value) => Reports.Add(value);
        }
    }
}
