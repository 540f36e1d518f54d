// Stand-in for the Xamarin.Essentials package: the phone dialer (a dial is written to standard output), the
// platform start and the app version.
using System;
using System.Reflection;

namespace Xamarin.Essentials
{
    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message = null) : base(message) { }
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
            {
                throw new ArgumentNullException(nameof(number));
            }
            Console.WriteLine($"[phone] dial {number}");
        }
    }

    public static class Platform
    {
        /// <summary>Takes the starting activity and its saved state; this device needs nothing from them.</summary>
        public static void Init(object activity, object bundle) { }
    }

    public static class VersionTracking
    {
        public static string CurrentVersion =>
            (Assembly.GetEntryAssembly() ?? typeof(VersionTracking).Assembly).GetName().Version.ToString();
    }
}
