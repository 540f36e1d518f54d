using Scope.MLog.Installer.Forms.ViewModels;
using Xamarin.Forms.Xaml;

namespace Scope.MLog.Installer.Forms.Views
{
    /// <summary>
    /// The map page for one job (route jobMap?jobParam=): the job's number and address above the
    /// map of MapPage.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobDetailsMapPage : MapPage
    {
        private readonly JobDetailsMapViewModel jobMapViewModel = App.Resolve<JobDetailsMapViewModel>();

        public JobDetailsMapPage()
        {
            InitializeComponent();
            ViewModel = jobMapViewModel;
            BindingContext = jobMapViewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await jobMapViewModel.Init();
        }
    }
}
