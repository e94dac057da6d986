/*
 * Page whose compiled XAML layout binds to a newly created sync failure view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ImageCapture.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SyncFailurePage : ContentPage
    {
        public SyncFailurePage()
        {
            // Setting this before InitializeComponent lets the elements built from XAML inherit
            // this context.
            BindingContext = new ViewModels.SyncFailureViewModel();
            InitializeComponent();
        }
    }
}
