/*
 * Hosts the sync screen. It builds a new SyncImagesViewModel as its binding context each time it
 * appears and calls its removeSubscription when it disappears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Diagnostics;

namespace ImageCapture.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SyncImages : ContentPage {
        ImageCapture.ViewModels.SyncImagesViewModel SIVM;

        public SyncImages() {
            InitializeComponent();
        }

        protected override void OnAppearing() {
            // Recreated on each appearance, so every return to the page gets a new view model.
            SIVM = new ImageCapture.ViewModels.SyncImagesViewModel();
            this.BindingContext = SIVM;
            base.OnAppearing();
        }

        protected override void OnDisappearing() {
            SIVM.removeSubscription();
            base.OnDisappearing();
        }
    }
}
