using System;
using Q6AndroidXamarinClient.Common;
using Q6AndroidXamarinClient.Views;
using Xamarin.Forms;

namespace Q6AndroidXamarinClient
{
    public partial class App : Application
    {
        #region Static Properties

        // Set by the platform (MainActivity) before the App is built
        public static IUserPreferences UserPreferences { get; set; }
        /// <summary>
        /// Width in device-independent units, set by MainActivity before the App is built.
        /// </summary>
        public static double ScreenWidth { get; set; }

        // The logged-in user, sent with every request (set by LoginManager.Login)
        public static string Email { get; set; }
        public static string Password { get; set; }
        public static string CompanyID { get; set; }
        public static string FirstName { get; set; }
        public static string LastName { get; set; }
        /// <summary>
        /// This is separate from UserInfo.WebApiTOKEN. GetWebApiUrl sends this one with every GET.
        /// </summary>
        public static Guid WebApiTOKEN { get; set; }

        #endregion

        #region Constructor

        public App()
        {
            InitializeComponent();

            // Every launch starts at LoginPage.
            MainPage = new LoginPage();
        }

        #endregion
    }
}
