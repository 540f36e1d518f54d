/*
 * A keyed entry with a name and a description, as in JobCategory's lists.
 */
namespace Scope.MLog.Installer.Core.Models
{
    public class NameDescription
    {
        public string Key { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
