/*
 * Binds a text-to-speech engine for a requested language. Once the engine reports it is ready, it
 * selects that language's voice if the engine marks the voice's data as not installed. Separately,
 * it looks up a platform locale that matches the language part of a tag.
 */
using Android.Runtime;
using Android.Speech.Tts;
using Scope.MLog.Installer.Forms.Services;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Scope.MLog.Installer.Droid.Services
{
    public class NativeSpeechService : Java.Lang.Object, INativeSpeechService, Android.Speech.Tts.TextToSpeech.IOnInitListener
    {
        private Android.Speech.Tts.TextToSpeech textToSpeech;
        private string languageCode = "";
        private string countryCode = "";

        public async Task<Locale> GetLocale(string language)
        {
            // Only the part before the first hyphen is matched, case-insensitively: "en-US" and
            // "EN" both select the first locale whose language is "en". When nothing matches, an
            // exception is thrown.
            string lang = language.Split('-')[0];
            var locale = (from s in await Xamarin.Essentials.TextToSpeech.GetLocalesAsync()
                          where s.Language.Equals(lang, System.StringComparison.InvariantCultureIgnoreCase)
                          select s).FirstOrDefault();

            if (locale == null)
            {
                throw new System.Exception($"Locale is not available for language - {language}");
            }

            return locale;
        }

        public void InstallLanguageIfMissing(string language, string country = null)
        {
            Android.Content.Context context = Android.App.Application.Context;

            string googlePackage = "com.google.android.tts";

            // These are kept for OnInit, which runs later as the engine's callback and reads
            // languageCode there.
            languageCode = language;
            countryCode = country;

            // The engine package is named explicitly, so this service uses that engine and not the
            // user's default one. An engine bound by an earlier call is shut down first.
            textToSpeech?.Shutdown();
            textToSpeech = new Android.Speech.Tts.TextToSpeech(context, this, googlePackage);
        }

        public void OnInit([GeneratedEnum] OperationResult status)
        {
            if (status == OperationResult.Error)
            {
                textToSpeech.SetLanguage(Java.Util.Locale.Default);
            }

            if (status == OperationResult.Success)
            {
                var voices = textToSpeech.Voices;
                // The voice's language is compared exactly to the stored code, so a value such as
                // "en-US" matches no voice language like "en", and no voice is set.
                var localeVoice = voices.FirstOrDefault(s => s.Locale.Language == languageCode);

                bool localeVoiceAvailable = localeVoice != null;
                bool isMissingLanguage = localeVoiceAvailable && localeVoice.Features.Contains("notInstalled");

                if (isMissingLanguage)
                {
                    textToSpeech.SetVoice(localeVoice);
                }
            }
        }
    }
}
