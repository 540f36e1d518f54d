/*
 * Declares what a view model offers for a job's attachments: the job, images and documents held in
 * separate observable collections, flags for the description editor and delete confirmation,
 * view-bound commands, and async operations to capture, pick, describe, sync, download and delete
 * attachments.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Scope.MLog.Api.Progress;
using Scope.MLog.Installer.Core.Models;
using Scope.MLog.Installer.Forms.Models;
using Xamarin.Essentials;

namespace Scope.MLog.Installer.Forms.ViewModels.Interfaces
{
    public interface IAttachmentViewModel
    {
        Job Job { get; set; }

        JobAttachment CurrentModifiedAttch { get; set; }

        ObservableCollection<JobAttachment> AttachedImages { get; set; }

        ObservableCollection<JobAttachment> Documents { get; set; }

        bool IsDescriptionWindowOpen { get; set; }

        bool DeleteConfirmationVisible { get; set; }

        string ConfiramtionQuestion { get; }

        ICommand DownloadAttachmentCommand { get; }

        ICommand OpenGalleryCommand { get; }

        ICommand OpenAttachmentCommand { get; }

        ICommand OpenCameraCommand { get; }

        ICommand OpenDescriptionEditCommand { get; }

        ICommand UpdateDescriptionCommand { get; }

        ICommand ShowDeleteConfirmationCommand { get; }

        ICommand HideDeleteConfirmationCommand { get; }

        ICommand DeleteAttachmentCommand { get; }

        ICommand CloseDescriptionEditCommand { get; }

        ICommand UploadRetryCommand { get; }

        /// <summary>
        /// Passing true for skipInitLoad selects the alternate path; the default is false.
        /// </summary>
        Task InitAttachmentLoad(bool skipInitLoad = false);

        /// <summary>
        /// Both parameters are optional, so callers can omit the key and the UploadBytesProgress
        /// callback.
        /// </summary>
        Task TakePhotoAsync(string key = null, Action<UploadBytesProgress> updateProgress = null);

        Task PickAndShow(PickOptions options, string key = null, Action<UploadBytesProgress> updateProgress = null);

        /// <summary>
        /// Takes no argument, so the attachment and description it updates must come from view
        /// model state.
        /// </summary>
        Task UpdateDescription();

        Task SyncLocalAttachment(JobAttachment jobAttachment);

        Task DownloadAttachment(JobAttachment file);

        /// <summary>
        /// Like UpdateDescription, this has no parameter, so the attachment to remove must be
        /// chosen on the view model first.
        /// </summary>
        Task DeleteAttachment();
    }
}
