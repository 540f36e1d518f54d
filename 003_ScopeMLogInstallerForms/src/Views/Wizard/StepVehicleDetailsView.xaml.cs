using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Scope.MLog.Installer.Forms.Views.Wizard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StepVehicleDetailsView : ContentView
    {
        public StepVehicleDetailsView()
        {
            // Builds the compiled layout; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
