/*
 * Runs the login modal. The login command checks the credentials and, on success, raises the
 * shared sync flag, starts a version check and closes the modal. The version check compares the
 * running app's "version_build" string with the one stored in Application.Current.Properties for
 * the platform and warns when the running app is older. Title maps the stored "env" value to a
 * label. The download routine attaches a toast handler before it starts a platform download.
 */
using System;
using Xamarin.Forms;
using ImageCapture.Models;
using System.Runtime.CompilerServices;
using static ImageCapture.Services.SyncHandler;
using static ImageCapture.Data.Database;
using ImageCapture.Interfaces;
namespace ImageCapture.ViewModels
{
    class LoginPageViewModel
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public Command LoginUserCommand { get; }
        public Command CancelCommand { get; }

        public LoginPageViewModel(bool reset = false)
        {

            LoginUserCommand = new Command(vm => { Log_in_user(); });
            CancelCommand = new Command(vm => { cancel_login(); });

        }

        private async void Log_in_user()
        {
            try
            {
                // Only a successful Login.Start sets the sync flag, checks the version and closes
                // the modal. A false result leaves the page open.
                if (await Login.Start(UserName, Password))
                {
                    RunSync.Start = true;
                    // check_version is async void, so it runs on its own and the modal is closed
                    // without waiting for any alert.
                    check_version();
                    await Application.Current.MainPage.Navigation.PopModalAsync();
                }
                
            }
            catch(Exception e)
            {
                e.WriteToFile(true);
            }
        }

        static string This_App_version_info
        {
            // Yields "version_build". For example, version 3 build 12 gives "3_12" on Android and
            // "I3_12" on iOS.
            get
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    // The "I" prefix marks iOS builds; the version check drops it before comparing.
                    return "I" + DependencyService.Get<IAppVersion>().GetVersion() + "_" + DependencyService.Get<IAppVersion>().GetBuild().ToString();
                }
                else
					return DependencyService.Get<IAppVersion>().GetVersion().ToString() + "_" + DependencyService.Get<IAppVersion>().GetBuild().ToString();
            }
        }
        static string Checked_app_version_info
        {
            get
            {
                try
                {
                    // Reads the stored version and build for the current platform. A missing key
                    // throws, and the fallback then returns the running app's own string, so
                    // check_version sees equal strings and shows nothing.
                    return Device.RuntimePlatform == Device.iOS ? Application.Current.Properties["ios_version"].ToString() + "_" + Application.Current.Properties["ios_build"].ToString() : Application.Current.Properties["android_version"].ToString() + "_" + Application.Current.Properties["android_build"].ToString();
                }
                catch (Exception e)
                {
                    e.WriteToFile(true);
                    return This_App_version_info;
                }
            }
        }
        public static async void check_version()
        {
            try
            {
                // The two strings are compared as whole text first. Only a difference leads to the
                // numeric check below.
                if (This_App_version_info != Checked_app_version_info)
                {

                //compare version
                string[] version = This_App_version_info.Split('_');
                // Drops the "I" prefix of iOS builds only, so every digit of the version is
                // compared.
                int current_version = int.Parse(version[0].TrimStart('I'));
				int current_build = int.Parse(version[1]);
				string[] checked_version = Checked_app_version_info.Split('_');
				int checked_version_number = int.Parse(checked_version[0].TrimStart('I'));
				int checked_build = int.Parse(checked_version[1]);

				// The version is compared first, then the build. Running "2_15" against a stored
				// "2_17" warns, while "3_1" against "2_9" does not, even though build 1 is below
				// 9.
				if (current_version < checked_version_number)
				{
					await App.Current.MainPage.DisplayAlert("Warning", "The current version of this app is old.", "OK");
				}
                else if(current_version == checked_version_number)
                {
                    if(current_build < checked_build)
                    {
                        await App.Current.MainPage.DisplayAlert("Warning", "The current version of this app is old.", "OK");
                    }
                }

            }
            }
            catch (Exception e)
            {
                // Any parse failure ends here with the longer update alert, for example a part
                // that is not a whole number or a string with no "_".
                e.WriteToFile(true);
                await App.Current.MainPage.DisplayAlert("Warning", "The current version of this app is old. Please download the update.", "OK");
            }
        }
        static void Download_new_version()
        {

            // The handler is attached before the download starts, so its toast reports whether the
            // file was saved.
            DependencyService.Get<IDownloadAPK>().OnFileDownloaded += OnFileDownloaded;
            DependencyService.Get<IDownloadAPK>().DownloadFile("", "AW_Downloads");
        }
        static void OnFileDownloaded(object sender, DownloadEventArgs e)
        {
            if (e.FileSaved)
            {
                DependencyService.Get<IToast>().Alert("New Application saved successfully!");
            }
            else
            {
                DependencyService.Get<IToast>().Alert("Error while saving new application file");
            }
        }

    public string Title
    {
        get
        {
            try
            {
                
                // The values -1, 1, 2 and 3 map to labels, and any other value gives a single
                // space. A missing "env" key ends in the catch, which returns an empty string.
                string env = Application.Current.Properties["env"].ToString();
                    if (env == "-1")
                    {
                        return "(NEW)";
                    }
                    else if (env == "1")
                    {
                        return "(DEV)";
                    }
                    else if (env == "2")
                    {
                        return "(STAGE)";
                    }
                    else if (env == "3")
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
        async void cancel_login()
        {
            // Closes the login modal without signing in.
            await Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
