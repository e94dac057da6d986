/*
 * Login screen whose bindings come from a view model built with the optional reset flag, false by
 * default.
 */
namespace ImageCapture.Views
{
	[Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class LoginPage : global::Xamarin.Forms.ContentPage {
		public LoginPage(bool reset = false)
		{
			this.BindingContext = new ImageCapture.ViewModels.LoginPageViewModel(reset);
			InitializeComponent();
		}
	}
}
