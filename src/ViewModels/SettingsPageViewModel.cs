/*
 * Backs the settings page. Two commands ask for confirmation before resetting the database or
 * deleting uploaded photos. Read-only properties expose the device id, app version, environment
 * title and flashlight settings, mostly read from Application.Current.Properties. RunSync holds
 * static flags shared across the app, which the login view model sets after sign-in.
 */
using System;
using Xamarin.Forms;
using static ImageCapture.Data.Database;
using ImageCapture.Interfaces;
using ImageCapture.Models;

namespace ImageCapture.ViewModels
{
    class SettingsPageViewModel
    {
        public Command PurgeCommand { get; }
        public Command ResetCommand { get; }
        /// <summary>
        /// Looked up through DependencyService on every read.
        /// </summary>
        public string DeviceID { get { return DependencyService.Get<IDeviceID>().getDeviceID(); } }
        public SettingsPageViewModel()
        {
            

            PurgeCommand = new Command(vm => { Purge(); });
            ResetCommand = new Command(vm => { Reset(); });
        }

        public string Version
        {
            get
            {
                return Device.RuntimePlatform == Device.iOS ? DependencyService.Get<IAppVersion>().GetVersion() : DependencyService.Get<IAppVersion>().GetVersion().ToString();
            }
        }

        public string Title
        {
            get
            {
                try
                {

                    // Same "env" mapping as the login page title. A missing key gives an empty
                    // string.
                    string env = Application.Current.Properties["env"].ToString();
                    if (env == "-1")
                    {
                        return "(NEW)";
                    }
                    else if(env == "1")
                    {
                        return "(DEV)";
                    }
                    else if(env == "2")
                    {
                        return "(STAGE)";
                    }
                    else if(env == "3")
                    {
                        return "(DEMO)";
                    }
                    else
                    {
                        return " ";
                    }

                }
                catch (Exception e)
                {
                    return "";
                }
            }
        }


        /// <summary>
        /// True only when "AllowFlash" exists and holds the text "True". A missing key gives false.
        /// </summary>
        public bool FlashlightToggleEnabled { get { return Application.Current.Properties.ContainsKey("AllowFlash") && Application.Current.Properties["AllowFlash"].ToString() == "True"; } }
        public bool FlashlightToggle
        {
            get { return Application.Current.Properties.ContainsKey("FlashlightToggle") && Application.Current.Properties["FlashlightToggle"].ToString() == "True"; }
            set
            {
                // bool.ToString writes "True" or "False", which matches the text the getter
                // compares against. The save is started but not awaited.
                Application.Current.Properties["FlashlightToggle"] = value.ToString();
                Application.Current.SavePropertiesAsync();
            }
        }

        async void Reset()
        {
            // Answering "No" leaves the data untouched.
            if (await App.Current.MainPage.DisplayAlert("Warning", "Are you sure you want to reset the database?\n\nThis will remove all image capture data from this device and you will have to sign in again.", "Yes", "No"))
            {
                TableControl.DeleteAll();
                DependencyService.Get<IToast>().Alert("Database reset");
            }
        }

        async void Purge()
        {
            try
            {
                if (await App.Current.MainPage.DisplayAlert("Delete photos", "Are you sure you want to delete all uploaded photos?\n\nThis will remove all photos from this device.", "Yes", "No"))
                {
                    // Runs only after the user confirms. An exception here is logged and no toast
                    // appears.
                    TableControl.IMG.DeleteSyncedImages();
                    DependencyService.Get<IToast>().Alert("Images deleted.");
                }
            }
            catch(Exception e)
            {
                e.WriteToFile(true);
            }
        }
    }

    public static class RunSync
    {
        /// <summary>
        /// Static, so one value is shared by every page. The login view model sets it to true after
        /// a successful sign-in.
        /// </summary>
        public static bool Start { get; set; }
        public static bool error { get; set; }
    }
}
