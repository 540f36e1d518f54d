/*
 * Native speech support: installing a language, optionally with a country that defaults to null,
 * and resolving a Xamarin.Essentials Locale for a language.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Scope.MLog.Installer.Forms.Services
{
    public interface INativeSpeechService
    {
        void InstallLanguageIfMissing(string language, string country = null);
        Task<Locale> GetLocale(string language);
    }
}
