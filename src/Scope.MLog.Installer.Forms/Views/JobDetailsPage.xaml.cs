/*
 * Shows a job's details by binding the page to a resolved view model, then loading the job and its
 * attachments each time the page appears.
 */
using Newtonsoft.Json;
using Scope.MLog.Installer.Forms.Controls;
using Scope.MLog.Installer.Forms.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Scope.MLog.Installer.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobDetailsPage : BasePage
    {
        /// <summary>
        /// The initializer runs before the constructor body, so the binding context is never
        /// assigned before this is set.
        /// </summary>
        internal JobDetailsViewModel ViewModel { get; set; } = App.Resolve<JobDetailsViewModel>();

        public JobDetailsPage()
        {
            this.InitializeComponent();
            this.BindingContext = this.ViewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Awaiting this first means attachment loading starts only after the job load
            // finishes.
            await ViewModel.InitLoad();
            await ViewModel.InitAttachmentLoad(false);
        }
    }
}
