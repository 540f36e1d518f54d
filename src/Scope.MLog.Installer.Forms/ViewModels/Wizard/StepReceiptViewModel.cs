/*
 * Confirms that a unit has been receipted for the job, allowing Next only once
 * WizardJob.ReceiptedUnit is set. UnitType shows that unit's type as localized text.
 */
using System;
using Microsoft.AppCenter.Crashes;
using Scope.MLog.Api;
using Scope.MLog.Api.Exceptions;
using Scope.MLog.Installer.Core.Models;
using Scope.MLog.Installer.Forms.Controls;
using Scope.MLog.Installer.Resources;
using Scope.MLog.Installer.LocalStore.Entities;
using Xamarin.Essentials;
using Xamarin.Forms;
using Scope.MLog.Installer.Core.Models.Enum;
using Scope.MLog.Installer.Forms.Services.LocalStorage;
using Scope.MLog.Installer.Forms.Services.Routing;
using Scope.MLog.Installer.Forms.Utility;

namespace Scope.MLog.Installer.Forms.ViewModels.Wizard
{
    public class StepReceiptViewModel : WizardStepViewModel
    {
        public IMLogClient MLogClient { get; set; }

        public string UnitType {
            get
            {
                if(WizardJob.ReceiptedUnit != null)
                {
                   // The enum name of the unit type is used as the resource key, and GetString
                   // returns null when no such key exists.
                   return AppResources.ResourceManager.GetString(WizardJob.ReceiptedUnit.Type.ToString()); 
                }

                return null;
            }
        }

        internal override void InitData()
        {
            NextEnabled = WizardJob.ReceiptedUnit != null;
        }
    }
}
