/*
 * Code-behind for a checklist wizard step that passes checkbox changes and list item taps to the
 * StepChecklistViewModel set as its binding context.
 */
using Scope.MLog.Installer.Forms.Models.Wizard;
using Scope.MLog.Installer.Forms.ViewModels.Wizard;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Scope.MLog.Installer.Forms.Views.Wizard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StepChecklistView : ContentView
    {
        public StepChecklistView()
        {
            InitializeComponent();
        }

        private void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var viewModel = BindingContext as StepChecklistViewModel;
            // The `as` cast gives null when the binding context is unset or of another type, and
            // `?.` then skips validation.
            viewModel?.ChecklistValidation();
        }

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The tapped item is cast directly, so every list row must be a ChecklistSettingItem.
            ChecklistSettingItem item = (ChecklistSettingItem)e.Item;
            (BindingContext as StepChecklistViewModel).CheckItem(item);
        }
    }
}
