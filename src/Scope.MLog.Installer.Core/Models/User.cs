/*
 * The signed-in user as Session stores it, with the user's tenant type and settings.
 */
using Scope.MLog.Installer.Core.Models.Enum;

namespace Scope.MLog.Installer.Core.Models
{
    public class User
    {
        public int Id { get; set; }
        public string Username { get; set; }
        public string Fullname { get; set; }
        public TenantType TenantType { get; set; }
        /// <summary>
        /// Null when the JSON that was read has no settings.
        /// </summary>
        public UserSettings Settings { get; set; }
    }

    public class UserSettings
    {
        public string ServiceProviderEmergencyPhoneNo { get; set; }
    }
}
