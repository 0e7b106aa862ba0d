// Stand-in for Mono.Android (not served here): Android.App.Activity (OnCreate, StartActivity(Type), Finish, Resources).
using System;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public class Activity : Context
    {
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        // Android creates the activity and runs its OnCreate; a fresh start has no saved state (null bundle).
        public void StartActivity(Type type)
        {
            Create(type);
        }

        public virtual void Finish()
        {
            IsFinishing = true;
        }

        internal static Activity Create(Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            if (!typeof(Activity).IsAssignableFrom(type) || type.IsAbstract)
                throw new ArgumentException(type.FullName + " is not an activity.", nameof(type));
            var activity = (Activity)Activator.CreateInstance(type);
            activity.OnCreate(null);
            return activity;
        }
    }
}
