/*
 * Backs the photo page for one asset, kept in AssetName. On construction it loads the asset's
 * stored images into image_sources, giving each a number from counter. Capture takes a photo,
 * checks it against the max_images application property, stores it and appends it. Delete asks for
 * confirmation, finds the entry by its number, then either refuses or removes it from both the
 * collection and the database. Setting Selected_image also starts Delete, and the running flag
 * keeps a second confirmation prompt from opening while one is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using ImageCapture.Services;
using ImageCapture.Interfaces;
using Plugin.Connectivity;
using static ImageCapture.Data.Database;
using ImageCapture.Views;
using static ImageCapture.Data.Database.Tables;
using ImageCapture.Models;

namespace ImageCapture.ViewModels
{
    public class InventoryPageViewModel
    {
        #region Private Fields
        /// <summary>
        /// Backing field for Selected_image; it keeps the last non-null selection.
        /// </summary>
        public ImageData Selected_image_ = null;
        public Command CaptureCommand { get; }
        public Command DoneCommand { get; }
        public Command SyncCommand { get; }
        public Command DeleteCommand { get; }
        /// <summary>
        /// Next value to hand out for an ImageData; it only grows, so no two photos share a value.
        /// </summary>
        int counter;
        public int img { get; set; }
        public ObservableCollection<ImageData> image_sources { get; set; }
        /// <summary>
        /// Selecting an image starts the delete prompt for its value instead of opening it. A null
        /// value is ignored, so clearing the selection neither deletes anything nor resets the
        /// field.
        /// </summary>
        public ImageData Selected_image
        {
            get
            {
                return Selected_image_;
            }
            set
            {
                if(value != null)
                {
                    Selected_image_ = value;
                    Delete(Selected_image.value);
                }
            }
        }
        public string AssetName { get; set; }
        /// <summary>
        /// Holds the last parameter passed to Delete.
        /// </summary>
        public object param { get; set; }
        public Images_table img_data { get; set; }

        /// <summary>
        /// True while a delete confirmation is open. Delete returns at once while it is set.
        /// </summary>
        bool running = false;
        /// <summary>
        /// Returns the stored max_images value as text, or "0" if the key is missing or reading it
        /// throws.
        /// </summary>
        public string max_length
        {
            get
            {
                try
                {
                    return Application.Current.Properties["max_images"].ToString();
                }
                catch (Exception)
                {
                    return "0";
                }
            }
        }

        /// <summary>
        /// Maps the stored env code to a label: " " for an unknown code, "" if the property is
        /// missing.
        /// </summary>
        public string Title
        {
            get
            {
                try
                {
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
                            return " ";
                    }
                }
                catch (Exception)
                {
                    return "";
                }
            }          
        }
        #endregion

        #region Constructors

        /// <summary>
        /// AssetName is set before SetImages because SetImages queries images by that name.
        /// </summary>
        public InventoryPageViewModel(string name = null, bool new_record = false)
        {
            CaptureCommand = new Command((vm) => {
                Capture();
            });
            DoneCommand = new Command((vm) => {
                Done();
            });
            SyncCommand = new Command((vm) =>
            {
                Sync();
            });
            
            // The command parameter goes straight to Delete, which parses its ToString() as an
            // int. It must therefore be an ImageData value or that number as text.
            DeleteCommand = new Command((parameter) => {
                Delete(parameter);
            });
            
            image_sources = new ObservableCollection<ImageData>();
            AssetName = name;
            SetImages();                     
        }
        #endregion

        async void Sync()
        {
            await Application.Current.MainPage.Navigation.PushAsync(new SyncImages());
        }

        async void Delete(object parameter)
        {

            if (running == false)
            {
                running = true;
                param = parameter;

                // The prompt is awaited, so running stays true the whole time it is on screen.
                var confirm = await Application.Current.MainPage.DisplayAlert("Delete photo", "Are you sure you want to delete this photo?" +
                        "\n\n" + "This will remove the photos from this device.", "Yes", "No");
                if (confirm)
                {

                    // First throws if no entry has this value, and Int32.Parse throws on
                    // non-numeric text.
                    ImageData toDelete = image_sources.Where(c => c.value == Int32.Parse(parameter.ToString())).First();
                    var need_to_check = ImageCapture.Data.Database.TableControl.IMG.GetImageData(toDelete);
                    // A record with Sync_attempted true and Sync_successful 0 is kept, and the
                    // toast reports it as synced. Any other combination is deleted.
                    if (need_to_check.Sync_attempted == true && need_to_check.Sync_successful == 0)
                    {
                        Xamarin.Forms.DependencyService.Get<IToast>(DependencyFetchTarget.GlobalInstance).Alert("The photo has been synced and is not able to be deleted.");
                    }
                    else
                    {
                        image_sources.Remove(toDelete);
                        TableControl.IMG.DeleteImage(toDelete);
                    }
                    

                }
                // Cleared after both answers, so "No" also allows the next delete.
                running = false;
            }
            
        }

        /// <summary>
        /// CaptureImage returns "" when no photo is taken, and nothing else happens then. The same
        /// ImageHandling instance becomes the new entry's source.
        /// </summary>
        async void Capture()
        {
            ImageHandling imageClass = new ImageHandling();
            var photo = await imageClass.CaptureImage(this, new EventArgs());

            if(photo != "")
            {
                // With max_images "5" and 5 photos shown, the next photo would be the sixth and is
                // refused; a non-numeric value makes long.Parse throw.
                if (image_sources.Count+1 > long.Parse(max_length))
                {
                    // "0" comes from the fallback or a stored zero. Every photo is then refused
                    // and the user is told to sync.
                    if (max_length == "0")
                    {
                        Xamarin.Forms.DependencyService.Get<IToast>(DependencyFetchTarget.GlobalInstance).Alert("Please sync to update max count.");
                    }
                    else
                    {
                        Xamarin.Forms.DependencyService.Get<IToast>(DependencyFetchTarget.GlobalInstance).Alert("Sorry, the MAX number of images per inventory is " + max_length + ".");
                    }
                    
                }
                else
                {
                    // The row is stored under AssetName, and its filename becomes the displayed
                    // name.
                    img_data = TableControl.IMG.insertImage(AssetName, photo);
                    image_sources.Add(new ImageData
                    {
                        source = imageClass,
                        value = counter,
                        ImgName = img_data.filename
                    });
                    // Incremented only after a successful insert, so refused photos use up no
                    // number.
                    counter++;
                }
                
            }

        }

        async void Done()
        {
            await Application.Current.MainPage.Navigation.PopAsync();
        }

        /// <summary>
        /// Appends without clearing, so a second call adds every stored row again under new
        /// numbers.
        /// </summary>
        public void SetImages()
        {
            foreach(Images_table image in TableControl.IMG.getImages(AssetName))
            {   
                image_sources.Add(new ImageData
                {
                    source = new ImageHandling
                    {
                        ImageSource = ImageSource.FromStream(() =>
                        {
                            return AppImages.Base64toStream(image.Images);
                        }),
                        _thumbnailImg = image.Images
                    },
                    value = counter,
                    ImgName = image.filename
                });
                counter++;
            }

        }
    }

    /// <summary>
    /// value is the key Delete matches on. source carries the displayed image, and ImgName the
    /// stored filename.
    /// </summary>
    public class ImageData
    {
        public ImageHandling source { get; set; }
        public int value { get; set; }
        public string ImgName { get; set; }
    }
}
