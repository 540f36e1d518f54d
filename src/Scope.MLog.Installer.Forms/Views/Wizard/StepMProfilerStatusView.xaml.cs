/*
 * Code-behind for a Xamarin.Forms view whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Scope.MLog.Installer.Forms.Views.Wizard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StepMProfilerStatusView : ContentView
    {
        public StepMProfilerStatusView()
        {
            // Builds the elements declared in XAML; named children stay null until this runs.
            InitializeComponent();
        }
    }
}
