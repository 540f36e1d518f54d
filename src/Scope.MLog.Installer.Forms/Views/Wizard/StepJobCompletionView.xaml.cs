/*
 * A wizard-step view that reads each edit of its entry as a whole-number odometer reading and
 * hands it to the bound view model to store locally.
 */
using Scope.MLog.Installer.Forms.ViewModels.Wizard;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Scope.MLog.Installer.Forms.Views.Wizard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StepJobCompletionView : ContentView
    {
        public StepJobCompletionView()
        {
            InitializeComponent();
        }

        private async void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            var currentViewModel = BindingContext as StepJobCompletionViewModel;
            if (!string.IsNullOrEmpty(e.NewTextValue))
            {
                // Text that is not a whole number, such as "12a" or "1.5", is skipped, so the last
                // stored value stays.
                if (int.TryParse(e.NewTextValue, out int odometer))
                {
                    await currentViewModel.StoreOdometerLocal(odometer);
                }
            }
        }
    }
}
