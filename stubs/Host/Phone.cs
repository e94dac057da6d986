// Stand-in for the phone platform, the Android project that starts ImageCapture and implements
// ImageCapture.Interfaces; a device, so it cannot run here. It sets Xamarin.Forms up without a
// screen, keeps Application.Properties in a file, shows toasts and alerts on the console (an
// alert is answered by one line of standard input), and tells the pages when they appear and
// disappear. Settings: IMAGECAPTURE_DEVICE_ID (the device id, else the machine's name) and
// IMAGECAPTURE_SERVER (host:port on this machine that the app's web requests go to).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ImageCapture.Interfaces;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ImageCapture.Host
{
    public static class Phone
    {
        static readonly object alerts = new object();

        public static void Main()
        {
            App app = Start();
            Console.WriteLine(((NavigationPage)app.MainPage).CurrentPage.Title);
        }

        /// <summary>
        /// Sets the platform up, creates the app and shows its page, as the phone does on launch.
        /// </summary>
        public static App Start()
        {
            Setup();
            var app = new App();
            var navigation = (NavigationPage)app.MainPage;
            navigation.Pushed += (sender, e) =>
                Show(navigation.Navigation.NavigationStack.Reverse().Skip(1).FirstOrDefault(), e.Page);
            navigation.Popped += (sender, e) => Show(e.Page, navigation.CurrentPage);
            navigation.PoppedToRoot += (sender, e) =>
            {
                foreach (Page page in ((PoppedToRootEventArgs)e).PoppedPages)
                    page.SendDisappearing();
                Show(null, navigation.CurrentPage);
            };
            app.ModalPushed += (sender, e) =>
                Show(navigation.Navigation.ModalStack.Reverse().Skip(1).FirstOrDefault() ?? navigation, e.Modal);
            app.ModalPopped += (sender, e) =>
                Show(e.Modal, navigation.Navigation.ModalStack.LastOrDefault() ?? navigation);
            navigation.CurrentPage.IsPlatformEnabled = true;
            Show(null, navigation);
            return app;
        }

        static void Show(Page covered, Page shown)
        {
            covered?.SendDisappearing();
            shown.IsPlatformEnabled = true;
            shown.SendAppearing();
        }

        static void Setup()
        {
            // A phone has its documents folder, where the app keeps its database.
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Documents"));
            Device.PlatformServices = new PlatformServices();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IDeserializer, PropertiesFile>();
            DependencyService.Register<IToast, Toast>();
            DependencyService.Register<IDeviceID, DeviceID>();
            DependencyService.Register<IAppVersion, AppVersion>();
            DependencyService.Register<ILogout, Logout>();
            MessagingCenter.Unsubscribe<Page, AlertArguments>(alerts, Page.AlertSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(alerts, Page.AlertSignalName, (page, alert) => Answer(alert));
            string server = Environment.GetEnvironmentVariable("IMAGECAPTURE_SERVER");
            if (!string.IsNullOrEmpty(server))
                WebRequest.DefaultWebProxy = new WebProxy("http://" + server);
        }

        static void Answer(AlertArguments alert)
        {
            Console.WriteLine(alert.Title + ": " + alert.Message + " [" + string.Join("/", new[] { alert.Accept, alert.Cancel }.Where(b => b != null)) + "]");
            string answer = Console.ReadLine()?.Trim();
            alert.SetResult(alert.Accept != null && answer != null &&
                (answer.Equals("y", StringComparison.OrdinalIgnoreCase) || answer.Equals("yes", StringComparison.OrdinalIgnoreCase) || answer == alert.Accept));
        }
    }

    class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => false;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;

        // The console is the one thread the pages run on.
        public void BeginInvokeOnMainThread(Action action) => action();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        public string GetMD5Hash(string input) => GetHash(input);
        public Color GetNamedColor(string name) => Color.Default;
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
            size switch { NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Medium => 16, NamedSize.Large => 20, _ => 14 };
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new System.Net.Http.HttpClient().GetStreamAsync(uri, cancellationToken);
        public void StartTimer(TimeSpan interval, Func<bool> callback) =>
            Task.Run(async () => { do await Task.Delay(interval); while (callback()); });
        public void QuitApplication() => Environment.Exit(0);
        // Nothing on a console animates, opens a link or keeps isolated storage.
        public Ticker CreateTicker() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
    }

    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// Application.Properties, kept in the documents folder across starts.
    /// </summary>
    class PropertiesFile : IDeserializer
    {
        static string FileName => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Properties.json");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> properties = File.Exists(FileName)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FileName))
                : new Dictionary<string, object>();
            return Task.FromResult(properties);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            File.WriteAllText(FileName, JsonConvert.SerializeObject(properties));
            return Task.CompletedTask;
        }
    }

    class Toast : IToast
    {
        public void Alert(string message) => Console.WriteLine(message);
    }

    class DeviceID : IDeviceID
    {
        public string getDeviceID() => Environment.GetEnvironmentVariable("IMAGECAPTURE_DEVICE_ID") ?? Environment.MachineName;
    }

    class AppVersion : IAppVersion
    {
        static Version Installed => typeof(App).Assembly.GetName().Version;
        public string GetVersion() => Installed.Major.ToString();
        public int GetBuild() => Installed.Build;
    }

    class Logout : ILogout
    {
        public void logout() => Environment.Exit(0);
    }
}
