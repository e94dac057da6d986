/*
 * Copies records field by field between the database table types and the model classes, and builds
 * a Settings object from a service reply. DbtoClass and ClasstoDB mirror each other, so a field
 * added to a model needs an assignment in both directions. StringToObj unpacks a JSON string array
 * by position and replaces the typed password with a salted hash. The model classes below are
 * plain property holders with no logic.
 */
using Newtonsoft.Json;
using System;
using System.Security.Cryptography;
using static ImageCapture.Data.Database.Tables;

namespace ImageCapture.Models
{
    public static class Converters
    {
        public static class DbtoClass
        {
            public static Inventory inventory(Inventory_table inventory_table)
            {
                return new Inventory { AssetNumber = inventory_table.AssetNumber };
            }
            /// <summary>
            /// The table's Images column goes into Images_, which is the only name that differs
            /// between the two image types.
            /// </summary>
            public static Images thumbnail(Images_table image_table)
            {
                return new Images
                {
                    AssetNumber = image_table.AssetNumber,
                    Images_ = image_table.Images,
                    Sync_attempted = image_table.Sync_attempted,
                    Sync_successful = image_table.Sync_successful,
                    SyncTime = image_table.SyncTime,
                    filename = image_table.filename
                };
            }
            /// <summary>
            /// Copies all 21 Settings properties, password hash included, matching
            /// ClasstoDB.settings one for one.
            /// </summary>
            public static Settings settings(Settings_table settings_table)
            {
                return new Settings
                {
                    customer_id = settings_table.customer_id,
                    customer_name = settings_table.customer_name,
                    password = settings_table.password,
                    user_name = settings_table.user_name,
                    web_service_url = settings_table.web_service_url,
                    image_size = settings_table.image_size,
                    max_images = settings_table.max_images,
                    android_build = settings_table.android_build,
                    android_version = settings_table.android_version,
                    cust_url = settings_table.cust_url,
                    enable_auto_sync = settings_table.enable_auto_sync,
                    enable_debug = settings_table.enable_debug,
                    env = settings_table.env,
                    ios_build = settings_table.ios_build,
                    ios_version = settings_table.ios_version,
                    last_download = settings_table.last_download,
                    rest_service_name = settings_table.rest_service_name,
                    soap_namespace = settings_table.soap_namespace,
                    soap_service_name = settings_table.soap_service_name,
                    sync_duration = settings_table.sync_duration,
                    timeout_duration = settings_table.timeout_duration
                };
            }
        }
        /// <summary>
        /// Model-to-table direction, the reverse of DbtoClass; the caller decides whether the new
        /// row is inserted or used for an update.
        /// </summary>
        public static class ClasstoDB
        {
            public static Inventory_table inventory(Inventory inventory_)
            {
                return new Inventory_table { AssetNumber = inventory_.AssetNumber };
            }
            /// <summary>
            /// SyncTime and both sync flags are copied as they stand, so callers must set them on
            /// the model before converting.
            /// </summary>
            public static Images_table image(Images image_)
            {
                return new Images_table
                {
                    AssetNumber = image_.AssetNumber,
                    Images = image_.Images_,
                    Sync_attempted = image_.Sync_attempted,
                    Sync_successful = image_.Sync_successful,
                    SyncTime = image_.SyncTime,
                    filename = image_.filename
                };
            }
            public static Settings_table settings(Settings settings_)
            {
                return new Settings_table
                {
                    customer_id = settings_.customer_id,
                    customer_name = settings_.customer_name,
                    password = settings_.password,
                    user_name = settings_.user_name,
                    web_service_url = settings_.web_service_url,
                    image_size = settings_.image_size,
                    max_images = settings_.max_images,
                    android_build = settings_.android_build,
                    android_version = settings_.android_version,
                    cust_url = settings_.cust_url,
                    enable_auto_sync = settings_.enable_auto_sync,
                    enable_debug = settings_.enable_debug,
                    env = settings_.env,
                    ios_build = settings_.ios_build,
                    ios_version = settings_.ios_version,
                    last_download = settings_.last_download,
                    rest_service_name = settings_.rest_service_name,
                    soap_namespace = settings_.soap_namespace,
                    soap_service_name = settings_.soap_service_name,
                    sync_duration = settings_.sync_duration,
                    timeout_duration = settings_.timeout_duration
                };
            }
        }
        public static class StringToObj
        {
            /// <summary>
            /// data must be a JSON array of at least 14 strings in the fixed order below. Fewer
            /// entries throw IndexOutOfRangeException, and text that does not parse as a string
            /// array throws. Example: ["C7","W","S",...] gives customer_id C7, web_service_url W
            /// and soap_service_name S. last_download, cust_url, max_images and image_size stay
            /// null, and customer_name is null unless it is passed.
            /// </summary>
            public static Settings settings(string data, string username, string password_, string customer_name = null, string loc = null)
            {
                string[] vals = JsonConvert.DeserializeObject<string[]>(data);
                // Entries after index 13 are ignored. The user name is kept as given, while the
                // password is replaced by its hash.
                return new Settings
                {

                    customer_id = vals[0],
                    web_service_url = vals[1],
                    soap_service_name = vals[2],
                    soap_namespace = vals[3],
                    rest_service_name = vals[4],
                    env = vals[5],
                    sync_duration = vals[6],
                    timeout_duration = vals[7],
                    enable_auto_sync = vals[8],
                    enable_debug = vals[9],
                    android_version = vals[10],
                    android_build = vals[11],
                    ios_version = vals[12],
                    ios_build = vals[13],
                    user_name = username,
                    password = hash(password_),
                    customer_name = customer_name
                };
            }
            // Only a salted PBKDF2 hash of the password is kept, never a form it can be read back
            // from.
            static string hash(string password_)
            {
                using (var pbkdf2 = new Rfc2898DeriveBytes(password_, 16, 100000))
                {
                    // The result is the Base64 salt, a colon, then the Base64 derived key. 16 salt
                    // bytes give 24 characters and 32 key bytes give 44, so the result is 69
                    // characters. A new random salt is drawn on each call, so the same password
                    // gives a different string each time. To check a password, split at the colon
                    // and derive again with that salt and 100000 iterations.
                    return Convert.ToBase64String(pbkdf2.Salt) + ":" + Convert.ToBase64String(pbkdf2.GetBytes(32));
                }
            }
        }
    }

    public class Inventory
    {
        public string AssetNumber { get; set; }
    }

    /// <summary>
    /// All 21 properties are strings, including those whose names suggest numbers or on/off values,
    /// so any parsing is left to the code that reads them.
    /// </summary>
    public class Settings
    {
        public string user_name { get; set; }
        /// <summary>
        /// When built by StringToObj.settings, this holds the salt:key string, not the password as
        /// typed.
        /// </summary>
        public string password { get; set; }
        public string customer_id { get; set; }
        public string customer_name { get; set; }
        public string web_service_url { get; set; }
        public string soap_service_name { get; set; }
        public string soap_namespace { get; set; }
        public string rest_service_name { get; set; }
        public string env { get; set; }
        public string sync_duration { get; set; }
        public string timeout_duration { get; set; }
        public string enable_auto_sync { get; set; }
        public string enable_debug { get; set; }
        public string last_download { get; set; }
        public string android_version { get; set; }
        public string android_build { get; set; }
        public string ios_version { get; set; }
        public string ios_build { get; set; }
        public string cust_url { get; set; }
        public string max_images { get; set; }
        public string image_size { get; set; }
    }
    /// <summary>
    /// One captured image as the sync code sees it; Images_ is the image data as text, sent inline
    /// in the upload request.
    /// </summary>
    public class Images
    {
        public string AssetNumber { get; set; }
        public string Images_ { get; set; }
        /// <summary>
        /// Set true once the server accepts an upload; rows still false are the ones the batch
        /// upload sends.
        /// </summary>
        public bool Sync_attempted { get; set; }
        /// <summary>
        /// Set to 0 by the single-row upload, and later overwritten from the server's check reply
        /// through TableControl.
        /// </summary>
        public int Sync_successful { get; set; }
        public DateTime SyncTime { get; set; }
        public string filename { get; set; }
    }
}
