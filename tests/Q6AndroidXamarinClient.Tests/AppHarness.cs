using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Media;
using Q6Api;
using Q6AndroidXamarinClient.Common;
using Q6AndroidXamarinClient.Droid;
using Q6AndroidXamarinClient.Views;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Q6AndroidXamarinClient.Tests
{
    // Starts the server stand-in on a free loopback port, points the app at it, gives the app a fresh data folder
    // and starts it the way the launcher does; then drives the real pages through the stand-ins' public members.
    public sealed class AppHarness : IAsyncDisposable
    {
        public const string Email = "demo@q6.com.au";
        public const string Password = "Passw0rd!";

        public ApiServer Server { get; }

        public AppHarness()
        {
            // Port 0 lets the system pick any free port, so runs never clash; the app is then
            // pointed at whatever Server.Url turned out to be.
            Server = ApiServer.Start("http://127.0.0.1:0");
            UserInfo.APIurl = Server.Url;
            // A new folder for each harness, so preferences stored by an earlier test are never
            // found by the next one.
            Android.App.Application.DataFolder = Directory.CreateTempSubdirectory("q6-test-").FullName;
            StandIn.Clear();
            // Confirmation dialogs are answered yes unless a test sets this false itself.
            StandIn.AlertAnswer = true;
            CrossMedia.PhotoFile = null;
        }

        public void Launch() => Android.App.Launcher.Start(typeof(SplashActivity).Assembly);

        // What a person does reaches the app on its main thread, as a touch does on Android.
        public static void OnMainThread(Action action) => Device.MainThread.Send(_ => action(), null);

        // Signs in as a returning user: the stored account and pass code are found, then the code is typed.
        public MainPage SignIn(string passCode = "1234")
        {
            var preferences = new UserPreferences();
            preferences.SetValueForKeyString("AccountName", Email);
            preferences.SetValueForKeyString("Password", Password);
            // The company ID is taken from the server's own user record, so the stored account
            // matches what the server holds.
            preferences.SetValueForKeyString("CompanyID", Server.Data.User["CompanyID"].ToString());
            preferences.SetValueForKeyString("PassCode", passCode);
            Launch();
            // The same code is stored and typed, so the pass code page accepts it.
            TypePassCode(WaitForPage<PasscodePage>(), passCode);
            return WaitFor(() => Application.Current.MainPage as MainPage);
        }

        // Typing into an entry or editor: it takes the focus, gets the text, loses the focus; each on the main thread.
        public static void Type(InputView input, string text) { OnMainThread(() => input.Focus()); OnMainThread(() => input.Text = text); OnMainThread(input.Unfocus); }

        // The server can't be reached while the action runs and until the app has handled the failed requests it sent.
        public static void Unreachable(Action action)
        {
            string url = UserInfo.APIurl;
            UserInfo.APIurl = "http://127.0.0.1:1/";
            // A condition that is always true still waits for the main thread to be idle, so the
            // app has handled the failed requests before the real address comes back.
            try { action(); WaitUntil(() => true, "the failed requests"); }
            finally { UserInfo.APIurl = url; }
        }

        public static void TypePassCode(PasscodePage page, string code)
        {
            string[] boxes = { "FirstEntry", "SecondEntry", "ThirdEntry", "FourthEntry" };
            // Send runs the action before it returns, so the captured loop variable i still holds
            // this box's index. The code needs at least four characters.
            for (int i = 0; i < 4; i++)
                OnMainThread(() => Field<Entry>(page, boxes[i]).Text = code[i].ToString());
        }

        // The page a person sees: through tabs and navigation stacks.
        public static Page CurrentPage
        {
            get
            {
                Page page = Application.Current?.MainPage;
                // Stops at the first page that is neither tabbed nor a navigation stack. Gives
                // null while there is no application or main page.
                while (true)
                {
                    if (page is TabbedPage tabs) page = tabs.CurrentPage;
                    else if (page is NavigationPage navigation) page = navigation.CurrentPage;
                    else return page;
                }
            }
        }

        public static T WaitForPage<T>() where T : Page => WaitFor(() => CurrentPage as T);

        public static T WaitFor<T>(Func<T> probe, int milliseconds = 15000) where T : class
        {
            T found = null;
            // The type's name is what the timeout message reports.
            WaitUntil(() => (found = probe()) != null, typeof(T).Name, milliseconds);
            return found;
        }

        // Waits until the condition holds and the app has no pending work on its main thread.
        public static void WaitUntil(Func<bool> condition, string what, int milliseconds = 15000)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (true)
            {
                try
                {
                    bool holds = false;
                    // The condition is only tested while the main thread has nothing pending;
                    // otherwise this round counts as not holding.
                    if (((Android.App.MainThread)Device.MainThread).Idle)
                        OnMainThread(() => holds = condition());
                    if (holds) return;
                }
                catch (Exception) when (DateTime.UtcNow < deadline)
                {
                }
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException("Timed out waiting for " + what + "\n" + string.Join("\n", StandIn.Lines.TakeLast(15)));
                Thread.Sleep(25);
            }
        }

        public static void WaitForLine(string text) =>
            WaitUntil(() => StandIn.Lines.Any(l => l.Contains(text)), "line '" + text + "'");

        // The x:Name fields and other private members of a page.
        public static T Field<T>(object owner, string name)
        {
            // GetField on a derived type does not return a base class's private fields, so each
            // base type is searched in turn. At each level a field wins over a property of the
            // same name.
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null) return (T)field.GetValue(owner);
                var property = type.GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (property != null) return (T)property.GetValue(owner);
            }
            throw new MissingMemberException(owner.GetType().Name, name);
        }

        public async ValueTask DisposeAsync()
        {
            await Server.DisposeAsync();
        }
    }
}
