// Stand-in for Xamarin.Essentials on the device: only what the app calls. The browser is the
// device's: it shows the address that it opens on the screen.
using System;
using System.Threading.Tasks;
using Android.App;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        // On Android this hooks Essentials into the activity's lifecycle; this device needs nothing.
        public static void Init(Activity activity, Bundle bundle) { }
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri)
        {
            Android.Device.Current.Browsed.Add(new Uri(uri).OriginalString);
            return Task.CompletedTask;
        }
    }
}
