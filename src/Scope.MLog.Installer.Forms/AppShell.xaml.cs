using System.Linq;
using Scope.MLog.Installer.Forms.ViewModels;
using Xamarin.Forms;

namespace Scope.MLog.Installer.Forms
{
    public partial class AppShell : Shell
    {
        internal AppShellViewModel ViewModel { get; set; } = App.Resolve<AppShellViewModel>();

        public AppShell()
        {
            InitializeComponent();

            // The logout menu item binds ExecuteLogout through this context.
            BindingContext = ViewModel;

            // These pages are outside the shell hierarchy, so navigation reaches them by these
            // registered route names.
            Routing.RegisterRoute("jobDetails", typeof(Views.JobDetailsPage));
            Routing.RegisterRoute("jobSchedule", typeof(Views.JobSchedulePage));
            Routing.RegisterRoute("jobMap", typeof(Views.JobDetailsMapPage));
            Routing.RegisterRoute("jobWizard", typeof(Views.JobWizardPage));
            Routing.RegisterRoute("syncJobList", typeof(Views.SynchronizedJobListPage));

            // Logout sends "ResetData": the next user starts on the tabs' first pages, not on the
            // pages the previous user opened. They are removed once the login page shows, so none
            // of them appears again on the way.
            MessagingCenter.Subscribe<AppShellViewModel>(this, "ResetData", sender => Device.BeginInvokeOnMainThread(() =>
            {
                foreach (var section in Items.SelectMany(item => item.Items))
                    foreach (var page in section.Stack.Skip(1).Reverse().ToList())
                        section.Navigation.RemovePage(page);
            }));
        }
    }
}
