/*
 * Reads and writes entries in the Xamarin.Forms application property dictionary, which requires
 * Application.Current to be set. WriteProperty adds the key or overwrites its value, then asks the
 * framework to save the dictionary. GetProperty returns the stored object, which the caller must
 * cast.
 */
using Xamarin.Forms;

namespace Scope.MLog.Installer.Forms.Utility
{
    public static class AppProperties
    {
        /// <summary>
        /// Wrue Xamarin.Form Application Property
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        public static void WriteProperty(string key, object value)
        {
            if (!Application.Current.Properties.ContainsKey(key))
            {
                Application.Current.Properties.Add(key, value);
            }
            else
            {
                Application.Current.Properties[key] = value;
            }

            Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Gets Xamarin.Form Application Property
        /// </summary>
        /// <returns>The property.</returns>
        public static object GetProperty(string key)
        {
            if (Application.Current.Properties.ContainsKey(key))
            {
                return Application.Current.Properties[key];
            }

            // A missing key and a key stored with a null value both come back as null.
            return null;
        }
    }
}
