/*
 * Shows a page bound to an inventory list view model built from a value passed in at construction,
 * and replaces that view model each time the page appears.
 */
using ImageCapture.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ImageCapture.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventoryListPage : ContentPage
    {
        string entered_string { get; set; }
        public InventoryListPage(String enteredvalue)
        {
            entered_string = enteredvalue;
            BindingContext = new InventoryListViewModel(enteredvalue);
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // A new view model replaces the constructor's one on every appearance, including the
            // first, so each showing binds to a freshly built instance.
            BindingContext = new InventoryListViewModel(entered_string);
            base.OnAppearing();
        }
    }
}
