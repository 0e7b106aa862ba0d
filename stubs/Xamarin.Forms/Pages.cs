// Stand-in for Xamarin.Forms (not served here): Application, Page, ContentPage, NavigationPage, MultiPage/TabbedPage, INavigation; showing a page prints "page: <Type>", alerts print "alert: <title> | <message>".
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class Application : Element
    {
        static volatile Application current;
        readonly object gate = new object();
        Page mainPage;
        internal readonly List<Page> ModalPages = new List<Page>();

        public Application() { Current = this; }

        public static Application Current { get => current; set => current = value; }

        /// <summary>Setting it shows the page at once: prints "page: &lt;visible page type&gt;", the old page disappears and the new one appears.</summary>
        public Page MainPage
        {
            get => mainPage;
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                Page old;
                List<Page> modals;
                lock (gate)
                {
                    old = mainPage;
                    if (ReferenceEquals(old, value)) return;
                    mainPage = value;
                    lock (ModalPages) { modals = ModalPages.ToList(); ModalPages.Clear(); }
                }
                if (old != null) RemoveLogicalChild(old);
                foreach (Page m in modals) RemoveLogicalChild(m);
                AddLogicalChild(value);
                OnPropertyChanged();
                Page.ShowLine(value);
                foreach (Page m in modals) m.SendDisappearing();
                old?.SendDisappearing();
                value.SendAppearing();
            }
        }

        public ResourceDictionary Resources
        {
            get { if (ResourcesCore == null) ResourcesCore = new ResourceDictionary(); return ResourcesCore; }
            set => ResourcesCore = value;
        }

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        /// <summary>
        /// Completes at once and stores nothing in this stub. In Xamarin.Forms it writes Properties
        /// to storage so they are still there after the app restarts.
        /// </summary>
        public Task SavePropertiesAsync() => Task.CompletedTask;

        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }

        /// <summary>Stand-in hooks for the platform: the app started, went to sleep, resumed.</summary>
        public void SendStart() => OnStart();
        public void SendSleep() { OnSleep(); MainPage?.SendDisappearing(); }
        public void SendResume() { OnResume(); MainPage?.SendAppearing(); }

        internal Page TopPage
        {
            get { lock (ModalPages) return ModalPages.Count > 0 ? ModalPages[ModalPages.Count - 1] : mainPage; }
        }
    }

    public interface INavigation
    {
        IReadOnlyList<Page> ModalStack { get; }
        IReadOnlyList<Page> NavigationStack { get; }
        void InsertPageBefore(Page page, Page before);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
        Task PopToRootAsync();
        Task PopToRootAsync(bool animated);
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
        void RemovePage(Page page);
    }

    /// <summary>Page.Navigation: the stack of the nearest NavigationPage, or (outside any) only the application's modal stack, as on Android.</summary>
    internal sealed class StandInNavigation : INavigation
    {
        public static readonly StandInNavigation Global = new StandInNavigation(null);
        readonly NavigationPage owner;

        public StandInNavigation(NavigationPage owner) { this.owner = owner; }

        NavigationPage Owner(string what)
            => owner ?? throw new InvalidOperationException(what + " is not supported globally on Android, please use a NavigationPage.");

        public IReadOnlyList<Page> NavigationStack => owner != null ? owner.Stack : (IReadOnlyList<Page>)new Page[0];
        public IReadOnlyList<Page> ModalStack
        {
            get { Application app = Application.Current; if (app == null) return new Page[0]; lock (app.ModalPages) return app.ModalPages.ToList(); }
        }

        public void InsertPageBefore(Page page, Page before) => Owner("InsertPageBefore").InsertPageBefore(page, before);
        public void RemovePage(Page page) => Owner("RemovePage").RemovePage(page);
        public Task<Page> PopAsync() => PopAsync(true);
        public Task<Page> PopAsync(bool animated) => Owner("PopAsync").PopAsync(animated);
        public Task PopToRootAsync() => PopToRootAsync(true);
        public Task PopToRootAsync(bool animated) => Owner("PopToRootAsync").PopToRootAsync(animated);
        public Task PushAsync(Page page) => PushAsync(page, true);
        public Task PushAsync(Page page, bool animated) => Owner("PushAsync").PushAsync(page, animated);
        public Task PushModalAsync(Page page) => PushModalAsync(page, true);
        public Task<Page> PopModalAsync() => PopModalAsync(true);

        public Task PushModalAsync(Page page, bool animated)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            Application app = Application.Current ?? throw new InvalidOperationException("There is no Application.Current to show a modal page on.");
            Page old = app.TopPage;
            lock (app.ModalPages) app.ModalPages.Add(page);
            app.AddLogicalChild(page);
            Page.ShowLine(page);
            old?.SendDisappearing();
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync(bool animated)
        {
            Application app = Application.Current;
            if (app == null) return Task.FromResult<Page>(null);
            Page popped;
            lock (app.ModalPages)
            {
                if (app.ModalPages.Count == 0) throw new InvalidOperationException("PopModalAsync failed because the ModalStack is empty.");
                popped = app.ModalPages[app.ModalPages.Count - 1];
                app.ModalPages.RemoveAt(app.ModalPages.Count - 1);
            }
            Page now = app.TopPage;
            if (now != null) Page.ShowLine(now);
            popped.SendDisappearing();
            now?.SendAppearing();
            app.RemoveLogicalChild(popped);
            return Task.FromResult(popped);
        }
    }

    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null);
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(FileImageSource), typeof(Page), null);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(Page), false);
        public static readonly BindableProperty BackgroundImageProperty = BindableProperty.Create(nameof(BackgroundImage), typeof(string), typeof(Page), null);

        readonly ObservedList<ToolbarItem> toolbarItems;
        bool hasAppeared;
        readonly object appearGate = new object();

        public Page()
        {
            toolbarItems = new ObservedList<ToolbarItem>(AddLogicalChild, RemoveLogicalChild);
        }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public FileImageSource Icon { get => (FileImageSource)GetValue(IconProperty); set => SetValue(IconProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
        public string BackgroundImage { get => (string)GetValue(BackgroundImageProperty); set => SetValue(BackgroundImageProperty, value); }
        public IList<ToolbarItem> ToolbarItems => toolbarItems;

        /// <summary>True while the page is on screen (between SendAppearing and SendDisappearing).</summary>
        public bool IsShown => hasAppeared;

        public event EventHandler Appearing;
        public event EventHandler Disappearing;
        public event EventHandler LayoutChanged;

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        /// <summary>
        /// Always false in this stub. The Xamarin.Forms base method pops the page when its parent
        /// is the application and it is not MainPage, that is when it is shown as a modal page, and
        /// then returns true.
        /// </summary>
        protected virtual bool OnBackButtonPressed() => false;

        /// <summary>The page a container shows (NavigationPage/TabbedPage current page); null for a plain page.</summary>
        internal virtual Page CurrentChild => null;

        internal static Page VisibleLeaf(Page page)
        {
            for (int i = 0; page?.CurrentChild != null && i < 64; i++) page = page.CurrentChild;
            return page;
        }

        internal static void ShowLine(Page page)
        {
            Page leaf = VisibleLeaf(page);
            if (leaf != null) StandIn.Show("page: " + leaf.GetType().Name);
        }

        public void SendAppearing()
        {
            // Unlike Xamarin.Forms, this stub sends no busy message for a page with IsBusy set,
            // and the application raises no PageAppearing event.
            lock (appearGate) { if (hasAppeared) return; hasAppeared = true; }
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            CurrentChild?.SendAppearing();
        }

        public void SendDisappearing()
        {
            lock (appearGate) { if (!hasAppeared) return; hasAppeared = false; }
            CurrentChild?.SendDisappearing();
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        public bool SendBackButtonPressed() => OnBackButtonPressed();

        /// <summary>
        /// Completes at once in this stub. In Xamarin.Forms the task finishes only when the alert
        /// is dismissed.
        /// </summary>
        public Task DisplayAlert(string title, string message, string cancel)
        {
            StandIn.Show("alert: " + title + " | " + message);
            return Task.CompletedTask;
        }

        /// <summary>Prints the alert and answers StandIn.AlertAnswer (true = accept).</summary>
        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            StandIn.Show("alert: " + title + " | " + message);
            return Task.FromResult(StandIn.AlertAnswer);
        }

        protected virtual void LayoutChildren(double x, double y, double width, double height)
        {
            foreach (VisualElement child in LogicalChildren.OfType<VisualElement>())
                Xamarin.Forms.Layout.LayoutChildIntoBoundingRegion(child, new Rectangle(x, y, width, height));
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            ForceLayout();
        }

        public void ForceLayout()
        {
            Thickness p = Padding;
            LayoutChildren(p.Left, p.Top, Math.Max(0, Width - p.HorizontalThickness), Math.Max(0, Height - p.VerticalThickness));
            LayoutChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
            propertyChanged: (b, o, n) =>
            {
                var self = (ContentPage)b;
                if (o is View old) self.RemoveLogicalChild(old);
                if (n is View now) self.AddLogicalChild(now);
            });

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Page page) { Page = page ?? throw new ArgumentNullException(nameof(page)); }
        public Page Page { get; }
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty BackButtonTitleProperty = BindableProperty.CreateAttached("BackButtonTitle", typeof(string), typeof(NavigationPage), null);
        public static readonly BindableProperty TitleIconProperty = BindableProperty.CreateAttached("TitleIcon", typeof(FileImageSource), typeof(NavigationPage), null);

        readonly List<Page> stack = new List<Page>();

        public NavigationPage() { NavigationCore = new StandInNavigation(this); }

        public NavigationPage(Page root) : this()
        {
            if (root == null) throw new ArgumentNullException(nameof(root));
            PushAsync(root, false);
        }

        internal StandInNavigation NavigationCore { get; }

        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }

        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);
        public static bool GetHasBackButton(Page page) => (bool)page.GetValue(HasBackButtonProperty);
        public static void SetHasBackButton(Page page, bool value) => page.SetValue(HasBackButtonProperty, value);
        public static string GetBackButtonTitle(BindableObject page) => (string)page.GetValue(BackButtonTitleProperty);
        public static void SetBackButtonTitle(BindableObject page, string value) => page.SetValue(BackButtonTitleProperty, value);
        public static FileImageSource GetTitleIcon(BindableObject bindable) => (FileImageSource)bindable.GetValue(TitleIconProperty);
        public static void SetTitleIcon(BindableObject bindable, FileImageSource value) => bindable.SetValue(TitleIconProperty, value);

        internal IReadOnlyList<Page> Stack { get { lock (stack) return stack.ToList(); } }

        public Page CurrentPage { get { lock (stack) return stack.Count > 0 ? stack[stack.Count - 1] : null; } }
        public Page RootPage { get { lock (stack) return stack.Count > 0 ? stack[0] : null; } }
        internal override Page CurrentChild => CurrentPage;

        public event EventHandler<NavigationEventArgs> Pushed;
        public event EventHandler<NavigationEventArgs> Popped;
        public event EventHandler<NavigationEventArgs> PoppedToRoot;

        public Task PushAsync(Page page) => PushAsync(page, true);

        /// <summary>Pushes <paramref name="page"/>; when this NavigationPage is on screen it prints "page: ..." and the old page disappears, the new one appears.</summary>
        public Task PushAsync(Page page, bool animated)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            Page old;
            lock (stack)
            {
                if (stack.Contains(page)) throw new InvalidOperationException("Page must not already be in the navigation stack.");
                old = stack.Count > 0 ? stack[stack.Count - 1] : null;
                stack.Add(page);
            }
            AddLogicalChild(page);
            OnPropertyChanged(nameof(CurrentPage));
            if (IsShown)
            {
                ShowLine(page);
                old?.SendDisappearing();
                page.SendAppearing();
            }
            Pushed?.Invoke(this, new NavigationEventArgs(page));
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => PopAsync(true);

        /// <summary>Pops the current page (none when only the root is left); the page below is shown again.</summary>
        public Task<Page> PopAsync(bool animated)
        {
            Page popped, now;
            lock (stack)
            {
                if (stack.Count <= 1) return Task.FromResult<Page>(null);
                popped = stack[stack.Count - 1];
                stack.RemoveAt(stack.Count - 1);
                now = stack[stack.Count - 1];
            }
            OnPropertyChanged(nameof(CurrentPage));
            if (IsShown)
            {
                ShowLine(now);
                popped.SendDisappearing();
                now.SendAppearing();
            }
            RemoveLogicalChild(popped);
            Popped?.Invoke(this, new NavigationEventArgs(popped));
            return Task.FromResult(popped);
        }

        public Task PopToRootAsync() => PopToRootAsync(true);

        public Task PopToRootAsync(bool animated)
        {
            List<Page> removed;
            Page root;
            lock (stack)
            {
                if (stack.Count <= 1) return Task.CompletedTask;
                root = stack[0];
                removed = stack.Skip(1).ToList();
                stack.RemoveRange(1, stack.Count - 1);
            }
            OnPropertyChanged(nameof(CurrentPage));
            if (IsShown)
            {
                ShowLine(root);
                removed[removed.Count - 1].SendDisappearing();
                root.SendAppearing();
            }
            foreach (Page p in removed) RemoveLogicalChild(p);
            // Raised with plain NavigationEventArgs in this stub. Xamarin.Forms passes
            // PoppedToRootEventArgs, which also lists the pages that were removed.
            PoppedToRoot?.Invoke(this, new NavigationEventArgs(root));
            return Task.CompletedTask;
        }

        internal void InsertPageBefore(Page page, Page before)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            lock (stack)
            {
                int i = stack.IndexOf(before);
                if (i < 0) throw new ArgumentException("before must be a child of the NavigationPage", nameof(before));
                if (stack.Contains(page)) throw new ArgumentException("Cannot insert page which is already in the navigation stack");
                stack.Insert(i, page);
            }
            AddLogicalChild(page);
        }

        internal void RemovePage(Page page)
        {
            // When the root is the only page, this stub pops nothing and returns quietly.
            // Xamarin.Forms throws InvalidOperationException when the page to remove is both the
            // current page and the root.
            if (ReferenceEquals(page, CurrentPage)) { PopAsync(false); return; }
            bool removed;
            lock (stack)
            {
                // This stub throws for the root even when another page is on top. It also ignores
                // a page that is not in the stack, where Xamarin.Forms throws ArgumentException.
                // Xamarin.Forms lets a root that is not the current page be removed.
                if (stack.Count > 0 && ReferenceEquals(stack[0], page)) throw new InvalidOperationException("Cannot remove root page when it is also the currently displayed page.");
                removed = stack.Remove(page);
            }
            if (removed) RemoveLogicalChild(page);
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage != null && CurrentPage.SendBackButtonPressed()) return true;
            if (Stack.Count > 1) { PopAsync(); return true; }
            return false;
        }
    }

    [ContentProperty("Children")]
    public abstract class MultiPage<T> : Page where T : Page
    {
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(MultiPage<>), null, BindingMode.TwoWay);

        readonly ObservedList<T> children;
        T currentPage;

        protected MultiPage()
        {
            children = new ObservedList<T>(p =>
            {
                AddLogicalChild(p);
                if (currentPage == null) CurrentPage = p;
            }, p =>
            {
                RemoveLogicalChild(p);
                if (ReferenceEquals(currentPage, p)) CurrentPage = children.Count > 0 ? children[0] : null;
            });
        }

        public IList<T> Children => children;
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        internal override Page CurrentChild => currentPage;

        public event EventHandler CurrentPageChanged;

        /// <summary>The selected tab; selecting another while this page is on screen prints "page: ..." and swaps appearing/disappearing.</summary>
        public T CurrentPage
        {
            get => currentPage;
            set
            {
                T old = currentPage;
                if (ReferenceEquals(old, value)) return;
                currentPage = value;
                OnPropertyChanged();
                if (IsShown && value != null)
                {
                    ShowLine(value);
                    old?.SendDisappearing();
                    value.SendAppearing();
                }
                OnCurrentPageChanged();
            }
        }

        protected virtual void OnCurrentPageChanged() => CurrentPageChanged?.Invoke(this, EventArgs.Empty);
    }

    public class TabbedPage : MultiPage<Page>
    {
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(TabbedPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(TabbedPage), Color.Default);
        public static readonly BindableProperty SelectedTabColorProperty = BindableProperty.Create(nameof(SelectedTabColor), typeof(Color), typeof(TabbedPage), Color.Default);
        public static readonly BindableProperty UnselectedTabColorProperty = BindableProperty.Create(nameof(UnselectedTabColor), typeof(Color), typeof(TabbedPage), Color.Default);

        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }
        public Color SelectedTabColor { get => (Color)GetValue(SelectedTabColorProperty); set => SetValue(SelectedTabColorProperty, value); }
        public Color UnselectedTabColor { get => (Color)GetValue(UnselectedTabColorProperty); set => SetValue(UnselectedTabColorProperty, value); }
    }
}
