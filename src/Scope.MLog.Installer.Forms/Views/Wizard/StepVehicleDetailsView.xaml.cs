/*
 * Code-behind for a Xamarin.Forms content view whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Scope.MLog.Installer.Forms.Views.Wizard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StepVehicleDetailsView : ContentView
    {
        public StepVehicleDetailsView()
        {
            // Builds the XAML-declared elements; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
