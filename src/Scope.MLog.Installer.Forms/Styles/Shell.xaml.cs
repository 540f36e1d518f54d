/*
 * Code-behind for a resource dictionary whose entries are defined in XAML and loaded on
 * construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamForms.Controls;
using Scope.MLog.Installer.Forms.Controls;

namespace Scope.MLog.Installer.Forms.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Shell : ResourceDictionary
    {
        public Shell()
        {
            // Loads the XAML entries, compiled at build time per the attribute, into this
            // dictionary.
            InitializeComponent();
        }
    }
}
