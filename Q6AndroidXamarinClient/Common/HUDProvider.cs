/*
 * Shows loading spinners and toasts through Plugin.Hud's CrossHud on iOS and Acr.UserDialogs on
 * Android, chosen by Device.RuntimePlatform; other platforms get nothing. ShowDefault,
 * ShowSuccess, ShowError, ShowWarning and ShowUnknownError only pick the colours, duration and
 * position, then call ShowToast. On iOS a toast is removed by a delayed HideLoading, while on
 * Android the spinner is hidden before the toast shows. Each platform call is wrapped so that an
 * exception is written to Debug output and never reaches the caller.
 */
using System;
using System.Diagnostics;
using Acr.UserDialogs;
using Plugin.Hud;
using Xamarin.Forms;

namespace Q6AndroidXamarinClient.Common
{
    public class HUDProvider
    {
        public static void ShowLoading(string Message = null)
        {
            // Any current spinner is dismissed first, so repeated calls replace the spinner
            // instead of stacking.
            HideLoading();

            try
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        CrossHud.Current.Show(Message, -1, Plugin.Hud.Abstractions.MaskType.Black, true, null, null, null, null);
                        break;
                    case Device.Android:
                        UserDialogs.Instance.ShowLoading(Message, Acr.UserDialogs.MaskType.Black);
                        break;
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("====================================================== Show loading error: " + ex.Message);
            }
        }

        public static void HideLoading()
        {
            try
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        Plugin.Hud.CrossHud.Current.Dismiss();
                        break;
                    case Device.Android:
                        UserDialogs.Instance.HideLoading();
                        break;
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("====================================================== Hide loading error: " + ex.Message);
            }
        }

        public static void ShowUnknownError(string errorMessage = null)
        {
            // Prefixes the message and shows it at the top for 5000 ms; a null message leaves only
            // the prefix.
            HUDProvider.ShowError("Unknown error occurred: " + errorMessage, 5000, ToastPosition.Top);
        }

        /// <summary>
        /// The colour and position arguments only affect Android; the iOS branch uses a black mask
        /// and a centred toast whatever is passed in.
        /// </summary>
        public static void ShowDefault(string Message, int Duration = 1500, ToastPosition Position = ToastPosition.Bottom)
        {
            HUDProvider.ShowToast(Message, System.Drawing.Color.White, Duration, System.Drawing.Color.Black, HUDType.Default, Position);
        }

        public static void ShowSuccess(string Message, int Duration = 500, ToastPosition Position = ToastPosition.Bottom)
        {
            HUDProvider.ShowToast(Message, System.Drawing.Color.White, Duration, System.Drawing.Color.LimeGreen, HUDType.Success, Position);
        }

        public static void ShowError(string Message, int Duration = 3000, ToastPosition Position = ToastPosition.Bottom)
        {
            HUDProvider.ShowToast(Message, System.Drawing.Color.White, Duration, System.Drawing.Color.Red, HUDType.Error, Position);
        }

        public static void ShowWarning(string Message, int Duration = 2000, ToastPosition Position = ToastPosition.Bottom)
        {
            HUDProvider.ShowToast(Message, System.Drawing.Color.Black, Duration, System.Drawing.Color.Yellow, HUDType.Warning, Position);
        }

        public static void ShowToast(string Message, System.Drawing.Color MessageColor, int Duration, System.Drawing.Color BackgroundColor, HUDType type, ToastPosition Position)
        {
            try
            {
                // On iOS, Default and Warning both show a plain centred toast, while Success and
                // Error use CrossHud's own success and error displays.
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        switch (type)
                        {
                            case HUDType.Default:
                                CrossHud.Current.ShowToast(Message, Plugin.Hud.Abstractions.MaskType.Black, Plugin.Hud.Abstractions.ToastPosition.Center);
                                // Not awaited: ShowToast returns at once, and after Duration ms
                                // HideLoading dismisses whatever CrossHud is showing at that
                                // moment.
                                HideCrossHud(Duration);
                                break;
                            case HUDType.Success:
                                CrossHud.Current.ShowSuccess(Message, Plugin.Hud.Abstractions.MaskType.Black);
                                HideCrossHud(Duration);
                                break;
                            case HUDType.Error:
                                CrossHud.Current.ShowError(Message, Plugin.Hud.Abstractions.MaskType.Black);
                                HideCrossHud(Duration);
                                break;
                            case HUDType.Warning:
                                CrossHud.Current.ShowToast(Message, Plugin.Hud.Abstractions.MaskType.Black, Plugin.Hud.Abstractions.ToastPosition.Center);
                                HideCrossHud(Duration);
                                break;
                        }
                        break;
                    case Device.Android:
                        // Hides a spinner left by ShowLoading, so a validation error shown after
                        // ShowLoading replaces the spinner instead of sitting under it.
                        HUDProvider.HideLoading();
                        // Duration is the millisecond count from the caller, for example 3000 for
                        // ShowError's default.
                        ToastConfig config = new ToastConfig(Message);
                        config.SetDuration(Duration);
                        config.SetBackgroundColor(BackgroundColor);
                        config.SetMessageTextColor(MessageColor);
                        config.SetPosition(Position);
                        UserDialogs.Instance.Toast(config);
                        break;
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("====================================================== Show Toast error: " + ex.Message);
            }
        }

        /// <summary>
        /// An async void timer: it cannot be awaited or cancelled, and it always ends in
        /// HideLoading.
        /// </summary>
        private async static void HideCrossHud(int Duration)
        {
            await System.Threading.Tasks.Task.Delay(Duration);
            HideLoading();
        }
    }
}
