// Stand-in for the Xamarin.Essentials package: the device's network state, switched on and off by the phone stand-in or a test.
namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        None,
        Internet
    }

    public static class Connectivity
    {
        /// <summary>What the device's network offers now; set it to None to take the device offline.</summary>
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }
}
