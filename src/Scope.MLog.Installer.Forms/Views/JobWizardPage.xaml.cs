/*
 * Displays a job wizard page bound to a view model resolved from the app container. Each time the
 * page appears, it initializes the wizard and feeds the step items to the indicator view, unless
 * the current step is Attachments or UnitDispatch.
 */
using Scope.MLog.Installer.Forms.Models;
using Scope.MLog.Installer.Forms.Models.Wizard;
using Scope.MLog.Installer.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Scope.MLog.Installer.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobWizardPage : Controls.BasePage
    {
        internal JobWizardViewModel ViewModel { get; set; } = App.Resolve<JobWizardViewModel>();

        public JobWizardPage()
        {
            InitializeComponent();

            BindingContext = ViewModel;
        }

        protected override async void OnAppearing()
        {
            // Returning here means reappearing on these steps does not rerun InitWizardAsync.
            if (ViewModel.CurrentWizardStep != null &&
                (ViewModel.CurrentWizardStep.StepType == StepType.Attachments || ViewModel.CurrentWizardStep.StepType == StepType.UnitDispatch))
                return;

            ViewModel.OfflineModeAvailable = true;

            await ViewModel.InitWizardAsync();

            // Set after initialization so the indicator gets the step collection as it stands once
            // InitWizardAsync completes.
            indicatorView.ItemsSource = ViewModel.WizardStepItems;
        }
    }
}
