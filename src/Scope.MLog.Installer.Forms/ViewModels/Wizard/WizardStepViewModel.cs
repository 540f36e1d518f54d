using Scope.MLog.Installer.Forms.Models;

namespace Scope.MLog.Installer.Forms.ViewModels.Wizard
{
    /// <summary>
    /// Base class for each wizard step. It holds the shared job and whether Next is enabled;
    /// InitData is overridden to load each step's data.
    /// </summary>
    public class WizardStepViewModel : BaseViewModel
    {
        WizardJob job;
        bool nextEnabled;

        /// <summary>
        /// Gets or sets the job.
        /// </summary>
        /// <value>The job.</value>
        public WizardJob WizardJob
        {
            get { return job; }
            set { SetProperty(ref job, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the next step is enabled.
        /// </summary>
        /// <value><c>true</c> if the next step is enabled; otherwise, <c>false</c>.</value>
        public bool NextEnabled
        {
            get { return nextEnabled; }
            set { SetProperty(ref nextEnabled, value); }
        }

        /// <summary>
        /// Initializes the data.
        /// </summary>
        internal virtual void InitData()
        {
        }
    }
}
