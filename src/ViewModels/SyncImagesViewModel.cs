/*
 * Shows how many images still need syncing, the date and time of the last sync, and a progress
 * value, and can start a sync. The constructor reads the unsynced count and keeps it as total. It
 * subscribes to "Count" messages, each of which decrements the count and recomputes progress, and
 * it starts the sync when RunSync.Start is set. Calling removeSubscription stops those messages.
 */
using static ImageCapture.Data.Database;
using static ImageCapture.Data.Database.Tables;
using ImageCapture.Models;
using static ImageCapture.Services.SyncHandler;
using ImageCapture.Views;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using ImageCapture.Interfaces;


namespace ImageCapture.ViewModels
{
    class SyncImagesViewModel : INotifyPropertyChanged
    {
        int Number_of_images_to_sync_ = 0;
        double prog_;
        /// <summary>
        /// The unsynced count at construction, used as the fixed denominator for progress_.
        /// </summary>
        int total=0;
        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged([CallerMemberName]string PropertyName = null)
        {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));
        }

        public Command SyncCommand { get; }
        public Command SyncFilurePageCommand { get; }


        public int Number_of_images_to_sync { get { return Number_of_images_to_sync_; } set { Number_of_images_to_sync_ = value; OnPropertyChanged(nameof(Number_of_images_to_sync)); } }

        public string Sync_date
        {
            get
            {
                try
                {
                    // Reads the "DateTime" application property; a missing key or a string that
                    // cannot be parsed is caught and shown as an empty string.
                    DateTime val = Convert.ToDateTime(Application.Current.Properties["DateTime"].ToString());

               
                    // The invariant culture keeps the month/day/year order and slash separators
                    // whatever the device culture is.
                    return val.Date.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
                }
                catch (Exception) { return ""; }
                
            }
        }

        public string Title
        {
            get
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
        }

        public string Sync_time
        {
            get
            {
                try { 
                DateTime datetime = Convert.ToDateTime(Application.Current.Properties["DateTime"].ToString());
                    // TimeOfDay formats as hours, minutes and seconds, so 2:05:09 PM gives
                    // "14:05:09", with a fractional part only when the stored time has one.
                    return datetime.TimeOfDay.ToString();
                }
                catch (Exception) { return ""; }
                
            }
        }

        public double progress_
        {
            get
            {
                return prog_;
            }
            set
            {
                prog_ = value;
                OnPropertyChanged(nameof(progress_));
            }
        }

        public void removeSubscription()
        {
            // Without this call, the subscription made in the constructor keeps this view model
            // receiving "Count" messages.
            MessagingCenter.Unsubscribe<string>(this, "Count");
        }

        public SyncImagesViewModel()

        {
            Number_of_images_to_sync = TableControl.IMG.Get_unsynced_Image_count();
            // The count is read before subscribing, so the total stays fixed while the count
            // falls.
            total = Number_of_images_to_sync;
            MessagingCenter.Subscribe<string>(this, "Count", (sender) =>
            {
                UpdateCount();
            });

            SyncFilurePageCommand = new Command(vm => Go_to_failures());
            SyncCommand = new Command(vm => Go_login());

            // RunSync.Start is a shared flag that Start_Sync clears when it finishes, so a view
            // model created after the sync ends does not start it again.
            if (RunSync.Start)
            {
                try {
                    Start_Sync();
                }
                catch (Exception e) {
                    RunSync.Start = false;
                    CaughtExceptions.WriteToFile(e);
                }
                
            }
        }

        public void UpdateCount()
        {
            // The guard keeps the count at zero if more "Count" messages arrive than images were
            // counted.
            if (Number_of_images_to_sync > 0)
                Number_of_images_to_sync--;

            // With a total of 4, the first message drops the count to 3 and sets progress_ to (4 -
            // 3) / 4 = 0.25, and the fourth message gives 1.0.
            progress_ = Convert.ToDouble(total - Number_of_images_to_sync) / total;
        }
        //Run the sync progress and alert appropriately. 
        private async void Start_Sync()
        {
            DependencyService.Get<IToast>().Alert("Starting sync");
            // A sync that throws is logged and reported as incomplete, and the flag is cleared.
            bool sync_complete = false;
            try { sync_complete = await Sync.Start(); }
            catch (Exception e) { CaughtExceptions.WriteToFile(e); }
            // The error toast is shown only for a completed sync, and RunSync.error is reset so it
            // does not carry over to the next sync.
            if (sync_complete)
            {
                if (RunSync.error)
                {
                    RunSync.error = false;
                    DependencyService.Get<IToast>().Alert("The sync was completed but there were errors, check sync failures.");
                }
                else
                {
                    DependencyService.Get<IToast>().Alert("Sync completed!");
                }
            }
            else
            { 
                DependencyService.Get<IToast>().Alert("Sync Incomplete");
            }
                
            // Both values are reset whether or not the sync completed, leaving progress_ at 0 for
            // the next run.
            RunSync.Start = false;
            progress_ = 0;
        }
        private async void Go_login()
        {
            await Application.Current.MainPage.Navigation.PushModalAsync(new LoginPage(false));
        }

        private async void Go_to_failures()
        {
            await Application.Current.MainPage.Navigation.PushAsync(new SyncFailurePage());
        }
    }
}
