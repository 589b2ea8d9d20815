/*
 * Defines the launcher activity, locked to portrait with a splash theme, which supplies a
 * StalafitApp instance to the Xamatron base activity.
 */
using Android.App;
using Android.Content.PM;

using Quasatix.Xamatron;
using Quasatix.Xamatron.Droid;

namespace StalafitApp.Droid
{
    [Activity(
        Label = "Stalafit PRO",
        Icon = "@drawable/icon",
        MainLauncher = true,
        Theme = "@style/SplashTheme",
        ScreenOrientation = ScreenOrientation.Portrait
    )]
    public class MainActivity : XamatronMainActivity
    {
        protected override XamatronApplication CreateApplication()
        {
            // Each call builds a new StalafitApp rather than reusing one.
            return new StalafitApp();
        }
    }
}
