// Stand-in for Xamarin.Forms.Platform.Android (not served here): FormsAppCompatActivity.LoadApplication, which makes the app current and shows its MainPage.
using System;
using Android.App;
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected void LoadApplication(global::Xamarin.Forms.Application application)
        {
            if (!Forms.IsInitialized)
                throw new InvalidOperationException("Call Forms.Init (Activity, Bundle) before LoadApplication.");
            if (application == null)
                throw new ArgumentNullException(nameof(application));
            // The app's MainPage is already showing (the stand-in's MainPage setter prints it); the app starts.
            global::Xamarin.Forms.Application.Current = application;
            // Xamarin.Forms sends this when the activity starts, not here.
            application.SendStart();
        }
    }
}
