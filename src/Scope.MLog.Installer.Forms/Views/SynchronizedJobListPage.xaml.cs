/*
 * Binds the page to a view model resolved from the app container and, whenever it appears, enables
 * offline mode, then refreshes loaded data or runs the initial load.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Scope.MLog.Installer.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SynchronizedJobListPage : Controls.BasePage
    {
        internal ViewModels.SynchronizedJobListViewModel ViewModel { get; set; } = App.Resolve<ViewModels.SynchronizedJobListViewModel>();
        public SynchronizedJobListPage()
        {
            InitializeComponent();

            this.BindingContext = this.ViewModel;
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            ViewModel.OfflineModeAvailable = true;

            // Once data is loaded, a reappearance reruns the refresh command; otherwise the
            // initial load is awaited.
            if (ViewModel.DataLoaded)
                ViewModel.RefreshCommand.Execute(null);
            else
                await ViewModel.InitLoad();
        }
    }
}
