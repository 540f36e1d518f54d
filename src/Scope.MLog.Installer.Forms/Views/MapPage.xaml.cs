/*
 * Xamarin.Forms page that resolves its map view model from the app, binds to it, and asks it to
 * set up the map each time the page appears.
 */
using Scope.MLog.Installer.Forms.Services;
using Scope.MLog.Installer.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Scope.MLog.Installer.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapPage
    {
        internal MapViewModel ViewModel { get; set; } = App.Resolve<MapViewModel>();

        public MapPage()
        {
            InitializeComponent();

            // The initializer has already resolved ViewModel before the constructor body runs, so
            // it is set here.
            BindingContext = ViewModel;
        }
        
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, not just the first, always passing null.
            ViewModel.InitMap(null);
        }
    }
}
