/*
 * Android entry activity. It initialises Xamarin.Forms and Acr.UserDialogs against this activity,
 * fills App's platform statics, then starts the shared App.
 */
using Acr.UserDialogs;
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Q6AndroidXamarinClient.Droid
{
    [Activity(Label = "Q6AndroidClient", Icon = "@drawable/icon", Theme = "@style/MainTheme", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            global::Xamarin.Forms.Forms.Init(this, bundle);
            UserDialogs.Init(this);

            App.UserPreferences = new UserPreferences();
            // Converts the width to density-independent units, the unit Xamarin.Forms layouts use:
            // 1080 pixels at density 3.0 gives 360.
            App.ScreenWidth = Resources.DisplayMetrics.WidthPixels / Resources.DisplayMetrics.Density;

            LoadApplication(new App());
        }
    }
}
