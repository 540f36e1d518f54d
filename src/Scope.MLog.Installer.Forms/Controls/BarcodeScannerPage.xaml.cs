/*
 * Hosts a ZXing scan view that is configured to use the camera's largest resolution, and binds the
 * page to a view model taken from the app's container.
 */
using Autofac;
using Scope.MLog.Installer.Forms.ViewModels;
using Scope.MLog.Installer.Resources;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using ZXing.Mobile;

namespace Scope.MLog.Installer.Forms.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeScannerPage : BasePage
    {
        /// <summary>
        /// BindingContext copies this value once in the constructor, so assigning a new view model
        /// later does not rebind the page.
        /// </summary>
        public BarcodeScannerViewModel ViewModel { get; set; } = App.Resolve<BarcodeScannerViewModel>();

        public BarcodeScannerPage()
        {
            // Must run first, because ScanView is only created by the loaded XAML.
            InitializeComponent();
            ScanView.Options = new MobileBarcodeScanningOptions
            {
                CameraResolutionSelector = availableResolutions =>
                {
                    // Ranks resolutions by pixel count, so 1920x1080 (2,073,600) beats 1280x720
                    // (921,600); First throws if the list is empty.
                    return availableResolutions
                    .Select(r => new { PixelCount = r.Width * r.Height, Resolution = r })
                    .OrderByDescending(entry => entry.PixelCount)
                    .First().Resolution;
                }
            };

            BindingContext = ViewModel;
        }
    }
}
