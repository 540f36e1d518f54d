/*
 * Builds the checklist step from the tasks of the wizard job's category. Unchecked items are
 * created only when the job has none, and they are stored on the job, so a later visit reuses
 * their checked states. Next is enabled only when every item is checked.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Scope.MLog.Installer.Forms.Models.Wizard;

namespace Scope.MLog.Installer.Forms.ViewModels.Wizard
{
	public class StepChecklistViewModel : WizardStepViewModel
	{
		#region Public Properties
		private ObservableCollection<ChecklistSettingItem> checklistSettings;
		public ObservableCollection<ChecklistSettingItem> ChecklistSettings { 
			get { return checklistSettings; }
			set { SetProperty(ref checklistSettings , value); }
		}

		#endregion

		public void ChecklistValidation()
		{
			NextEnabled = WizardJob.ChecklistSettingItems.All(s => s.Checked);
		}

		public void CheckItem(ChecklistSettingItem item)
		{
			// Matches by reference, so only the very instance shown in the list is toggled.
			var execItem = ChecklistSettings.Where(s => s == item).FirstOrDefault();
			bool newValue = !item.Checked;
			
			if (execItem == null)
				return;

			// Removing and reinserting the item at the same index makes the collection raise
			// change events, so the row redraws in place.
			var itemIndex = ChecklistSettings.IndexOf(execItem);
			ChecklistSettings.RemoveAt(itemIndex);
			execItem.Checked = newValue;
			ChecklistSettings.Insert(itemIndex, execItem);
		}
		
		private void ReadChecklistSettings()
		{
			if (WizardJob.Category == null || WizardJob.Category.Tasks == null || WizardJob.Category.Tasks.Count <= 0)
				return;

			if (WizardJob.ChecklistSettingItems == null)
			{
				List<ChecklistSettingItem> checklistSettingItems = new List<ChecklistSettingItem>();
				foreach (var item in WizardJob.Category.Tasks)
				{
					checklistSettingItems.Add(new ChecklistSettingItem()
					{
						Key = item.Key,
						Name = item.Name,
						Description = item.Description,
						Checked = false,
					});
				}

				WizardJob.ChecklistSettingItems = checklistSettingItems;
			}

			// The new collection holds the same item instances as the job's list. Toggling Checked
			// therefore changes the items that ChecklistValidation reads from the job.
			ChecklistSettings = new ObservableCollection<ChecklistSettingItem>(WizardJob.ChecklistSettingItems);
		}

		internal override void InitData()
		{
			ReadChecklistSettings();
			ChecklistValidation();
		}
	}
}
