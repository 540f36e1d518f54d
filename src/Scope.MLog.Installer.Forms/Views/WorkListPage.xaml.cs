/*
 * Code-behind for the work list page: binds an injected view model, loads or refreshes data
 * whenever the page appears, and reloads when the search text is cleared.
 */
using Scope.MLog.Installer.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Scope.MLog.Installer.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkListPage : Controls.BasePage
    {
        internal WorkListViewModel ViewModel { get; set; } = App.Resolve<WorkListViewModel>();

        public WorkListPage()
        {
            InitializeComponent();
            BindingContext = ViewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            ViewModel.OfflineModeAvailable = true;
            // The first appearance runs the initial load, and later appearances refresh already
            // loaded data through the command.
            if(ViewModel.DataLoaded)
            {
                ViewModel.RefreshCommand.Execute(null);
            }
            else
            {
                await ViewModel.InitLoad();
            }
        }
        private async void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            var newValue = e.NewTextValue;
            bool isRepeatedSearchAction = !string.IsNullOrEmpty(newValue) && newValue.Equals(e.OldTextValue);
            // Only a cleared search box triggers a reload, since typed text does nothing here.
            if (string.IsNullOrEmpty(newValue) && !isRepeatedSearchAction)
                await ViewModel.LoadData(0, true);
        }
    }
}
