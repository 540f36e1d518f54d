/*
 * Shows the connection state of the job's unit and its latest incoming event, both read from the
 * API using the job id and unit number. InitData loads them and keeps the previous values when a
 * call returns null or no data. RefreshStatusCommand runs InitData again. Next is enabled before
 * loading, so the step never blocks on the unit. API errors are sorted by reason into a
 * configuration warning or a connection error.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using Scope.MLog.Api;
using Scope.MLog.Api.Exceptions;
using Scope.MLog.Installer.Core.Models;
using Scope.MLog.Installer.Forms.Controls;
using Scope.MLog.Installer.Resources;
using Xamarin.Forms;

namespace Scope.MLog.Installer.Forms.ViewModels.Wizard
{
    public class StepMProfilerStatusViewModel : WizardStepViewModel
    {
        #region Members

        MProfilerUnitConnection unitConnection;
        MProfilerIncomingData lastEvent;

        #endregion

        #region Properties

        public IMLogClient MLogClient { get; set; }

        public MProfilerUnitConnection UnitConnection
        {
            get { return unitConnection; }
            set { SetProperty(ref unitConnection, value); }
        }

        public MProfilerIncomingData LastEvent
        {
            get { return lastEvent; }
            set { SetProperty(ref lastEvent, value); }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Gets the refresh status command.
        /// </summary>
        /// <value>The refresh status command.</value>
        public ICommand RefreshStatusCommand
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        IsBusy = true;
                        // InitData is async void, so it returns at its first await and cannot be
                        // awaited. The one-second delay keeps the busy state shown while it runs,
                        // and InitData reports its own errors.
                        InitData();
                        await Task.Delay(1000);
                    }
                    catch (Exception e)
                    {
                        Crashes.TrackError(e);
                        SnackBar.Error(AppResources.UnhandledError);
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                });
            }
        }

        #endregion

        #region Methods

        internal async override void InitData()
        {
            try
            {
                IsBusy = true;
                // Set before the calls, so Next stays enabled even when they fail.
                NextEnabled = true;



                var unitId = WizardJob.UnitNo;
                var unitConnection = await MLogClient.GetMProfilerUnitConnection(WizardJob.Id, unitId);
                // A null result leaves the earlier UnitConnection in place.
                if(unitConnection != null)
                {
                    UnitConnection = unitConnection;
                }

                // Only the first item of the returned list is shown.
                var lastSync = await MLogClient.GetMProfilerIncomingData(WizardJob.Id, unitId, 1);
                if (lastSync != null && lastSync.Count > 0)
                {
                    LastEvent = lastSync.First();
                }
            }
            catch(UnsuccessfulResponseException e)
            {
                Crashes.TrackError(e);
                // These three reasons get a configuration warning; any other reason is shown as a
                // connection error.
                if (e.Reason == "MProfilerConfigurationIssue" || e.Reason == "MProfilerEnvironmentIssue" || e.Reason == "MProfileProviderException")
                {
                    SnackBar.Warning(Resources.AppResources.MProfilerConfigIssue);
                }
                else
                {
                    SnackBar.Error(Resources.AppResources.MProfilerConnectionIssue);
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                SnackBar.Error(AppResources.UnhandledError);
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion
    }
}
