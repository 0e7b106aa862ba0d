// Stand-in for Plugin.Hud (not served here): CrossHud.Current with the members HUDProvider's iOS branch names (Android never takes that branch); it prints what it would show.
using System;
using Plugin.Hud.Abstractions;

namespace Plugin.Hud
{
    public static class CrossHud
    {
        static readonly IHud current = new HudImplementation();

        public static IHud Current => current;
    }

    sealed class HudImplementation : IHud
    {
        /// <summary>
        /// Unlike Plugin.Hud, which draws a loading overlay on the screen, this stub only prints
        /// the message. Progress, mask, timeout, cancel button and tap callback are all ignored, so
        /// nothing dismisses itself or calls back.
        /// </summary>
        public void Show(string message = null, int progress = -1, MaskType mask = MaskType.None, bool centered = true,
            Action cancelCallback = null, string cancelCaption = null, TimeSpan? timeout = null, Action onTapped = null)
        {
            Xamarin.Forms.StandIn.Show("loading: " + message);
        }

        public void ShowToast(string message, MaskType mask = MaskType.None, ToastPosition position = ToastPosition.Center)
        {
            Xamarin.Forms.StandIn.Show("toast: " + message);
        }

        public void ShowSuccess(string message, MaskType mask = MaskType.None)
        {
            Xamarin.Forms.StandIn.Show("toast: " + message);
        }

        public void ShowError(string message, MaskType mask = MaskType.None)
        {
            Xamarin.Forms.StandIn.Show("toast: " + message);
        }

        public void Dismiss()
        {
            Xamarin.Forms.StandIn.Show("loading: hidden");
        }
    }
}

namespace Plugin.Hud.Abstractions
{
    public interface IHud
    {
        void Show(string message = null, int progress = -1, MaskType mask = MaskType.None, bool centered = true,
            Action cancelCallback = null, string cancelCaption = null, TimeSpan? timeout = null, Action onTapped = null);
        void ShowToast(string message, MaskType mask = MaskType.None, ToastPosition position = ToastPosition.Center);
        void ShowSuccess(string message, MaskType mask = MaskType.None);
        void ShowError(string message, MaskType mask = MaskType.None);
        void Dismiss();
    }

    public enum MaskType
    {
        None,
        Clear,
        Black,
        Gradient
    }

    public enum ToastPosition
    {
        Top,
        Center,
        Bottom
    }
}
