using System;
using System.Collections.Generic;
using System.Linq;
using ImageCapture.Data;
using static ImageCapture.Data.Database;
using ImageCapture.Interfaces;
using ImageCapture.Services;
using ImageCapture.Views;
using Xamarin.Forms;
using static ImageCapture.Data.Database.Tables;
using ImageCapture.Models;

namespace ImageCapture.ViewModels
{
    /// <summary>
    /// the view model for the inventory list
    /// </summary>
    class InventoryListViewModel
    {
        /// <summary>
        /// array of all the data that will be displayed on the next page (using a search result as intermediary in between)
        /// </summary>
        public List<SearchResultData> inventory_data { get; set; }
        /// <summary>
        /// a command for use with the event handling to be used to sync
        /// </summary>
        public Command SyncCommand { get; }


        /// <summary>
        /// Backing field for the selection; setting a non-null value opens the asset page.
        /// </summary>
        SearchResultData Selected_inventory_data_ = null;
        /// <summary>
        /// function that is called when the selection changes in the selection box 
        /// </summary>
        public SearchResultData Selected_inventory_data
        {
            get
            {
                return Selected_inventory_data_;
            }
            set
            {
                Selected_inventory_data_ = value;
                // A null selection does not navigate, so clearing the list selection is harmless.
                if (Selected_inventory_data_ != null) { inventorySelected(); }
            }
        }

        public string Title
        {
            get
            {
                try
                {
                    // Throws if "env" was never stored, which the catch turns into an empty title.
                    string env = Application.Current.Properties["env"].ToString();
                    switch (env)
                    {
                        case "-1":
                            return "(NEW)";
                        case "1":
                            return "(DEV)";
                        case "2":
                            return "(STAGE)";
                        case "3":
                            return "(DEMO)";
                        default:
                            // Unknown environments get a single space, while a missing key gives
                            // an empty string.
                            return " ";
                    }                  
                }
                catch(Exception)
                {
                    return "";
                }
            }          
        }

        /// <summary>
        /// this function is called after an options is selected from the selection box and directs the user to the next page (InventoryPage)
        /// </summary>
        async private void inventorySelected()
        {
            // The asset page is opened with false, so it is not treated as a new record.
            await Application.Current.MainPage.Navigation.PushAsync(new InventoryPage(Selected_inventory_data_.AssetNumber, false));
        }

        /// <summary>
        /// constructor in the InventoryListViewModel class
        /// </summary>
        /// <param name="searched_string">the string used to search through the inventory locally to edit</param>
        public InventoryListViewModel(string searched_string)
        {
            SyncCommand = new Command((vm) =>
            {
                Sync();
            });
            // The connection is closed in the finally block even if the search or a count fails.
            var con = Database.ConnectToDatabase();
            inventory_data = new List<SearchResultData>();
            try
            {              
                // Builds the list of locally stored assets matching the search, each with its
                // photo count.
                List<Inventory_table> inventory = TableControl.Inventory.search_on_assetnumber(searched_string, con).ToList();
                foreach (var record in inventory)
                {
                    SearchResultData data = new SearchResultData
                    {
                        AssetNumber = record.AssetNumber,
                        ImageCount = TableControl.IMG.getimagescount(record.AssetNumber, con),                       

                    };
                    // Only assets with at least one photo are listed; an asset with zero photos is
                    // deleted from the local inventory table while the list is being built.
                    if (data.ImageCount >= 1)
                    {
                        inventory_data.Add(data);
                    }
                    else
                    {
                        TableControl.Inventory.Delete_where_assetnumber_equal_x(record.AssetNumber);
                    }
                }
            }
            catch(Exception e)
            {
                // Errors are logged to a file and the list keeps whatever rows were added before
                // the failure.
                CaughtExceptions.WriteToFile(e);
            }
            finally
            {
                Database.CloseDatabase(con);
            }
        }

        async private void Sync()
        {
            await Application.Current.MainPage.Navigation.PushAsync(new SyncImages());
        }
    }

    /// <summary>
    /// used for initial loading of the inventory list view
    /// </summary>
    public class SearchResultData
    {
        /// <summary>
        /// holds the asset numbers of the locally stored inventory
        /// </summary>
        public string AssetNumber { get; set; }
        /// <summary>
        /// holds the amounts of images stores on a locally stored inventory
        /// </summary>
        public int ImageCount { get; set; }
    }
}
