// Stand-in for Acr.UserDialogs (not served here): UserDialogs.Init/Instance with ShowLoading, HideLoading and Toast, printed through Xamarin.Forms.StandIn.
using System;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        void ShowLoading(string title = null, MaskType? maskType = null);
        void HideLoading();
        void Toast(ToastConfig config);
    }

    public static class UserDialogs
    {
        static readonly IUserDialogs instance = new UserDialogsImplementation();
        static object activity;

        // The Android head calls this from MainActivity.OnCreate with the activity (UserDialogs.Init(this)).
        public static void Init(object activity)
        {
            UserDialogs.activity = activity ?? throw new ArgumentNullException(nameof(activity));
        }

        /// <summary>
        /// Usable before Init here, whereas the Android library throws from Instance until Init has
        /// been called.
        /// </summary>
        public static IUserDialogs Instance => instance;

        public static bool IsInitialized => activity != null;
    }

    sealed class UserDialogsImplementation : IUserDialogs
    {
        readonly object gate = new object();
        bool loadingShown;

        /// <summary>
        /// The mask type is ignored here.
        /// </summary>
        public void ShowLoading(string title = null, MaskType? maskType = null)
        {
            lock (gate)
            {
                loadingShown = true;
                Xamarin.Forms.StandIn.Show("loading: " + (title ?? LoadingConfig.DefaultTitle));
            }
        }

        public void HideLoading()
        {
            lock (gate)
            {
                if (!loadingShown)
                    return;
                loadingShown = false;
                Xamarin.Forms.StandIn.Show("loading: hidden");
            }
        }

        public void Toast(ToastConfig config)
        {
            if (config == null)
                throw new ArgumentNullException(nameof(config));
            Xamarin.Forms.StandIn.Show("toast: " + config.Message);
        }
    }

    public static class LoadingConfig
    {
        public static string DefaultTitle { get; set; } = "Loading";
    }

    public enum MaskType
    {
        Black,
        Gradient,
        Clear,
        None
    }
}
