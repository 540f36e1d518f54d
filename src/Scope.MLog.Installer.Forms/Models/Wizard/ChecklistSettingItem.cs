using Scope.MLog.Installer.Core.Models;

namespace Scope.MLog.Installer.Forms.Models.Wizard
{
    /// <summary>
    /// NameDescription with additional Setting
    /// </summary>
    public class ChecklistSettingItem : NameDescription
    {
        /// <summary>
        /// Setting if the checklist item should be checked in the wizard or not
        /// </summary>
        public bool Checked { get; set; }
    }
}
