/*
 * Stores the app's settings, inventory asset numbers and captured image records in a local SQLite
 * file through sqlite-net, and mirrors settings into Application.Current.Properties. Most methods
 * open their own connection with ConnectToDatabase and close it in a finally block, so no
 * connection is shared between calls. The two methods that take a SQLiteConnection leave opening
 * and closing to the caller. CreateDatabaseTables must run before the raw SQL statements, which
 * name the tables directly. Image rows start at Sync_successful 0 in insertImage, later updates
 * set 1 or -1, and DeleteSyncedImages removes the rows at 1 or -1. Errors are mostly logged
 * through CaughtExceptions.WriteToFile and swallowed, while get_data, get_assets_to_update,
 * Get_records_to_verify and Get_error_inventory rethrow them.
 */
using ImageCapture.Models;
using static ImageCapture.Models.Converters;
using ImageCapture.ViewModels;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Forms;

namespace ImageCapture.Data
{
    public class Database
    {
        #region connect to db
        /// <summary>
        /// Opens a new connection to the db3 file in the personal documents folder on every call.
        /// The true argument makes sqlite-net store DateTime values such as SyncTime as ticks. The
        /// caller owns the returned connection and must pass it to CloseDatabase.
        /// </summary>
        public static SQLiteConnection ConnectToDatabase()
        {
            var db = new SQLiteConnection(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ImageCapureDb.db3"), true);

            return db;
        }

        /// <summary>
        /// A failure while closing is logged and swallowed. Because of this, when it is called from
        /// a finally block, a close error never replaces an exception already in flight.
        /// </summary>
        public static void CloseDatabase(SQLiteConnection db)
        {
            try
            {
                db.Close();
            }
            catch (Exception ex)
            {
                CaughtExceptions.WriteToFile(ex);
            }
        }
        #endregion

        #region create tables
        /// <summary>
        /// CreateTable creates each table if it is missing and adds any columns missing from an
        /// existing one, so calling this on every start keeps existing rows. The raw SQL below
        /// names Settings_table and Thumbnail_table, so those statements fail until this has run.
        /// </summary>
        public static void CreateDatabaseTables()
        {
            try
            {
                var db = ConnectToDatabase();

                db.CreateTable<Tables.Settings_table>();
                db.CreateTable<Tables.Inventory_table>();
                db.CreateTable<Tables.Images_table>();

                CloseDatabase(db);
            }
            catch (Exception ex)
            {
                CaughtExceptions.WriteToFile(ex);
            }
        }
        #endregion

        #region DB tables
        /// <summary>
        /// These are row classes mapped by sqlite-net. Their property names are the column names
        /// spelled out in the raw SQL strings below, so renaming a property silently breaks those
        /// strings.
        /// </summary>
        public class Tables
        {
            //=================system tables================
            [Table("Settings_table")]
            public class Settings_table
            {
                /// <summary>
                /// Every value is stored as text, including numbers and flags such as max_images or
                /// enable_auto_sync. The class has no primary key, and insert_settings_data keeps
                /// the table at one row by deleting before it inserts.
                /// </summary>
                public string user_name { get; set; }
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
    
                /// <summary>
                /// Opens and closes its own connection and reads no fields of the instance, so any
                /// instance, even an empty one, clears the whole table.
                /// </summary>
                public void Wipe()
                {
                    var db = Database.ConnectToDatabase();
                    db.DeleteAll<Settings_table>();
                    Database.CloseDatabase(db);
                }
            }

            [Table("Inventory_table")]
            public class Inventory_table
            {
                /// <summary>
                /// AssetNumber is the key, so inserting an asset number that is already present
                /// fails; create_inventory only logs that failure.
                /// </summary>
                [PrimaryKey]
                public string AssetNumber { get; set; }
                public void Wipe()
                {
                    var db = Database.ConnectToDatabase();
                    db.DeleteAll<Inventory_table>();
                    Database.CloseDatabase(db);
                }
            }
            /// <summary>
            /// The class maps to Thumbnail_table rather than to its own name, and that table name
            /// is what the raw SQL below must use.
            /// </summary>
            [Table("Thumbnail_table")]
            public class Images_table
            {
                public string AssetNumber { get; set; }
                public string Images { get; set; }  
                public bool Sync_attempted { get; set; }
                /// <summary>
                /// This file writes these values: 0 on insert, 1 from UpdateFullySyncedAsset and -1
                /// from UpdateScannedToFalse. Get_error_inventory reads the -1 rows, and
                /// DeleteSyncedImages removes rows at both 1 and -1.
                /// </summary>
                public int Sync_successful { get; set; }
                public DateTime SyncTime { get; set; }
                /// <summary>
                /// filename is the key, so db.Update in UpdateSentImageData locates the row by
                /// filename alone.
                /// </summary>
                [PrimaryKey]
                public string filename { get; set; }
                public static void Wipe()
                {
                    var db = Database.ConnectToDatabase();
                    db.DeleteAll<Images_table>();
                    Database.CloseDatabase(db);
                }
            }
        }


        #endregion

       
        #region Table Control
        /// <summary>
        /// Static helpers grouped by table. Each method opens and closes its own connection unless
        /// it takes one as a parameter.
        /// </summary>
        public static class TableControl
        {
            /// <summary>
            /// This wipes all three tables and every stored application property, and closes the
            /// connection.
            /// </summary>
            public static void DeleteAll()
            {
                SQLiteConnection db = Database.ConnectToDatabase();
                db.DeleteAll<Tables.Settings_table>();
                db.DeleteAll<Tables.Images_table>();
                db.DeleteAll<Tables.Inventory_table>();
                Database.CloseDatabase(db);
                // The cleared properties are saved too, so they stay cleared after a restart.
                Application.Current.Properties.Clear();
                Application.Current.SavePropertiesAsync();


            }
     

            public static class Inventory
            {
                /// <summary>
                /// Deletes the inventory row only on an exact asset number match; an unknown number
                /// deletes nothing. Image rows for that asset remain in Thumbnail_table.
                /// </summary>
                public static void Delete_where_assetnumber_equal_x(string x)
                {
                    var db = ConnectToDatabase();
                    try
                    {
                        db.Query<Tables.Inventory_table>("Delete from Inventory_table where AssetNumber = ?", x);
                    }
                    catch (Exception ex)
                    {
                        CaughtExceptions.WriteToFile(ex);
                    }
                    finally
                    {
                        CloseDatabase(db);
                    }
               
                }
             
                /// <summary>
                /// A null or empty search string returns every inventory row; otherwise the match
                /// is a substring match, so "12" matches "A1234". The query is built on the
                /// caller's connection and only runs when enumerated, so the caller must enumerate
                /// it before closing that connection.
                /// </summary>
                public static IEnumerable<Tables.Inventory_table> search_on_assetnumber(string Assetnumber, SQLiteConnection db)
                {
                    if (Assetnumber == null || Assetnumber == "")
                    {
                        return db.Table<Tables.Inventory_table>().AsEnumerable();
                    }
                    else
                    {
                        return from c in db.Table<Tables.Inventory_table>()
                               where c.AssetNumber.Contains(Assetnumber)
                               select c;
                    }
                }
                /// <summary>
                /// A duplicate AssetNumber violates the primary key. The insert then fails, the
                /// failure is only logged, and the existing row is left as it was.
                /// </summary>
                public static void create_inventory(string AssetNumber)
                {
               
                    var inventory = new Tables.Inventory_table()
                    {
                        AssetNumber = AssetNumber
                    };
                    var db = ConnectToDatabase();
                    try
                    {
                        db.Insert(inventory);
                    }
                    catch (Exception ex)
                    {
                        CaughtExceptions.WriteToFile(ex);
                    }
                    finally
                    {
                        CloseDatabase(db);
                    }

                }


                /// <summary>
                /// Returns image rows with Sync_attempted false. ToList runs the query before the
                /// finally block closes the connection; a lazy query would instead run after the
                /// close. Errors reach the caller only after the connection is closed.
                /// </summary>
                public static IEnumerable<Tables.Images_table> get_assets_to_update()
                {
                    var db = ConnectToDatabase();
                    IEnumerable<Tables.Images_table> table;
                    try
                    {
                        table = (from c in db.Table<Tables.Images_table>()
                                where c.Sync_attempted == false
                                select c).ToList();
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                    finally
                    {
                        CloseDatabase(db);
                    }
                    return table;
                }

            }


            public static class Settings
            {
                /// <summary>
                /// Replaces the settings row with one built by ClasstoDB.settings and copies the
                /// same fields into Application.Current.Properties. Because the row is replaced,
                /// insert_secondary_settings_data has to run after this; if it ran before, its
                /// UPDATE would change the row deleted here. max_images, image_size and cust_url
                /// are not copied to properties here.
                /// </summary>
                public static void insert_settings_data(Models.Settings settings_)
                {
                    var db = ConnectToDatabase();
                    try
                    {
                        db.DeleteAll<Tables.Settings_table>();
                        db.Insert(ClasstoDB.settings(settings_));

                        Application.Current.Properties["android_build"] = settings_.android_build;
                        Application.Current.Properties["android_version"] = settings_.android_version;
                        Application.Current.Properties["customer_id"] = settings_.customer_id;
                        Application.Current.Properties["customer_name"] = settings_.customer_name;
                        Application.Current.Properties["enable_auto_sync"] = settings_.enable_auto_sync;
                        Application.Current.Properties["enable_debug"] = settings_.enable_debug;
                        Application.Current.Properties["env"] = settings_.env;
                        Application.Current.Properties["ios_build"] = settings_.ios_build;
                        Application.Current.Properties["ios_version"] = settings_.ios_version;
                        Application.Current.Properties["last_download"] = settings_.last_download;
                        Application.Current.Properties["password"] = settings_.password;
                        Application.Current.Properties["rest_service_name"] = settings_.rest_service_name;
                        Application.Current.Properties["soap_namespace"] = settings_.soap_namespace;
                        Application.Current.Properties["soap_service_name"] = settings_.soap_service_name;
                        Application.Current.Properties["sync_duration"] = settings_.sync_duration;
                        Application.Current.Properties["timeout_duration"] = settings_.timeout_duration;
                        Application.Current.Properties["user_name"] = settings_.user_name;
                        Application.Current.Properties["web_service_url"] = settings_.web_service_url;
                        Application.Current.SavePropertiesAsync();

                    }
                    catch (Exception ex)
                    {
                        CaughtExceptions.WriteToFile(ex);
                    }
                    finally
                    {
                        CloseDatabase(db);
                    }

                }
                /// <summary>
                /// data is a JSON array of strings read by position: index 0 goes to cust_url and
                /// to the property "unused_url", 1 to max_images, and 2 to image_size. For
                /// ["x","10","800"], max_images becomes "10" and image_size becomes "800". Invalid
                /// JSON throws out of the method because deserializing happens outside the try. An
                /// array shorter than three throws inside the try and is only logged.
                /// </summary>
                public static void insert_secondary_settings_data(string data)
                {
                    string[] res = JsonConvert.DeserializeObject<string[]>(data);

                    var db = ConnectToDatabase();
                    try
                    {
                        // The UPDATE has no WHERE clause, so it changes every settings row. That
                        // is one row after insert_settings_data, or none on an empty table; the
                        // properties below are set in either case.
                        db.Query<Tables.Settings_table>("UPDATE Settings_table SET max_images = ?, image_size = ?, cust_url = ?", res[1], res[2], res[0]);
                        Application.Current.Properties["max_images"] = res[1];
                        Application.Current.Properties["image_size"] = res[2];
                        Application.Current.Properties["unused_url"] = res[0];
                        Application.Current.SavePropertiesAsync();
                    }
                    catch (Exception ex)
                    {
                        CaughtExceptions.WriteToFile(ex);
                    }
                    finally
                    {
                        CloseDatabase(db);
                    }
                  
                }
                /// <summary>
                /// First throws when the table is empty, and the exception reaches the caller after
                /// the connection closes. Callers therefore have to handle a missing settings row
                /// themselves.
                /// </summary>
                public static Tables.Settings_table get_data()
                {
                    var db = ConnectToDatabase();
                    Tables.Settings_table table;
                    try
                    {
                        table = db.Table<Tables.Settings_table>().First();
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                    finally
                    {
                        CloseDatabase(db);
                    }

                    return table;
                }

            }
            

            public static class IMG
            {

                //update sync successful to X where filename is Y
                public static void Update_Sync_successful_to_x_where_filename_is_y(string x, string y)
                {
               
                    // x must parse as a long. A non-numeric x throws a FormatException, which is
                    // logged, and nothing is updated. y is matched against the filename key, so x
                    // "1" marks one row the same way UpdateFullySyncedAsset does.
                    var db = ConnectToDatabase();
                    try
                    {
                        var updated = long.Parse(x);
                        db.Query<Tables.Images_table>("UPDATE Thumbnail_table SET Sync_successful = ? where filename = ?", updated, y);
                    }
                    catch (Exception ex)
                    {
                        CaughtExceptions.WriteToFile(ex);
                    }
                    finally
                    {
                        CloseDatabase(db);
                    }
                }

                /// <summary>
                /// Returns rows already attempted but still at Sync_successful 0. db.Query returns
                /// a filled list, so the rows stay usable after the close in finally. Errors are
                /// both logged and rethrown.
                /// </summary>
                public static IEnumerable<Tables.Images_table> Get_records_to_verify()
                {
                    var db = ConnectToDatabase();
                    try
                    {
                        return db.Query<Tables.Images_table>("SELECT * FROM Thumbnail_table WHERE Sync_successful = ? AND Sync_attempted = ? ", 0, true);
                    }
                    catch (Exception ex)
                    {
                        CaughtExceptions.WriteToFile(ex);
                        throw ex;
                    }
                    finally
                    {
                        CloseDatabase(db);
                    }
                }
                /// <summary>
                /// Returns rows at -1, the value UpdateScannedToFalse writes. As with the method
                /// above, errors are logged and rethrown.
                /// </summary>
                public static IEnumerable<Tables.Images_table> Get_error_inventory()
                {
                    var db = ConnectToDatabase();

                    try
                    {
                        return db.Query<Tables.Images_table>("SELECT * FROM Thumbnail_table WHERE Sync_successful = ?", -1);
                    }
                    catch (Exception ex)
                    {
                        CaughtExceptions.WriteToFile(ex);
                        throw ex;
                    }
                    finally
                    {
                        CloseDatabase(db);
                    }
                }
                /// <summary>
                /// db.Update writes every column of img to the row whose filename matches. If no
                /// row has that filename, nothing is written and no error is raised.
                /// </summary>
                public static void UpdateSentImageData(Tables.Images_table img)
                {
                    var db = ConnectToDatabase();
                    try
                    {
                        db.Update(img);
                    }
                    catch (Exception ex)
                    {
                        CaughtExceptions.WriteToFile(ex);
                    }
                    finally
                    {
                        CloseDatabase(db); 
                    }
                }

                /// <summary>
                /// Sets -1 for the given filename, which puts the row into Get_error_inventory's
                /// result and lets DeleteSyncedImages remove it.
                /// </summary>
                public static void UpdateScannedToFalse(string filename)
                {
               
                    var db = ConnectToDatabase();
                    try
                    {
                        db.Query<Tables.Images_table>("UPDATE Thumbnail_table SET Sync_successful = ? WHERE filename = ?", -1, filename);
                    }
                    catch (Exception ex)
                    {
                        CaughtExceptions.WriteToFile(ex);
                    }
                    finally
                    {
                        CloseDatabase(db);
                    }
                }
                /// <summary>
                /// Sets 1, so the row drops out of Get_records_to_verify and is removed by the next
                /// DeleteSyncedImages.
                /// </summary>
                public static void UpdateFullySyncedAsset(string filename)
                {
               
                    var db = ConnectToDatabase();
                    try
                    {
                        db.Query<Tables.Images_table>("UPDATE Thumbnail_table SET Sync_successful = ? WHERE filename = ?", 1, filename);
                    }
                    catch (Exception ex)
                    {
                        CaughtExceptions.WriteToFile(ex);
                    }
                    finally
                    {
                        CloseDatabase(db );
                    }
                }

                /// <summary>
                /// Finds the row whose Images column equals the thumbnail value of image_data,
                /// taking the first row if several match. With no match, First throws; the error is
                /// logged and the new, empty Images is returned instead of null.
                /// </summary>
                public static Images GetImageData(ImageData image_data)
                {
                    var db = ConnectToDatabase();
                    Images image = new Images();
                    try
                    {
                        image = DbtoClass.thumbnail((from c in db.Table<Tables.Images_table>()
                                         where c.Images == image_data.source._thumbnailImg
                                         select c).AsEnumerable().First());
                    }
                    catch (Exception ex)
                    {
                        CaughtExceptions.WriteToFile(ex);
                    }
                    finally
                    {
                        CloseDatabase(db);
                    }
                    return image;
                }


                /// <summary>
                /// The filename comes from the asset number and the time to the millisecond, so two
                /// captures of one asset in the same second get keys of their own. An insert that
                /// fails all the same is only logged, and that row is still returned.
                /// </summary>
                public static Tables.Images_table insertImage(string AssetNumber, string Image)
                {

                    // New rows start with Sync_attempted false and Sync_successful 0, so they are
                    // counted by Get_unsynced_Image_count and returned by get_assets_to_update.
                    // SyncTime holds the capture time at this point.
                    Tables.Images_table thumb = new Tables.Images_table() { AssetNumber = AssetNumber,
                        Images = Image,
                        Sync_attempted = false,
                        Sync_successful = 0,
                        SyncTime = DateTime.Now,
                        filename = "IMG_" + AssetNumber + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmssfff") + ".jpg" };

                    var db = ConnectToDatabase();
                    try
                    {
                        db.Insert( thumb );
                    }
                    catch (Exception ex)
                    {
                        CaughtExceptions.WriteToFile(ex);
                    }
                    finally
                    {
                        CloseDatabase(db);
                    }
                    return thumb;
                }

                /// <summary>
                /// Uses the caller's connection and leaves it open. It returns 0 on error, which
                /// looks the same as an asset with no images.
                /// </summary>
                public static int getimagescount(string AssetNumber, SQLiteConnection db)
                {
                    int count = 0; 
                    try{
                        count = db.Table<Tables.Images_table>().Where(c => c.AssetNumber == AssetNumber).Count();
                    }catch(Exception ex)
                    {
                        CaughtExceptions.WriteToFile(ex);
                    }
                return count;
                }

                /// <summary>
                /// Copies the matches into a list before the connection closes, so the result stays
                /// usable. If an error happens partway, the list keeps the rows read before the
                /// failure.
                /// </summary>
                public static List<Tables.Images_table> getImages(string AssetNumber)
                {
                    var db = ConnectToDatabase();
                    List<Tables.Images_table> images = new List<Tables.Images_table>();
                    try
                    {
                        var list = (from c in db.Table<Tables.Images_table>()
                                      where c.AssetNumber == AssetNumber
                                      select c).AsEnumerable();
                        foreach (var thumb in list)
                        {
                            images.Add(thumb);
                        }

                    }
                    catch (Exception ex)
                    {
                        CaughtExceptions.WriteToFile(ex);
                    }
                    finally
                    {
                        CloseDatabase(db);
                    }
                    return images;
                }
                /// <summary>
                /// Matches on the Images column rather than the key, so every row that holds the
                /// same image value is deleted.
                /// </summary>
                public static void DeleteImage(ImageData image)
                {
                    var db = ConnectToDatabase();
                    try
                    {
                        db.Query<Tables.Images_table>("Delete from Thumbnail_table where Images = ?", image.source._thumbnailImg);
                    }
                    catch (Exception ex)
                    {
                        CaughtExceptions.WriteToFile(ex);
                    }
                    finally
                    {
                        CloseDatabase(db);
                    }
                }

                /// <summary>
                /// Removes rows at 1 or -1 and keeps rows at 0. Rows at 0 include both unsent rows
                /// and sent rows still awaiting verification.
                /// </summary>
                public static void DeleteSyncedImages()
                {
                    var db = ConnectToDatabase();
                    try
                    {
                        db.Query<Tables.Images_table>("Delete from Thumbnail_table where Sync_successful = 1 OR Sync_successful = -1 ");
                    }
                    catch (Exception ex)
                    {
                        CaughtExceptions.WriteToFile(ex);
                    }
                    finally
                    {
                        CloseDatabase(db);
                    }
                }

                /// <summary>
                /// Loads every unattempted row and counts the list. It also returns 0 on error, the
                /// same as when no rows are waiting.
                /// </summary>
                public static int Get_unsynced_Image_count()
                {
            
                    var db = ConnectToDatabase();
                    int count = 0;
                    try
                    {
                        count = db.Query<Tables.Images_table>("Select * from Thumbnail_table where Sync_attempted = ?", false).Count;
                    }
                    catch (Exception ex)
                    {
                        CaughtExceptions.WriteToFile(ex);
                    }
                    finally
                    {
                        CloseDatabase(db);
                    }
                    return count;
                }

            }
        }
        #endregion


    }
}
