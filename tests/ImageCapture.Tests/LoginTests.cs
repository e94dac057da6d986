/*
 * Drives the login page against a served backend and checks what a login leaves behind: the stored
 * settings, the app properties, the page shown next and the messages written to Output. Each test
 * calls Serve before Start, then LogIn, then waits on Shown or Output before asserting.
 */
using System;
using System.Text;
using ImageCapture.Data;
using ImageCapture.Interfaces;
using ImageCapture.Views;
using Xamarin.Forms;
using Xunit;

namespace ImageCapture.Tests
{
    public class LoginTests : AppTest
    {
        [Fact]
        public void Login_stores_the_settings_closes_and_starts_the_sync()
        {
            using var service = Serve();
            Start();

            // A correct login is expected to hand over to SyncImages, and the sync it starts must
            // finish before the stored settings are checked.
            LogIn("staff", "photos");

            Until(() => Shown is SyncImages);
            UntilSaid("Sync completed!");
            Assert.Contains("Login complete!", Output.ToString());
            Assert.Equal("staff", Database.TableControl.Settings.get_data().user_name);
            // The stored password must differ from both the plain text and its Base64 encoding.
            Assert.DoesNotContain(Database.TableControl.Settings.get_data().password, new[] { "photos", Convert.ToBase64String(Encoding.UTF8.GetBytes("photos")) });
            Assert.Equal("3", App.Properties["max_images"]);
            // A second Start shows that the login outlasts a restart: the title gains the "(DEV)"
            // suffix, where before login it is "Image Capture " with a trailing space.
            Start();
            Assert.Equal("Image Capture (DEV)", Shown.Title);
        }

        [Fact]
        public void Login_refuses_a_wrong_password()
        {
            using var service = Serve();
            Start();

            LogIn("staff", "wrong");

            UntilSaid("Alert: Invalid Username Password Combination. [OK]");
            Assert.IsType<LoginPage>(Shown);
            Assert.DoesNotContain("Login complete!", Output.ToString());
        }

        /// <summary>
        /// Stands in for the installed app version, reporting version "19", build 1.
        /// </summary>
        class Installed19Build1 : IAppVersion
        {
            public string GetVersion() => "19";
            public int GetBuild() => 1;
        }

        [Fact]
        public void Login_warns_when_the_installed_version_is_older_than_the_stored_one()
        {
            // Rewrites the served data so the stored version becomes 21, build 1, which is newer
            // than the installed 19.
            using var service = Serve(data => data.Replace("\"android_version\": \"1\"", "\"android_version\": \"21\"")
                .Replace("\"android_build\": \"0\"", "\"android_build\": \"1\""));
            Start();
            // Registered after Start but before LogIn, so the version check made during login sees
            // 19.
            DependencyService.Register<IAppVersion, Installed19Build1>();

            LogIn("staff", "photos");

            UntilSaid("Login complete!");
            Until(() => Shown is SyncImages);
            // The warning must not stop the login, since the sync page is still reached.
            Assert.Contains("Warning: The current version of this app is old. [OK]", Output.ToString());
        }
    }
}
