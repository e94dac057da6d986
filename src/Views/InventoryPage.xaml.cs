/*
 * Builds the inventory page's view model from an optional name and new-record flag, then loads the
 * compiled XAML layout.
 */
using ImageCapture.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ImageCapture.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventoryPage : ContentPage
    {
        public InventoryPage(string name = null,
                             bool new_record = false)
        {
            // The context is assigned before InitializeComponent, so XAML bindings attach to this
            // view model as they are created.
            BindingContext = new InventoryPageViewModel(name, new_record);
            InitializeComponent();
        }
    }
}
