/*
 * Shows the settings page, giving it a new SettingsPageViewModel as its binding context before the
 * compiled XAML loads.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ImageCapture.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        public SettingsPage()
        {
            BindingContext = new ViewModels.SettingsPageViewModel();
            InitializeComponent();
        }
    }
}
