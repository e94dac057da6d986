// Stand-in for the barcode scanner of ZXing.Net.Mobile.Forms, which is not served. The camera that
// feeds the scanner is a device of the phone: its platform renderer hands each decoded barcode to
// RaiseScanResult, which passes it on while the view is scanning and analysing.
using System;
using Xamarin.Forms;
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public event Action<Result> OnScanResult;
        public bool IsScanning { get; set; }
        public bool IsAnalyzing { get; set; } = true;
        public bool IsTorchOn { get; set; }

        public void RaiseScanResult(Result result)
        {
            if (IsScanning && IsAnalyzing)
                OnScanResult?.Invoke(result);
        }
    }

    public class ZXingScannerPage : ContentPage
    {
        readonly ZXingScannerView scanner = new ZXingScannerView();

        public ZXingScannerPage()
        {
            Content = scanner;
        }

        public event Action<Result> OnScanResult
        {
            add { scanner.OnScanResult += value; }
            remove { scanner.OnScanResult -= value; }
        }

        public bool IsScanning
        {
            get { return scanner.IsScanning; }
            set { scanner.IsScanning = value; }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            IsScanning = false;
            base.OnDisappearing();
        }
    }

    public class ZXingDefaultOverlay : Grid
    {
        readonly Button flash = new Button { Text = "Flash" };

        public ZXingDefaultOverlay()
        {
            flash.Clicked += (sender, e) => FlashButtonClicked?.Invoke(flash, e);
            Children.Add(flash);
        }

        public event EventHandler FlashButtonClicked;

        public bool ShowFlashButton
        {
            get { return flash.IsVisible; }
            set { flash.IsVisible = value; }
        }
    }
}
