/*
 * Pairs a wizard step's type and name with its view model and content view, all set after
 * construction.
 */
using Scope.MLog.Installer.Forms.ViewModels.Wizard;
using Xamarin.Forms;

namespace Scope.MLog.Installer.Forms.Models.Wizard
{
    public class WizradStepItem
    {
        public StepType StepType { get; set; }
        public string? StepName { get; set; }
        public WizardStepViewModel StepViewModel { get; set; }
        public ContentView StepContentView { get; set; }
    }
}
