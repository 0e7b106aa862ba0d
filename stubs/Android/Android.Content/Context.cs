// Stand-in for Mono.Android (not served here): Android.Content.Context (GetSharedPreferences, Resources) and FileCreationMode.
using Android.Content.Res;

namespace Android.Content
{
    public abstract class Context
    {
        /// <summary>
        /// Ignores mode, which Android applies to the preferences file.
        /// </summary>
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return Android.App.SharedPreferences.Get(name);
        }

        public virtual Resources Resources => Resources.System;
    }

    public enum FileCreationMode
    {
        Private = 0,
        WorldReadable = 1,
        WorldWriteable = 2,
        Append = 32,
    }
}
