/*
 * Lists images whose sync failed and lets the user re-upload one of them or all of them. The
 * constructor loads the failed images into bad_inv. Picking an item sets Selected_error_data,
 * which asks for confirmation and uploads that image. SyncAllCommand uploads the whole list in
 * order. After each successful upload the list is rebuilt without that image and bad_inv is
 * reassigned, so the change notification reaches the view.
 */
using static ImageCapture.Data.Database.Tables;
using static ImageCapture.Data.Database;
using ImageCapture.Models;
using static ImageCapture.Services.SyncHandler;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Newtonsoft.Json;
using Xamarin.Forms;
using ImageCapture.Interfaces;

namespace ImageCapture.ViewModels
{
    class SyncFailureViewModel : INotifyPropertyChanged
    {
        IEnumerable<Images_table> bad_inv_ = new List<Images_table>();
        Images_table Selected_error_data_ = null;
        public ICommand SyncAllCommand { get; }
        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged([CallerMemberName]string PropertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));
        }
        /// <summary>
        /// Only the setter raises PropertyChanged, so updates must replace the whole sequence
        /// rather than change it in place.
        /// </summary>
        public IEnumerable<Images_table> bad_inv { get { return bad_inv_; } set { bad_inv_ = value; OnPropertyChanged(nameof(bad_inv)); } }
        //Show title
        public string Title
        {
            get
            {
                try
                {
                    // The "env" application property maps "-1" to "(NEW)", "1" to "(DEV)", "2" to
                    // "(STAGE)" and "3" to "(DEMO)". Any other value gives a single space, and a
                    // missing key throws and gives an empty string.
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

        public Images_table Selected_error_data {
            get { return Selected_error_data_; }
            set {
                Selected_error_data_ = value;
                // Setting null does not prompt, but any non-null value starts the confirmation,
                // even the same item set again.
                if(Selected_error_data_ != null)
                {
                    error_Selected();
                }
            }
        }

        public SyncFailureViewModel()
        {
            SyncAllCommand = new Command(vm => SyncAll());
            // If loading fails, the error is logged and bad_inv stays an empty list.
            try {
                bad_inv = TableControl.IMG.Get_error_inventory();
            }
            catch (Exception e) { CaughtExceptions.WriteToFile(e); }
        }

        public async void  error_Selected()
        {
            // Answering No leaves the image listed and does nothing else.
            bool accept = await Application.Current.MainPage.DisplayAlert("Alert", "Would you like to re-sync this image?", "Yes", "No");
            if (accept) { 
                try
                {
                    // The image is removed from the list only after its upload succeeds. A failed
                    // upload leaves it listed; the upload itself reports the error.
                    if (!await Sync.Upload_unsynced_assets(Selected_error_data)) return;
                    // Copying to a new list and reassigning it makes the bad_inv setter notify the
                    // view.
                    var remaining = bad_inv.ToList();
                    remaining.Remove(Selected_error_data);
                    bad_inv = remaining;
                    DependencyService.Get<IToast>().Alert("Image re-synced");
                }
                catch (Exception e)
                {
                    //Don't show message just log it.
                    CaughtExceptions.WriteToFile(e);
                }
            }
        }

        public async void SyncAll()
        {
            bool accept = await Application.Current.MainPage.DisplayAlert("Alert", "Would you like to re-sync all images?", "Yes", "No");
            if (accept)
            {
                // Count() on an empty list gives 0, so the user gets a message instead of the
                // start and complete toasts.
                if(bad_inv.Count() > 0)
                {
                    try {
                        DependencyService.Get<IToast>().Alert("Inventory re-sync started");
                        // The loop enumerates the sequence held when it started. Each removal
                        // builds a new list, so that sequence is never modified while it is
                        // enumerated.
                        foreach (var record in bad_inv) {
                            // Uploads run one after another. The first failed upload stops the
                            // loop, and images already sent stay removed from the list.
                            if (!await Sync.Upload_unsynced_assets(record)) throw new Exception("Unable to sync image " + record.filename);
                            var remaining = bad_inv.ToList();
                            remaining.Remove(record);
                            bad_inv = remaining;
                        }
                        DependencyService.Get<IToast>().Alert("Inventory re-sync complete");
                    }
                    catch (Exception) {
                        // Any failure, including the exception thrown inside the loop, ends the
                        // loop here with a single toast, and the exception is not logged.
                        DependencyService.Get<IToast>().Alert("Unable to sync all images.");
                    }
                }
                else
                {
                    DependencyService.Get<IToast>().Alert("There are no images in the list to be synced.");
                }
                
            }

        }
    }
}
