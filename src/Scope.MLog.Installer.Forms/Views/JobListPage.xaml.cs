/*
 * Shows a job list bound to a resolved view model: it loads on each appearance, shows a
 * scroll-to-top button after deep scrolling, and reloads when the search text is cleared.
 */
using System;
using Scope.MLog.Installer.Forms.Controls;
using Scope.MLog.Installer.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Scope.MLog.Installer.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobListPage : BasePage
    {

        /// <summary>
        /// Resolved before the constructor body runs, so it is ready to become the binding context.
        /// </summary>
        internal JobListViewModel ViewModel { get; set; } = App.Resolve<JobListViewModel>();

        public JobListPage()
        {
            InitializeComponent();

            BindingContext = ViewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, not only the first.
            await ViewModel.InitLoad();

        }

        private void ScrollToTopButton_Clicked(object sender, EventArgs e)
        {
            // A group index of -1 scrolls by item index alone.
            JobsCollectionView.ScrollTo(0, -1, ScrollToPosition.Start, true);
        }

        private void JobsCollectionView_Scrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            // For example, a last visible index of 21 shows the button, while 20 or below hides
            // it.
            ViewModel.ScrollTopVisible = e.LastVisibleItemIndex > 20;
        }

        private async void SearchBar_TextChangedAsync(object sender, TextChangedEventArgs e)
        {
            string text = e.NewTextValue;
            var isRepeatedSearchAction = !string.IsNullOrEmpty(text) && text.Equals(e.OldTextValue);
            //If search a value previously searched, don't call the search again
            if (string.IsNullOrEmpty(text) && !isRepeatedSearchAction)
            {
                // Only an empty search box triggers this reload; non-empty text starts no load
                // here.
                await this.ViewModel.LoadData(0, true);
            }
        }
    }
}
