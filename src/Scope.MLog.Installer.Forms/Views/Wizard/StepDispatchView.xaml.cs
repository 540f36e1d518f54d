/*
 * Code-behind for a Xamarin.Forms content view whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Scope.MLog.Installer.Forms.Views.Wizard {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StepDispatchView : ContentView {
        public StepDispatchView() {
            // Builds the view's XAML-defined child elements.
            InitializeComponent();
        }
    }
}
