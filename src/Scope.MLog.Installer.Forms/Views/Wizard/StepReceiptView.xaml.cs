/*
 * Code-behind for a Xamarin.Forms view whose layout is declared in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Scope.MLog.Installer.Forms.Views.Wizard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StepReceiptView : ContentView
    {
        public StepReceiptView()
        {
            // Builds the controls declared in the paired XAML, so it must run before any named
            // element is used.
            InitializeComponent ();
        }
    }
}
