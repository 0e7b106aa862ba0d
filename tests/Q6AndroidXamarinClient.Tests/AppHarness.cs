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

        // Android's main thread runs callbacks and continuations one at a time (else a list's twin loads fill it from
        // two threads); this one also counts the app's pending work (async void handlers, queued callbacks).
        sealed class MainThread : SynchronizationContext
        {
            static readonly object Gate = new object();
            int busy;
            public bool Idle => Volatile.Read(ref busy) == 0;
            public override void OperationStarted() => Interlocked.Increment(ref busy);
            public override void OperationCompleted() => Interlocked.Decrement(ref busy);
            public override SynchronizationContext CreateCopy() => this;
            public override void Post(SendOrPostCallback d, object state)
            {
                OperationStarted();
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    lock (Gate)
                    {
                        SetSynchronizationContext(this);
                        try { d(state); } finally { SetSynchronizationContext(null); OperationCompleted(); }
                    }
                });
            }
        }

        public AppHarness()
        {
            SynchronizationContext.SetSynchronizationContext(Device.MainThread = new MainThread());
            Server = ApiServer.Start("http://127.0.0.1:0");
            UserInfo.APIurl = Server.Url;
            Android.App.Application.DataFolder = Directory.CreateTempSubdirectory("q6-test-").FullName;
            StandIn.Clear();
            StandIn.AlertAnswer = true;
            CrossMedia.PhotoFile = null;
        }

        public void Launch() => Android.App.Launcher.Start(typeof(SplashActivity).Assembly);

        // Signs in as a returning user: the stored account and pass code are found, then the code is typed.
        public MainPage SignIn(string passCode = "1234")
        {
            var preferences = new UserPreferences();
            preferences.SetValueForKeyString("AccountName", Email);
            preferences.SetValueForKeyString("Password", Password);
            preferences.SetValueForKeyString("CompanyID", Server.Data.User["CompanyID"].ToString());
            preferences.SetValueForKeyString("PassCode", passCode);
            Launch();
            TypePassCode(WaitForPage<PasscodePage>(), passCode);
            return WaitFor(() => Application.Current.MainPage as MainPage);
        }

        public static void TypePassCode(PasscodePage page, string code)
        {
            string[] boxes = { "FirstEntry", "SecondEntry", "ThirdEntry", "FourthEntry" };
            for (int i = 0; i < 4; i++)
                Field<Entry>(page, boxes[i]).Text = code[i].ToString();
        }

        // The page a person sees: through tabs and navigation stacks.
        public static Page CurrentPage
        {
            get
            {
                Page page = Application.Current?.MainPage;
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
                    if (((MainThread)Device.MainThread).Idle && condition()) return;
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
            SynchronizationContext.SetSynchronizationContext(Device.MainThread = null);
            await Server.DisposeAsync();
        }
    }
}
