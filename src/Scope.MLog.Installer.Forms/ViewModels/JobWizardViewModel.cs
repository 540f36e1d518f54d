using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using Scope.MLog.Api;
using Scope.MLog.Installer.Core.Models.Enum;
using Scope.MLog.Installer.Forms.Controls;
using Scope.MLog.Installer.Forms.Models;
using Scope.MLog.Installer.Forms.Models.Wizard;
using Scope.MLog.Installer.Forms.Services.LocalStorage;
using Scope.MLog.Installer.Forms.ViewModels.Wizard;
using Scope.MLog.Installer.Forms.Views.Wizard;
using Scope.MLog.Installer.LocalStore.Entities;
using Scope.MLog.Installer.Resources;
using Xamarin.Forms;

namespace Scope.MLog.Installer.Forms.ViewModels
{
    /// <summary>
    /// Fills JobId from the "jobId" route query parameter.
    /// </summary>
    [QueryProperty(nameof(JobId), "jobId")]
    public class JobWizardViewModel : BaseViewModel
    {
        #region fields

        private string jobId;

        private WizardJob job;

        private string stepName;

        private WizradStepItem currentWizardStep;

        #endregion

        #region Dependencies

        public IMLogClient MLogClient { get; set; }

        public ILocalJobService LocalJobService { get; set; }

        public ILocalAttachmentService LocalAttachmentService { get; set; }

        public ILocalDispatchUnitService LocalDispatchUnitService { get; set; }

        #endregion

        #region public properties

        /// <summary>
        /// Gets or sets the job id.
        /// </summary>
        /// <value>The job id.</value>
        public string JobId
        {
            get => jobId;
            // The route value arrives escaped, so it is decoded before int.Parse in
            // InitWizardAsync.
            set { jobId = Uri.UnescapeDataString(value); OnPropertyChanged(nameof(JobId)); }
        }

        /// <summary>
        /// Gets or sets the job.
        /// </summary>
        /// <value>The job.</value>
        public WizardJob WizardJob
        {
            get => job;
            set => SetProperty(ref job, value);
        }

        /// <summary>
        /// Gets or sets the name of the step.
        /// </summary>
        /// <value>The name of the step.</value>
        public string StepName
        {
            get => stepName;
            set => SetProperty(ref stepName, value);
        }

        /// <summary>
        /// Gets the back visible.
        /// </summary>
        /// <value>The back visible.</value>
        public bool BackVisible => WizardStepItems.Count > 0 && WizardStepItems.IndexOf(CurrentWizardStep) != 0;

        /// <summary>
        /// Gets the next text.
        /// </summary>
        /// <value>The next text.</value>
        public string NextText
        {
            get
            {
                // Position 0 shows Start, the last step shows Complete, all others Next.
                if (CurrentPosition == 0) return AppResources.Start;
                if (WizardStepItems.Count > 0 && CurrentWizardStep == WizardStepItems?.Last()) return AppResources.Complete;
                return AppResources.Next;
            }
        }

        /// <summary>
        /// Gets the next command.
        /// </summary>
        /// <value>The next command.</value>
        public ICommand NextCommand => new Command(async () =>
        {
            // Unit number and odometer entered on the dispatch step are saved to the local job
            // before moving on.
            if (CurrentWizardStep.StepType == StepType.UnitDispatch)
            {
                await UpdateLocalJob(WizardJob);
            }

            if (CurrentWizardStep.StepType == StepType.Completion)
            {
                // The completion step finishes the job instead of advancing; it is always the last
                // step the list can hold.
                await (CurrentWizardStep.StepViewModel as StepJobCompletionViewModel).CompleteJobAsync();
            }
            else
            {
                // Each step view model decides whether it may advance; when it may not, the
                // command does nothing.
                if (CurrentWizardStep.StepViewModel.NextEnabled)
                {
                    SetCurrentItem(WizardStepItems[WizardStepItems.IndexOf(CurrentWizardStep) + 1]);
                }
            }
        });

        /// <summary>
        /// Gets the back command.
        /// </summary>
        /// <value>The back command.</value>
        public ICommand BackCommand => new Command(() =>
        {
            if (BackVisible)
                SetCurrentItem(WizardStepItems[WizardStepItems.IndexOf(CurrentWizardStep) - 1]);
        });

        /// <summary>
        /// Gets the refresh content command.
        /// </summary>
        /// <value>The refresh content command.</value>
        public ICommand RefreshContentCommand => new Command(() => WizardStepItems[WizardStepItems.IndexOf(CurrentWizardStep)].StepViewModel.InitData());

        /// <summary>
        /// Gets or sets the wizard items.
        /// </summary>
        /// <value>The wizard items.</value>
        public IList<WizradStepItem> WizardStepItems { get; set; }

        /// <summary>
        /// Gets or sets the current wizard step.
        /// </summary>
        /// <value>The current wizard step.</value>
        public WizradStepItem CurrentWizardStep
        {
            get => currentWizardStep;
            set
            {
                // Dependent properties are raised here because they are all computed from the
                // current step.
                SetProperty(ref currentWizardStep, value);

                OnPropertyChanged(nameof(BackVisible));
                OnPropertyChanged(nameof(CurrentPosition));
                OnPropertyChanged(nameof(NextText));
            }
        }

        /// <summary>
        /// Gets the current position in the wizard steps lists.
        /// </summary>
        /// <value>The current position.</value>
        public int CurrentPosition => WizardStepItems.IndexOf(CurrentWizardStep);

        #endregion

        #region Public Methods

        /// <summary>
        /// Sets the position of the current.
        /// </summary>
        public void SetCurrentItem(WizradStepItem item)
        {
            if (item != null)
            {
                // The shared job is handed to the step before InitData so the step initialises
                // from current values.
                item.StepViewModel.WizardJob = WizardJob;
                item.StepViewModel.InitData();
                CurrentWizardStep = item;
            }
        }

        /// <summary>
        /// Initializes the wizard.
        /// </summary>
        /// <value>The init wizard.</value>
        public async Task InitWizardAsync()
        {
            try
            {
                // jobId must be numeric; a bad value throws and ends in the catch below.
                var localJob = await LocalJobService.GetLocalJob(int.Parse(jobId));

                var job = await LoadJob(int.Parse(jobId), localJob);

                // Build from the server job when online, else from the stored local copy.
                WizardJob = new WizardJob(job);

                // Add data that may have been made from local job offline such as notes etc.
                if (localJob != null)
                {
                    // Offline edits in the local copy take precedence over the server values for
                    // these fields.
                    WizardJob.UnitNo = localJob.UnitNo;
                    WizardJob.AdditionalNotes = localJob.AdditionalNotes;
                    WizardJob.Odometer = localJob.Odometer;
                }

                // Online loads refresh the local copy, attachments and dispatch units for later
                // offline use.
                if (IsOnline)
                {
                    await StoreJobLocally(job);

                    await StoreDespatchUnitsLocally();
                }

                WizardStepItems = FillWizardSteps(WizardJob);

                // Throws when every step was filtered out; the catch then reports the error.
                SetCurrentItem(WizardStepItems[0]);
            }
            catch (Exception e)
            {
                // Clearing leaves no half-built wizard shown after a failure.
                WizardStepItems?.Clear();
                Crashes.TrackError(e);

                SnackBar.Error(AppResources.UnhandledError);
            }
            finally
            {
                // Always runs, so the busy state ends on success and failure alike.
                IsBusy = false;
            }
        }

        private async Task<Core.Models.Job> LoadJob(int jobId, LocalJob localJob)
        {
            // When offline without offline mode there is no job, so the wizard reports the failure.
            Core.Models.Job job = null;

            if (IsOnline)
            {
                job = await MLogClient.GetInstallerJobById(jobId);
            }
            else if (OfflineModeAvailable)
            {
                job = localJob;
            }

            // Null from the server or a missing local copy stops the wizard through
            // InitWizardAsync's catch.
            if (job == null) throw new ArgumentNullException(nameof(WizardJob));

            return job;
        }

        /// <summary>
        /// Fills the wizard steps.
        /// </summary>
        /// <returns>The wizard steps.</returns>
        private List<WizradStepItem> FillWizardSteps(WizardJob job)
        {
            var wizardStepItems = new List<WizradStepItem>();

            // Steps follow the StepType declaration order, so reordering the enum reorders the
            // wizard.
            foreach (StepType step in Enum.GetValues(typeof(StepType)))
            {
                // The MProfiler status step is only offered while online.
                if(step == StepType.MProfilerStatus && !IsOnline)
                {
                    continue;
                }

                // Dispatch (Conversion)
                if (job.Type == JobType.Dispatch && (step == StepType.UnitReceipt))
                {
                    continue;
                }

                // Receipt (Retrieval)
                if (job.Type == JobType.Removal_INS_BL218_MR100 && (step == StepType.UnitDispatch || step == StepType.InstallationPlacement || step == StepType.MProfilerStatus))
                {
                    continue;
                }

                // M-profiler installer
                if (job.Type == JobType.Installer)
                {
                    if (step == StepType.UnitReceipt || step == StepType.MProfilerStatus)
                    {
                        continue;
                    }
                }

                // M-profiler service provider
                if(job.Type == JobType.ServiceProvider)
                {
                    if (step == StepType.UnitReceipt || step == StepType.UnitDispatch || step == StepType.InstallationPlacement || step == StepType.MProfilerStatus)
                    {
                        continue;
                    }
                }

                // The checklist step appears only when the job's category has at least one task.
                if (step == StepType.Diagnostics && !UserSettingIncludesChecklist(job))
                {
                    continue;
                }

                if (step == StepType.LocateVehicle && !job.AddressAvailable)
                {
                    continue;
                }

                // The step name is looked up by the enum member name; a missing resource yields an
                // empty name.
                var description = AppResources.ResourceManager.GetString(step.ToString());

                var stepItem = new WizradStepItem
                {
                    StepName = !string.IsNullOrEmpty(description) ? description : string.Empty,
                    StepType = step,
                    StepViewModel = ResolveStepViewModel(step),
                    StepContentView = ResolveStepView(step)
                };

                wizardStepItems.Add(stepItem);
            }

            return wizardStepItems;
        }

        /// <summary>
        /// Resolves the step view.
        /// </summary>
        /// <returns>The step view.</returns>
        /// <param name="stepType">Step type.</param>
        private ContentView ResolveStepView(StepType stepType)
        {
            switch (stepType)
            {
                case StepType.LocateVehicle: return new StepLocateView();
                case StepType.JobDetails: return new StepVehicleDetailsView();
                case StepType.Attachments: return new StepAttachmentView();
                case StepType.Diagnostics: return new StepChecklistView();
                case StepType.InstallationPlacement: return new StepInstallationPlacementView();
                case StepType.UnitDispatch: return new StepDispatchView();
                case StepType.MProfilerStatus: return new StepMProfilerStatusView();
                case StepType.UnitReceipt: return new StepReceiptView();
                case StepType.Completion: return new StepJobCompletionView();
                // Every StepType needs a case here and in ResolveStepViewModel, or building the
                // wizard throws.
                default: throw new NotSupportedException("Wizard step type is not supported");
            }
        }

        /// <summary>
        /// Resolves the step view model.
        /// </summary>
        /// <returns>The step view model.</returns>
        /// <param name="stepType">Step type.</param>
        private WizardStepViewModel ResolveStepViewModel(StepType stepType)
        {
            switch (stepType)
            {
                case StepType.LocateVehicle: return App.Resolve<StepLocateViewModel>();
                case StepType.JobDetails: return App.Resolve<StepVehicleDetailsViewModel>();
                case StepType.Attachments: return App.Resolve<StepAttachmentViewModel>();
                case StepType.Diagnostics: return App.Resolve<StepChecklistViewModel>();
                case StepType.InstallationPlacement: return App.Resolve<StepInstallationPlacementViewModel>();
                case StepType.UnitDispatch: return App.Resolve<StepDispatchViewModel>();
                case StepType.MProfilerStatus: return App.Resolve<StepMProfilerStatusViewModel>();
                case StepType.UnitReceipt: return App.Resolve<StepReceiptViewModel>();
                case StepType.Completion: return App.Resolve<StepJobCompletionViewModel>();
                default: throw new NotSupportedException("Wizard step type is not supported");
            }
        }

        /// <summary>
        /// Users the setting includes checklist.
        /// </summary>
        /// <returns><c>true</c>, if setting includes checklist was useed, <c>false</c> otherwise.</returns>
        /// <param name="job">Job.</param>
        private bool UserSettingIncludesChecklist(WizardJob job)
        {
            return job.Category != null && job.Category.Tasks != null && job.Category.Tasks.Count > 0;
        }

        /// <summary>
        /// Stores the job locally.
        /// </summary>
        /// <param name="job">Job.</param>
        private async Task StoreJobLocally(Core.Models.Job job)
        {
            await LocalJobService.StoreJob(job);

            await StoreJobAttachments(job);
        }

        /// <summary>
        /// Checks to see if DespatchUnits exist locally and if not, stores them.
        /// </summary>
        private async Task StoreDespatchUnitsLocally()
        {
            var units = await LocalDispatchUnitService.GetUnits();

            // Units are fetched only once; any stored unit skips the download, so the stored list
            // is not refreshed.
            if (units != null && units.Count > 0) return;

            var dispatchUnits = await MLogClient.GetDispatchUnits();

            await LocalDispatchUnitService.StoreUnits(dispatchUnits);
        }

        /// <summary>
        /// Stores the job attachments.
        /// </summary>
        /// <param name="job">Job.</param>
        private async Task StoreJobAttachments(Core.Models.Job job)
        {
            var attachments = await MLogClient.GetInstallerJobsAttachments(job.Id);

            foreach (var attachment in attachments)
            {
                await LocalAttachmentService.StoreAttachment(attachment);
            }
        }

        /// <summary>
        /// Updates the job locally.
        /// </summary>
        /// <returns>The job locally.</returns>
        /// <param name="wizardJob">Wizard job.</param>
        private async Task UpdateLocalJob(WizardJob wizardJob)
        {
            var localJob = await LocalJobService.GetLocalJob(wizardJob.Id);

            // No local copy means nothing to update; the edits stay only in memory.
            if (localJob == null) return;

            localJob.UnitNo = wizardJob.UnitNo;
            localJob.Odometer = wizardJob.Odometer;

            await LocalJobService.UpdateLocalJob(localJob);
        }

        #endregion

    }
}
