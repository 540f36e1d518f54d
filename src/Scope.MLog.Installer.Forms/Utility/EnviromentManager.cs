using System;
using System.Threading.Tasks;
using Scope.MLog.Installer.Core;
using Xamarin.Essentials;

namespace Scope.MLog.Installer.Forms.Utility
{
    public static class EnviromentManager
    {
        /// <summary>
        /// Decided what base url should be use for this api
        /// </summary>
        /// <returns>The enviroment.</returns>
        /// <param name="username">Username.</param>
        public static async Task ResolveEnviroment(string username)
        {

            // Live is the default, and a matching suffix below overrides it. Only one suffix can
            // match a given name, since each check uses EndsWith.
            var enviromentName = "live";
            Enviroment.SetEnviroment(Installer.Core.Enviroments.Live);
            // dev evinromnet set if @dev is on username
            if (username.EndsWith("@dev", StringComparison.InvariantCultureIgnoreCase))
            {
                Enviroment.SetEnviroment(Installer.Core.Enviroments.Dev);
                enviromentName = "dev";
            }

            // test evinromnet set if @test is on username
            if (username.EndsWith("@test", StringComparison.InvariantCultureIgnoreCase))
            {
                Enviroment.SetEnviroment(Installer.Core.Enviroments.Test);
                enviromentName = "test";

            }

            // temp evinromnet set if @temp is on username
            if (username.EndsWith("@temp", StringComparison.InvariantCultureIgnoreCase))
            {
                Enviroment.SetEnviroment(Installer.Core.Enviroments.Temp);
                enviromentName = "temp";
            }

            // The environment name is persisted under "env" so it can be read back later.
            await SecureStorage.SetAsync("env", enviromentName);
        }

        /// <summary>
        /// This will chop the envriment bit of the user name so it can be used by the user throughout the system
        /// </summary>
        /// <returns>The enviroment username.</returns>
        public static string ResolveEnviromentUsername(string username)
        {
            // Strips whichever suffix is present, ignoring case, including "@live", which needs no
            // switch because Live is already the default. For example, "installer@Dev" becomes
            // "installer". LastIndexOf cuts only the trailing suffix, so "a@dev@dev" becomes "a@dev".
            var rewrText = username;

            if (username.EndsWith("@dev", StringComparison.InvariantCultureIgnoreCase))
            {
                rewrText = rewrText.Substring(0, rewrText.LastIndexOf("@dev", StringComparison.InvariantCultureIgnoreCase));
            }

            if (username.EndsWith("@test", StringComparison.InvariantCultureIgnoreCase))
            {
                rewrText = rewrText.Substring(0, rewrText.LastIndexOf("@test", StringComparison.InvariantCultureIgnoreCase));
            }

            if (username.EndsWith("@temp", StringComparison.InvariantCultureIgnoreCase))
            {
                rewrText = rewrText.Substring(0, rewrText.LastIndexOf("@temp", StringComparison.InvariantCultureIgnoreCase));
            }

            if (username.EndsWith("@live", StringComparison.InvariantCultureIgnoreCase))
            {
                rewrText = rewrText.Substring(0, rewrText.LastIndexOf("@live", StringComparison.InvariantCultureIgnoreCase));
            }

            return rewrText;
        }
    }
}
