// Stand-in for the Android launcher (not served here): starts the activity an assembly marks [Activity(MainLauncher = true)], as tapping the app icon does,
// on the app's main thread, which Xamarin.Forms' Device then posts to.
using System;
using System.Linq;
using System.Reflection;

namespace Android.App
{
    public static class Launcher
    {
        public static Activity Start(Assembly assembly)
        {
            if (assembly == null)
                throw new ArgumentNullException(nameof(assembly));
            Type[] launchers = assembly.GetTypes()
                .Where(t => typeof(Activity).IsAssignableFrom(t) && !t.IsAbstract
                    && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                .ToArray();
            // Android allows several launcher activities; this stub demands exactly one.
            if (launchers.Length != 1)
                throw new InvalidOperationException(
                    assembly.GetName().Name + " must have exactly one activity with MainLauncher = true; it has " + launchers.Length + ".");
            Xamarin.Forms.Device.MainThread = MainThread.Instance;
            Activity activity = null;
            MainThread.Instance.Send(_ => activity = Activity.Create(launchers[0]), null);
            return activity;
        }
    }
}
