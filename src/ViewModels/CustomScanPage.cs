/*
 * Shows a full-screen barcode scanner with ZXing's default overlay on top. When the first code is
 * read, the page closes and passes the decoded text on through MessagingCenter. The text goes out
 * as "Inv" when the constructor argument is "Inv" and as "Loc" otherwise. Scanning runs only while
 * the page is on screen, and the overlay's flash button switches the torch.
 */
using System;
using static ImageCapture.Data.Database;
using ZXing;
using ZXing.Net.Mobile.Forms;
using ImageCapture.Models;
using Xamarin.Forms;

namespace ImageCapture.ViewModels
{
    internal class CustomScanPage : ContentPage
    {
        private ZXingScannerView zxing;
        private ZXingDefaultOverlay overlay;

        public CustomScanPage(string loc)
        {
            Title = "Scan Page";

            zxing = new ZXingScannerView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                AutomationId = "zxingScannerView",
            };
            // Navigation and messaging are queued onto the main thread through
            // BeginInvokeOnMainThread instead of running in this handler directly.
            zxing.OnScanResult += (result) =>
            {
                // Analysis stops at the first result, before the pop is queued, so further frames
                // cannot raise more results and navigate back again.
                zxing.IsAnalyzing = false;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PopAsync();
                    // The message is sent only after the pop finishes, so the page underneath is
                    // back on top when it arrives. Any loc other than exactly "Inv", null
                    // included, goes out as "Loc".
                    if(loc == "Inv")
                    {
                        // The scanned string is the sender and "Inv" is the message name, so
                        // subscribers must subscribe with string as the sender type.
                        MessagingCenter.Send(result.Text, "Inv");
                    }
                    else
                    {
                        MessagingCenter.Send(result.Text, "Loc");
                    }
                });
            };

            overlay = new ZXingDefaultOverlay
            {
                ShowFlashButton = true,
                AutomationId = "zxingDefaultOverlay",
            };

            overlay.FlashButtonClicked += (sender, e) =>
            {
                zxing.IsTorchOn = !zxing.IsTorchOn;
            };

            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            grid.Children.Add(zxing);
            // The overlay is added after the scanner in the same grid cell, so it is drawn on top
            // of the camera view.
            grid.Children.Add(overlay);

            Content = grid;
        }

        /// <summary>
        /// Waits half a second and then turns the torch on only if it is off. Being async void,
        /// callers cannot await it or see its exceptions.
        /// </summary>
        public async void turnonflash()
        {
            await System.Threading.Tasks.Task.Delay(500);
            if(!zxing.IsTorchOn)
            {
                zxing.IsTorchOn = true;
            }

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Scanning is started on appear and stopped on disappear so the camera runs only while
            // this page is visible.
            zxing.IsScanning = true;



        }

        protected override void OnDisappearing()
        {
            zxing.IsScanning = false;

            base.OnDisappearing();
            
        }
    }
}
