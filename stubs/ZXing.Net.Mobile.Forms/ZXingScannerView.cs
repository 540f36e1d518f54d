// Stand-in for the ZXing.Net.Mobile.Forms package: the scanner view and its overlay. The device's camera is
// shown a code with CameraSees (the phone stand-in's `scan TEXT`); the view draws it as a QR code frame at the
// camera resolution its options choose and decodes that frame with ZXing.Net, as the real camera path would.
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using ZXing.Common;
using ZXing.Mobile;

namespace ZXing.Mobile
{
    public class CameraResolution
    {
        public int Width { get; set; }

        public int Height { get; set; }
    }

    public class MobileBarcodeScanningOptions
    {
        /// <summary>Picks one of the camera's resolutions; without it the smallest is used.</summary>
        public Func<List<CameraResolution>, CameraResolution> CameraResolutionSelector { get; set; }
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        static readonly List<WeakReference<ZXingScannerView>> scanners = new List<WeakReference<ZXingScannerView>>();

        public static readonly BindableProperty ScanResultCommandProperty =
            BindableProperty.Create(nameof(ScanResultCommand), typeof(ICommand), typeof(ZXingScannerView));

        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false);

        public static readonly BindableProperty IsAnalyzingProperty =
            BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true);

        public ZXingScannerView()
        {
            lock (scanners) scanners.Add(new WeakReference<ZXingScannerView>(this));
        }

        public event Action<Result> OnScanResult;

        public ICommand ScanResultCommand
        {
            get => (ICommand)GetValue(ScanResultCommandProperty);
            set => SetValue(ScanResultCommandProperty, value);
        }

        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        public bool IsAnalyzing
        {
            get => (bool)GetValue(IsAnalyzingProperty);
            set => SetValue(IsAnalyzingProperty, value);
        }

        public MobileBarcodeScanningOptions Options { get; set; } = new MobileBarcodeScanningOptions();

        /// <summary>
        /// The camera of the scanner on screen (the newest one that scans, analyzes and is shown in the running
        /// application) sees text. False when no scanner is looking.
        /// </summary>
        public static bool CameraSees(string text)
        {
            ZXingScannerView shown = null;
            lock (scanners)
            {
                scanners.RemoveAll(w => !w.TryGetTarget(out _));
                foreach (var weak in scanners)
                {
                    if (weak.TryGetTarget(out var view) && view.IsScanning && view.IsAnalyzing && view.IsOnScreen())
                    {
                        shown = view;
                    }
                }
            }
            return shown != null && shown.See(text);
        }

        /// <summary>This view's camera sees text; it reports a result only while scanning and analyzing.</summary>
        public bool See(string text)
        {
            if (!IsScanning || !IsAnalyzing || string.IsNullOrEmpty(text))
            {
                return false;
            }
            var result = Decode(Frame(text, ChooseResolution()));
            if (result == null)
            {
                return false;
            }
            OnScanResult?.Invoke(result);
            var command = ScanResultCommand;
            if (command?.CanExecute(result) == true)
            {
                command.Execute(result);
            }
            return true;
        }

        bool IsOnScreen()
        {
            Element element = this;
            while (element.Parent != null)
            {
                if (element is VisualElement visual && !visual.IsVisible) return false;
                element = element.Parent;
            }
            return element is Application;
        }

        CameraResolution ChooseResolution()
        {
            var offered = new List<CameraResolution>
            {
                new CameraResolution { Width = 640, Height = 480 },
                new CameraResolution { Width = 1280, Height = 720 },
                new CameraResolution { Width = 1920, Height = 1080 }
            };
            return Options?.CameraResolutionSelector?.Invoke(offered) ?? offered[0];
        }

        // A grey camera frame with the code as the camera would see it, centered and scaled to fit.
        static RGBLuminanceSource Frame(string text, CameraResolution resolution)
        {
            var hints = new Dictionary<EncodeHintType, object> { [EncodeHintType.CHARACTER_SET] = "UTF-8" };
            var code = new MultiFormatWriter().encode(text, BarcodeFormat.QR_CODE, resolution.Width, resolution.Height, hints);
            var pixels = new byte[code.Width * code.Height];
            for (var y = 0; y < code.Height; y++)
            {
                for (var x = 0; x < code.Width; x++)
                {
                    pixels[y * code.Width + x] = code[x, y] ? (byte)0 : (byte)255;
                }
            }
            return new RGBLuminanceSource(pixels, code.Width, code.Height, RGBLuminanceSource.BitmapFormat.Gray8);
        }

        static Result Decode(LuminanceSource frame) =>
            new MultiFormatReader().decode(new BinaryBitmap(new HybridBinarizer(frame)),
                new Dictionary<DecodeHintType, object> { [DecodeHintType.CHARACTER_SET] = "UTF-8" });
    }

    /// <summary>The frame drawn over the camera, with its hint text on top.</summary>
    public class ZXingDefaultOverlay : Grid
    {
        public static readonly BindableProperty TopTextProperty =
            BindableProperty.Create(nameof(TopText), typeof(string), typeof(ZXingDefaultOverlay), null);

        public ZXingDefaultOverlay()
        {
            var top = new Label { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Center };
            top.SetBinding(Label.TextProperty, new Binding(nameof(TopText), source: this));
            Children.Add(top);
        }

        public string TopText
        {
            get => (string)GetValue(TopTextProperty);
            set => SetValue(TopTextProperty, value);
        }
    }
}
