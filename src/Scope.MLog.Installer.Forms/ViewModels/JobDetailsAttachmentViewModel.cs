/*
 * Exposes one shared attachment view model's state and operations to a job details page, adding
 * busy flags and property-change notifications. Every property reads and writes straight through
 * to the inner AttachmentViewModel, so this class holds no attachment state of its own. Nothing
 * here listens to the inner object's change events, so each command or method re-announces by hand
 * the properties its call may have changed. InitAttachmentLoad copies Item into Job before
 * loading, so it must run after Item has been set.
 */
using Microsoft.AppCenter.Crashes;
using Scope.MLog.Installer.Core.Models;
using Scope.MLog.Installer.Forms.Models;
using Scope.MLog.Installer.Forms.ViewModels.Interfaces;
using Scope.MLog.Installer.Resources;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Scope.MLog.Installer.Forms.ViewModels
{
    public class JobDetailsAttachmentViewModel : BaseDetailsViewModel<Job>, IAttachmentViewModel
    {
        /// <summary>
        /// Obtained through App.Resolve when this instance is constructed; every forwarded property
        /// and command acts on this one object.
        /// </summary>
        private IAttachmentViewModel AttachmentViewModel = App.Resolve<AttachmentViewModel>();
        public Job Job { get => AttachmentViewModel.Job; set { AttachmentViewModel.Job = value; OnPropertyChanged(nameof(Job)); } }
        public JobAttachment CurrentModifiedAttch { get => AttachmentViewModel.CurrentModifiedAttch; set { AttachmentViewModel.CurrentModifiedAttch = value; OnPropertyChanged(nameof(CurrentModifiedAttch)); } }
        public ObservableCollection<JobAttachment> AttachedImages { get => AttachmentViewModel.AttachedImages; set { AttachmentViewModel.AttachedImages = value; OnPropertyChanged(nameof(AttachedImages)); } }
        public ObservableCollection<JobAttachment> Documents { get => AttachmentViewModel.Documents; set { AttachmentViewModel.Documents = value; OnPropertyChanged(nameof(Documents)); } }
        public bool IsDescriptionWindowOpen { get => AttachmentViewModel.IsDescriptionWindowOpen; set { AttachmentViewModel.IsDescriptionWindowOpen = value; OnPropertyChanged(nameof(IsDescriptionWindowOpen)); } }
        public bool DeleteConfirmationVisible { get => AttachmentViewModel.DeleteConfirmationVisible; set { AttachmentViewModel.DeleteConfirmationVisible = value; OnPropertyChanged(nameof(DeleteConfirmationVisible)); } }
        public string ConfiramtionQuestion => AttachmentViewModel.ConfiramtionQuestion;

        /// <summary>
        /// IsBusy is set both here and inside DownloadAttachment, so the flag drops as soon as that
        /// call returns.
        /// </summary>
        public ICommand DownloadAttachmentCommand => new Command<JobAttachment>(async (JobAttachment file) => 
        {
            IsBusy = true;
            await DownloadAttachment(file);
            IsBusy = false;
        });

        public ICommand OpenGalleryCommand => new Command<JobAttachment>((JobAttachment file) => 
        {
            AttachmentViewModel.OpenGalleryCommand.Execute(file);
        });

        public ICommand OpenAttachmentCommand => new Command(() => 
        {
            AttachmentViewModel.OpenAttachmentCommand.Execute(null);
        });

        /// <summary>
        /// TakePhotoAsync runs with no key or progress callback. Both lists are then re-announced
        /// because changes made by the inner object would not otherwise reach bindings on this
        /// class.
        /// </summary>
        public ICommand OpenCameraCommand => new Command(async () =>
        {
            IsBusy = true;
            await TakePhotoAsync();
            OnPropertyChanged(nameof(AttachedImages));
            OnPropertyChanged(nameof(Documents));
            IsBusy = false;
        });

        /// <summary>
        /// The inner command chooses the attachment being edited and opens the window; those two
        /// properties are re-announced so the editor appears with that attachment.
        /// </summary>
        public ICommand OpenDescriptionEditCommand => new Command<JobAttachment>((attch) => 
        {
            AttachmentViewModel.OpenDescriptionEditCommand.Execute(attch);
            OnPropertyChanged(nameof(CurrentModifiedAttch));
            OnPropertyChanged(nameof(IsDescriptionWindowOpen));
        });

        public ICommand UpdateDescriptionCommand => new Command(async () => 
        {
            await UpdateDescription();
        });

        public ICommand CloseDescriptionEditCommand => new Command(() => 
        {
            AttachmentViewModel.CloseDescriptionEditCommand.Execute(null);
            OnPropertyChanged(nameof(IsDescriptionWindowOpen));
        });

        /// <summary>
        /// No attachment is passed, so the inner object deletes whatever target it already holds.
        /// Setting DeleteConfirmationVisible through its setter also raises its change
        /// notification.
        /// </summary>
        public ICommand DeleteAttachmentCommand => new Command(async () => 
        {
            await DeleteAttachment();
            DeleteConfirmationVisible = false;
            OnPropertyChanged(nameof(AttachedImages));
            OnPropertyChanged(nameof(Documents));
        });
        public ICommand ShowDeleteConfirmationCommand => new Command<JobAttachment>((attch) => 
        {
            AttachmentViewModel.ShowDeleteConfirmationCommand.Execute(attch);
            OnPropertyChanged(nameof(ConfiramtionQuestion));
            OnPropertyChanged(nameof(DeleteConfirmationVisible));
        });

        public ICommand HideDeleteConfirmationCommand => new Command(() => 
        {
            AttachmentViewModel.HideDeleteConfirmationCommand.Execute(null);
             OnPropertyChanged(nameof(DeleteConfirmationVisible));
        });

        /// <summary>
        /// Failures are not seen here: SyncLocalAttachment catches them, reports them and shows an
        /// error snackbar.
        /// </summary>
        public ICommand UploadRetryCommand => new Command<JobAttachment>(async (attachment) =>
        {
            await SyncLocalAttachment(attachment);
        });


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

        /// <summary>
        /// Job is assigned first so the inner load works on the current item. With skipInitLoad
        /// true, only Job is copied and the lists are re-announced; the inner object is not asked
        /// to load.
        /// </summary>
        public async Task InitAttachmentLoad(bool skipInitLoad = false)
        {
            Job = Item;
            if (!skipInitLoad)
            {
                await AttachmentViewModel.InitAttachmentLoad(false);
            }
            OnPropertyChanged(nameof(AttachedImages));
            OnPropertyChanged(nameof(Documents));
        }


        /// <summary>
        /// Options, key and progress callback pass through unchanged. Nothing is re-announced here,
        /// so callers must refresh AttachedImages and Documents themselves.
        /// </summary>
        public async Task PickAndShow(PickOptions options, string key = null, Action<Api.Progress.UploadBytesProgress> updateProgress = null)
        {
            await AttachmentViewModel.PickAndShow(options, key, updateProgress);
        }

        /// <summary>
        /// Only this wrapper catches exceptions. A failure is sent to Crashes.TrackError and shown
        /// as a generic error snackbar, and finally clears IsBusy in every case.
        /// </summary>
        public async Task SyncLocalAttachment(JobAttachment jobAttachment)
        {
            IsBusy = true;
            try
            {
                await AttachmentViewModel.SyncLocalAttachment(jobAttachment);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Controls.SnackBar.Error(AppResources.UnhandledError);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async Task TakePhotoAsync(string key = null, Action<Api.Progress.UploadBytesProgress> updateProgress = null)
        {
            await AttachmentViewModel.TakePhotoAsync(key, updateProgress);
        }

        /// <summary>
        /// After the save, the window flag, the image list and the edited attachment are
        /// re-announced. Documents is not re-announced.
        /// </summary>
        public async Task UpdateDescription()
        {
            await AttachmentViewModel.UpdateDescription();
            OnPropertyChanged(nameof(IsDescriptionWindowOpen));
            OnPropertyChanged(nameof(AttachedImages));
            OnPropertyChanged(nameof(CurrentModifiedAttch));
        }
    }
}
