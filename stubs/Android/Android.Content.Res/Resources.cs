// Stand-in for Mono.Android (not served here): Android.Content.Res.Resources.DisplayMetrics, the display size (a 1080 x 1920 px phone at density 3, i.e. 360 x 640 dp).
using Android.Util;

namespace Android.Content.Res
{
    public sealed class Resources
    {
        public static Resources System { get; } = new Resources();

        /// <summary>
        /// Fixed values here; Android reports the real device's metrics.
        /// </summary>
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics
        {
            WidthPixels = 1080,
            HeightPixels = 1920,
            Density = 3f,
            DensityDpi = 480,
        };
    }
}
