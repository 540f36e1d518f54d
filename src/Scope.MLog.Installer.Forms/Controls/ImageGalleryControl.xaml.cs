using System.Collections.Generic;

using Scope.MLog.Installer.Forms.Models;
using Scope.MLog.Installer.Forms.ViewModels;
using Scope.MLog.Installer.Forms.Views;

namespace Scope.MLog.Installer.Forms.Controls
{
    /// <summary>
    /// Be used to show attached images in larger.
    /// </summary>
    public partial class ImageGalleryControl : BasePage
    {
        public ImageGalleryViewModel ViewModel { get; set; } = App.Resolve<ImageGalleryViewModel>();
        /// <summary>
        /// Create a new image gallery page.
        /// </summary>
        public ImageGalleryControl()
        {
            InitializeComponent();
            // The view model is resolved when the field initializes, before this constructor runs,
            // so it is never null here.
            BindingContext = ViewModel;
        }


        /// <summary>
        /// Create a new image gallery with the starting image.
        /// </summary>
        /// <param name="jobAttachments">all the images with same job data</param>
        /// <param name="current">starting image</param>
        public ImageGalleryControl(IList<JobAttachment> jobAttachments, JobAttachment current) : this()
        {
            // Copied into an ObservableCollection so the carousel bound to AttachedImages sees
            // later adds and removes; later changes to the caller's list are not reflected.
            ViewModel.AttachedImages = new System.Collections.ObjectModel.ObservableCollection<JobAttachment>(jobAttachments);
            // Set after AttachedImages so the selected item is one of the carousel's items when
            // the binding applies it.
            ViewModel.CurrentImageAttachment = current;
        }
    }
}
