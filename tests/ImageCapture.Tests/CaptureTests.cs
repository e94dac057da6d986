/*
 * Drives the capture pages through the host. Each test starts the app and opens Capture Images
 * from the main page. A search is typed into the page's entry and completed, and an alert is
 * answered from the lines queued with Answers, so those lines must be queued before the step that
 * raises the alert. Stored seeds assets and photos straight into the database, and Camera sets the
 * picture the next capture returns. Each test then checks both the shown list and the database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ImageCapture.Data;
using ImageCapture.Services;
using ImageCapture.ViewModels;
using ImageCapture.Views;
using Xamarin.Forms;
using Xunit;
using ZXing;
using ZXing.Net.Mobile.Forms;
using static ImageCapture.Data.Database.Tables;

namespace ImageCapture.Tests
{
    public class CaptureTests : AppTest
    {
        /// <summary>
        /// Stores an asset with photos of its own, each a different picture.
        /// </summary>
        static void Stored(string asset, int photos)
        {
            // The asset row is created first. Each photo gets a different picture: base64 of the
            // asset number plus its index, so A1 photo 0 is the text "A10". Its name follows the
            // pattern IMG_A1_0.jpg.
            Database.TableControl.Inventory.create_inventory(asset);
            var db = Database.ConnectToDatabase();
            for (int i = 0; i < photos; i++)
                db.Insert(new Images_table { AssetNumber = asset, Images = Convert.ToBase64String(Encoding.UTF8.GetBytes(asset + i)), filename = "IMG_" + asset + "_" + i + ".jpg" });
            Database.CloseDatabase(db);
        }

        static List<string> Assets()
        {
            var db = Database.ConnectToDatabase();
            // Reads the asset numbers matched by an empty search term.
            var assets = Database.TableControl.Inventory.search_on_assetnumber("", db).Select(i => i.AssetNumber).ToList();
            Database.CloseDatabase(db);
            return assets;
        }

        void Search(string assetNumber)
        {
            // Takes the first Entry in the shown page's logical tree.
            var entry = Find<Entry>(Shown);
            entry.Text = assetNumber;
            // Raises Completed, as pressing return on the keyboard would, which starts the search.
            entry.SendCompleted();
        }

        /// <summary>
        /// Reads the live list bound to the page's first ListView, so a count check sees photos
        /// added or removed after the page opened.
        /// </summary>
        IList<ImageData> Photos => (IList<ImageData>)Find<ListView>(Shown).ItemsSource;

        /// <summary>
        /// The row of the photo list as the platform's list draws it.
        /// </summary>
        View Row(ImageData photo) => ((ViewCell)Find<ListView>(Shown).TemplatedItems[Photos.IndexOf(photo)]).View;

        /// <summary>
        /// No touch input runs here, so this invokes the command and parameter that
        /// LongPressedEffect attached to the row's Image, as a long press would.
        /// </summary>
        void LongPress(ImageData photo)
        {
            var image = Find<Image>(Row(photo));
            LongPressedEffect.GetCommand(image).Execute(LongPressedEffect.GetCommandParameter(image));
        }

        void Camera(params byte[] picture)
        {
            // Until this runs, a capture returns null, as a cancelled one does.
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, picture);
            Environment.SetEnvironmentVariable("IMAGECAPTURE_PHOTO", file);
        }

        [Fact]
        public void Search_adds_an_unknown_asset_and_opens_its_page()
        {
            Start();
            Click("Capture Images");
            // Queued before the search because the alert that asks whether to add the asset reads
            // its answer from this line.
            Answers("y");

            Search(" A100 ");

            Until(() => Shown is InventoryPage);
            // The number " A100 " was searched with spaces around it and is expected back trimmed.
            Assert.Equal("A100", Find<Entry>(Shown).Text);
            Assert.Contains("New Inventory: Do you want to add a new record for this inventory? [Yes/No]", Output.ToString());
            Assert.Equal(new[] { "A100" }, Assets());
        }

        [Fact]
        public void Search_clears_a_refused_number_refuses_an_empty_one_and_opens_a_single_match()
        {
            Start();
            Click("Capture Images");
            var capture = Shown;

            // Refuses adding A100. The empty search that follows finds no line left to read, and
            // its alert has only a Yes button.
            Answers("n");
            Search("A100");
            Assert.Equal("", Find<Entry>(capture).Text);
            Search("");
            UntilSaid("Error: Please enter an AssetNumber value. [Yes]");
            Assert.Same(capture, Shown);
            Assert.Empty(Assets());

            // A single stored match opens its page without any alert.
            Stored("A200", 0);
            Search("A200");
            Until(() => Shown is InventoryPage);
            Assert.Equal("A200", Find<Entry>(Shown).Text);
        }

        [Fact]
        public void Scan_searches_the_scanned_number()
        {
            Start();
            Click("Capture Images");
            Click("Scan");
            // The host sends Appearing on push, which turns scanning on; RaiseScanResult passes a
            // result on only while scanning.
            var scanner = Assert.IsType<ZXingScannerPage>(Shown);
            Answers("y");

            ((ZXingScannerView)scanner.Content).RaiseScanResult(new Result("A300", null, null, BarcodeFormat.CODE_128));

            Until(() => Shown is InventoryPage);
            Assert.Equal("A300", Find<Entry>(Shown).Text);
            // The scanner page is expected to be gone from the navigation stack once the asset
            // page opens.
            Assert.DoesNotContain(scanner, Navigation.Navigation.NavigationStack);
        }

        [Fact]
        public void Scan_with_the_flashlight_on_uses_the_flash_scanner()
        {
            Start();
            // The app writes AllowFlash after start, so the test waits for it before setting the
            // flashlight toggle.
            Until(() => App.Properties.ContainsKey("AllowFlash"));
            App.Properties["FlashlightToggle"] = "True";
            Stored("A400", 1);
            Click("Capture Images");
            Click("Scan");
            // With the toggle on, the page is not a ZXingScannerPage, so the view is found inside
            // it.
            Assert.Equal("Scan Page", Shown.Title);

            Find<ZXingScannerView>(Shown).RaiseScanResult(new Result("A400", null, null, BarcodeFormat.CODE_128));

            Until(() => Shown is InventoryPage);
            Assert.Equal("A400", Find<Entry>(Shown).Text);
        }

        [Fact]
        public void Photo_is_stored_and_shown_up_to_the_image_limit()
        {
            Start();
            Stored("A1", 0);
            Click("Capture Images");
            Search("A1");
            Until(() => Shown is InventoryPage);

            Click("Photo");
            Assert.Empty(Photos);
            // The bytes begin with the JPEG marker FF D8 FF.
            Camera(0xFF, 0xD8, 0xFF, 1);
            Click("Photo");
            // No max_images is set yet, so the photo is refused with this message.
            UntilSaid("Please sync to update max count.");
            App.Properties["max_images"] = "2";
            Click("Photo");
            Click("Photo");
            Until(() => Photos.Count == 2);
            // A third photo exceeds the limit of 2.
            Click("Photo");
            UntilSaid("Sorry, the MAX number of images per inventory is 2.");

            var stored = Database.TableControl.IMG.getImages("A1");
            Assert.Equal(2, stored.Count);
            Assert.Equal(Convert.ToBase64String(new byte[] { 0xFF, 0xD8, 0xFF, 1 }), stored[0].Images);
            // The row labels show the file names in the order the database returns them.
            Assert.Equal(stored.Select(p => p.filename), Photos.Select(p => Find<Label>(Row(p)).Text));
        }

        [Fact]
        public void Long_press_deletes_a_photo_but_keeps_one_sent_and_not_yet_confirmed()
        {
            Start();
            Stored("A1", 2);
            var sent = Database.TableControl.IMG.getImages("A1")[0];
            // Marks the first photo as sent but not yet confirmed, which is expected to block
            // deleting it.
            sent.Sync_attempted = true;
            Database.TableControl.IMG.UpdateSentImageData(sent);
            Click("Capture Images");
            Search("A1");
            Until(() => Shown is InventoryPage);

            Answers("y");
            LongPress(Photos[0]);
            UntilSaid("The photo has been synced and is not able to be deleted.");
            Answers("y");
            LongPress(Photos[1]);
            Until(() => Photos.Count == 1);

            Assert.Equal(new[] { "IMG_A1_0.jpg" }, Database.TableControl.IMG.getImages("A1").Select(p => p.filename));
            Assert.Equal("IMG_A1_0.jpg", Photos.Single().ImgName);
        }

        [Fact]
        public void Deleting_a_photo_taken_after_another_delete_removes_that_photo()
        {
            Start();
            App.Properties["max_images"] = "3";
            Stored("A1", 3);
            Click("Capture Images");
            Search("A1");
            Until(() => Shown is InventoryPage);
            // The limit of 3 lets a new photo be taken once one of the 3 stored photos is deleted.
            Answers("y");
            LongPress(Photos[0]);
            Until(() => Photos.Count == 2);
            Camera(0xFF, 0xD8, 0xFF, 9);
            Click("Photo");
            Until(() => Photos.Count == 3);

            Answers("y");
            // The new photo comes after IMG_A1_1 and IMG_A1_2, so deleting index 2 must remove it
            // and leave both of those.
            LongPress(Photos[2]);
            Until(() => Photos.Count == 2);

            Assert.Equal(new[] { "IMG_A1_1.jpg", "IMG_A1_2.jpg" }, Photos.Select(p => p.ImgName));
            Assert.Equal(new[] { "IMG_A1_1.jpg", "IMG_A1_2.jpg" }, Database.TableControl.IMG.getImages("A1").Select(p => p.filename));
        }

        [Fact]
        public void Browse_lists_assets_with_photos_and_opens_one()
        {
            Start();
            Stored("A1", 2);
            Stored("A2", 1);
            Stored("A3", 0);
            Click("Capture Images");

            // "A" matches several assets, so a list page opens instead of an asset page.
            Search("A");

            var list = Find<ListView>(Assert.IsType<InventoryListPage>(Shown));
            var found = (List<SearchResultData>)list.ItemsSource;
            Assert.Equal(new[] { "A1:2", "A2:1" }, found.Select(a => a.AssetNumber + ":" + a.ImageCount));
            // A3 had no photos. It is left out of the list, and it is also expected to be gone
            // from the inventory.
            Assert.Equal(new[] { "A1", "A2" }, Assets());
            list.SelectedItem = found[0];
            Until(() => Shown is InventoryPage);
            Assert.Equal(2, Photos.Count);
            Click("Done");
            Until(() => Shown is InventoryListPage);
            Click("Sync");
            Until(() => Shown is SyncImages);
        }
    }
}
