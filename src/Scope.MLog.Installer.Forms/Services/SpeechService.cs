/*
 * Speaks text through Xamarin.Essentials text-to-speech, either with the default voice or with a
 * locale that the injected platform service resolves from a language string.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Scope.MLog.Installer.Forms.Services
{
    public class SpeechService : ISpeechService
    {
        private readonly INativeSpeechService nativeSpeech;

        public SpeechService(INativeSpeechService nativeSpeech) {
            this.nativeSpeech = nativeSpeech;
        }

        public async Task Speak(string text) {
            await TextToSpeech.SpeakAsync(text);
        }
        public async Task Speak(string text, string language) {

            // Whatever locale the platform service returns is passed unchanged into the speech
            // options.
            var locale = await this.nativeSpeech.GetLocale(language);

            await TextToSpeech.SpeakAsync(text, options: new SpeechOptions {
                Locale = locale
            });

        }
    }
}
