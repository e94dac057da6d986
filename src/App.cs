using ImageCapture.Data;
using Xamarin.Forms;

namespace ImageCapture
{
    /// <summary>
    /// The application that the platform starts: it creates the tables and shows the main page
    /// inside a NavigationPage, on which every view model pushes its pages.
    /// </summary>
    public class App : Application
    {
        public App()
        {
            Database.CreateDatabaseTables();
            MainPage = new NavigationPage(new Views.MainPage());
        }
    }
}
