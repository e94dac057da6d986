/*
 * Page code-behind that makes its own view model the binding context and, each time the page
 * appears, clears the asset number and focuses that entry.
 */
using ImageCapture.Models;
using ImageCapture.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ImageCapture.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CaptureImages : ContentPage
    {        
        CaptureImagesViewModel vm { get; set; }

        public CaptureImages()
        {
            vm = new CaptureImagesViewModel();
            // Set before InitializeComponent, so the XAML bindings resolve against this view
            // model.
            BindingContext = vm;
            
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // Runs on every appearance, including returning from another page.
            vm.clearAssetNumber();
            this.assetNumber.Focus();
            base.OnAppearing();
        }

    }
}
