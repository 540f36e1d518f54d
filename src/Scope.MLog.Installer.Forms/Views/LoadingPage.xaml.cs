/*
 * Shows a loading screen bound to a container-resolved view model, with the Shell tab bar hidden;
 * it starts the view model's initialization whenever the page appears and blocks back navigation.
 */
using Scope.MLog.Installer.Forms.Controls;
using Scope.MLog.Installer.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Scope.MLog.Installer.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingPage : BasePage
    {
        internal LoadingViewModel ViewModel { get; set; } = App.Resolve<LoadingViewModel>();

        public LoadingPage()
        {
            InitializeComponent();

            BindingContext = ViewModel;
            Shell.SetTabBarIsVisible(this, false);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, not only the first.
            await ViewModel.Init();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the user cannot leave this page
            // that way.
            return true;
        }
    }
}
