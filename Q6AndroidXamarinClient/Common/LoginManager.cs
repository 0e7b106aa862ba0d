/*
 * Handles login and the page change that follows it. FirstLogin checks the credentials, posts them
 * to the web API, and stores the returned account in UserInfo and App.UserPreferences before
 * showing the passcode page in create mode. Login either shows the passcode page in validate mode,
 * or loads the stored preferences into App's static fields and shows MainPage. BackRootPage clears
 * the stored credentials and returns to LoginPage, and is called when a page change throws. Work
 * runs inside Task.Run and page changes go through Device.BeginInvokeOnMainThread; the public
 * methods are async void, so callers cannot await them.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Q6AndroidXamarinClient.Data;
using Q6AndroidXamarinClient.Models;
using Q6AndroidXamarinClient.Views;
using Xamarin.Forms;

namespace Q6AndroidXamarinClient.Common
{
    public class LoginManager
    {
        /// <summary>
        /// Deletes PassCode, AccountName and Password but keeps CompanyID, FirstName and LastName.
        /// It then slides LoginPage in from the left, starting at minus the screen width and moving
        /// to 0 over 500 ms.
        /// </summary>
        private async static void BackRootPage()
        {
            await System.Threading.Tasks.Task.Run(() =>
            {
                App.UserPreferences.DeleteValueForKeyString("PassCode");
                App.UserPreferences.DeleteValueForKeyString("AccountName");
                App.UserPreferences.DeleteValueForKeyString("Password");

                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        var loginPage = new LoginPage { TranslationX = -App.ScreenWidth };

                        Application.Current.MainPage = loginPage;

                        await loginPage.TranslateTo(0, 0, 500, Easing.SinOut);
                    }
                    catch (Exception ex)
                    {
                        HUDProvider.ShowUnknownError(ex.Message);
                    }
                });
            });
        }

        #region Login

        public async static void FirstLogin(string accountName, string password)
        {
            await System.Threading.Tasks.Task.Run(async () =>
            {
                // The spinner stays until a toast replaces it: ShowError hides it first on
                // Android, and on iOS it is dismissed 3000 ms later.
                HUDProvider.ShowLoading("Logining...");

                // Whitespace-only input fails here, before the email format check; the values are
                // trimmed only when the request is built.
                if (string.IsNullOrWhiteSpace(accountName) || string.IsNullOrWhiteSpace(password))
                {
                    HUDProvider.ShowError("Username or Password are not null", 3000, ToastPosition.Bottom);
                    return;
                }

                if (!CommonSystem.IsEmail(accountName))
                {
                    HUDProvider.ShowError("The email address error, please check the email address", 3000, ToastPosition.Bottom);
                    return;
                }

                // The token comes from UserInfo.WebApiTOKEN.
                AccountantUserLoginParameter _AccountantUserLoginParameter = new AccountantUserLoginParameter
                {
                    WebApiTOKEN = UserInfo.WebApiTOKEN,
                    LoginUserName = accountName.Trim(),
                    Password = password.Trim(),
                    ClientIP = "",
                };

                ServiceAPI _ServiceAPI = new ServiceAPI();
                // On success, ReturnValue's string form is parsed as JSON into a LoginCompanyView;
                // on failure the server's Message is shown as an error toast.
                ReturnMessage _ReturnMessage = await _ServiceAPI.PostWebApiUrl("Q6", "InternalUserLogin", _AccountantUserLoginParameter);

                if (_ReturnMessage.IsSuccessed)
                {
                    var _LoginCompanyView = JsonConvert.DeserializeObject<LoginCompanyView>(_ReturnMessage.ReturnValue.ToString());
                    UserInfo.LoginCompany = _LoginCompanyView;

                    // These keys must match the ones Login reads back when it skips the passcode
                    // page.
                    App.UserPreferences.SetValueForKeyString("AccountName", _LoginCompanyView.Email);
                    App.UserPreferences.SetValueForKeyString("Password", _LoginCompanyView.Password);
                    App.UserPreferences.SetValueForKeyString("CompanyID", _LoginCompanyView.CompanyID);
                    App.UserPreferences.SetValueForKeyString("FirstName", _LoginCompanyView.FirstName);
                    App.UserPreferences.SetValueForKeyString("LastName", _LoginCompanyView.LastName);

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            // Starts one screen width to the right and slides to 0 over 500 ms;
                            // the success toast is shown before the slide begins.
                            var passCodePage = new PasscodePage
                            {
                                ScreenMode = "Create Pass Code",
                                TranslationX = App.ScreenWidth
                            };

                            Application.Current.MainPage = passCodePage;

                            HUDProvider.ShowSuccess("Login Success!");

                            await passCodePage.TranslateTo(0, 0, 500, Easing.SinOut);
                        }
                        catch (Exception ex)
                        {
                            HUDProvider.ShowUnknownError(ex.Message);
                            // A failed page change sends the user back to the login page with
                            // credentials cleared.
                            BackRootPage();
                        }
                    });
                }
                else
                {
                    HUDProvider.ShowError("Login Error: " + _ReturnMessage.Message, 3000, ToastPosition.Bottom);
                }
            });
        }

        public async static void Login(string accountName, string password, bool needPassCodePage)
        {
            System.Threading.Tasks.Task.WaitAll();

            await System.Threading.Tasks.Task.Run(async () =>
            {
                // True shows the passcode page to validate; false goes straight to MainPage using
                // the stored values.
                if (needPassCodePage)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            var passCodePage = new PasscodePage
                            {
                                ScreenMode = "Validate Pass Code",
                                TranslationX = App.ScreenWidth
                            };

                            Application.Current.MainPage = passCodePage;

                            await passCodePage.TranslateTo(0, 0, 500, Easing.SinOut);

                            // The spinner is hidden only after the 500 ms slide finishes.
                            HUDProvider.HideLoading();
                        }
                        catch (Exception ex)
                        {
                            HUDProvider.ShowUnknownError(ex.Message);
                            BackRootPage();
                        }
                    });
                }
                else
                {
                    // Waits 200 ms before reading the stored values.
                    await System.Threading.Tasks.Task.Delay(200);

                    // Awaited, so MainPage is created only after App's fields hold the values
                    // FirstLogin stored.
                    await System.Threading.Tasks.Task.Run(() =>
                    {
                        App.Email = App.UserPreferences.GetValueForKeyString("AccountName");
                        App.Password = App.UserPreferences.GetValueForKeyString("Password");
                        App.CompanyID = App.UserPreferences.GetValueForKeyString("CompanyID");
                        App.FirstName = App.UserPreferences.GetValueForKeyString("FirstName");
                        App.LastName = App.UserPreferences.GetValueForKeyString("LastName");
                        App.WebApiTOKEN = UserInfo.WebApiTOKEN;
                    });

                    System.Threading.Tasks.Task.WaitAll();
                
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            // Slides in from the right over 500 ms with SinInOut, then shows the
                            // success toast.
                            var mainPage = new MainPage { TranslationX = App.ScreenWidth };

                            Application.Current.MainPage = mainPage;

                            await mainPage.TranslateTo(0, 0, 500, Easing.SinInOut);

                            HUDProvider.ShowSuccess("Login Success");
                        }
                        catch (Exception ex)
                        {
                            HUDProvider.ShowUnknownError(ex.Message);
                            BackRootPage();
                            Debug.WriteLine("===================================================== Login Error: " + ex.Message);
                        }
                    });
                }
            });
        }

        #endregion
    }
}
