/*
 * Switches the current thread's culture and UI culture to the given code; an unrecognised code
 * makes the CultureInfo constructor throw before either culture is changed.
 */
using System.Globalization;
using System.Threading;

namespace Scope.MLog.Installer.Forms.Services.Localization
{
    public class Localization : ILocalize
    {
        public void SetLocale(string code)
        { 
            var ci = new CultureInfo(code);
            Thread.CurrentThread.CurrentCulture.ClearCachedData();
            Thread.CurrentThread.CurrentUICulture.ClearCachedData();
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }
    }
}
