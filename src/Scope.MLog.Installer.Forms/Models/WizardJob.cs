/*
 * Extends Job with wizard-only fields such as unit number, notes, odometer and checklist items,
 * and is built by copying every public Job property from an existing instance through reflection.
 */
using System.Collections.Generic;
using Scope.MLog.Installer.Core.Models;
using Xamarin.Essentials;
using Scope.MLog.Installer.Forms.Models.Wizard;
using System.Reflection;

namespace Scope.MLog.Installer.Forms.Models
{
    /// <summary>
    /// Job class that also holds various additional information for the work wizard
    /// </summary>
    public class WizardJob : Job
    {
        public WizardJob(Job parent)
        {
            var jobType = typeof(Job);
            foreach (PropertyInfo p in jobType.GetProperties())
            {
                // The property is looked up by name on the runtime type, so each value read from
                // the parent Job is written to this instance's matching property.
                this.GetType().GetProperty(p.Name).SetValue(this, p.GetValue(parent, null), null);
            }
        }

        public string? UnitNo { get; set; }
        public string? AdditionalNotes { get; set; }
        public int? Odometer { get; set; }
        public bool AddressAvailable { get => DeliveryAddress != null && DeliveryAddress.Address != null; }
        public IList<ChecklistSettingItem> ChecklistSettingItems { get; set; }
    }
}
