/*
 * Checks the settings page and its two destructive actions, purge and reset, against the local
 * database and the app properties. The tests seed rows through Database.TableControl, queue the
 * answer to the confirmation prompt with Answers, then click the button. Restarting with Start
 * shows whether a change lasts.
 */
using System;
using System.Linq;
using ImageCapture.Data;
using ImageCapture.Models;
using Xamarin.Forms;
using Xunit;

namespace ImageCapture.Tests
{
    public class SettingsTests : AppTest
    {
        [Fact]
        public void Settings_shows_the_device_and_version_and_keeps_the_flashlight_setting()
        {
            Start();
            // Waits for AllowFlash to be written before opening Settings, so the switch has a
            // stored value to show.
            Until(() => App.Properties.ContainsKey("AllowFlash"));

            Click("Settings");

            var labels = All(Shown).OfType<Label>().Select(l => l.Text).ToList();
            Assert.Contains("Device ID: DEV-0001", labels);
            Assert.Contains("Version: 1", labels);
            var flashlight = Find<Switch>(Shown);
            Assert.True(flashlight.IsEnabled);
            // Toggling the switch should be enough to save it, because after a restart the new
            // page shows it on.
            flashlight.IsToggled = true;
            Start();
            Click("Settings");
            Assert.True(Find<Switch>(Shown).IsToggled);
        }

        [Fact]
        public void Purge_deletes_the_synced_and_failed_photos_only()
        {
            Start();
            // Each photo uses its asset number as its data, so the three rows can be told apart by
            // asset number.
            var photos = new[] { "A1", "A2", "A3" }.Select(asset => Database.TableControl.IMG.insertImage(asset, asset)).ToList();
            // A1 ends up fully synced and A2 marked as failed. A3 keeps its inserted state and
            // must survive the purge.
            Database.TableControl.IMG.UpdateFullySyncedAsset(photos[0].filename);
            Database.TableControl.IMG.UpdateScannedToFalse(photos[1].filename);
            Click("Settings");
            // Queued before the click, so the confirmation dialog the purge opens is answered yes.
            Answers("y");

            Click("Purge uploaded photos");

            UntilSaid("Images deleted.");
            Assert.Contains("Delete photos: Are you sure you want to delete all uploaded photos?", Output.ToString());
            Assert.Empty(Database.TableControl.IMG.getImages("A1"));
            Assert.Empty(Database.TableControl.IMG.getImages("A2"));
            Assert.Single(Database.TableControl.IMG.getImages("A3"));
        }

        [Fact]
        public void Reset_empties_the_tables_and_the_properties_for_good()
        {
            Start();
            // Seeds one row in each of Settings, Inventory and Images so the reset has something
            // to empty.
            Database.TableControl.Settings.insert_settings_data(new Settings { user_name = "staff", env = "1" });
            Database.TableControl.Inventory.create_inventory("A1");
            Database.TableControl.IMG.insertImage("A1", "A1");
            Click("Settings");
            Answers("y");

            Click("Reset database");

            UntilSaid("Database reset");
            Start();
            // After the reset the title loses its environment suffix again.
            Assert.Equal("Image Capture ", Shown.Title);
            Assert.False(App.Properties.ContainsKey("user_name"));
            // get_data throws once the settings table has no row.
            Assert.Throws<InvalidOperationException>(() => Database.TableControl.Settings.get_data());
            Assert.Empty(Database.TableControl.IMG.getImages("A1"));
            var db = Database.ConnectToDatabase();
            // An empty asset number is used as a search that should match any inventory row left
            // behind.
            Assert.Empty(Database.TableControl.Inventory.search_on_assetnumber("", db));
            Database.CloseDatabase(db);
        }
    }
}
