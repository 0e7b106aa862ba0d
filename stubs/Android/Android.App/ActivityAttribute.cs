// Stand-in for Mono.Android (not served here): the [Activity] attribute with the properties the activities set.
using System;
using Android.Content.PM;
using Android.Views;

namespace Android.App
{
    /// <summary>
    /// Only these properties; Mono.Android's attribute has many more.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }
}
