// Stand-in for Acr.UserDialogs (not served here): ToastConfig and ToastPosition as HUDProvider builds a toast.
using System;

namespace Acr.UserDialogs
{
    public class ToastConfig
    {
        public static TimeSpan DefaultDuration { get; set; } = TimeSpan.FromSeconds(2.5);

        public ToastConfig(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
        public TimeSpan Duration { get; set; } = DefaultDuration;
        public System.Drawing.Color? BackgroundColor { get; set; }
        public System.Drawing.Color? MessageTextColor { get; set; }
        public ToastPosition Position { get; set; } = ToastPosition.Bottom;

        public ToastConfig SetDuration(int millis)
        {
            Duration = TimeSpan.FromMilliseconds(millis);
            return this;
        }

        public ToastConfig SetBackgroundColor(System.Drawing.Color color)
        {
            BackgroundColor = color;
            return this;
        }

        public ToastConfig SetMessageTextColor(System.Drawing.Color color)
        {
            MessageTextColor = color;
            return this;
        }

        public ToastConfig SetPosition(ToastPosition position)
        {
            Position = position;
            return this;
        }
    }

    public enum ToastPosition
    {
        Top,
        Bottom
    }
}
