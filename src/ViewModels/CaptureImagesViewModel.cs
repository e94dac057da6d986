/*
 * Drives the asset lookup screen. An asset number that is typed or scanned into AssetNumber is
 * searched in the local inventory table, and the number of matches decides whether to offer a new
 * record, open one record or open a list. Scanning uses either a custom scan page that replies
 * through MessagingCenter or the ZXing scanner page, chosen by two stored flags. Both routes end
 * by setting AssetNumber and calling Search. The sync command clears the navigation stack before
 * it shows the sync page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

using ImageCapture.Data;
using static ImageCapture.Data.Database;
using static ImageCapture.Data.Database.Tables;
using ImageCapture.Views;
using ImageCapture.Models;

namespace ImageCapture.ViewModels {
    class CaptureImagesViewModel : INotifyPropertyChanged {
        private void OnPropertyChanged([CallerMemberName] string PropertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));
        public event PropertyChangedEventHandler PropertyChanged;
        public Command ScanCommand { get; }
        public Command SearchCommand { get; }
        public Command SyncCommand { get; }

        /// <summary>
        /// Gives the label for the environment stored under "env" in
        /// Application.Current.Properties. An unlisted value gives a single space, and a missing
        /// key throws and gives an empty string.
        /// </summary>
        public string Title {
            get {
                try {
                    string env = Application.Current.Properties["env"].ToString();

                    if (env == "-1") {
                        return "(NEW)";
                    } else if (env == "1") {
                        return "(DEV)";
                    } else if (env == "2") {
                        return "(STAGE)";
                    } else if (env == "3") {
                        return "(DEMO)";
                    }
                    return " ";
                } catch (Exception) {
                    return "";
                }
            }
        }

        private string AssetNumber_;

        public string AssetNumber {
            get => AssetNumber_;
            set {
                AssetNumber_ = value;
                // Raises the change so bound views refresh when Search or a scan sets the value in
                // code.
                OnPropertyChanged("AssetNumber");
            }
        }

        public void clearAssetNumber() {
            AssetNumber = "";
        }

        public CaptureImagesViewModel() {
            SearchCommand = new Command((object vm) => {
                Search();
            });
            ScanCommand = new Command((object vm) => {
                Scan();
            });
            SyncCommand = new Command((object vm) => {
                Nav_to_SyncImages();
            });
        }

        private async void Nav_to_SyncImages() {
            try {
                // Popping to root first puts the sync page directly above the root instead of on
                // top of the current page. Navigation exceptions are swallowed.
                await Application.Current.MainPage.Navigation.PopToRootAsync();
                await Application.Current.MainPage.Navigation.PushAsync(new Views.SyncImages());
            } catch (Exception) {

            }
        }

        /// <summary>
        /// True only when both stored properties read "True". If either key is missing, the lookup
        /// throws and the ZXing route is used.
        /// </summary>
        bool Flashon {
            get {
                try {
                    return Application.Current.Properties["FlashlightToggle"].ToString() == "True" &&
                        Application.Current.Properties["AllowFlash"].ToString() == "True";
                } catch (Exception) {

                    return false;
                }
            }
        }

        private async void Scan() {
            if (Flashon) {
                var cScan = new CustomScanPage("Loc");
                try {
                    // Dropping any earlier "Loc" subscription before subscribing keeps repeated
                    // scans from running Search more than once for a result.
                    MessagingCenter.Unsubscribe<string>(this, "Loc");
                } catch (Exception) { }
                MessagingCenter.Subscribe<string>(this, "Loc", (sender) => {
                    // Unsubscribing inside the handler means each subscription handles only the
                    // first "Loc" message.
                    MessagingCenter.Unsubscribe<string>(this, "Loc");
                    AssetNumber = sender;
                    Search();
                });
                await Application.Current.MainPage.Navigation.PushAsync(cScan);
            } else {
                var scanPage = new ZXingScannerPage();
                await Application.Current.MainPage.Navigation.PushAsync(scanPage);
                // The handler stops the camera, then pops the scanner and searches on the main
                // thread.
                scanPage.OnScanResult += (result) => {
                    // Stop scanning
                    scanPage.IsScanning = false;
                    // Pop the page and search for the result
                    Device.BeginInvokeOnMainThread(async () => {
                        await Application.Current.MainPage.Navigation.PopAsync();
                        AssetNumber = result.Text;
                        Search();
                    });
                };
            }
        }

        async private void Search() {
            AssetNumber = AssetNumber?.Trim();
            var db = Database.ConnectToDatabase();
            try {
                IEnumerable<Inventory_table> inv = TableControl.Inventory.search_on_assetnumber(AssetNumber, db);
                // With zero matches, a non-empty number offers to create the record and open it,
                // and declining clears the field. An empty or null number only shows an error.
                if (inv.Count() < 1) {
                    if (AssetNumber != "" && AssetNumber != null) {
                        var resultans = await Application.Current.MainPage.DisplayAlert("New Inventory", "Do you want to add a new record for this inventory?", "Yes", "No");
                        if (resultans) {
                            TableControl.Inventory.create_inventory(AssetNumber);
                            await Application.Current.MainPage.Navigation.PushAsync(new InventoryPage(AssetNumber, false));
                        } else {
                            clearAssetNumber();
                        }
                    } else {
                        await Application.Current.MainPage.DisplayAlert("Error", "Please enter an AssetNumber value.", "Yes");
                    }
                } else if (inv.Count() == 1 && AssetNumber != "" && AssetNumber != null) {
                    await Application.Current.MainPage.Navigation.PushAsync(new InventoryPage(inv.First().AssetNumber, false));
                } else {
                    await Application.Current.MainPage.Navigation.PushAsync(new InventoryListPage(AssetNumber));
                }
            } catch (Exception ex) {
                Database.CloseDatabase(db);
                // Failures are logged through CaughtExceptions.WriteToFile and are not shown to
                // the user.
                CaughtExceptions.WriteToFile(ex, true, 194, "Search");
            } finally {
                Database.CloseDatabase(db);
            }
            
        }
    }
}
