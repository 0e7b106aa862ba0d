// Stand-in for Mono.Android (not served here): Android.App.Application.Context, plus DataFolder (the app's private storage on this machine, where shared preferences are saved).
using System;
using System.IO;
using Android.Content;

namespace Android.App
{
    public class Application : Context
    {
        /// <summary>
        /// Context is always this one object made here, not one the Android runtime supplies.
        /// </summary>
        static readonly Application context = new Application();
        static readonly object gate = new object();
        static string dataFolder;

        public static Context Context => context;

        // The app's private data folder: Q6_ANDROID_DATA if set, else a folder under the user's local app data.
        // Tests set it (one folder per test); setting it drops what was read so the next read comes from the new folder.
        public static string DataFolder
        {
            get
            {
                lock (gate)
                {
                    if (dataFolder == null)
                        dataFolder = DefaultDataFolder();
                    return dataFolder;
                }
            }
            set
            {
                lock (gate)
                {
                    dataFolder = string.IsNullOrEmpty(value) ? DefaultDataFolder() : Path.GetFullPath(value);
                    SharedPreferences.Forget();
                }
            }
        }

        static string DefaultDataFolder()
        {
            string fromEnvironment = Environment.GetEnvironmentVariable("Q6_ANDROID_DATA");
            if (!string.IsNullOrEmpty(fromEnvironment))
                return Path.GetFullPath(fromEnvironment);
            string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (string.IsNullOrEmpty(local))
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".q6android");
            return Path.Combine(local, "q6android");
        }
    }
}
