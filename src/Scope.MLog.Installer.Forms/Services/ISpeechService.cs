/*
 * Speaks text aloud, with an overload that also takes a language.
 */
using System.Threading.Tasks;

namespace Scope.MLog.Installer.Forms.Services
{
    public interface ISpeechService
    {
        Task Speak(string text);
        Task Speak(string text, string language);
    }
}
