// Stand-in for Xamarin.Forms.Platform.Android (not served here): Xamarin.Forms.Forms.Init, which ties Forms to the activity and the display.
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static Context Context { get; private set; }

        /// <summary>
        /// Xamarin.Forms does much more setup here; this stub records only the context and screen
        /// size.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity ?? throw new ArgumentNullException(nameof(activity));
            var metrics = activity.Resources.DisplayMetrics;
            StandIn.ScreenWidth = metrics.WidthPixels / metrics.Density;
            StandIn.ScreenHeight = metrics.HeightPixels / metrics.Density;
            IsInitialized = true;
        }
    }
}
