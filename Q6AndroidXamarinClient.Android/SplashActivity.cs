/*
 * Launches with the splash theme, then immediately hands off to MainActivity and closes itself.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Q6AndroidXamarinClient;

namespace Q6AndroidXamarinClient.Droid
{
    [Activity(Label = "Q6AndroidClient", MainLauncher = true, Icon = "@drawable/icon", Theme = "@style/SplashTheme", WindowSoftInputMode = SoftInput.AdjustPan, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class SplashActivity : Activity
    {
        protected override void OnCreate (Bundle savedInstanceState)
        {
			base.OnCreate (savedInstanceState);

			StartActivity (typeof (MainActivity));
			// Finishing removes the splash from the back stack, so Back from MainActivity exits
			// instead of returning here.
			Finish ();
		}
    }
}
