/*
 * Lets the installer pick where a unit is fitted and on which side, from every member of the
 * InstallationPlace and InstallationSide enums. InitData fills both lists, restores the choice
 * saved on the local job and then sets NextEnabled. Each later selection goes through
 * SetPlaceselection, which writes it to both the wizard job and the local job. A zero-valued enum
 * member is treated as "nothing chosen" throughout.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Scope.MLog.Installer.Core.Models;
using Scope.MLog.Installer.Core.Models.Enum;
using Scope.MLog.Installer.Forms.Services.LocalStorage;

namespace Scope.MLog.Installer.Forms.ViewModels.Wizard
{
    public class StepInstallationPlacementViewModel : WizardStepViewModel
    {
        ObservableCollection<InstallationPlace> places = new ObservableCollection<InstallationPlace>();

        ObservableCollection<InstallationSide> sides = new ObservableCollection<InstallationSide>();

        InstallationPlace currentPlace;

        InstallationSide currentSide;

        public ILocalJobService LocalJobService { get; set; }

        #region Public Properties

        /// <summary>
        /// Gets or sets the places.
        /// </summary>
        /// <value>The places.</value>
        public ObservableCollection<InstallationPlace> Places
        {
            get { return places; }
            set { SetProperty(ref places, value); }
        }

        /// <summary>
        /// Gets or sets the sides.
        /// </summary>
        /// <value>The sides.</value>
        public ObservableCollection<InstallationSide> Sides
        {
            get { return sides; }
            set { SetProperty(ref sides, value); }
        }

        /// <summary>
        /// Gets or sets the current place.
        /// </summary>
        /// <value>The current place.</value>
        public InstallationPlace CurrentPlace
        {
            get { return currentPlace; }
            set { SetProperty(ref currentPlace, value); }
        }

        /// <summary>
        /// Gets or sets the current side.
        /// </summary>
        /// <value>The current side.</value>
        public InstallationSide CurrentSide
        {
            get { return currentSide; }
            set { SetProperty(ref currentSide, value); }
        }

        #endregion

        #region Methods

        internal async override void InitData()
        {
            // Enum.GetValues returns every declared member, including the zero one, so the list
            // also offers the unselected value.
            Places = new ObservableCollection<InstallationPlace>(
                (InstallationPlace[])Enum.GetValues(typeof(InstallationPlace)));

            Sides = new ObservableCollection<InstallationSide>(
                (InstallationSide[])Enum.GetValues(typeof(InstallationSide)));

            CurrentPlace = CurrentPlace;
            CurrentSide = CurrentSide;

            // Restoring must finish before SetNextEnabled runs, or a saved place and side would
            // leave Next disabled.
            await SetLocalInstallationValues();
            SetNextEnabled();
        }

        public async Task SetPlaceselection()
        {
            SetNextEnabled();
            await SetJobInstallationPlace(); //so that the job placement is not lost if user clicks the back button
        }

        void SetNextEnabled()
        {
            // Next needs both a place and a side; for example, place 2 with side 0 leaves it
            // false.
            NextEnabled = (int)CurrentPlace > 0 && (int)CurrentSide > 0;
        }

        private async Task SetJobInstallationPlace()
        {
            // A zero selection keeps the value the wizard job already had instead of clearing it.
            WizardJob.InstallationPlace = (int)CurrentPlace > 0 ? CurrentPlace : WizardJob.InstallationPlace;
            WizardJob.InstallationSide = (int)CurrentSide > 0 ? CurrentSide : WizardJob.InstallationSide;

            var job = await LocalJobService.GetLocalJob(WizardJob.Id);

            if (job != null)
            {
                // The local job is written only when at least one of the two has a real selection;
                // a missing local job is skipped without error.
                if ((int)CurrentPlace > 0 || (int)CurrentSide > 0)
                {
                    job.InstallationPlace = (int)CurrentPlace > 0 ? CurrentPlace : job.InstallationPlace;
                    job.InstallationSide = (int)CurrentSide > 0 ? CurrentSide : job.InstallationSide;
                    await LocalJobService.UpdateLocalJob(job);
                }
            }
        }

        private async Task SetLocalInstallationValues()
        {
            var job = await LocalJobService.GetLocalJob(WizardJob.Id);
            if (job != null)
            {
                // If the stored value is not in the list, FirstOrDefault yields the zero member,
                // so the step shows nothing chosen. When no local job exists, the current values
                // are left as they were.
                CurrentPlace = Places.Where(s => s == job.InstallationPlace).FirstOrDefault();

                CurrentSide = Sides.Where(s => s == job.InstallationSide).FirstOrDefault();
            }
        }

        #endregion
    }
}
