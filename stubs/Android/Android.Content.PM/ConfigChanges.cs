// Stand-in for Mono.Android (not served here): Android.Content.PM.ConfigChanges and ScreenOrientation, as [Activity] names them.
using System;

namespace Android.Content.PM
{
    /// <summary>
    /// Only some of Android's flags are defined here.
    /// </summary>
    [Flags]
    public enum ConfigChanges
    {
        Locale = 4,
        Keyboard = 16,
        KeyboardHidden = 32,
        Orientation = 128,
        ScreenLayout = 256,
        UiMode = 512,
        ScreenSize = 1024,
        SmallestScreenSize = 2048,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
    }
}
