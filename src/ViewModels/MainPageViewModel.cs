using static ImageCapture.Data.Database.Tables;
using ImageCapture.Interfaces;
using ImageCapture.Models;
using ImageCapture.Views;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
namespace ImageCapture.ViewModels
{
    /// <summary>
    /// View model for the home page; exposes the navigation and logout commands and the environment
    /// title.
    /// </summary>
    class MainPageViewModel : INotifyPropertyChanged
    {
        string title;
        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged([CallerMemberName]string PropertyName = null)
        {        
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));
        }

        //Answering logic if or if not to show buttons.
        public Command CaptureImagesCommand { get; }
        public Command SyncImagesCommand { get; }
        public Command SettingsCommand { get; }
        public Command ExitCommand { get; }

        /// <summary>
        /// Null on iOS, so any label bound to this shows no text there; other platforms show
        /// "Exit".
        /// </summary>
        public string Exit
        {
            get
            {
                if (Device.RuntimePlatform == "iOS")
                    return null;
                else
                    return "Exit";


            }
        }
        //Call title load
        public void loadTitle()
        {
            // Raises PropertyChanged, so a bound title refreshes even when the value is unchanged.
            Title = title_env();
        }
        //Check for enviromental variable in forms and show if we are on new, dev, etc... Gets called on all main pages.
        public string title_env()
        {
            try
            {
                if (Application.Current.Properties["env"].ToString() == "-1")
                    return "(NEW)";
                else if (Application.Current.Properties["env"].ToString() == "1")
                    return "(DEV)";
                else if (Application.Current.Properties["env"].ToString() == "2")
                    return "(STAGE)";
                else if (Application.Current.Properties["env"].ToString() == "3")
                    return "(DEMO)";
                else
                    return " ";
            }
            catch (Exception) { return ""; }
       }

        public MainPageViewModel()
        {
            CaptureImagesCommand = new Command((vm) => Nav_to_CaptureImages());
            SyncImagesCommand = new Command((vm) => Nav_to_SyncImages());
            SettingsCommand = new Command((vm) => Nav_to_Settings());
            ExitCommand = new Command((vm) => exit());
            // Runs on the UI thread, which reads and saves the same properties, and sets
            // AllowFlash to true every time this view model is created.
            Device.BeginInvokeOnMainThread(() => { checkFlash(); });
        }

        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }
        public async void checkFlash()
        {
            Application.Current.Properties["AllowFlash"] = true;
        }
        //Logs out of the app
        private void exit()
        {
            DependencyService.Get<ILogout>().logout();
        }

        //Navigate to capture images page
        private async void Nav_to_CaptureImages()
        {
            
            try {
                await Application.Current.MainPage.Navigation.PushAsync(new CaptureImages());
            }
            catch (Exception) { }
        }

        //Navigate to sync images page
        private async void Nav_to_SyncImages()
        {
            try
            {
                await Application.Current.MainPage.Navigation.PushAsync(new SyncImages());
            }
            catch (Exception) { }
        }
        //Nav to Setings
        private async void Nav_to_Settings()
        {
            try
            {
                await Application.Current.MainPage.Navigation.PushAsync(new SettingsPage());
            }
            catch (Exception) { }
        }
    }
}
