/*
 * Checks the unit number entered in the dispatch step of the job wizard. The number comes from the
 * job at init, from typing, or from a scanned barcode, and each assignment starts validation. Jobs
 * not in progress pass without any check. Online, the server validates the number; offline, it is
 * checked against cached units and local jobs. Each validation remembers the number it started
 * with and drops its result if DeviceNo has changed since then. A valid number is copied to
 * WizardJob.UnitNo.
 */
using Scope.MLog.Api;
using Scope.MLog.Api.Exceptions;
using Scope.MLog.Installer.Core.Models.Enum;
using Scope.MLog.Installer.Forms.Controls;
using Scope.MLog.Installer.Forms.Models;
using Scope.MLog.Installer.Forms.Services.LocalStorage;
using Scope.MLog.Installer.Forms.Services.Routing;
using Scope.MLog.Installer.LocalStore.Entities;
using Scope.MLog.Installer.Resources;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace Scope.MLog.Installer.Forms.ViewModels.Wizard
{
	public class StepDispatchViewModel : WizardStepViewModel
	{
		public StepDispatchViewModel()
		{
			// A "BarcodeScanned" message from any BaseViewModel sender goes through BarcodeResult
			// into DeviceNo, and so starts validation.
			MessagingCenter.Subscribe<Forms.ViewModels.BaseViewModel, BarcodeResultModel>(this, "BarcodeScanned", (sender, args) => 
			{
				SetBarcode(args);
			});
		}

		#region Services

		/// <summary>
		/// Validation calls these services, so they need to be set before DeviceNo is first
		/// assigned in InitData.
		/// </summary>
		public IMLogClient MLogClient { get; set; }

		public IRoutingService RoutingService { get; set; }

		public ILocalJobService LocalJobService { get; set; }

        public ILocalDispatchUnitService LocalDispatchUnitService { get; set; }

        #endregion

        #region Public Properties

        private string deviceNo;
		public string DeviceNo
		{
			get { return deviceNo; }
			set
			{
				SetProperty(ref deviceNo, value);
				// Every change starts validation without awaiting it, including each keystroke.
				// Overlapping validations can finish out of order; only the one for the number
				// still entered decides Next.
				ValidateDeviceNo();
			}
		}

		private string validationMessage;
		public string ValidationMessage
		{
			get { return validationMessage; }
			set { SetProperty(ref validationMessage, value); }
		}

		private BarcodeResultModel barcodeResult;
		public BarcodeResultModel BarcodeResult
		{
			get => barcodeResult;
			set
			{
				SetProperty(ref barcodeResult, value);
				DeviceNo = value.ResultText;
			}
		}

		private bool scanBarcodeEnabled = true;
		public bool ScanBarcodeEnabled
		{
			get => scanBarcodeEnabled;
			set => SetProperty(ref scanBarcodeEnabled, value);
		}

		/// <summary>
		/// The name of the job's unit type enum value is used as the resource key for its display
		/// text.
		/// </summary>
		public string UnitType => AppResources.ResourceManager.GetString(WizardJob.UnitType.ToString());

		public bool IsEnabled => WizardJob.Status == JobStatus.InProgress;

		#endregion

		#region Commands

		public ICommand OpenBarcodeScanerCommand
		{
			get
			{
				return new Command(async () =>
				{
					try
                    {
                        // The scan button is disabled while the scanner page is pushed and
                        // re-enabled in finally, even if the push throws.
                        ScanBarcodeEnabled = false;
                        IsBusy = true;
						await RoutingService.PushModal(new BarcodeScannerPage());
					}
					catch (Exception ex)
					{
                        Crashes.TrackError(ex);
                        SnackBar.Error(AppResources.UnhandledError);
					}
					finally
					{
						IsBusy = false;
                        ScanBarcodeEnabled = true;
					}
				});
			}
		}

		#endregion

		public async Task ValidateDeviceNo()
		{
			// A job that is not in progress always passes, which matches IsEnabled being false for
			// it.
			if (WizardJob.Status != JobStatus.InProgress)
			{
				NextEnabled = true;
				ValidationMessage = null;
				return;
			}

			if (IsOnline)
			{
				await ValidateScheduledJobDeviceNo();
			}
			else
			{
				await ValidateDeviceNoOffline();
			}
		}

		internal override void InitData()
		{
			// Next starts locked. Assigning DeviceNo below starts validation, which may unlock it.
			// The dispatched unit's number is preferred over the job's own UnitNo.
			NextEnabled = false;
			DeviceNo = WizardJob.DispatchedUnit != null ? WizardJob.DispatchedUnit.UnitNo : WizardJob.UnitNo;
		}

		private async Task ValidateScheduledJobDeviceNo()
		{
			var deviceNo = DeviceNo;
			try
			{
                // An empty number is rejected before any network call.
                if (string.IsNullOrEmpty(DeviceNo))
                {
                    NextEnabled = false;
                    ValidationMessage = AppResources.EnterDeviceNo;
                    return;
                }

				// A rejected device is expected to raise UnsuccessfulResponseException, whose
				// Reason selects the message; any other failure locks Next too.
				await MLogClient.ValidateDevice(WizardJob.Id, deviceNo);
				// Example: typing "A1" and then "A12" starts two validations. If the one for "A1"
				// finishes after DeviceNo is "A12", it returns here without changing Next.
				if (deviceNo != DeviceNo)
					return;

				NextEnabled = true;
				WizardJob.UnitNo = DeviceNo;
				ValidationMessage = null;
			}
			catch (UnsuccessfulResponseException ex)
			{
				if (deviceNo != DeviceNo)
					return;
				ValidationMessage = GetValidationMessage(ex.Reason);
				NextEnabled = false;
			}
			catch (Exception ex)
			{
				// The error is tracked even when the result is stale and otherwise dropped.
				Crashes.TrackError(ex);
				if (deviceNo != DeviceNo)
					return;
				ValidationMessage = AppResources.UnhandledError;
				NextEnabled = false;
			}
		}

		private async Task ValidateDeviceNoOffline()
		{
			var deviceNo = DeviceNo;
			var allUnits = await LocalDispatchUnitService.GetUnits();
			if (allUnits != null && allUnits.Count > 0)
			{
				// Offline, a unit is valid when it appears in the cached list under the job's
				// tenant, and no locally created job already uses the same number. Numbers are
				// compared without regard to case. A null DeviceNo, or a local job without a unit, never matches.
				var unit = allUnits.FirstOrDefault(s => s.UnitNo.Equals(DeviceNo, StringComparison.InvariantCultureIgnoreCase));
				var localJobs = await LocalJobService.GetLocalJobs();
				var localUnitJob = localJobs.FirstOrDefault(s => s.LocalState == LocalState.Created && string.Equals(s.UnitNo, DeviceNo, StringComparison.InvariantCultureIgnoreCase));
				if (deviceNo != DeviceNo)
					return;

				if (unit != null && unit.TenantId == WizardJob.TenantId && localUnitJob == null)
				{
					NextEnabled = true;
					WizardJob.UnitNo = DeviceNo;
					ValidationMessage = null;
				} 
				else
                {
                    ValidationMessage = AppResources.ResourceManager.GetString("UnitNotFoundOffline");
                    NextEnabled = false;
                }
            }
            else
            {
                // An empty or missing unit cache means no number can be confirmed offline.
                ValidationMessage = AppResources.ResourceManager.GetString("UnitNotFoundOffline");
                NextEnabled = false;
            }
        }

		private string GetValidationMessage(string reasonError)
		{
			// The server's Reason is used as a resource key. A reason with no matching resource
			// falls back to the generic invalid-unit message.
			var result = AppResources.ResourceManager.GetString(reasonError);
			if (!string.IsNullOrEmpty(result))
				return result;
			return AppResources.UnitNoIsNotValid;
		}

		private void SetBarcode(BarcodeResultModel barcodeResultModel)
		{
			// Assigning through the property sets DeviceNo and so starts validation.
			BarcodeResult = barcodeResultModel;
		}
	}
}
