/*
 * Page that resolves a JobScheduleViewModel, binds it as the XAML's data context and has it load
 * data whenever the page appears.
 */
using Scope.MLog.Installer.Forms.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Scope.MLog.Installer.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobSchedulePage : ContentPage
    {
		internal JobScheduleViewModel ViewModel { get; set; } = App.Resolve<JobScheduleViewModel>();
        
        public JobSchedulePage()
        {
            InitializeComponent();

            BindingContext = ViewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, not only the first, so each return to the page reloads.
            await ViewModel.InitLoad();
        }
    }
}
