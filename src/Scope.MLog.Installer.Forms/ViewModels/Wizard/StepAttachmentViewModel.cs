/*
 * Runs the attachment step of the job wizard by passing almost all state and work to an attachment
 * view model it resolves from the app container. After each passed-on call it raises change
 * notifications for the properties that call may have changed, so bindings on this wrapper
 * refresh. On init it gives the wizard job to the inner model, loads the attachments, then lists
 * the category's required attachments that have no matching attachment yet. Next stays disabled
 * while that list has entries. Picking a file or taking a photo for a required slot removes the
 * slot from the list before the upload starts. The command then reloads with skipInitLoad true,
 * which only rebuilds the required list and Next without reloading the attachments. Upload byte
 * progress comes in through UpdateProgress, which keeps PendingFiles as the list of files still
 * uploading.
 */
using Scope.MLog.Api.Exceptions;
using Scope.MLog.Api.Progress;
using Scope.MLog.Installer.Core.Models;
using Scope.MLog.Installer.Forms.Controls;
using Scope.MLog.Installer.Forms.ViewModels.Interfaces;
using Scope.MLog.Installer.Resources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;
using Scope.MLog.Installer.Forms.Models;

namespace Scope.MLog.Installer.Forms.ViewModels.Wizard
{
	public class StepAttachmentViewModel : WizardStepViewModel, IAttachmentViewModel
	{
		/// <summary>
		/// Resolved once when the object is built. Every forwarded property and call below reads
		/// and writes through this instance, so this wrapper keeps no attachment state of its own.
		/// </summary>
		private IAttachmentViewModel AttachmentViewModel = App.Resolve<AttachmentViewModel>();

		#region Public Properties
		public Job Job { get; set; }

		public JobAttachment CurrentModifiedAttch
		{
			// The getter reads straight from the inner model. The setter writes there and then
			// raises the notification under this wrapper's property name, which is the name the
			// bindings here listen to.
			get => AttachmentViewModel.CurrentModifiedAttch;
			set
			{
				AttachmentViewModel.CurrentModifiedAttch = value;
				OnPropertyChanged("CurrentModifiedAttch");
			}
		}

		public ObservableCollection<JobAttachment> AttachedImages
		{
			get => AttachmentViewModel.AttachedImages;
			set
			{
				AttachmentViewModel.AttachedImages = value;
				OnPropertyChanged("AttachedImages");
			}
		}

		public ObservableCollection<JobAttachment> Documents
		{
			get => AttachmentViewModel.Documents;
			set
			{
				AttachmentViewModel.Documents = value;
				OnPropertyChanged("Documents");
			}
		}

		public bool IsDescriptionWindowOpen
		{
			get => AttachmentViewModel.IsDescriptionWindowOpen;

			set
			{
				AttachmentViewModel.IsDescriptionWindowOpen = value;
				OnPropertyChanged("IsDescriptionWindowOpen");
			}
		}

		public bool DeleteConfirmationVisible
		{
			get => AttachmentViewModel.DeleteConfirmationVisible;
			set
			{
				AttachmentViewModel.DeleteConfirmationVisible = value;
				OnPropertyChanged("DeleteConfirmationVisible");
			}
		}

		private ObservableCollection<NameDescription> requiredAttachmentSettings;
		public ObservableCollection<NameDescription> RequiredAttachmentSettings
		{
			get => requiredAttachmentSettings;
			set => SetProperty(ref requiredAttachmentSettings, value);
		}
        #endregion
        #region Upload
        private ObservableCollection<UploadFileProgressModel> pendingFiles = new ObservableCollection<UploadFileProgressModel>();

        public ObservableCollection<UploadFileProgressModel> PendingFiles
        {
            get => pendingFiles;
            set => SetProperty(ref pendingFiles, value);
        }

        private double uploadProgress = 0;

        public double UploadProgress
        {
            get => uploadProgress;
            set => SetProperty(ref uploadProgress, value);
        }

        private string uploadFileName = "";

        public string UploadFileName
        {
            get => uploadFileName;
            set => SetProperty(ref uploadFileName, value);
        }
        #endregion

        public string ConfiramtionQuestion => AttachmentViewModel.ConfiramtionQuestion;
        #region Commands

        /// <summary>
        /// Each read of a command property builds a new Command instance.
        /// </summary>
        public ICommand DownloadAttachmentCommand => new Command<JobAttachment>(async file => await DownloadAttachment(file));

        public ICommand OpenGalleryCommand
        {
            get
            {
                return new Command<JobAttachment>((file) =>
                {
                    AttachmentViewModel.OpenGalleryCommand.Execute(file);
                });
            }
        }

        public ICommand OpenAttachmentCommand
		{
			get
			{
                return new Command(async () =>
                {
                    // No key is passed, so the picked file is not tied to a required slot. The
                    // reload with true then rebuilds the required list and Next without running
                    // the inner load again.
                    await PickAndShow(PickOptions.Default, null, UpdateProgress);
					await InitAttachmentLoad(true);
                });
			}
		}

		public ICommand OpenCameraCommand
		{
			get
			{
				return new Command(async () => 
                    {
                        // Only the photo upload runs here. No reload follows, so the required list
                        // and NextEnabled keep their current values.
                        await TakePhotoAsync(null,UpdateProgress);
                    });
			}
		}

		public ICommand OpenDescriptionEditCommand
		{
			get
			{
				return new Command<JobAttachment>((attch) => 
				{
					AttachmentViewModel.OpenDescriptionEditCommand.Execute(attch);
					OnPropertyChanged("CurrentModifiedAttch");
					OnPropertyChanged("IsDescriptionWindowOpen");
				});
			}
		}

		public ICommand UpdateDescriptionCommand
		{
			get
			{
				return new Command(async () => 
				{
					await UpdateDescription();
					OnPropertyChanged("IsDescriptionWindowOpen");
				});
			}
		}

		public ICommand CloseDescriptionEditCommand
		{
			get
			{
				return new Command(() => 
				{
					AttachmentViewModel.CloseDescriptionEditCommand.Execute(null);
					OnPropertyChanged("IsDescriptionWindowOpen");
				});
			}
		}

		public ICommand RequiredAttachmentCameraCommand
		{
			get
			{
				return new Command<object>(async obj => 
				{
					// The command parameter must be the NameDescription of a required slot. Its
					// Key links the photo to that slot.
					var attachment = (NameDescription)obj;
					await TakePhotoAsync(attachment.Key,UpdateProgress);
					await InitAttachmentLoad(true);
				});
			}
		}

		public ICommand RequiredDocumentUploadCommand
		{
			get
			{
				return new Command<object>(async obj =>
				{
					var attachment = (NameDescription)obj;
					await PickAndShow(PickOptions.Default, attachment.Key, UpdateProgress);
					await InitAttachmentLoad(true);
				});
			}
		}

		public ICommand DeleteAttachmentCommand
		{
			get
			{
				return new Command(async () =>
				{
                    IsBusy = true;
					await DeleteAttachment();
					// The reload after the delete rebuilds the required list from the inner image
					// and document lists. A required slot whose attachment is gone can show up
					// again, and Next is recomputed.
					DeleteConfirmationVisible = false;
					await InitAttachmentLoad(true);
                    IsBusy = false;
                });
			}
		}

		public ICommand ShowDeleteConfirmationCommand
		{
			get
			{
				return new Command<JobAttachment>

				((attch) => {
					AttachmentViewModel.ShowDeleteConfirmationCommand.Execute(attch);
					OnPropertyChanged("ConfiramtionQuestion");
					OnPropertyChanged("DeleteConfirmationVisible");
				});
			}
		}

        public ICommand HideDeleteConfirmationCommand => new Command(() =>
        {
            AttachmentViewModel.HideDeleteConfirmationCommand.Execute(null);
            OnPropertyChanged("DeleteConfirmationVisible");
        });


        public ICommand UploadRetryCommand
        {
            get
            {
                return new Command<JobAttachment>(async (attachment) =>
                {
                    await SyncLocalAttachment(attachment);
                });
            }
        }

        #endregion

        internal override async void InitData()
		{
			try
			{
                // Set before the load so the check in InitAttachmentLoad lets the inner load run
                // even when the device is offline.
                OfflineModeAvailable = true;

                // The inner model needs the job before its load runs.
                AttachmentViewModel.Job = WizardJob;

				await InitAttachmentLoad(false);
			}
			catch (Exception ex)
            {
                Crashes.TrackError(ex);
                SnackBar.Error(AppResources.UnhandledError);
                IsBusy = false;
            }
		}

		public async Task InitAttachmentLoad(bool skipInitLoad = false)
		{
            try
            {
                IsBusy = true;


                // Example: skipInitLoad false while offline with OfflineModeAvailable true means
                // the inner load runs. skipInitLoad true skips it whatever the connection, and
                // only the required list and Next are recomputed.
                if (!skipInitLoad && (IsOnline || OfflineModeAvailable))
                {
                    await AttachmentViewModel.InitAttachmentLoad();
                }

                FillRequiredAttachmentSettings();
                // Example: a category with two required keys, one already attached, leaves one
                // entry, so Next is false. If FillRequiredAttachmentSettings returns early on the
                // first run, the list stays null and Next is true.
                NextEnabled = RequiredAttachmentSettings == null || !(RequiredAttachmentSettings.Count > 0);

                OnPropertyChanged("AttachedImages");
				OnPropertyChanged("Documents");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                SnackBar.Error(AppResources.UnhandledError);
            }
			finally
			{
                // Runs on success and on failure, so the busy indicator and progress bar are
                // always reset.
                IsBusy = false;
                UploadProgress = 0;
            }
		}

		public void FillRequiredAttachmentSettings()
		{
			// With no category attachments, this returns and leaves any earlier
			// RequiredAttachmentSettings as it was.
			if (WizardJob.Category == null || WizardJob.Category.Attachments == null || WizardJob.Category.Attachments.Count <= 0)
				return;

			// A fresh collection replaces the old one on each call. Slots that are already
			// satisfied never appear in it.
			RequiredAttachmentSettings = new ObservableCollection<NameDescription>();
			foreach (var item in WizardJob.Category.Attachments)
			{
				if (!RequiredAttachmentExists(item))
					RequiredAttachmentSettings.Add(item);
			}

			OnPropertyChanged("RequiredAttachmentSettings");
		}

		public async Task TakePhotoAsync(string key = null, Action<UploadBytesProgress> updateProgress = null)
		{
            try
            {
                // A null key is looked up too. The slot disappears from the list before the
                // upload. If the upload then fails, nothing here adds it back; only a later
                // rebuild does.
                var nameDescription = RequiredAttachmentSettings?.FirstOrDefault(s => s.Key == key);
                if (nameDescription != null)
                {
                    RequiredAttachmentSettings.Remove(nameDescription);
                }

                await AttachmentViewModel.TakePhotoAsync(key, updateProgress);
				OnPropertyChanged("AttachedImages");
                }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                SnackBar.Error(AppResources.UnhandledError);
				}
			finally
			{
                // The upload indicators are cleared whether the photo succeeded or failed.
                IsBusy = false;
                UploadProgress = 0;
                UploadFileName = "";
                OnPropertyChanged("PendingFiles");
            }
		}

        /// <summary>
        /// This does the same as TakePhotoAsync without a try/catch of its own: the inner model's
        /// PickAndShow catches and shows a failure from the picker or the upload.
        /// </summary>
        public async Task PickAndShow(PickOptions pickOptions, string key = null, Action<UploadBytesProgress> updateProgress = null)
		{
            var nameDescription = RequiredAttachmentSettings?.FirstOrDefault(s => s.Key == key);
            if (nameDescription != null)
            {
                RequiredAttachmentSettings.Remove(nameDescription);
            }

            await AttachmentViewModel.PickAndShow(pickOptions, key, updateProgress);

            // No try/finally here, so these resets run only when the inner call returns without
            // throwing.
            IsBusy = false;
            UploadProgress = 0;
            UploadFileName = "";

            OnPropertyChanged("AttachedImages");
            OnPropertyChanged("Documents");
            OnPropertyChanged("PendingFiles");
        }

        public async Task UpdateDescription()
        {
            await AttachmentViewModel.UpdateDescription();
        }

        public async Task SyncLocalAttachment(JobAttachment jobAttachment)
        {
            // Set before the try so the finally block always clears it. A failure shows the
            // sync-specific message instead of the generic one.
            IsBusy = true;

            try
            {
                await AttachmentViewModel.SyncLocalAttachment(jobAttachment);

                OnPropertyChanged("AttachedImages");
                OnPropertyChanged("Documents");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                SnackBar.Error(AppResources.AttachmentSyncFailed);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async Task DeleteAttachment()
        {
            await AttachmentViewModel.DeleteAttachment();
        }

        public async Task DownloadAttachment(JobAttachment file)
        {
            IsBusy = true;
            await AttachmentViewModel.DownloadAttachment(file);
            IsBusy = false;
        }

        #region Private Methods
        private bool RequiredAttachmentExists(NameDescription item)
        {
            // Both images and documents count. Attachments with an empty key never match. Keys are
            // compared ignoring case, so a required key "Serial" is satisfied by an attachment
            // keyed "serial".
            var atch = AttachmentViewModel.AttachedImages != null && AttachmentViewModel.AttachedImages.Count > 0
                && AttachmentViewModel.AttachedImages.Any(a => !string.IsNullOrEmpty(a.Key) && a.Key.Equals(item.Key, StringComparison.OrdinalIgnoreCase));

            var doc = AttachmentViewModel.Documents != null && AttachmentViewModel.Documents.Count > 0
                && AttachmentViewModel.Documents.Any(a => !string.IsNullOrEmpty(a.Key) && a.Key.Equals(item.Key, StringComparison.OrdinalIgnoreCase));

            return atch || doc;
        }
        /// <summary>
        /// PercentComplete is treated as a fraction, where 1 means done. Example: the first report
        /// for a file at 0.5 adds an entry at 50. A repeat at 0.5 returns without notifying. 0.8
        /// updates the entry. 1.0 stores 1.0, and if that file was the only one pending the list is
        /// cleared. With other files still pending, the finished entry stays until its next report,
        /// which removes it. A first report already at 100 adds nothing.
        /// </summary>
        private void UpdateProgress(UploadBytesProgress progress)
        {
            var currentProgress = PendingFiles.FirstOrDefault(s => s.Filename == progress.Filename);
            // Truncates rather than rounds, so 0.999 becomes 99.
            var newProgress = (int)(progress.PercentComplete * 100);

            if (currentProgress == null && newProgress < 100)
            {
                var newElement = new UploadFileProgressModel
                {
                    Filename = progress.Filename,
                    PercentComplete = progress.PercentComplete,
                    TotalBytes = progress.TotalBytes
                };
                PendingFiles.Add(newElement);
            }
            else if (currentProgress != null)
            {
                var currentProgressPercent = (int)(currentProgress.PercentComplete * 100);
                if (currentProgressPercent >= 100)
                {
                    PendingFiles.Remove(currentProgress);
                }
                else if (currentProgressPercent != newProgress)
                {
                    currentProgress.PercentComplete = progress.PercentComplete;
                }
                else
                {
                    return;
                }
            }

            // Clears once every entry has reached 1. All is true on an empty list, so clearing an
            // empty list just leads to the notification below.
            if (PendingFiles.All(s => s.PercentComplete >= 1))
            {
                PendingFiles.Clear();
            }

            OnPropertyChanged("PendingFiles");
        }
        #endregion
    }
}
