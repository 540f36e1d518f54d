/*
 * Backs a full-screen attachment viewer. Its commands rotate the current image, edit its
 * description, download an attachment or close the modal. A description edit is sent to the server
 * first and only then copied into the local list, which is rebuilt so that bound views pick up the
 * change. AttachedImages starts null and is filled only through its setter, and MLogClient,
 * RoutingService and MediaService must be injected before the commands run.
 */
using Autofac;
using Microsoft.AppCenter.Crashes;
using Scope.MLog.Api;
using Scope.MLog.Installer.Core.Models;
using Scope.MLog.Installer.Forms.Controls;
using Scope.MLog.Installer.Forms.Models;
using Scope.MLog.Installer.Forms.Services;
using Scope.MLog.Installer.Forms.Services.Routing;
using Scope.MLog.Installer.Resources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using XamForms.Enhanced.Extensions;

namespace Scope.MLog.Installer.Forms.ViewModels
{
    public class ImageGalleryViewModel
        : BaseViewModel
    {
        public IMLogClient MLogClient { get; set; }

        public IRoutingService RoutingService { get; set; }

        public IMediaService MediaService { get; set; }

        private ObservableCollection<JobAttachment> attachedImages;
        public ObservableCollection<JobAttachment> AttachedImages
        {
            get => attachedImages;
            set => SetProperty(ref attachedImages, value);
        }

        private JobAttachment currentAttachment;
        public JobAttachment CurrentImageAttachment
        {
            get => currentAttachment;
            set => SetProperty(ref currentAttachment, value);
        }

        private int currentIndex;
        public int CurrentIndex
        {
            get => currentIndex;
            set => SetProperty(ref currentIndex, value);
        }

        private bool isDescriptionWindowOpen;
        public bool IsDescriptionWindowOpen
        {
            get => isDescriptionWindowOpen;
            set => SetProperty(ref isDescriptionWindowOpen, value);
        }
        public ICommand OpenDescriptionEditCommand => new Command(() =>
        {
            IsDescriptionWindowOpen = true;
        });

        public ICommand CloseDescriptionEditCommand => new Command(() =>
        {
            IsDescriptionWindowOpen = false;
        });

        /// <summary>
        /// The command parameter is the attachment to download, which need not be the current one.
        /// </summary>
        public ICommand DownloadAttachmentCommand => new Command<JobAttachment>(async file => await DownloadFile(file));

        public ICommand UpdateDescriptionCommand => new Command(async () =>
        {
            await UpdateDescription();
        });

        public ICommand NavigateBackCommand => new Command(async () =>
        {
            await RoutingService.GoBackModal();
        });

        public ICommand RotateImgCommand => new Command(() =>
        {
            // Rotation steps by 90 degrees: 0, 90, 180, 270, 360. At 360 it is reset to 0 and then
            // becomes 90, so it never goes above 360.
            if (CurrentImageAttachment.Rotation == 360)
            {

                CurrentImageAttachment.Rotation = 0;
            }

            CurrentImageAttachment.Rotation += 90;
        });

        public ICommand ImageDisappearCommand => new Command(() =>
        {
            // Rotation lives on the shared attachment objects, so it is cleared for every item
            // rather than only the current one.
            foreach (var file in AttachedImages)
            {
                file.Rotation = 0;
            }
        });

        /// <summary>
        /// If the server call throws, the error is shown, the window stays open and the local list
        /// is not refreshed.
        /// </summary>
        private async Task UpdateDescription()
        {
            try
            {
                // Sends the description currently held on CurrentImageAttachment, together with
                // its job id and attachment id.
                await MLogClient.UpdateInstallerJobsAttachments(new AttachmentPutModel()
                {
                    JobId = CurrentImageAttachment.JobId,
                    AttachmentId = CurrentImageAttachment.Id,
                    Description = CurrentImageAttachment.Description
                });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                SnackBar.Error(AppResources.UnhandledError);
                return;
            }

            IsDescriptionWindowOpen = false;

            RefreshAttachmentImages();
        }

        /// <summary>
        /// Rebuilds the collection from a copy: the list is cleared and the same objects are added
        /// back, so the collection raises change notifications that a property change on a single
        /// item would not. Afterwards CurrentImageAttachment is looked up again by the id saved
        /// before the rebuild.
        /// </summary>
        private void RefreshAttachmentImages()
        {
            var tempAttachedImages = new ObservableCollection<JobAttachment>();
            var currentId = CurrentImageAttachment.Id;

            foreach (var attachedImage in AttachedImages)
            {
                // The matching item receives the edited description; when CurrentImageAttachment
                // is that same object, the assignment changes nothing.
                if (attachedImage.Id == CurrentImageAttachment.Id)
                    attachedImage.Description = CurrentImageAttachment.Description;

                tempAttachedImages.Add(attachedImage);
            }

            AttachedImages.Clear();

            AttachedImages.AddRange(tempAttachedImages);

            CurrentImageAttachment = AttachedImages.Where(s => s.Id == currentId).First();

        }

        private async Task DownloadFile(JobAttachment file)
        {
            try
            {
                IsBusy = true;

                // The using block disposes the server stream once MediaService has saved it,
                // before the success message is shown.
                using (var fileStream = await MLogClient.GetAttachmentStream(file.JobId, file.Id))
                {
                    MediaService.SaveImageFromStream(fileStream, file.Description);
                }

                SnackBar.Success(AppResources.FileDownloadSuccess);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);

                SnackBar.Error(AppResources.UnhandledError);
            }
            finally
            {
                // The finally block clears the busy flag on success and on error alike.
                IsBusy = false;
            }
        }
    }
}
