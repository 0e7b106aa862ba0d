/*
 * Logs in automatically with a saved account name and password when a pass code is stored, and
 * otherwise shows a login form. Each time the page appears, the form is hidden and the stored
 * preferences are read on a background task. Only the no-pass-code path and the error path show
 * the form again and focus the username field. A manual login calls LoginManager.FirstLogin with
 * the current entry texts, from either the button or the password field's Completed event.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Q6AndroidXamarinClient.Common;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Q6AndroidXamarinClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();

            // The scroll is started but not awaited, since a constructor cannot await.
            scrollview.ScrollToAsync(loginButton, ScrollToPosition.End, true);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The form stays hidden while a stored pass code is checked, and the auto-login branch
            // does not show it again.
            scrollview.IsVisible = false;

            try
            {
                await Task.Run(() =>
                {
                    HUDProvider.ShowLoading(null);

                    string passCode = App.UserPreferences.GetValueForKeyString("PassCode");

                    // An empty or missing pass code means a first login. That branch runs its UI
                    // work through the main thread because this lambda runs on a worker thread.
                    if (!string.IsNullOrEmpty(passCode))
                    {
                        string accountName = App.UserPreferences.GetValueForKeyString("AccountName");
                        string password = App.UserPreferences.GetValueForKeyString("Password");
                        // call to backend login service.
                        LoginManager.Login(accountName, password, true);
                    }
                    else
                    {
                        // this is first login
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            scrollview.IsVisible = true;
                            HUDProvider.HideLoading();
                            await Task.Delay(100);
                            usernameEntry.Focus();
                        });
                    }
                });
            }
            catch (Exception e)
            {
                // Awaiting the task rethrows any exception from inside Task.Run here, so the form
                // is shown for manual entry.
                scrollview.IsVisible = true;
                HUDProvider.ShowUnknownError(e.Message);
                await Task.Delay(100);
                usernameEntry.Focus();
                Debug.WriteLine("=============================================== The PassCode Get Error: " + e.Message);
            }
        }

        private void LoginButton_Clicked(object sender, EventArgs e)
        {
            usernameEntry.Unfocus();
            passwordEntry.Unfocus();

            LoginManager.FirstLogin(usernameEntry.Text, passwordEntry.Text);

        }

        void UsernameEntry_Completed(object sender, EventArgs e)
        {
            passwordEntry.Focus();
        }

        void PasswordEntry_Completed(object sender, EventArgs e)
        {
            // This does the same as the login button, so pressing Completed on the password field
            // submits the form.
            passwordEntry.Unfocus();
            LoginManager.FirstLogin(usernameEntry.Text, passwordEntry.Text);
        }
    }
}
