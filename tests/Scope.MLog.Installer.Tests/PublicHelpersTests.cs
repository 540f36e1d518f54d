/*
 * Checks the Forms project's small public helpers inside the running app started by StartedTests.
 * These are the raw-JSON property converter, AppProperties, the settable DateTimeProvider clock
 * and thread localization. AppProperties is touched on the main thread through the dispatcher.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Scope.MLog.Installer.Forms;
using Scope.MLog.Installer.Forms.Services.Localization;
using Scope.MLog.Installer.Forms.Utility;
using Xunit;
using Main = Xamarin.Forms.Platform.Android.MainThreadDispatcher;

namespace Scope.MLog.Installer.Tests
{
    /// <summary>
    /// The public helpers of the Forms part, in the app MainActivity starts.
    /// </summary>
    [Collection(MLogServerFixture.Collection)]
    public sealed class PublicHelpersTests : StartedTests
    {
        public PublicHelpersTests(MLogServerFixture fixture) : base(fixture) { }

        class Raw
        {
            /// <summary>
            /// The converter writes the string held in Value as JSON rather than as a quoted
            /// string.
            /// </summary>
            [JsonConverter(typeof(JsonPropertyConverter))]
            public object Value { get; set; }
        }

        [Fact]
        public void JsonPropertyConverterWritesTheValueAsJsonNotAsText()
        {
            // The JSON text is embedded as an object. Reading it back is not supported and throws.
            Assert.Equal("{\"Value\":{\"a\":[1,2]}}", JsonConvert.SerializeObject(new Raw { Value = "{\"a\":[1,2]}" }));
            Assert.Throws<NotSupportedException>(() => JsonConvert.DeserializeObject<Raw>("{\"Value\":1}"));
        }

        [Fact]
        public async Task AppPropertiesAreWrittenOverAndReadBack()
        {
            // The second write to "lastJob" replaces the first, and a key never written reads as
            // null.
            var read = await Main.InvokeAsync(() =>
            {
                AppProperties.WriteProperty("lastJob", 4);
                AppProperties.WriteProperty("lastJob", 12);
                return (AppProperties.GetProperty("lastJob"), AppProperties.GetProperty("missing"));
            });
            Assert.Equal((12, null), read);
        }

        [Fact]
        public void DateTimeProviderHoldsASetTimeUntilReset()
        {
            var fixedTime = new DateTime(2026, 3, 1, 8, 0, 0, DateTimeKind.Utc);
            // After SetDateTime, UtcNow returns the set value until ResetDateTime brings back the
            // real clock, which is checked within a minute either way.
            DateTimeProvider.SetDateTime(fixedTime);
            Assert.Equal(fixedTime, DateTimeProvider.UtcNow());
            DateTimeProvider.ResetDateTime();
            Assert.InRange(DateTimeProvider.UtcNow(), DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
        }

        [Fact]
        public void LocalizationPutsTheThreadInTheLanguage()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            App.Resolve<ILocalize>().SetLocale("de-DE");
            Assert.Equal(("de-DE", "de-DE"), (CultureInfo.CurrentCulture.Name, CultureInfo.CurrentUICulture.Name));
            // Restores the thread's cultures so later code on this thread does not run in German.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = culture;
        }
    }
}
