/*
 * Main screen bound to one view model, which is kept in a field so it can be reused when the page
 * appears.
 */
namespace ImageCapture.Views
{
	[Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class MainPage : global::Xamarin.Forms.ContentPage {
		ImageCapture.ViewModels.MainPageViewModel MPVM;
		
		public MainPage ()
		{
			MPVM = new ImageCapture.ViewModels.MainPageViewModel();
			this.BindingContext = MPVM;
			InitializeComponent ();
		}
		
		protected override void OnAppearing ()
		{
			// The title reloads on every appearance, not just at construction.
			MPVM.loadTitle();
			
			base.OnAppearing();
		}
	}
}
