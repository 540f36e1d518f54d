/*
 * Code-behind for a wizard step view that, when a list item is tapped, asks its bound view model
 * to apply the place selection.
 */
using Scope.MLog.Installer.Forms.ViewModels.Wizard;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Scope.MLog.Installer.Forms.Views.Wizard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StepInstallationPlacementView : ContentView
    {
        public StepInstallationPlacementView()
        {
            InitializeComponent();
        }
        private async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Needs the BindingContext to be a StepInstallationPlacementViewModel, and passes on
            // neither the sender nor the tapped item in e.
            await (BindingContext as StepInstallationPlacementViewModel).SetPlaceselection();
        }
    }
}
