/*
 * Checks that a first Start shows MainPage titled "Image Capture ", with a trailing space, and
 * creates the Settings, Inventory and Thumbnail tables.
 */
using ImageCapture.Data;
using ImageCapture.Views;
using Xunit;

namespace ImageCapture.Tests
{
    public class StartTests : AppTest
    {
        [Fact]
        public void Start_shows_the_main_page_with_its_title_and_creates_the_tables()
        {
            Start();

            Assert.IsType<MainPage>(Shown);
            Assert.Equal("Image Capture ", Shown.Title);
            var db = Database.ConnectToDatabase();
            // GetTableInfo returns no columns for a table that does not exist, so a non-empty
            // result means the table was created.
            foreach (string table in new[] { "Settings_table", "Inventory_table", "Thumbnail_table" })
                Assert.NotEmpty(db.GetTableInfo(table));
            Database.CloseDatabase(db);
        }
    }
}
