using Xamarin.Forms;

namespace Scope.MLog.Installer.Forms.Styles
{
    /// <summary>
    /// Compiled with the app, so the dictionaries it merges by file name are found beside it.
    /// </summary>
    public partial class SnackBar : ResourceDictionary
    {
        public SnackBar()
        {
            InitializeComponent();
        }
    }
}
