// Stand-in for Mono.Android (not served here): Android.Views.SoftInput, as [Activity(WindowSoftInputMode = ...)] names it.
using System;

namespace Android.Views
{
    /// <summary>
    /// Android defines more members than these, such as StateVisible and AdjustNothing.
    /// </summary>
    [Flags]
    public enum SoftInput
    {
        StateUnspecified = 0,
        StateHidden = 2,
        StateAlwaysHidden = 3,
        AdjustResize = 16,
        AdjustPan = 32,
    }
}
