// Stand-in for the Xamarin.Essentials package: text to speech. The device offers a few locales; speaking writes
// the text and its language to standard output.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class Locale
    {
        public Locale(string language, string country)
        {
            Language = language;
            Country = country;
        }

        public string Language { get; }

        public string Country { get; }
    }

    public class SpeechOptions
    {
        public Locale Locale { get; set; }
    }

    public static class TextToSpeech
    {
        static readonly Locale[] locales =
        {
            new Locale("en", "US"), new Locale("de", "DE"), new Locale("fr", "FR"), new Locale("it", "IT")
        };

        public static Task<IEnumerable<Locale>> GetLocalesAsync() => Task.FromResult<IEnumerable<Locale>>(locales);

        public static Task SpeakAsync(string text, SpeechOptions options = null)
        {
            var locale = options?.Locale ?? locales[0];
            Console.WriteLine($"[speech {locale.Language}-{locale.Country}] {text}");
            return Task.CompletedTask;
        }
    }
}
