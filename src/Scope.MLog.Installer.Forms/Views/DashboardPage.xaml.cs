using Scope.MLog.Installer.Forms.Controls;
using Scope.MLog.Installer.Forms.ViewModels;
using Xamarin.Forms.Xaml;

namespace Scope.MLog.Installer.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardPage : BasePage
    {
        internal DashboardViewModel ViewModel { get; set; } = App.Resolve<DashboardViewModel>();

        public DashboardPage()
        {
            InitializeComponent();
            BindingContext = ViewModel;
        }

        /// <summary>
        /// Counts and the next job are loaded each time the dashboard appears.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await ViewModel.InitLoad();
        }
    }
}
