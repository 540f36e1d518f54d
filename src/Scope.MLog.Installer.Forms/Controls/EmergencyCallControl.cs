/*
 * A title-bar call button. Its command and its visibility are bound to an EmergencyViewModel,
 * which is resolved from the App container when the control is created.
 */
using Scope.MLog.Installer.Forms.ViewModels;
using Xamarin.Forms;

namespace Scope.MLog.Installer.Forms.Controls
{
    /// <summary>
    /// Call button for the service provider's emergency number, shown only when there is one.
    /// </summary>
    public class EmergencyCallControl : ContentView
    {
        public EmergencyCallControl()
        {
            // The container must already be built; since view models are not single instances,
            // each control gets its own.
            BindingContext = App.Resolve<EmergencyViewModel>();

            var call = new ImageButton
            {
                StyleClass = new[] { "TitleView" },
                Source = new FontImageSource { FontFamily = "IconFont", Glyph = "\uF095", Size = 20, Color = (Color)App.Resource("ErrorColor") }
            };
            call.SetBinding(ImageButton.CommandProperty, nameof(EmergencyViewModel.EmergencyCallCommand));
            this.SetBinding(IsVisibleProperty, nameof(EmergencyViewModel.IsVisible));
            Content = call;
        }
    }
}
