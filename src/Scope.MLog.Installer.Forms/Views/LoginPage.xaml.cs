/*
 * Login screen that binds to a resolved view model, starts its biometric step in the background at
 * construction, and reinitializes the view model each time the page appears.
 */
using Scope.MLog.Installer.Forms.ViewModels;
using Xamarin.Forms.Xaml;

namespace Scope.MLog.Installer.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : Controls.BasePage
    {
        internal LoginViewModel ViewModel { get; set; } = App.Resolve<LoginViewModel>();

        public LoginPage()
        {
            InitializeComponent();
            BindingContext = ViewModel;
            // Runs on a thread-pool task that is not awaited, so the constructor returns before it
            // finishes.
            System.Threading.Tasks.Task.Run(async () => await ViewModel.StartBiometrics());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel.Init();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the hardware back button never leaves
            // this page.
            return true;
        }
    }
}
