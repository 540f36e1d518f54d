/*
 * The access token, read from and written to JSON under the name access_token.
 */
using Newtonsoft.Json;

namespace Scope.MLog.Installer.Core.Models
{
    public class Token
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }
    }
}
