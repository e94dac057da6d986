/*
 * Reports caught exceptions to the user and to a log. WriteToFile, an extension on Exception,
 * shows the message in an alert and then appends an entry to Errors.txt in the documents folder.
 * That path is fixed once for the whole class.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace ImageCapture.Models
{
    static class CaughtExceptions
    {
        static string path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        private static string filename = Path.Combine(path, "Errors.txt");


        /// <summary>
        /// This is async void, so callers continue at once, and the entry is written only after the
        /// alert closes.
        /// </summary>
        public async static void WriteToFile(this Exception exc, bool raygun = true, [CallerLineNumber] int lineNumber = 0, [CallerMemberName] string caller = null)
        {
            await Application.Current.MainPage.DisplayAlert("Error", exc.Message, "OK");
            using (var sw = new StreamWriter(filename, true))
            {
                sw.WriteLine(DateTime.UtcNow);
                sw.WriteLine(caller);
                sw.WriteLine(lineNumber);
                sw.WriteLine(JsonConvert.SerializeObject(exc));
                sw.WriteLine("");
                sw.WriteLine("");
                sw.WriteLine("");
            }
        }

        public static void ReadFile()
        {
            using (var sr = new StreamReader(filename))
            {
                sr.ReadToEnd();
            }
        }
    }
}
