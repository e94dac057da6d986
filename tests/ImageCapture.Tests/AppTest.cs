using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ImageCapture.Host;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

// Xamarin.Forms keeps its state in statics, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ImageCapture.Tests
{
    /// <summary>
    /// Each test runs the app through the host in a home folder of its own, answers its alerts
    /// with the lines it gives and reads what the host writes.
    /// </summary>
    public abstract class AppTest
    {
        protected readonly StringWriter Output = new StringWriter();
        protected App App;

        protected AppTest()
        {
            Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory("imagecapture").FullName);
            Environment.SetEnvironmentVariable("IMAGECAPTURE_DEVICE_ID", "DEV-0001");
            Environment.SetEnvironmentVariable("IMAGECAPTURE_PHOTO", null);
            Environment.SetEnvironmentVariable("IMAGECAPTURE_SERVER", null);
            Console.SetOut(Output);
            Answers();
        }

        protected void Start() => App = Phone.Start();

        /// <summary>
        /// Starts the web service's stand-in on a free port, with its data file changed by edit,
        /// and points the host at it.
        /// </summary>
        protected static MobileAMS.Service Serve(Func<string, string> edit = null)
        {
            string data = Path.Combine(AppContext.BaseDirectory, "data.json");
            if (edit != null)
            {
                string edited = Path.GetTempFileName();
                File.WriteAllText(edited, edit(File.ReadAllText(data)));
                data = edited;
            }
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Environment.SetEnvironmentVariable("IMAGECAPTURE_SERVER", "127.0.0.1:" + port);
            return MobileAMS.Service.Start(port, data);
        }

        /// <summary>
        /// From the main page: Sync Images, then its Sync item opens the login page.
        /// </summary>
        protected void LogIn(string user, string password)
        {
            Click("Sync Images");
            Click("Sync");
            Find<Entry>(Shown, e => e.Placeholder == "User ID").Text = user;
            Find<Entry>(Shown, e => e.Placeholder == "Password").Text = password;
            Click("Confirm");
        }

        protected static void Answers(params string[] lines) =>
            Console.SetIn(new StringReader(string.Join("\n", lines) + "\n"));

        protected NavigationPage Navigation => (NavigationPage)App.MainPage;

        protected Page Shown => Navigation.Navigation.ModalStack.LastOrDefault() ?? Navigation.CurrentPage;

        protected static void Until(Func<bool> done)
        {
            for (int i = 0; i < 500 && !done(); i++)
                Thread.Sleep(20);
            Assert.True(done(), "timed out");
        }

        protected void UntilSaid(string text) => Until(() => Output.ToString().Contains(text));

        protected static IEnumerable<Element> All(Element root) =>
            new[] { root }.Concat(((IElementController)root).LogicalChildren.SelectMany(All));

        protected static T Find<T>(Element root, Func<T, bool> match = null) where T : Element =>
            All(root).OfType<T>().First(e => match == null || match(e));

        protected void Click(string text)
        {
            var item = Shown.ToolbarItems.FirstOrDefault(t => t.Text == text);
            if (item != null)
                ((IMenuItemController)item).Activate();
            else
                Find<Button>(Shown, b => b.Text == text).SendClicked();
        }
    }
}
