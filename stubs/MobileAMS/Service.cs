// Stand-in for the company's SOAP web service (MobileAdmin and MobileAMS), which can't be had here.
// It answers the SOAPActions that ImageCapture sends from the devices and users of its data file
// (data.json), and keeps the photos it receives in memory. Each answer is a SOAP envelope whose
// response element holds one <return> element a value.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace MobileAMS
{
    public sealed class Service : IDisposable
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        readonly HttpListener listener = new HttpListener();
        readonly JsonElement devices;
        readonly JsonElement users;
        readonly Dictionary<(string asset, string file), byte[]> images = new Dictionary<(string, string), byte[]>();

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 18080;
            using (Start(port, Path.Combine(AppContext.BaseDirectory, "data.json")))
            {
                Console.WriteLine("MobileAMS stand-in listening on port " + port);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>
        /// Listens on every address of the port, so that requests sent to it as a proxy arrive too.
        /// </summary>
        public static Service Start(int port, string dataFile)
        {
            var service = new Service(JsonDocument.Parse(File.ReadAllText(dataFile)).RootElement);
            service.listener.Prefixes.Add("http://+:" + port + "/");
            service.listener.Start();
            Task.Run(service.Serve);
            return service;
        }

        Service(JsonElement data)
        {
            devices = data.GetProperty("devices");
            users = data.GetProperty("users");
        }

        public void Dispose() => listener.Close();

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) when (!listener.IsListening) { return; }
                string action = context.Request.Headers["SOAPAction"];
                try
                {
                    XDocument request = XDocument.Load(context.Request.InputStream);
                    Reply(context, 200, new XElement(action.Split('.').Last() + "Response",
                        Answer(action, request).Select(value => new XElement("return", value))));
                }
                catch (Exception e)
                {
                    Reply(context, 500, new XElement(Soap + "Fault", new XElement("faultstring", e.Message)));
                }
            }
        }

        static void Reply(HttpListenerContext context, int status, XElement body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap),
                new XElement(Soap + "Body", body))).Save(context.Response.OutputStream, SaveOptions.DisableFormatting);
            context.Response.Close();
        }

        static string Value(XDocument request, string name) =>
            request.Descendants().First(e => e.Name.LocalName == name).Value;

        JsonElement Device(string id) => devices.GetProperty(id);

        IEnumerable<string> Answer(string action, XDocument request)
        {
            switch (action)
            {
                case "MobileAdmin.get_mobile_device_reg":
                    string id = Value(request, "deviceid");
                    return new[] { devices.TryGetProperty(id, out _) ? "Device Found" : "The device " + id + " is not registered." };
                case "MobileAdmin.get_mobile_device_settings":
                    return Device(Value(request, "deviceid")).GetProperty("settings").EnumerateObject().Select(p => p.Value.GetString());
                case "MobileAMS.get_device_settings":
                    JsonElement device = Device(Value(request, "device_id"));
                    return new[] { "customer_url", "max_images", "image_size" }.Select(name => device.GetProperty(name).GetString());
                case "MobileAMS.validate_user":
                    bool known = users.TryGetProperty(Value(request, "user"), out JsonElement password) && password.GetString() == Value(request, "pwd");
                    return new[] { known ? "1" : "-1" };
                case "MobileAdmin.post_imagecapture_asset":
                    try
                    {
                        images[(Value(request, "asset_num"), Value(request, "file_name"))] = Convert.FromBase64String(Value(request, "image"));
                        return new[] { "1" };
                    }
                    catch (FormatException) { return new[] { "0" }; }
                case "MobileAdmin.check_asset_image_sync":
                    if (!images.TryGetValue((Value(request, "asset_num"), Value(request, "file_name")), out byte[] image))
                        return new[] { "0" };
                    // A JPEG picture starts with the marker FF D8 FF.
                    return new[] { image.Length > 2 && image[0] == 0xFF && image[1] == 0xD8 && image[2] == 0xFF ? "1" : "-1" };
                default:
                    throw new NotSupportedException("Unknown SOAPAction " + action);
            }
        }
    }
}
