// Stand-in for Xamarin.Forms (not served here): Device (Android, the main thread the Android stand-in gives, timers, named sizes, built-in styles), MessagingCenter, Command, DependencyService.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";
        public const string UWP = "UWP";
        public const string macOS = "macOS";
        public const string GTK = "GTK";
        public const string Tizen = "Tizen";
        public const string WPF = "WPF";

        /// <summary>The stand-in stands in for Android.</summary>
        public static string RuntimePlatform => Android;
        public static TargetPlatform OS => TargetPlatform.Android;
        public static TargetIdiom Idiom { get; set; } = TargetIdiom.Phone;
        /// <summary>
        /// Fixed at false in this stub, so callers never marshal to the main thread; Xamarin.Forms
        /// asks the platform whether the calling thread is the main thread.
        /// </summary>
        public static bool IsInvokeRequired => false;

        /// <summary>The app's main thread, set when the Android stand-in launches the app; null: not launched.</summary>
        public static System.Threading.SynchronizationContext MainThread { get; set; }

        /// <summary>Posts the action to MainThread as Android does; with none, runs it at once on the calling thread.</summary>
        public static void BeginInvokeOnMainThread(Action action) { if (MainThread != null) MainThread.Post(_ => action(), null); else action(); }

        /// <summary>Calls <paramref name="callback"/> every <paramref name="interval"/> on a background timer while it returns true.</summary>
        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            // The callback runs on a thread-pool timer thread here, whereas Xamarin.Forms on
            // Android runs timer callbacks on the main thread, so code in the callback cannot
            // assume it is on the main thread.
            timer = new Timer(_ =>
            {
                bool again;
                try { again = callback(); }
                catch { timer.Dispose(); throw; }
                if (again) timer.Change(interval, Timeout.InfiniteTimeSpan);
                else timer.Dispose();
            }, null, Timeout.Infinite, Timeout.Infinite);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public static double GetNamedSize(NamedSize size, Type targetElementType) => GetNamedSize(size, targetElementType, false);

        /// <summary>
        /// The element type and useOldSizes are ignored and the sizes are fixed numbers, with every
        /// size not listed giving 14; Xamarin.Forms asks the platform for sizes that can differ by
        /// element type.
        /// </summary>
        public static double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                default: return 14;
            }
        }

        public static double GetNamedSize(NamedSize size, Element targetElement) => GetNamedSize(size, targetElement?.GetType());

        /// <summary>The platform's built-in Label styles, found by key after the application's resources.</summary>
        public static class Styles
        {
            public static readonly string TitleStyleKey = "TitleStyle";
            public static readonly string SubtitleStyleKey = "SubtitleStyle";
            public static readonly string BodyStyleKey = "BodyStyle";
            public static readonly string CaptionStyleKey = "CaptionStyle";
            public static readonly string ListItemTextStyleKey = "ListItemTextStyle";
            public static readonly string ListItemDetailTextStyleKey = "ListItemDetailTextStyle";

            /// <summary>
            /// Each built-in style here is a Label style with one fixed FontSize setter; in
            /// Xamarin.Forms these styles take their values from the platform.
            /// </summary>
            static Style LabelStyle(double fontSize)
            {
                var style = new Style(typeof(Label));
                style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = fontSize });
                return style;
            }

            public static readonly Style TitleStyle = LabelStyle(20);
            public static readonly Style SubtitleStyle = LabelStyle(16);
            public static readonly Style BodyStyle = LabelStyle(14);
            public static readonly Style CaptionStyle = LabelStyle(12);
            public static readonly Style ListItemTextStyle = LabelStyle(16);
            public static readonly Style ListItemDetailTextStyle = LabelStyle(14);

            internal static bool TryGet(string key, out object value)
            {
                switch (key)
                {
                    case "TitleStyle": value = TitleStyle; return true;
                    case "SubtitleStyle": value = SubtitleStyle; return true;
                    case "BodyStyle": value = BodyStyle; return true;
                    case "CaptionStyle": value = CaptionStyle; return true;
                    case "ListItemTextStyle": value = ListItemTextStyle; return true;
                    case "ListItemDetailTextStyle": value = ListItemDetailTextStyle; return true;
                }
                value = null;
                return false;
            }
        }
    }

    public static class MessagingCenter
    {
        sealed class Subscription
        {
            public WeakReference Subscriber;
            public object Source;
            public Action<object, object> Callback;
        }

        static readonly Dictionary<(string message, Type sender, Type args), List<Subscription>> subscriptions = new Dictionary<(string, Type, Type), List<Subscription>>();

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender));
            Deliver(message, typeof(TSender), typeof(TArgs), sender, args);
        }

        public static void Send<TSender>(TSender sender, string message) where TSender : class
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender));
            Deliver(message, typeof(TSender), null, sender, null);
        }

        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
        {
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            Add(message, typeof(TSender), typeof(TArgs), subscriber, source, (s, a) => callback((TSender)s, (TArgs)a));
        }

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
        {
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            Add(message, typeof(TSender), null, subscriber, source, (s, a) => callback((TSender)s));
        }

        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class
            => Remove(message, typeof(TSender), typeof(TArgs), subscriber);

        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
            => Remove(message, typeof(TSender), null, subscriber);

        static void Add(string message, Type sender, Type args, object subscriber, object source, Action<object, object> callback)
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            if (message == null) throw new ArgumentNullException(nameof(message));
            lock (subscriptions)
            {
                var key = (message, sender, args);
                if (!subscriptions.TryGetValue(key, out var list)) subscriptions[key] = list = new List<Subscription>();
                list.Add(new Subscription { Subscriber = new WeakReference(subscriber), Source = source, Callback = callback });
            }
        }

        static void Remove(string message, Type sender, Type args, object subscriber)
        {
            lock (subscriptions)
                if (subscriptions.TryGetValue((message, sender, args), out var list))
                    list.RemoveAll(s => !s.Subscriber.IsAlive || ReferenceEquals(s.Subscriber.Target, subscriber));
        }

        static void Deliver(string message, Type senderType, Type argsType, object sender, object args)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            List<Subscription> targets;
            lock (subscriptions)
            {
                if (!subscriptions.TryGetValue((message, senderType, argsType), out var list)) return;
                list.RemoveAll(s => !s.Subscriber.IsAlive);
                targets = list.ToList();
            }
            foreach (Subscription s in targets)
                if (s.Subscriber.IsAlive && (s.Source == null || ReferenceEquals(s.Source, sender)))
                    s.Callback(sender, args);
        }
    }

    public class Command : ICommand
    {
        readonly Action<object> execute;
        readonly Func<object, bool> canExecute;

        public Command(Action<object> execute) { this.execute = execute ?? throw new ArgumentNullException(nameof(execute)); }
        public Command(Action execute) : this(execute == null ? null : new Action<object>(o => execute())) { }
        public Command(Action<object> execute, Func<object, bool> canExecute) : this(execute) { this.canExecute = canExecute ?? throw new ArgumentNullException(nameof(canExecute)); }
        public Command(Action execute, Func<bool> canExecute)
            : this(execute == null ? null : new Action<object>(o => execute()), canExecute == null ? null : new Func<object, bool>(o => canExecute())) { }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => canExecute == null || canExecute(parameter);
        public void Execute(object parameter) => execute(parameter);
        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public sealed class Command<T> : Command
    {
        /// <summary>
        /// Execute casts the parameter, so a parameter of another type throws InvalidCastException
        /// and null for a non-nullable value type becomes default(T); Xamarin.Forms skips the
        /// action when the parameter is not valid for T.
        /// </summary>
        public Command(Action<T> execute) : base(o => execute(Cast(o))) { if (execute == null) throw new ArgumentNullException(nameof(execute)); }
        public Command(Action<T> execute, Func<T, bool> canExecute) : base(o => execute(Cast(o)), o => IsValid(o) && canExecute(Cast(o)))
        {
            if (execute == null) throw new ArgumentNullException(nameof(execute));
            if (canExecute == null) throw new ArgumentNullException(nameof(canExecute));
        }

        static bool IsValid(object o) => o is T || (o == null && (!typeof(T).IsValueType || Nullable.GetUnderlyingType(typeof(T)) != null));
        static T Cast(object o) => o == null ? default(T) : (T)o;
    }

    public enum DependencyFetchTarget { GlobalInstance, NewInstance }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType) { Implementor = implementorType; }
        internal Type Implementor { get; }
    }

    /// <summary>Finds implementations registered with [assembly: Dependency(typeof(T))] in every loaded assembly (or with Register).</summary>
    public static class DependencyService
    {
        static readonly object gate = new object();
        static readonly List<Type> types = new List<Type>();
        static readonly HashSet<Assembly> scanned = new HashSet<Assembly>();
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        static DependencyService()
        {
            // Implementations are found in every assembly in the AppDomain, including ones loaded
            // later; Xamarin.Forms scans the assemblies it is given at initialization.
            AppDomain.CurrentDomain.AssemblyLoad += (s, e) => Scan(e.LoadedAssembly);
        }

        static void Scan(Assembly assembly)
        {
            lock (gate)
            {
                if (!scanned.Add(assembly)) return;
                try
                {
                    foreach (DependencyAttribute a in assembly.GetCustomAttributes<DependencyAttribute>())
                        if (a.Implementor != null && !types.Contains(a.Implementor)) types.Add(a.Implementor);
                }
                catch (Exception) { }
            }
        }

        static void ScanAll()
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) Scan(a);
        }

        public static void Register<T>() where T : class
        {
            lock (gate) if (!types.Contains(typeof(T))) types.Add(typeof(T));
        }

        public static void Register<T, TImpl>() where T : class where TImpl : class, T
        {
            lock (gate) if (!types.Contains(typeof(TImpl))) types.Add(typeof(TImpl));
        }

        public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
        {
            ScanAll();
            Type impl;
            lock (gate) impl = types.FirstOrDefault(t => typeof(T).IsAssignableFrom(t));
            if (impl == null) return null;
            if (fetchTarget == DependencyFetchTarget.NewInstance) return (T)Activator.CreateInstance(impl, true);
            lock (gate)
            {
                if (!instances.TryGetValue(impl, out object instance))
                    instances[impl] = instance = Activator.CreateInstance(impl, true);
                return (T)instance;
            }
        }
    }
}
