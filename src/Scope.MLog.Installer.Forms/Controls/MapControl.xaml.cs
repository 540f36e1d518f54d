/*
 * Defines a Xamarin.Forms content view whose XAML markup is compiled at build time and loaded when
 * constructed.
 */
using Xamarin.Forms.Xaml;

namespace Scope.MLog.Installer.Forms.Controls
{
    #region MapControl
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapControl : Xamarin.Forms.ContentView
    {
        #region Constructor
        public MapControl()
        {
            // Builds the child views declared in the paired XAML file.
            InitializeComponent();
        }
        #endregion
    }
    #endregion
}
