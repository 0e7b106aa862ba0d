/*
 * xUnit tests that drive the app's sign-in and pass-code flow through its real pages, using the
 * static helpers of AppHarness. Each test creates its own harness with await using, launches the
 * app and waits for a page. It sets Entry text and clicks buttons on the main thread, then asserts
 * on the "page:" and "toast:" lines that StandIn records and on values read back through a
 * UserPreferences instance. The helpers build on one another: LaunchToForm, then SignInWith, then
 * NewUserUnlocked, then Restart, which only reaches PasscodePage once a pass code has been stored.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Q6AndroidXamarinClient.Common;
using Q6AndroidXamarinClient.Droid;
using Q6AndroidXamarinClient.Views;
using Xamarin.Forms;
using Xunit;
using static Q6AndroidXamarinClient.Tests.AppHarness;

namespace Q6AndroidXamarinClient.Tests
{
    // Start, sign in, create the pass code, unlock on a later start, forget: the chain from the launcher through the real pages.
    public class SignInTests
    {
        /// <summary>
        /// Shared by every test and used only to read stored keys back for the assertions.
        /// </summary>
        static readonly UserPreferences Stored = new UserPreferences();

        // The launcher's start with no stored pass code: LoginPage shows its form.
        static LoginPage LaunchToForm(AppHarness app)
        {
            app.Launch();
            var page = WaitForPage<LoginPage>();
            // WaitForPage can return before the form is shown, so this also waits for the scroll
            // view's visibility; callers get a page whose fields are ready to fill.
            WaitUntil(() => Field<ScrollView>(page, "scrollview").IsVisible, "the sign-in form");
            return page;
        }

        static void SignInWith(LoginPage page, string email, string password)
        {
            // Each field is set in its own main-thread call, and the click goes last, so the click
            // handler sees both values.
            OnMainThread(() => Field<Entry>(page, "usernameEntry").Text = email);
            OnMainThread(() => Field<Entry>(page, "passwordEntry").Text = password);
            OnMainThread(Field<Button>(page, "loginButton").SendClicked);
        }

        static string Title(PasscodePage page) => Field<Label>(page, "passCodeTitle").Text;

        /// <summary>
        /// Checks for the empty string, not null, so a box whose Text is null does not count as
        /// empty.
        /// </summary>
        static bool BoxesEmpty(PasscodePage page) =>
            new[] { "FirstEntry", "SecondEntry", "ThirdEntry", "FourthEntry" }.All(b => Field<Entry>(page, b).Text == "");

        // A new user signs in and creates the pass code 1234: MainPage shows.
        static MainPage NewUserUnlocked(AppHarness app)
        {
            SignInWith(LaunchToForm(app), Email, Password);
            var passcode = WaitForPage<PasscodePage>();
            TypePassCode(passcode, "1234");
            // Waits for both the new title and the cleared boxes before typing again; typing
            // earlier could put the second code into boxes that are about to be reset.
            WaitUntil(() => Title(passcode) == "Validate Pass Code" && BoxesEmpty(passcode), "the second entry");
            TypePassCode(passcode, "1234");
            return WaitFor(() => Application.Current.MainPage as MainPage);
        }

        // A later start: the in-memory preferences are dropped, so they are read again from the data folder.
        static PasscodePage Restart(AppHarness app)
        {
            Android.App.Application.DataFolder = Android.App.Application.DataFolder;
            // Clearing the recorded lines means later WaitForLine and Lines checks only see output
            // from this start.
            StandIn.Clear();
            app.Launch();
            return WaitForPage<PasscodePage>();
        }

        [Fact]
        public async Task StartShowsTheSignInForm()
        {
            await using var app = new AppHarness();
            LaunchToForm(app);
            Assert.IsType<App>(Application.Current);
            // The launcher reports each page it shows as a "page: Name" line in StandIn.Lines.
            Assert.Contains("page: LoginPage", StandIn.Lines);
        }

        [Fact]
        public async Task SignInStoresTheAccountAndAsksForANewPassCode()
        {
            await using var app = new AppHarness();
            var login = LaunchToForm(app);
            SignInWith(login, Email, "wrong");
            // A wrong password reaches the server and comes back as a login-error toast, while the
            // form stays current.
            WaitForLine("toast: Login Error: Incorrect email or password");
            Assert.Same(login, CurrentPage);

            SignInWith(login, Email, Password);
            var passcode = WaitForPage<PasscodePage>();
            WaitUntil(() => Title(passcode) == "Create Pass Code", "the create title");
            Assert.Equal(Email, Stored.GetValueForKeyString("AccountName"));
            Assert.Equal(Password, Stored.GetValueForKeyString("Password"));
            Assert.Equal(app.Server.Data.User["CompanyID"].ToString(), Stored.GetValueForKeyString("CompanyID"));
            // The pass code stays empty until it has been created and confirmed.
            Assert.Equal("", Stored.GetValueForKeyString("PassCode"));
        }

        [Fact]
        public async Task CreatingThePassCodeOpensMainPage()
        {
            await using var app = new AppHarness();
            // The session statics are cleared first, so the checks at the end prove that this
            // sign-in set them and not an earlier test.
            App.Email = App.Password = App.CompanyID = null;
            App.WebApiTOKEN = Guid.Empty;
            SignInWith(LaunchToForm(app), Email, Password);
            var passcode = WaitForPage<PasscodePage>();

            TypePassCode(passcode, "1234");
            WaitUntil(() => Title(passcode) == "Validate Pass Code" && BoxesEmpty(passcode), "the second entry");
            TypePassCode(passcode, "5678");
            // A confirmation that differs from the first code, here 1234 then 5678, warns and
            // restarts creation with nothing stored.
            WaitForLine("toast: Your Pass Code is not right, please reenter again");
            WaitUntil(() => Title(passcode) == "Create Pass Code" && BoxesEmpty(passcode), "a fresh start");
            Assert.Equal("", Stored.GetValueForKeyString("PassCode"));

            TypePassCode(passcode, "2468");
            WaitUntil(() => Title(passcode) == "Validate Pass Code" && BoxesEmpty(passcode), "the second entry");
            TypePassCode(passcode, "2468");
            var main = WaitFor(() => Application.Current.MainPage as MainPage);
            Assert.Equal(new[] { "Sales", "Purchases", "Contacts" }, main.Children.Select(c => c.Title));
            Assert.Equal("2468", Stored.GetValueForKeyString("PassCode"));
            // The session fields are polled rather than asserted, since they may be filled after
            // MainPage appears.
            WaitUntil(() => App.Email == Email && App.Password == Password, "the session");
            Assert.Equal(app.Server.Data.User["CompanyID"].ToString(), App.CompanyID);
            Assert.Equal(UserInfo.WebApiTOKEN, App.WebApiTOKEN);
        }

        [Fact]
        public async Task ALaterStartAsksForThePassCode()
        {
            await using var app = new AppHarness();
            NewUserUnlocked(app);

            // A new process of the program, with the same data folder, finds the stored pass code.
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
            // Derives the example's output folder by swapping the tests path segment for
            // "example", so …/tests/Q6AndroidXamarinClient.Tests/bin/… becomes …/example/bin/….
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory.Replace(Path.Combine("tests", "Q6AndroidXamarinClient.Tests"), "example"), "Q6AndroidXamarinClient.Example.dll"));
            start.ArgumentList.Add("--api");
            start.ArgumentList.Add(app.Server.Url);
            // Passes the harness's data folder to the child so that it reads the pass code stored
            // above.
            start.Environment["Q6_ANDROID_DATA"] = Android.App.Application.DataFolder;
            using (var child = Process.Start(start))
            {
                // Reads output until the PasscodePage line appears; at end of stream ReadLine
                // gives null, which is returned and fails the assertion.
                var seen = Task.Run(() => { string l; while ((l = child.StandardOutput.ReadLine()) != null && l != "page: PasscodePage") { } return l; });
                Assert.Equal("page: PasscodePage", await seen.WaitAsync(TimeSpan.FromSeconds(30)));
                // Closes the child's input, then gives it ten seconds to exit before killing it.
                child.StandardInput.Close();
                if (!child.WaitForExit(10000)) child.Kill();
            }

            var passcode = Restart(app);
            WaitUntil(() => Title(passcode) == "Validate Pass Code", "the validate title");
            // On the validate step a wrong code warns, clears the boxes and keeps the same page,
            // unlike the create step.
            TypePassCode(passcode, "4321");
            WaitForLine("toast: Your Pass Code is not right, please reenter again");
            WaitUntil(() => BoxesEmpty(passcode), "the boxes cleared");
            Assert.Same(passcode, CurrentPage);

            TypePassCode(passcode, "1234");
            WaitFor(() => Application.Current.MainPage as MainPage);
        }

        [Fact]
        public async Task ForgettingThePassCodeSignsOut()
        {
            await using var app = new AppHarness();
            NewUserUnlocked(app);
            var passcode = Restart(app);
            // The pass-code page's Grid is expected to hold exactly one Button, the forget action;
            // Single throws if it holds none or several.
            OnMainThread(((Grid)passcode.Content).Children.OfType<Button>().Single().SendClicked);

            var login = WaitForPage<LoginPage>();
            WaitUntil(() => Field<ScrollView>(login, "scrollview").IsVisible, "the sign-in form");
            // Forgetting clears the pass code and the account credentials to empty strings and
            // returns to the sign-in form.
            Assert.All(new[] { "PassCode", "AccountName", "Password" }, k => Assert.Equal("", Stored.GetValueForKeyString(k)));
        }

        // LoginManager's checks: a toast, no server call (no "Login Error"), and the form stays.
        [Theory]
        [InlineData("", Password, "Username or Password are not null")]
        [InlineData(Email, "  ", "Username or Password are not null")]
        [InlineData("demo.q6.com.au", Password, "The email address error, please check the email address")]
        public async Task SignInChecksTheFieldsFirst(string email, string password, string toast)
        {
            await using var app = new AppHarness();
            var login = LaunchToForm(app);
            SignInWith(login, email, password);
            WaitForLine("toast: " + toast);
            Assert.DoesNotContain(StandIn.Lines, l => l.Contains("Login Error"));
            Assert.Same(login, CurrentPage);
            // A refused attempt stores no account name.
            Assert.Equal("", Stored.GetValueForKeyString("AccountName"));
        }

        // The pass-code comparison: a code with an empty box is not compared; it warns and clears.
        [Fact]
        public async Task AnIncompletePassCodeIsRefused()
        {
            await using var app = new AppHarness();
            NewUserUnlocked(app);
            var passcode = Restart(app);
            // Only the second and fourth boxes are filled, leaving the first and third empty.
            OnMainThread(() => Field<Entry>(passcode, "SecondEntry").Text = "2");
            OnMainThread(() => Field<Entry>(passcode, "FourthEntry").Text = "4");
            WaitForLine("toast: Your Pass Code is not right, please reenter again");
            WaitUntil(() => BoxesEmpty(passcode), "the boxes cleared");
            Assert.Same(passcode, CurrentPage);
        }
    }
}
