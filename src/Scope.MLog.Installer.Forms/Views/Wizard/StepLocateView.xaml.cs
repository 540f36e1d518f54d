/*
 * A Xamarin.Forms content view whose constructor loads its XAML layout, compiled at build time.
 */
namespace Scope.MLog.Installer.Forms.Views.Wizard {

[Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
public partial class StepLocateView : Xamarin.Forms.ContentView {
    
    public StepLocateView() {
        // Without this call, none of the controls declared in the XAML would be created.
        this.InitializeComponent();
    }
}
}
