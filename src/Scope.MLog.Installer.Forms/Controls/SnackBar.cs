using System.Linq;
using Xamarin.Forms;

namespace Scope.MLog.Installer.Forms.Controls
{
    /// <summary>
    /// Shows a message at the bottom of the current page in the colour of its kind, until its
    /// button closes it or another message replaces it.
    /// </summary>
    public static class SnackBar
    {
        public static void Error(string message) => Show(message, "ErrorColor");

        public static void Success(string message) => Show(message, "SuccessColor");

        public static void Info(string message) => Show(message, "InfoColor");

        public static void Warning(string message) => Show(message, "WarningColor");

        private static void Show(string message, string colorKey)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var navigation = Shell.Current?.Navigation;
                var page = navigation?.ModalStack.LastOrDefault() ?? Shell.Current?.CurrentPage;
                (page as BasePage)?.ShowSnackBar(message, (Color)App.Resource(colorKey));
            });
        }
    }
}
