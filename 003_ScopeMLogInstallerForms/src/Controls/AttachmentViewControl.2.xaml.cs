using Scope.MLog.Installer.Entities.Attachment;
using Scope.MLog.Installer.Forms.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Scope.MLog.Installer.Forms.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttachmentViewControl : ContentView
    {
    }
}
