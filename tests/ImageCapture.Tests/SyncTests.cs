/*
 * Exercises image sync and the sync-failures page. Photos are inserted straight into the database
 * with Base64 payloads, then synced through login or resent from the failures list. Stored rereads
 * each row so assertions see the saved Sync_successful and Sync_attempted values. Sync_successful
 * is expected to be 1 for a confirmed upload, -1 for a failure and 0 after a resend.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ImageCapture.Data;
using ImageCapture.Views;
using Xamarin.Forms;
using Xunit;
using static ImageCapture.Data.Database.Tables;

namespace ImageCapture.Tests
{
    public class SyncTests : AppTest
    {
        /// <summary>
        /// Base64 payloads used as photo data. The tests expect the Jpeg one to be confirmed and
        /// the Png one to be failed.
        /// </summary>
        static readonly string Jpeg = Convert.ToBase64String(new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3 });
        static readonly string Png = Convert.ToBase64String(new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 });

        /// <summary>
        /// Finds a photo again by asset number and filename. Single throws unless exactly one row
        /// matches.
        /// </summary>
        static Images_table Stored(Images_table photo) =>
            Database.TableControl.IMG.getImages(photo.AssetNumber).Single(p => p.filename == photo.filename);

        [Fact]
        public void Sync_after_login_confirms_a_JPEG_and_fails_a_photo_that_is_not_one()
        {
            using var service = Serve();
            Start();
            var jpeg = Database.TableControl.IMG.insertImage("A1", Jpeg);
            var png = Database.TableControl.IMG.insertImage("A2", Png);

            // Logging in starts the sync, so no sync button is clicked here.
            LogIn("staff", "photos");

            UntilSaid("The sync was completed but there were errors, check sync failures.");
            Assert.Equal(1, Stored(jpeg).Sync_successful);
            Assert.Equal(-1, Stored(png).Sync_successful);
            var labels = All(Shown).OfType<Label>().Select(l => l.Text).ToList();
            Assert.Contains("Number of images to Sync: 0", labels);
            // The sync date is today in invariant MM/dd/yyyy form, with a two-digit month and day.
            Assert.Contains("Sync Date: " + DateTime.Now.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture), labels);
        }

        [Fact]
        public void Sync_failures_resends_a_selected_photo_and_then_all_the_others()
        {
            using var service = Serve();
            Start();
            // Sets user_name directly instead of calling LogIn, so no login-driven sync runs
            // before the failures are listed.
            App.Properties["user_name"] = "staff";
            var photos = new[] { "A1", "A2", "A3" }.Select(asset => Database.TableControl.IMG.insertImage(asset, Png)).ToList();
            photos.ForEach(photo => Database.TableControl.IMG.UpdateScannedToFalse(photo.filename));
            Click("Sync Images");
            Click("Sync Failures");
            var failures = Find<ListView>(Assert.IsType<SyncFailurePage>(Shown));
            // Reads ItemsSource on every call, so the assertions see the list after the page
            // reloads it.
            IEnumerable<Images_table> Listed() => (IEnumerable<Images_table>)failures.ItemsSource;
            Assert.Equal(3, Listed().Count());

            Answers("y");
            // Selecting an item opens a resend prompt, which the queued "y" accepts.
            failures.SelectedItem = Listed().First(p => p.AssetNumber == "A1");
            UntilSaid("Image re-synced");
            // A1 leaves the list and the remaining failures keep their order.
            Assert.Equal(new[] { "A2", "A3" }, Listed().Select(p => p.AssetNumber));
            Answers("y");
            Click("Re-sync all images");
            UntilSaid("Inventory re-sync complete");

            Assert.Empty(Listed());
            // A resend marks each photo as attempted and resets Sync_successful to 0.
            Assert.All(photos.Select(Stored), photo => Assert.True(photo.Sync_attempted && photo.Sync_successful == 0));
        }

        [Fact]
        public void Sync_failures_keeps_listing_a_photo_whose_resend_fails()
        {
            // The served service is disposed before Start, so both resends below run without it.
            Serve().Dispose();
            Start();
            var photo = Database.TableControl.IMG.insertImage("A1", Png);
            Database.TableControl.IMG.UpdateScannedToFalse(photo.filename);
            Click("Sync Images");
            Click("Sync Failures");
            var failures = Find<ListView>(Shown);
            IEnumerable<Images_table> Listed() => (IEnumerable<Images_table>)failures.ItemsSource;

            Answers("y");
            failures.SelectedItem = Listed().Single();
            // Splitting on "Error: " gives three pieces once two errors have been written.
            Until(() => Output.ToString().Split("Error: ").Length == 3);
            Answers("y");
            Click("Re-sync all images");
            UntilSaid("Unable to sync all images.");

            Assert.Single(Listed());
            Assert.DoesNotContain("re-synced", Output.ToString());
            // A failed resend must not mark the photo as attempted, so it stays in the list.
            Assert.False(Stored(photo).Sync_attempted);
        }
    }
}
