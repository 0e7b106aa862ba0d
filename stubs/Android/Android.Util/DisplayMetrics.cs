// Stand-in for Mono.Android (not served here): Android.Util.DisplayMetrics (size in pixels and density).
namespace Android.Util
{
    public sealed class DisplayMetrics
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
        public int DensityDpi { get; set; }
    }
}
