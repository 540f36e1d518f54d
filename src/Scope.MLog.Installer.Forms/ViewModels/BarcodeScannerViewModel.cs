/*
 * Turns a scanned barcode into a message and closes the scanner. The scan command drops null
 * results, and ApplyScannedValue publishes the text under "BarcodeScanned" before popping the
 * modal page through RoutingService, which must be set before either command runs.
 */
using Scope.MLog.Installer.Forms.Models;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using ZXing;
using Xamarin.Essentials;
using Scope.MLog.Installer.Forms.Services.Routing;
using Autofac;

namespace Scope.MLog.Installer.Forms.ViewModels
{
    public class BarcodeScannerViewModel
        : BaseViewModel
    {
        public IRoutingService RoutingService { get; set; }

        public ICommand ScanBarcodeCommand => new Command<Result>(res =>
        {
            if (res != null)
            {
                ApplyScannedValue(res.Text);
            }
        });

        public void ApplyScannedValue(string scannedText)
        {
            // The sender is typed as BaseViewModel, so a subscriber has to subscribe with
            // BaseViewModel and BarcodeResultModel to receive this.
            MessagingCenter.Send<BaseViewModel, BarcodeResultModel>(this, "BarcodeScanned", new BarcodeResultModel
            {
                ResultText = scannedText
            });
            // The navigation task is not awaited, so the method returns before the modal has
            // closed.
            MainThread.InvokeOnMainThreadAsync(async () => await RoutingService.GoBackModal());
        }

        public ICommand NavigateModalBackCommand => new Command(async () =>
        {
            await RoutingService.GoBackModal();
        });
    }
}
