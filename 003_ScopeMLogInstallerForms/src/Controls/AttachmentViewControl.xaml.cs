using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Scope.MLog.Installer.Forms.ViewModels.Interfaces;
using System;

namespace Scope.MLog.Installer.Forms.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttachmentViewControl : ContentView
    {
        public AttachmentViewControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passes the tapped attachment, taken from the recognizer's CommandParameter, to the bound
        /// view model's gallery command.
        /// </summary>
        private void ImageLayoutGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Expects a BindingContext that implements IAttachmentViewModel.
            var item = (e as TappedEventArgs).Parameter;
            (BindingContext as IAttachmentViewModel).OpenGalleryCommand.Execute(item);
        }
    }
}
