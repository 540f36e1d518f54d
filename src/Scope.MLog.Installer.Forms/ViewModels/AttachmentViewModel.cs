/*
 * Manages a job's attachments for the UI, held as separate image and document collections that are
 * refilled from one merged list. GetFiles loads that list through LoadAttachments, which merges
 * server entries with locally failed ones when online or uses local storage alone when offline. It
 * then wraps each entry as a JobAttachment, stores entries locally when online, and lets SetFiles
 * split them by IsImage. Picking or capturing a file runs UploadAndRefresh, which checks the
 * extension and uploads directly when online. Offline, it instead copies the file to app storage
 * as a pending local attachment, and both paths then reload the lists. CurrentModifiedAttch is the
 * shared selection that the description editor and the delete confirmation both act on, so
 * OpenDescriptionEditCommand or ShowDeleteConfirmationCommand must set it before UpdateDescription
 * or DeleteAttachment run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using Scope.MLog.Api;
using Scope.MLog.Api.Progress;
using Scope.MLog.Installer.Core;
using Scope.MLog.Installer.Core.Models;
using Scope.MLog.Installer.Forms.Controls;
using Scope.MLog.Installer.Forms.Exceptions;
using Scope.MLog.Installer.Forms.Models;
using Scope.MLog.Installer.Forms.Services;
using Scope.MLog.Installer.Forms.Services.LocalStorage;
using Scope.MLog.Installer.Forms.Services.Routing;
using Scope.MLog.Installer.Forms.Services.Synchronization;
using Scope.MLog.Installer.Forms.ViewModels.Interfaces;
using Scope.MLog.Installer.LocalStore.Entities;
using Scope.MLog.Installer.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using XamForms.Enhanced.Extensions;
using ImageGalleryControl = Scope.MLog.Installer.Forms.Controls.ImageGalleryControl;

namespace Scope.MLog.Installer.Forms.ViewModels
{
    public class AttachmentViewModel : BaseViewModel, IAttachmentViewModel
    {
        Job job;
        JobAttachment currentModifiedAttch;
        ObservableCollection<JobAttachment> attachedImages;
        ObservableCollection<JobAttachment> documents;
        bool isDescriptionWindowOpen;
        bool deleteConfirmationVisible;
        public IMLogClient MLogClient { get; set; }
        public IRoutingService RoutingService { get; set; }
        public IMediaService MediaService { get; set; }
        public ILocalAttachmentService LocalAttachmentService { get; set; }
        public ISyncService SyncService { get; set; }
        public Job Job { get => job; set => SetProperty(ref job, value); }

        public JobAttachment CurrentModifiedAttch
        {
            get => currentModifiedAttch;
            set => SetProperty(ref currentModifiedAttch, value);
        }
        public ObservableCollection<JobAttachment> AttachedImages
        {
            get => attachedImages;
            set => SetProperty(ref attachedImages, value);
        }
        public ObservableCollection<JobAttachment> Documents
        {
            get => documents;
            set => SetProperty(ref documents, value);
        }

        public bool IsDescriptionWindowOpen
        {
            get => isDescriptionWindowOpen;
            set => SetProperty(ref isDescriptionWindowOpen, value);
        }
        public bool DeleteConfirmationVisible
        {
            get => deleteConfirmationVisible;
            set => SetProperty(ref deleteConfirmationVisible, value);
        }

        /// <summary>
        /// Computed from CurrentModifiedAttch on each read, so the view sees a new text only when a
        /// change notification for this name is raised, as ShowDeleteConfirmationCommand does.
        /// </summary>
        public string ConfiramtionQuestion => $"{AppResources.DeleteConfirmQuestion} - {CurrentModifiedAttch?.Description}";

        /// <summary>
        /// Each command property builds a new Command on every read, and the bound view keeps
        /// whichever instance it read.
        /// </summary>
        public ICommand DownloadAttachmentCommand =>
            new Command<JobAttachment>(async (file) => await DownloadAttachment(file));

        public ICommand OpenGalleryCommand =>
            new Command<JobAttachment>(async (attachment) =>
            {
                // A stored local path is copied onto the tapped item, so the gallery can still
                // open it without a connection.
                var localFile = await LocalAttachmentService.GetAttachment(attachment.Id);
                if (localFile != null && !string.IsNullOrEmpty(localFile.LocalPath))
                {
                    attachment.LocalPath = localFile.LocalPath;
                }

                // Offline with no local copy there is nothing to display, so only an error is
                // shown.
                if (!IsOnline && string.IsNullOrEmpty(attachment.LocalPath))
                {
                    SnackBar.Error(AppResources.NoFilePreviewAvailable);
                    return;
                }

                // Online every image is offered, while offline only images with a local path are
                // offered. For example, with three images of which one is stored locally, the
                // offline gallery gets one.
                List<JobAttachment> attachments = IsOnline
                    ? AttachedImages.ToList()
                    : AttachedImages.Where(s => !string.IsNullOrEmpty(s.LocalPath)).ToList();
                if (attachments.Count > 0)
                {
                    await RoutingService.PushModal(new ImageGalleryControl(attachments, attachment));
                }
            });

        public ICommand OpenAttachmentCommand =>
            new Command(async () =>
            {
                await PickAndShow(PickOptions.Default);
            });

        public ICommand OpenCameraCommand =>
            new Command<string>(async (string key) => await TakePhotoAsync(key));

        public ICommand OpenDescriptionEditCommand =>
            new Command<JobAttachment>((JobAttachment attch) =>
            {
                if (attch != null)
                {
                    CurrentModifiedAttch = attch;
                }
                IsDescriptionWindowOpen = true;
            });

        public ICommand UpdateDescriptionCommand =>
            new Command(async () => await UpdateDescription());

        public ICommand UploadRetryCommand =>
            new Command<JobAttachment>(async (attch) => await SyncLocalAttachment(attch));

        public ICommand CloseDescriptionEditCommand =>
            new Command(() => IsDescriptionWindowOpen = false);

        public ICommand ShowDeleteConfirmationCommand =>
            new Command<JobAttachment>((attch) =>
            {
                CurrentModifiedAttch = attch;
                // The selection is set first, so the raised question already carries the new
                // description.
                OnPropertyChanged("ConfiramtionQuestion");
                DeleteConfirmationVisible = true;
            });
        public ICommand HideDeleteConfirmationCommand =>
            new Command(() => DeleteConfirmationVisible = false);

        public ICommand DeleteAttachmentCommand =>
            new Command(async () => await DeleteAttachment());

        /// <summary>
        /// A cancellation is only tracked, while any other failure is tracked and shown with a
        /// message that depends on whether the device is online.
        /// </summary>
        public async Task InitAttachmentLoad(bool skipInitLoad = false)
        {
            try
            {
                await GetFiles();
            }
            catch (OperationCanceledException ex)
            {
                //User canceled, nothing to do here
                Crashes.TrackError(ex);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);

                if (!IsOnline)
                {
                    SnackBar.Error(AppResources.CheckInternet);
                }
                else
                {
                    SnackBar.Error(AppResources.ErrorLoadingData);
                }
            }
        }

        public async Task PickAndShow(PickOptions options = null, string key = null, Action<UploadBytesProgress> updateProgress = null)
        {
            try
            {
                var file = await FilePicker.PickAsync(options);
                // A dismissed picker yields null and ends here without uploading or reloading.
                if (file == null)
                    return;

                // UploadAsync catches its own errors, so the reload still runs after a failed
                // upload, and failures caught below come from the picker or the reload.
                await UploadAndRefresh(file, key, updateProgress);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                SnackBar.Error(AppResources.UnhandledError);
            }
        }

        public async Task TakePhotoAsync(string key = null, Action<UploadBytesProgress> updateProgress = null)
        {
            try
            {
                var photo = await MediaPicker.CapturePhotoAsync();
                // A cancelled capture yields null and ends here, just as in PickAndShow.
                if (photo == null) return;

                await UploadAndRefresh(photo, key, updateProgress);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                SnackBar.Error(AppResources.UnhandledError);
            }
        }

        public async Task DownloadAttachment(JobAttachment file)
        {
            try
            {
                // The server stream is handed to the media service with the description as its
                // name, and it is disposed after saving. Success is reported only when both steps
                // finish.
                using (var stream = await MLogClient.GetAttachmentStream(file.JobId, file.Id))
                {
                    MediaService.SaveFileFromStream(stream, file.Description);
                }
                SnackBar.Success(AppResources.FileDownloadSuccess);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                SnackBar.Error(AppResources.UnhandledError);
            }
        }

        public async Task UpdateDescription()
        {
            // The server update comes first; if it throws, neither the local copy nor the list is
            // changed, the error is shown and the window stays open.
            try
            {
                await MLogClient.UpdateInstallerJobsAttachments(new AttachmentPutModel
                {
                    JobId = CurrentModifiedAttch.JobId,
                    AttachmentId = CurrentModifiedAttch.Id,
                    Description = CurrentModifiedAttch.Description
                });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                SnackBar.Error(AppResources.UnhandledError);
                return;
            }

            // The local copy is updated only when one exists, and the displayed list is then
            // rewritten from the current selection.
            var attachment = await LocalAttachmentService.GetAttachment(CurrentModifiedAttch.Id);
            if (attachment != null)
            {
                attachment.Description = CurrentModifiedAttch.Description;
                await LocalAttachmentService.UpdateAttachment(attachment);
            }
            UpdateAttachments(CurrentModifiedAttch.IsImage);
            IsDescriptionWindowOpen = false;
        }

        public async Task SyncLocalAttachment(JobAttachment jobAttachment)
        {
            try
            {
                // Syncs first, then reloads so the retried item shows its new state, and any error
                // goes to the caller.
                await SyncService.SyncJobAttachment(jobAttachment);
                await GetFiles();
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public async Task DeleteAttachment()
        {
            try
            {
                var attch = CurrentModifiedAttch;

                // Offline the server copy is left as it is, and only the local record is removed.
                if (IsOnline)
                {
                    await MLogClient.DeleteAttachment(Job.Id, attch.Id);
                }
                await DeleteLocalAttachments(attch);

                DeleteConfirmationVisible = false;

                // The captured attachment is removed, even if the selection changed during the
                // awaits.
                if (attch.IsImage)
                {
                    AttachedImages.Remove(attch);
                    return;
                }
                Documents.Remove(attch);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                SnackBar.Error(AppResources.UnhandledError);
            }
        }

        async Task GetFiles()
        {
            var attachments = await LoadAttachments();
            if (attachments == null)
            {
                return;
            }
            List<JobAttachment> files = new List<JobAttachment>();

            foreach (var attachment in attachments)
            {
                // Each entry is copied into a JobAttachment, and local entries also bring their
                // file path. FailedSync is true only for entries in LocalState.Failed.
                var newFile = new JobAttachment(attachment);

                if (attachment is LocalJobAttachment)
                {
                    newFile.LocalPath = ((LocalJobAttachment)attachment).LocalPath;
                    newFile.FailedSync = ((LocalJobAttachment)attachment).LocalState == LocalState.Failed;
                }

                files.Add(newFile);

                // Online, every loaded entry, including the failed local ones appended by
                // LoadAttachments, is stored locally one at a time, so a later offline load can
                // see them.
                if (IsOnline)
                {
                    await LocalAttachmentService.StoreAttachment(attachment);
                }
            }

            SetFiles(files);
        }

        async Task<List<Attachment>> LoadAttachments()
        {
            // Local entries are read in both modes. Online, only failed local entries are appended
            // to the server list, so 4 server items plus 1 failed and 2 pending local ones give 5.
            // Offline, every local entry is shown.
            var localAttachments = (await LocalAttachmentService.GetAttachments(Job.Id)).ToList();

            List<Attachment> attachments;
            if (IsOnline)
            {
                attachments = await MLogClient.GetInstallerJobsAttachments(Job.Id);
                var filesToUpload = localAttachments.Where(s => s.LocalState == LocalState.Failed).ToList();
                attachments.AddRange(filesToUpload);
            }
            else
            {
                attachments = new List<Attachment>(localAttachments);
            }

            return attachments;
        }

        void SetFiles(List<JobAttachment> files)
        {
            // Existing collections are cleared and refilled rather than replaced, so bound views
            // keep the same instance, and new collections are created only on first load.
            if (AttachedImages != null)
            {
                AttachedImages.Clear();
            }

            if (Documents != null)
            {
                Documents.Clear();
            }

            if (AttachedImages == null)
            {
                AttachedImages = new ObservableCollection<JobAttachment>(files.Where(s => s.IsImage));
            }
            else
            {
                AttachedImages.AddRange(files.Where(s => s.IsImage));
            }

            if (Documents == null)
            {
                Documents = new ObservableCollection<JobAttachment>(files.Where(s => !s.IsImage));
            }
            else
            {
                Documents.AddRange(files.Where(s => !s.IsImage));
            }
        }
        async Task UploadAsync(FileResult file, string key = null, Action<UploadBytesProgress> updateProgress = null)
        {
            try
            {
                if (file == null) return;
                // The extension is checked before choosing online or offline handling, so offline
                // files are rejected the same way.
                ValidateFileExtension(file);

                if (IsOnline)
                {
                    await UploadOnline(file, key, updateProgress);
                }
                else
                {
                    await UploadLocal(file, key);
                }
            }
            catch (FileExtensionNotSupported ex)
            {
                Crashes.TrackError(ex);
                SnackBar.Error(AppResources.FileExtNotSupported);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                SnackBar.Error(AppResources.UnhandledError);
            }
        }

        async Task UploadOnline(FileResult file, string key = null, Action<UploadBytesProgress> updateProgress = null)
        {
            // The picked file is first copied into the cache directory under its own name,
            // replacing any earlier file with that name, and the upload reads from this copy.
            var newFile = Path.Combine(FileSystem.CacheDirectory, file.FileName);
            using (var stream = await file.OpenReadAsync())
            using (var newStream = File.Create(newFile))
            {
                await stream.CopyToAsync(newStream);
            }

            // The cached copy is opened read-only and disposed in the finally block even when the
            // upload throws.
            var fStream = File.Open(newFile, FileMode.Open, FileAccess.Read);

            try
            {
                if (updateProgress == null)
                {
                    await MLogClient.UploadAttachment(Job.Id, file.FileName, fStream, file.ContentType, key);
                }
                else
                {
                    var progress = new Progress<UploadBytesProgress>();
                    // Each progress report is passed to the caller's callback on the main thread,
                    // so the callback can touch the UI.
                    progress.ProgressChanged += async (s, args) =>
                    {
                        await MainThread.InvokeOnMainThreadAsync(() => updateProgress.Invoke(args));
                    };
                    await MLogClient.UploadAttachmentWithProgress(Job.Id, file.FileName, fStream, file.ContentType, progress, key);
                }
            }
            finally
            {
                fStream?.Dispose();
            }
        }

        async Task UploadLocal(FileResult file, string key = null)
        {
            // Offline files go to persistent app storage rather than the cache, so they are still
            // there when the pending upload is synced later. An earlier file of that name is
            // replaced whole.
            var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            var localPath = Path.Combine(appDataPath, file.FileName);
            using (var stream = await file.OpenReadAsync())
            using (var newStream = File.Create(localPath))
            {
                await stream.CopyToAsync(newStream);
            }

            // The description defaults to the file name and no Id is assigned here.
            // DeleteLocalAttachments matches entries whose Id is not positive by LocalPath.
            var localAttachment = new LocalJobAttachment(
                new Attachment
                {
                    FileName = file.FileName,
                    JobId = Job.Id,
                    MediaType = file.ContentType,
                    Description = file.FileName
                })
            {
                LocalPath = localPath,
                Key = key,
                LocalState = LocalState.Pending
            };

            await LocalAttachmentService.StoreAttachment(localAttachment);
        }

        void ValidateFileExtension(FileResult file)
        {
            // The extension keeps its leading dot and its case, so "photo.JPG" gives ".JPG", and a
            // name without an extension gives an empty string. Whether either passes depends on
            // the entries in the allowed list.
            var allowedTypes = Core.Constants.ALLOWED_UPLOAD_EXTENSIONS;

            var extension = Path.GetExtension(file.FileName);
            if (!allowedTypes.Contains(extension))
            {
                throw new FileExtensionNotSupported(AppResources.FileExtNotSupported);
            }
        }

        async Task UploadAndRefresh(FileResult file, string key = null, Action<UploadBytesProgress> updateProgress = null)
        {
            await UploadAsync(file, key, updateProgress);
            await GetFiles();
        }

        /// <summary>
        /// With isImage false the documents are used. The item with the selection's Id gets the
        /// edited description, and the same collection is cleared and refilled so bound views
        /// refresh.
        /// </summary>
        void UpdateAttachments(bool isImage = false)
        {
            ObservableCollection<JobAttachment> updatedList = new ObservableCollection<JobAttachment>();
            foreach (var item in isImage ? AttachedImages : Documents)
            {
                if (item.Id == CurrentModifiedAttch.Id)
                {
                    item.Description = CurrentModifiedAttch.Description;
                }
                updatedList.Add(item);
            }

            if (isImage)
            {
                AttachedImages.Clear();
                AttachedImages.AddRange(updatedList);
            }
            else
            {
                Documents.Clear();
                Documents.AddRange(updatedList);
            }
        }

        async Task DeleteLocalAttachments(JobAttachment attachment)
        {
            IEnumerable<LocalJobAttachment> attachments = await LocalAttachmentService.GetAttachments(attachment.JobId);
            // Nothing stored locally for the job means there is nothing to delete.
            if (attachments.Count() <= 0)
                return;

            // Entries with a positive Id are matched by Id. Others are matched by local file path,
            // and stored entries without a path are skipped.
            LocalJobAttachment localAttachment = attachment.Id > 0 ?
                attachments.Where(s => s.Id == attachment.Id).FirstOrDefault()
                : attachments.Where(s => !string.IsNullOrEmpty(s.LocalPath) && s.LocalPath.Equals(attachment.LocalPath)).FirstOrDefault();

            if (localAttachment != null)
                await LocalAttachmentService.DeleteAttachment(localAttachment);
        }
    }
}
