/*
 * Talks to SOAP web services to log the device in and to sync captured images. Login.Start checks
 * input and connectivity, asks whether the device is registered, validates the credentials, then
 * stores settings from two more calls. Sync.Start uploads image rows not yet attempted, then asks
 * the server about the rows TableControl returns for verification and stores each reply. Every
 * service call takes the same path: an envelope built by string concatenation, a POST with a
 * SOAPAction header, and an answer picked out of the response XML by element position according to
 * the action name.
 */
using System;
using System.Collections.Generic;
using static ImageCapture.Data.Database;
using static ImageCapture.Data.Database.Tables;
using ImageCapture.Interfaces;
using ImageCapture.Models;
using Newtonsoft.Json;
using Plugin.Connectivity;
using SQLite;
using Xamarin.Forms;
using System.Net;
using System.Xml;
using System.Threading.Tasks;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using ImageCapture.ViewModels;


namespace ImageCapture.Services
{
    public static class SyncHandler
    {
        #region Global Variables
        /// <summary>
        /// Sent as the app id in every request except login validation, whose envelope writes AIC
        /// literally, so both places must change together.
        /// </summary>
        private static string appID = "AIC";
        /// <summary>
        /// Endpoint for the image upload, image check, error-asset and device-settings calls; login
        /// validation reaches the same path through XmlHandler.
        /// </summary>
        const string dev_MobileAMS_url = "http://dev.mobileapp.example:8080/MobileAMS/services/MobileAMS";
        /// <summary>
        /// Endpoint for device registration and mobile device settings only.
        /// </summary>
        const string dev_MobileAdmin_url = "http://dev.mobileapp.example:8080/MobileAdmin/services/MobileWSAdmin";
        /// <summary>
        /// Resolved on every read through DependencyService, so each platform must register an
        /// IDeviceID implementation.
        /// </summary>
        static string DeviceID { get { return DependencyService.Get<IDeviceID>().getDeviceID(); } }
        /// <summary>
        /// Tries app properties first, then the settings table; a missing key throws and moves on
        /// to the table. If both fail, it logs the error, which shows an alert, and returns an
        /// empty string, which uploads then send as user_name.
        /// </summary>
        static string UserName
        {
            get
            {
                try { return Application.Current.Properties["user_name"].ToString(); }
                catch (Exception) { try { return Data.Database.TableControl.Settings.get_data().user_name; }
                    catch (Exception e) { CaughtExceptions.WriteToFile(e); return "";} }
            }
        }
        #endregion

        #region Login
        public static class Login
        {
            #region Init
            /// <summary>
            /// Returns true only when every step succeeds. Each refusal shows an alert and returns
            /// false, while exceptions from the service calls are not caught here and fault the
            /// returned task. Registration is asked before credentials, and settings are saved only
            /// after the validation reply passes.
            /// </summary>
            public static async Task<bool> Start(string username, string password)
            {
                // Username length, password length and connectivity are checked in that order. A
                // null value or one under three characters fails, so "ab" is refused and "abc"
                // passes.
                if (username != null && username.Length >= 3)
                {
                    if (password != null && password.Length >= 3)
                    {
                        if (CrossConnectivity.Current.IsConnected)
                        {
                            string device_status = await get_mobile_device_reg(DeviceID, appID);
                            // Only this exact reply means registered; any other text from the
                            // server is shown as the error message.
                            if (device_status == "Device Found")
                            {
                                // The reply comes from ParseXML's default case, a JSON array of up
                                // to three values, and any occurrence of -1 anywhere in that text
                                // counts as rejection.
                                if ((await aws_validate_login(DeviceID, username, password)).Contains("-1"))
                                {
                                    await Application.Current.MainPage.DisplayAlert("Alert", "Invalid Username Password Combination.", "OK");
                                    return false;
                                }
                                // This reply is ParseXML's case 2, a JSON array of up to 14
                                // strings that StringToObj.settings maps by position. Fewer than
                                // 14 throws there, and the typed password is hashed there before
                                // it is stored.
                                TableControl.Settings.insert_settings_data(Converters.StringToObj.settings(
                                    await get_mobile_device_settings(DeviceID, appID), username, password));
                                // This reply is a JSON array of up to three strings (ParseXML's
                                // case 0), passed to the table layer unparsed.
                                TableControl.Settings.insert_secondary_settings_data(await get_device_settings(DeviceID, appID));
                                // Login time is kept as local time text in the app properties.
                                Application.Current.Properties["DateTime"] = DateTime.Now.ToString();
                                DependencyService.Get<IToast>().Alert("Login complete!");
                                return true;
                            }
                            else
                                await Application.Current.MainPage.DisplayAlert("Error", device_status, "Ok");
                            return false;
                        }
                        else
                            await Application.Current.MainPage.DisplayAlert("Error", "You require an internet connection to sync.", "Ok");
                        return false;
                    }
                    await Application.Current.MainPage.DisplayAlert("Error", "The password must contain 3 or more characters", "OK");
                    return false;
                }
                await Application.Current.MainPage.DisplayAlert("Error", "The username must contain 3 or more characters", "OK");
                return false;
            }

            #endregion
        }
        #endregion

        #region Sync Service Call
        public static class Sync
        {
            /// <summary>
            /// Both phases always run once online. The verify phase is awaited first in the
            /// &amp;&amp;, so an upload failure can't short-circuit it, and the result is true only
            /// if both phases return true. Offline, it toasts and returns false without touching
            /// the database.
            /// </summary>
            public static async Task<bool> Start()
            {
                bool Completed = true;
                if (CrossConnectivity.Current.IsConnected)
                {
                    Completed = await Upload_unsynced_assets();
                    Completed = await Check_Assets_that_should_be_completed() && Completed;

                    return Completed;
                }
                else
                    DependencyService.Get<IToast>().Alert("No internet connection detected.");
                return false;
            }

            /// <summary>
            /// Posts each row not yet attempted, one request at a time. A reply of "1" stamps the
            /// row with the current time, marks it attempted and sends a "Count" message. Any other
            /// reply only toasts, leaving the row for the next sync. The result is false only on an
            /// exception, which also stops the remaining rows; refused rows still give true.
            /// </summary>
            private static async Task<bool> Upload_unsynced_assets()
            {
                bool Completed = true;
                try
                {
                    var db = Data.Database.ConnectToDatabase();
                    try
                    {
                        // The query runs when the loop starts enumerating, so the connection must
                        // still be open then; finally closes it after the loop.
                        var records = db.Table<Images_table>().Where(c => c.Sync_attempted == false).AsEnumerable<Images_table>();
                        foreach (var record in records)
                        {
                            if (await post_imagecapture_asset(DeviceID, appID, record.AssetNumber, record.filename,record.Images, UserName) == "1")
                            {
                                record.SyncTime = DateTime.Now;
                                record.Sync_attempted = true;
                                TableControl.IMG.UpdateSentImageData(record);
                                MessagingCenter.Send<string>("Sent", "Count");
                            }
                            else
                            {
                                DependencyService.Get<IToast>().Alert("Unable to sync image" + record.filename);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Passed to the outer handler, which logs it and returns false; finally
                        // closes the connection first.
                        throw e;
                    }
                    finally
                    {
                        Data.Database.CloseDatabase(db);
                    }
                }
                catch (Exception e)
                {
                    CaughtExceptions.WriteToFile(e);
                    return false;
                }
                return Completed;
            }

            /// <summary>
            /// Posts one given row. On "1" it also sets Sync_successful to 0, which the batch path
            /// leaves alone, and returns true. A refused post toasts and returns false, and
            /// exceptions are logged and give false.
            /// </summary>
            public static async Task<bool> Upload_unsynced_assets(Images_table record)
            {
                bool Completed = true;
                try
                {
                    var db = Data.Database.ConnectToDatabase();
                    try
                    {
                        if (await post_imagecapture_asset(DeviceID, appID, record.AssetNumber, record.filename, record.Images, UserName) == "1")
                        {
                            record.SyncTime = DateTime.Now;
                            record.Sync_attempted = true;
                            record.Sync_successful = 0;
                            TableControl.IMG.UpdateSentImageData(record);
                            return Completed;
                        }
                        else
                        {
                            DependencyService.Get<IToast>().Alert("Unable to sync image" + record.filename);
                            return false;
                        }
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }
                    finally
                    {
                        Data.Database.CloseDatabase(db);
                    }
                }
                catch (Exception e)
                {
                    CaughtExceptions.WriteToFile(e);
                    return false;
                }
            }

            /// <summary>
            /// The reply is one string of asset numbers split on backticks: "A1`A2" makes two
            /// updates, and an empty reply still makes one update with an empty string. Any
            /// exception is logged and gives false.
            /// </summary>
            private static async Task<bool> Update_assets_with_errors()
            {
                bool completed = true;
                try
                {
                    string errored_assets_list = await get_mobile_error_assets(DeviceID, appID);
                    foreach (var assetnum in errored_assets_list.Split('`'))
                    {
                        TableControl.IMG.UpdateScannedToFalse(assetnum);
                    }
                }
                catch (Exception e) { CaughtExceptions.WriteToFile(e); completed = false; }
                return completed;
            }

            /// <summary>
            /// For each row TableControl picks for verification, asks the server and stores the
            /// reply against the row's filename, whatever the reply is. "2" also raises an alert
            /// and "-1" sets RunSync.error. An exception ends the loop, is logged and makes the
            /// result false.
            /// </summary>
            private static async Task<bool> Check_Assets_that_should_be_completed()
            {
                bool Completed = true;
                try
                {
                    IEnumerable<Images_table> records = TableControl.IMG.Get_records_to_verify();

                    foreach (var record in records)
                    {
                        string check_asset = await get_check_asset_image_sync(DeviceID, appID, record.AssetNumber, record.filename);
                        if (check_asset == "2")
                        {
                            // Not awaited, so the loop carries on while the alert is open.
                            Application.Current.MainPage.DisplayAlert("Error", "There was a major error when trying to sync your images. Please contact Selletor Support", "OK");
                        }
                        if (check_asset == "-1") { RunSync.error = true; }
                        TableControl.IMG.Update_Sync_successful_to_x_where_filename_is_y(check_asset, record.filename);
                    }
                }
                catch (Exception e) { CaughtExceptions.WriteToFile(e); Completed = false; }
                return Completed;
            }
        }//Sync Class
        #endregion

        #region Initial Service Calls
        

        /// <summary>
        /// Each call method pairs an endpoint with an action name. The action fills the SOAPAction
        /// header and also picks ParseXML's extraction, so a new action needs a matching case there
        /// or it falls to the default.
        /// </summary>
        private static async Task<string> get_mobile_error_assets(string deviceID, string appID)
        {
            string url = dev_MobileAMS_url;
            string _action = "MobileAdmin.get_mobile_error_assets";

            XmlDocument soapEnvelopeXml = get_mobile_error_assets_soap_XML(deviceID, appID);
            HttpWebRequest webRequest = Create_web_request(url, _action);

            return await send_web_request_result(soapEnvelopeXml, webRequest, _action);
        }
        private static async Task<string> post_imagecapture_asset(string deviceID, string appID, string assetnum, string filename, string image, string username)
        {
            string url = dev_MobileAMS_url;
            string _action = "MobileAdmin.post_imagecapture_asset";

            XmlDocument soapEnvelopeXml = create_post_imagecapture_asset_XML(deviceID, appID, assetnum, filename, image, username);
            HttpWebRequest webRequest = Create_web_request(url, _action);

            await Task.Delay(10);
            return await send_web_request_result(soapEnvelopeXml, webRequest, _action);
        }
        private static async Task<string> get_mobile_device_reg(string deviceID, string appID)
        {
            string url = dev_MobileAdmin_url;
            string _action = "MobileAdmin.get_mobile_device_reg";

            XmlDocument soapEnvelopeXml = create_device_reg_soap_XML(deviceID, appID);
            HttpWebRequest webRequest = Create_web_request(url, _action);

            await Task.Delay(10);
            return await send_web_request_result(soapEnvelopeXml, webRequest, _action);
        }
        private static async Task<string> get_check_asset_image_sync(string deviceID, string appID, string assetnumber, string filename)
        {
            string url = dev_MobileAMS_url;
            string _action = "MobileAdmin.check_asset_image_sync";

            XmlDocument soapEnvelopeXml = check_asset_image_sync_XML(deviceID, appID, assetnumber, filename);
            HttpWebRequest webRequest = Create_web_request(url, _action);

            await Task.Delay(10);
            return await send_web_request_result(soapEnvelopeXml, webRequest, _action);
        }

        private static async Task<string> get_mobile_device_settings(string deviceID, string appID)
        {
            try
            {
                string url = dev_MobileAdmin_url;
                string _action = "MobileAdmin.get_mobile_device_settings";

                XmlDocument soapEnvelopeXml = create_get_mobile_device_settings_XML(deviceID, appID);
                HttpWebRequest webRequest = Create_web_request(url, _action);

                return await send_web_request_result(soapEnvelopeXml, webRequest, _action);
            }
            catch (Exception e) { throw e; }
        }
        private static async Task<string> get_device_settings(string deviceID, string appID)
        {
            try
            {
                string url = dev_MobileAMS_url;
                string _action = "MobileAMS.get_device_settings";

                XmlDocument soapEnvelopeXml = create_get_device_settings_XML(deviceID, appID);
                HttpWebRequest webRequest = Create_web_request(url, _action);

                return await send_web_request_result(soapEnvelopeXml, webRequest, _action);
            }catch(Exception e) { throw e; }
        }
        /// <summary>
        /// Endpoint and envelope start come from XmlHandler. The action name has no ParseXML case,
        /// so the reply is taken by the default three-value rule.
        /// </summary>
        private static async Task<string> aws_validate_login(string DeviceID, string Username, string Password)
        {
            string url = XmlHandler.dev_MobileAWS_url_;
            string _action = "MobileAMS.validate_user";

            XmlDocument soapEnvelopeXml = create_validate_soap_XML(DeviceID, Username, Password);
            HttpWebRequest webRequest = Create_web_request(url, _action);

            return await send_web_request_result(soapEnvelopeXml, webRequest, _action);
        }
        #endregion

        #region Soap Envelopes
        /// <summary>
        /// Each envelope is a head and a tail around the operation element, with the parameter
        /// elements built per call placed between them. The registration and mobile-settings
        /// envelopes use the MobileWS namespace, the others MobileAMS.
        /// </summary>
        const string _soap_device_reg_xml_env = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:mob=\"http://MobileWS/\"><soapenv:Header/><soapenv:Body><mob:get_mobile_device_reg>";
        const string _soap_device_reg_xml_env_end = "</mob:get_mobile_device_reg></soapenv:Body></soapenv:Envelope>";

        const string _soap_get_mobile_device_settings_xml_env = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:mob=\"http://MobileWS/\"><soapenv:Header/><soapenv:Body><mob:get_mobile_device_settings>";
        const string _soap_get_mobile_device_settings_xml_env_end = "</mob:get_mobile_device_settings></soapenv:Body></soapenv:Envelope>";

        const string _soap_get_device_settings_xml_env = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:mob=\"http://MobileAMS/\"><soapenv:Header/><soapenv:Body><mob:get_device_settings>";
        const string _soap_get_device_settings_xml_env_end = "</mob:get_device_settings></soapenv:Body></soapenv:Envelope>";

        const string check_asset_image_sync_env = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:mob=\"http://MobileAMS/\"><soapenv:Header/><soapenv:Body><mob:check_asset_image_sync>";
        const string check_asset_image_sync_env_end = "</mob:check_asset_image_sync></soapenv:Body></soapenv:Envelope>";

        const string get_mobile_error_assets_xml = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:mob=\"http://MobileAMS/\"><soapenv:Header/><soapenv:Body><mob:get_mobile_error_assets>";
        const string get_mobile_error_assets_xml_end = "</mob:get_mobile_error_assets></soapenv:Body></soapenv:Envelope>";

        const string _soap_create_post_imagecapture_asset_env = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:mob=\"http://MobileAMS/\"><soapenv:Header/><soapenv:Body><mob:post_imagecapture_asset>";
        const string _soap_create_post_imagecapture_asset_env_end = "</mob:post_imagecapture_asset></soapenv:Body></soapenv:Envelope>";

        private static XmlDocument create_device_reg_soap_XML(string deviceID, string appID)
        {
            XmlDocument soapEnvelopeDocument = new XmlDocument();
            // Registration and mobile-settings calls name these deviceid and appid; the other
            // operations use device_id and app_id.
            String strReq = "<deviceid>" + deviceID + "</deviceid><appid>" + appID + "</appid>";
            soapEnvelopeDocument.LoadXml(_soap_device_reg_xml_env + strReq + _soap_device_reg_xml_env_end);

            return soapEnvelopeDocument;
        }
        //IMAGECAPTURE
        private static XmlDocument create_post_imagecapture_asset_XML(string deviceID, string appID, string assetnum, string filename, string image, string username)
        {
            // Values are concatenated unescaped, so their text becomes markup: an asset number or
            // filename containing < or & makes LoadXml throw XmlException. The whole stored image
            // text goes inline in the body.
            XmlDocument soapEnvelopeDocument = new XmlDocument();
            String strReq = "<asset_num>" + assetnum + "</asset_num><image>" + image + "</image><file_name>" + filename + "</file_name><device_id>" + deviceID + "</device_id><user_name>" + username + "</user_name><app_id>" + appID + "</app_id>";
            soapEnvelopeDocument.LoadXml(_soap_create_post_imagecapture_asset_env + strReq + _soap_create_post_imagecapture_asset_env_end);
            return soapEnvelopeDocument;
        }
        //IMAGECAPTURE
        private static XmlDocument get_mobile_error_assets_soap_XML(string deviceID, string appID)
        {
            XmlDocument soapEnvelopeDocument = new XmlDocument();
            String strReq = "<app_id>" + appID + "</app_id><device_id>" + deviceID + "</device_id>";
            soapEnvelopeDocument.LoadXml(get_mobile_error_assets_xml + strReq + get_mobile_error_assets_xml_end);
            return soapEnvelopeDocument;
        }
        //IMAGECAPTURE
        private static XmlDocument check_asset_image_sync_XML(string deviceID, string appID, string assetnumber, string filename)
        {
            XmlDocument soapEnvelopeDocument = new XmlDocument();
            String strReq = "<app_id>" + appID + "</app_id><asset_num>" + assetnumber + "</asset_num><device_id>" + deviceID + "</device_id><file_name>" + filename + "</file_name >";
            soapEnvelopeDocument.LoadXml(check_asset_image_sync_env + strReq + check_asset_image_sync_env_end);
            return soapEnvelopeDocument;
        }
        private static XmlDocument create_get_mobile_device_settings_XML(string deviceID, string appID)
        {
            XmlDocument soapEnvelopeDocument = new XmlDocument();
            String strReq = "<deviceid>" + deviceID + "</deviceid><appid>" + appID + "</appid>";
            soapEnvelopeDocument.LoadXml(_soap_get_mobile_device_settings_xml_env + strReq + _soap_get_mobile_device_settings_xml_env_end);
            return soapEnvelopeDocument;
        }
        private static XmlDocument create_get_device_settings_XML(string deviceID, string appID)
        {
            XmlDocument soapEnvelopeDocument = new XmlDocument();
            String strReq = "<device_id>" + deviceID + "</device_id><app_id>" + appID + "</app_id>";
            soapEnvelopeDocument.LoadXml(_soap_get_device_settings_xml_env + strReq + _soap_get_device_settings_xml_env_end);
            return soapEnvelopeDocument;
        }


        private static XmlDocument create_validate_soap_XML(string deviceid,string Username, string Password)
        {
            XmlDocument soapEnvelopeDocument = new XmlDocument();
            // The only builder that escapes its input, through SecurityElement.Escape, so a&b is
            // sent as a&amp;b.
            String strReq = "<device_id>" + deviceid + "</device_id><app_id>AIC</app_id><user>" + System.Security.SecurityElement.Escape(Username) + "</user><pwd>" + System.Security.SecurityElement.Escape(Password) + "</pwd>";
            soapEnvelopeDocument.LoadXml(XmlHandler._soap_validate_login_xml_env + strReq + XmlHandler._soap_validate_login_xml_env_end);
            return soapEnvelopeDocument;
        }
        #endregion

        #region Shared Methods
        /// <summary>
        /// Sets headers and method only; body, timeout and keep-alive are added later by
        /// send_web_request_result.
        /// </summary>
        private static HttpWebRequest Create_web_request(string url, string action)
        {
            var webRequest = (HttpWebRequest)WebRequest.Create(url);
            webRequest.Headers.Add("SOAPAction", action);
            webRequest.ContentType = "text/xml;charset=\"utf-8\"";
            webRequest.Accept = "text/xml";
            webRequest.Method = "POST";
            return webRequest;
        }

        /// <summary>
        /// Writes the envelope into the request body, waits for the response, reads it whole and
        /// returns ParseXML's pick for the action passed as parser. Any failure while sending,
        /// reading or parsing is logged, with an alert, then rethrown as a plain Exception whose
        /// message has a support note appended.
        /// </summary>
        private static async Task<string> send_web_request_result(XmlDocument soapEnvelopeXml, HttpWebRequest webRequest, string parser)
        {
            try
            {
                await InsertSoapEnvelopeIntoWebRequest(soapEnvelopeXml, webRequest);
                // 10000 ms, that is 10 seconds.
                webRequest.Timeout = 10000;
                webRequest.KeepAlive = true;
                try
                {


                    using (WebResponse webResponse = await webRequest.GetResponseAsync())
                    {
                        string soapResult;
                        using (StreamReader rd = new StreamReader(webResponse.GetResponseStream()))
                        {

                            soapResult = await rd.ReadToEndAsync();
                            rd.Close();
                        }

                        await Task.Delay(10);
                        webResponse.Close();
                        return ParseXML(soapResult, parser);
                    }
                }
                catch (Exception e)
                {
                    CaughtExceptions.WriteToFile(e);
                    throw new Exception(e.Message + " Please Contact Support at support@mobileapp.example");
                }
            }
            catch (Exception e)
            {

                throw e;

            }

        }

        /// <summary>
        /// The using block closes the request stream, completing the body before the response is
        /// asked for.
        /// </summary>
        private static async Task InsertSoapEnvelopeIntoWebRequest(XmlDocument soapEnvelopeXml, HttpWebRequest webRequest)
        {
            using (Stream stream = await webRequest.GetRequestStreamAsync())
            {
                soapEnvelopeXml.Save(stream);
            }
        }

        /// <summary>
        /// Turns the response into the Value of each element in document order, then picks by
        /// action. Case 1 returns elements 4 and 5 and case 2 returns elements 4 to 17, each as a
        /// JSON array. Case 0, also used by any action not listed, returns elements 4 to 6. Case 99
        /// returns the root's Value, which is all the response text joined with no separator.
        /// </summary>
        private static string ParseXML(string responseXml, string parser)
        {
            int numOfParsers = 0;
            switch (parser)
            {
                case "MobileSNV.snv_validate_login": numOfParsers = 1; break;
                case "MobileAdmin.get_mobile_device_settings": numOfParsers = 2; break;
                case "MobileAdmin.get_mobile_device_reg": numOfParsers = 99; break;
                case "MobileAdmin.check_asset_image_sync": numOfParsers = 99; break;
                case "MobileAMS.get_device_settings": numOfParsers = 0; break;
                case "MobileAdmin.post_imagecapture_asset": numOfParsers = 99; break;
                case "MobileAdmin.get_mobile_error_assets": numOfParsers = 99; break;

            }
            try
            {
                // An element's Value includes all text beneath it, so Envelope > Body > reply >
                // return "1" gives four entries, each "1". Skip(3) therefore starts at the fourth
                // element, and a reply holding returns r1, r2, r3 yields [r1,r2,r3]. Positions are
                // fixed, so an added element such as a SOAP Header shifts every value.
                List<string> XMLValues = XDocument.Parse(responseXml).Descendants().Select(r => r.Value).ToList();
                if (numOfParsers == 1) { return JsonConvert.SerializeObject(XMLValues.Skip(3).Take(2)); }
                else if (numOfParsers == 0) { return JsonConvert.SerializeObject(XMLValues.Skip(3).Take(3)); }
                else if (numOfParsers == 2) { return JsonConvert.SerializeObject(XMLValues.Skip(3).Take(14)); }

                return XMLValues[0];

            }
            catch (Exception ex)
            {
                // This runs inside send_web_request_result's inner try, so a parse failure is
                // logged and alerted here and again there before reaching the caller.
                CaughtExceptions.WriteToFile(ex);
                throw ex;
            }
        }

        #endregion
    }

    /// <summary>
    /// Validation endpoint and envelope parts, built from one base address when the class
    /// initializes. soap_namespace carries its own quotes so it can follow xmlns:mob= directly.
    /// </summary>
    public static class XmlHandler
    {
        private static string web_service_url { get { return "http://dev.mobileapp.example:8080"; } }
        public static string soap_namespace { get { return "\"http://MobileAMS/\""; } }
        public static string dev_MobileAWS_url_ = XmlHandler.web_service_url + "/MobileAMS/services/MobileAMS";
        /// <summary>
        /// A static field rather than const because it is concatenated from a property.
        /// </summary>
        public static string _soap_validate_login_xml_env = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:mob=" + XmlHandler.soap_namespace + "><soapenv:Header/><soapenv:Body><mob:validate_user>";
        public const string _soap_validate_login_xml_env_end = "</mob:validate_user></soapenv:Body></soapenv:Envelope>";
    }
}
