/*
 * Tests the local job and attachment stores and the sync service resolved from the app's
 * container, against the test server. Before each test, InitializeAsync runs the base setup,
 * resolves the services and logs the client in as the seed installer, so server calls are made as
 * that user. StoreOffline copies a job into the local store and marks it Pending with a unit
 * number, which is how finished offline work is kept. The sync test stores attachments and jobs
 * first, then syncs attachments before jobs and checks both the server and the device.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Scope.MLog.Api;
using Scope.MLog.Installer.Core;
using Scope.MLog.Installer.Core.Models;
using Scope.MLog.Installer.Core.Models.Enum;
using Scope.MLog.Installer.Forms;
using Scope.MLog.Installer.Forms.Services.LocalStorage;
using Scope.MLog.Installer.Forms.Services.Synchronization;
using Scope.MLog.Installer.Forms.Utility;
using Scope.MLog.Installer.LocalStore;
using Scope.MLog.Installer.LocalStore.Entities;
using Xamarin.Essentials;
using Xunit;

namespace Scope.MLog.Installer.Tests
{
    /// <summary>
    /// The local-storage and sync services as the container of the app MainActivity starts joins
    /// them, signed in as the seed's installer, each test on a clean device.
    /// </summary>
    [Collection(MLogServerFixture.Collection)]
    public sealed class FormsServicesTests : StartedTests
    {
        /// <summary>
        /// These are set in InitializeAsync rather than the constructor, after the base setup has
        /// run.
        /// </summary>
        IMLogClient client;
        ILocalJobService jobs;
        ILocalAttachmentService attachments;

        public FormsServicesTests(MLogServerFixture fixture) : base(fixture) { }

        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            client = App.Resolve<IMLogClient>();
            jobs = App.Resolve<ILocalJobService>();
            attachments = App.Resolve<ILocalAttachmentService>();
            await client.Login("installer", "installer123");
        }


        /// <summary>
        /// The job is stored first so that GetLocalJob finds it; the Pending state and unit number
        /// persist only through UpdateLocalJob, and the updated entity is returned.
        /// </summary>
        async Task<LocalJob> StoreOffline(Job job, string unitNo)
        {
            await jobs.StoreJob(job);
            var local = await jobs.GetLocalJob(job.Id);
            local.UnitNo = unitNo;
            local.LocalState = LocalState.Pending;
            await jobs.UpdateLocalJob(local);
            return local;
        }

        [Fact]
        public async Task StoredJobComesBackWholeKeepsDeviceValuesAndGoesWithItsAttachments()
        {
            var job = await client.GetInstallerJobById(4);
            await StoreOffline(job, "BL218-1002");
            var local = await jobs.GetLocalJob(4);
            // Odometer is kept only on the device; storing the same server job again below must
            // keep it, the unit number and the Pending state, while the server fields come back
            // whole.
            local.Odometer = 1234;
            await jobs.UpdateLocalJob(local);

            await jobs.StoreJob(job);
            local = await jobs.GetLocalJob(4);

            Assert.Equal(job.Vehicle.LicensePlate, local.Vehicle.LicensePlate);
            Assert.Equal(job.Category.Tasks.Select(t => t.Key), local.Category.Tasks.Select(t => t.Key));
            Assert.Equal(job.DeliveryAddress.Address, local.DeliveryAddress.Address);
            Assert.Equal(job.ReceiptedUnit.UnitNo, local.ReceiptedUnit.UnitNo);
            Assert.Equal(job.JobStatuses.Select(s => s.Status), local.JobStatuses.Select(s => s.Status));
            Assert.Equal(("BL218-1002", 1234, LocalState.Pending), (local.UnitNo, local.Odometer, local.LocalState));
            // Storing the job a second time updated the existing local job rather than adding
            // another one.
            Assert.Single(await jobs.GetLocalJobs());

            await attachments.StoreAttachment(new Attachment { Id = 77, FileId = 77, JobId = 4, FileName = "a.png" });
            // Deleting the job also removes the attachment stored under it and its delivery
            // address row, which the repository check below shows is gone.
            await jobs.DeleteJob(local);

            Assert.Null(await jobs.GetLocalJob(4));
            Assert.Empty(await attachments.GetAttachments(4));
            Assert.Empty(await App.Resolve<ILocalRepository<LocalJobDeliveryAddress>>().Get());
        }

        [Fact]
        public async Task AttachmentStoredTwiceIsKeptOnce()
        {
            var serverAttachment = (await client.GetInstallerJobsAttachments(2)).Single();
            await attachments.StoreAttachment(serverAttachment);
            await attachments.StoreAttachment(serverAttachment);
            // Four stores go in: the server attachment twice, then two new local ones under the
            // same job and key vin. Only two rows are expected: the server attachment's id, and 0
            // for the one local attachment kept.
            var photo = new LocalJobAttachment(new Attachment { JobId = 2, FileName = "p.png", Key = "vin" }) { LocalState = LocalState.Pending };
            await attachments.StoreAttachment(photo);
            await attachments.StoreAttachment(new LocalJobAttachment(new Attachment { JobId = 2, FileName = "q.png", Key = "vin" }));

            // Sorting in descending order puts the server id ahead of 0, whatever order
            // GetAttachments returns them in.
            Assert.Equal(new[] { serverAttachment.Id, 0 }, (await attachments.GetAttachments(2)).Select(a => a.Id).OrderByDescending(i => i));
        }

        [Fact]
        public async Task SyncUploadsPendingAttachmentsThenSendsCompletionsAndRecordsRefusals()
        {
            var sync = App.Resolve<ISyncService>();
            // A real file is written at LocalPath so that the upload has bytes to send.
            var path = Path.Combine(FileSystem.AppDataDirectory, "seal.jpg");
            File.WriteAllBytes(path, new byte[] { 1, 2, 3 });
            await attachments.StoreAttachment(new LocalJobAttachment(new Attachment { JobId = 12, FileName = "seal.jpg", MediaType = "image/jpeg", Key = "seal" })
            {
                LocalPath = path,
                LocalState = LocalState.Pending
            });
            await StoreOffline(await client.GetInstallerJobById(12), "BL218-1002");
            await StoreOffline(await client.GetInstallerJobById(4), "BL218-2001");
            // Job 50 exists only locally; with jobs 12 and 4 it gives the three outcomes checked
            // below: sent, refused and removed.
            await StoreOffline(new Job { Id = 50, JobNo = "J-0050", Status = JobStatus.Committed }, "BL218-1003");

            await sync.SyncJobAttachments();
            await sync.SyncJobsWithServer();

            // The uploaded attachment shows on the server under its key, and its one local row
            // turns Synchronized.
            Assert.Contains((await client.GetInstallerJobsAttachments(12)), a => a.Key == "seal");
            Assert.Equal(LocalState.Synchronized, (await attachments.GetAttachments(12)).Single().LocalState);
            Assert.Equal(JobStatus.Completed, (await client.GetInstallerJobById(12)).Status);
            Assert.Equal(LocalState.Synchronized, (await jobs.GetLocalJob(12)).LocalState);
            var refused = await jobs.GetLocalJob(4);
            // The server's refusal of job 4 is kept as a Failed state, with the refusal reason as
            // the sync message.
            Assert.Equal((LocalState.Failed, "UnitOfOtherTenant"), (refused.LocalState, refused.SyncMessage));
            // Job 50, which the server does not know, is gone from local storage after the sync.
            Assert.Null(await jobs.GetLocalJob(50));
        }

        [Fact]
        public async Task EnviromentComesFromTheSuffixWhichIsStripped()
        {
            // The suffix after @ names the environment, which is saved in lowercase under env in
            // SecureStorage; the username is returned without it.
            await EnviromentManager.ResolveEnviroment("installer@Test");
            Assert.Equal((Enviroments.Test, "test"), (Enviroment.Current, await SecureStorage.GetAsync("env")));
            Assert.Equal("installer", EnviromentManager.ResolveEnviromentUsername("installer@Test"));

            // Without a suffix the environment is Live.
            await EnviromentManager.ResolveEnviroment("installer");
            Assert.Equal((Enviroments.Live, "live"), (Enviroment.Current, await SecureStorage.GetAsync("env")));
            // Only the part after the last @ is stripped, so a@b@live keeps a@b as the username.
            Assert.Equal("a@b", EnviromentManager.ResolveEnviromentUsername("a@b@live"));
        }
    }
}
