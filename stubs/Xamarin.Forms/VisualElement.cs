// Stand-in for Xamarin.Forms (not served here): VisualElement, View, focus, styles applied to elements, gestures, animations (ViewExtensions, Easing).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused)
        {
            VisualElement = visualElement ?? throw new ArgumentNullException(nameof(visualElement));
            IsFocused = isFocused;
        }
        public bool IsFocused { get; }
        public VisualElement VisualElement { get; }
    }

    public class VisualElement : Element
    {
        public static readonly BindableProperty TranslationXProperty = BindableProperty.Create(nameof(TranslationX), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty TranslationYProperty = BindableProperty.Create(nameof(TranslationY), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty ScaleProperty = BindableProperty.Create(nameof(Scale), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty RotationProperty = BindableProperty.Create(nameof(Rotation), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1d, coerceValue: (b, v) => Math.Min(1, Math.Max(0, (double)v)));
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create(nameof(InputTransparent), typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumWidthRequestProperty = BindableProperty.Create(nameof(MinimumWidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Create(nameof(MinimumHeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(VisualElement), null,
            propertyChanged: (b, o, n) => ((VisualElement)b).ApplyStyle());
        public static readonly BindableProperty IsFocusedProperty = BindableProperty.Create(nameof(IsFocused), typeof(bool), typeof(VisualElement), false,
            propertyChanged: (b, o, n) => ((VisualElement)b).OnIsFocusedChanged((bool)n));
        public static readonly BindableProperty XProperty = BindableProperty.Create(nameof(X), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty YProperty = BindableProperty.Create(nameof(Y), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(double), typeof(VisualElement), -1d);

        static readonly object focusGate = new object();
        static VisualElement focused;
        bool laidOut;
        Dictionary<BindableProperty, object> styleValues = new Dictionary<BindableProperty, object>();

        public double TranslationX { get => (double)GetValue(TranslationXProperty); set => SetValue(TranslationXProperty, value); }
        public double TranslationY { get => (double)GetValue(TranslationYProperty); set => SetValue(TranslationYProperty, value); }
        public double Scale { get => (double)GetValue(ScaleProperty); set => SetValue(ScaleProperty, value); }
        public double Rotation { get => (double)GetValue(RotationProperty); set => SetValue(RotationProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public bool InputTransparent { get => (bool)GetValue(InputTransparentProperty); set => SetValue(InputTransparentProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double MinimumWidthRequest { get => (double)GetValue(MinimumWidthRequestProperty); set => SetValue(MinimumWidthRequestProperty, value); }
        public double MinimumHeightRequest { get => (double)GetValue(MinimumHeightRequestProperty); set => SetValue(MinimumHeightRequestProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
        public bool IsFocused => (bool)GetValue(IsFocusedProperty);

        public double X => (double)GetValue(XProperty);
        public double Y => (double)GetValue(YProperty);
        /// <summary>The laid-out width; before any Layout call, a page has the display width and a view its WidthRequest.</summary>
        public double Width => laidOut ? (double)GetValue(WidthProperty) : this is Page ? StandIn.ScreenWidth : WidthRequest;
        /// <summary>
        /// Xamarin.Forms reports -1 for Width and Height until the first layout, while this stub
        /// gives a page the screen size and a view its WidthRequest or HeightRequest.
        /// </summary>
        public double Height => laidOut ? (double)GetValue(HeightProperty) : this is Page ? StandIn.ScreenHeight : HeightRequest;
        public Rectangle Bounds => new Rectangle(X, Y, Width, Height);

        public ResourceDictionary Resources
        {
            get { if (ResourcesCore == null) ResourcesCore = new ResourceDictionary(); return ResourcesCore; }
            set => ResourcesCore = value;
        }

        /// <summary>The navigation of the nearest NavigationPage at or above this element (Page.Navigation in XF).</summary>
        public INavigation Navigation
        {
            get
            {
                for (Element e = this; e != null; e = e.Parent)
                    if (e is NavigationPage np) return np.NavigationCore;
                return StandInNavigation.Global;
            }
        }

        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;
        public event EventHandler SizeChanged;

        /// <summary>Gives this element the focus (the previously focused element loses it) and raises Focused.</summary>
        public bool Focus()
        {
            if (IsFocused) return true;
            if (!IsEnabled) return false;
            VisualElement previous;
            // In Xamarin.Forms, Focus asks the platform renderer and IsFocused follows the native
            // control, so it can return false when no control is shown; this stub sets IsFocused
            // itself and keeps one focused element shared by all instances.
            lock (focusGate) { previous = focused; focused = this; }
            if (previous != null && !ReferenceEquals(previous, this)) previous.Unfocus();
            SetValueCore(IsFocusedProperty, true, ValueSource.Local);
            return true;
        }

        /// <summary>Takes the focus away and raises Unfocused (nothing happens when not focused).</summary>
        public void Unfocus()
        {
            if (!IsFocused) return;
            lock (focusGate) { if (ReferenceEquals(focused, this)) focused = null; }
            SetValueCore(IsFocusedProperty, false, ValueSource.Local);
        }

        void OnIsFocusedChanged(bool isFocused)
        {
            if (isFocused) Focused?.Invoke(this, new FocusEventArgs(this, true));
            else Unfocused?.Invoke(this, new FocusEventArgs(this, false));
        }

        public void Layout(Rectangle bounds)
        {
            bool sizeChanged = !laidOut || Width != bounds.Width || Height != bounds.Height;
            laidOut = true;
            SetValue(XProperty, bounds.X);
            SetValue(YProperty, bounds.Y);
            SetValue(WidthProperty, bounds.Width);
            SetValue(HeightProperty, bounds.Height);
            if (sizeChanged)
            {
                OnSizeAllocated(bounds.Width, bounds.Height);
                SizeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected virtual void OnSizeAllocated(double width, double height) { }

        public virtual SizeRequest Measure(double widthConstraint, double heightConstraint)
        {
            double w = WidthRequest >= 0 ? WidthRequest : (double.IsInfinity(widthConstraint) ? 0 : widthConstraint);
            // With no HeightRequest, this stub always measures a view 40 high and gives it the
            // full width constraint, or 0 for an infinite one; Xamarin.Forms takes the size from
            // the platform renderer.
            double h = HeightRequest >= 0 ? HeightRequest : 40;
            return new SizeRequest(new Size(w, h));
        }

        // ---- styles ----

        internal override void ApplyResources()
        {
            base.ApplyResources();
            ApplyStyle();
        }

        Style FindImplicitStyle()
        {
            Type own = GetType();
            for (Type t = own; t != null && t != typeof(Element); t = t.BaseType)
                if (TryGetResource(t.FullName, out object found) && found is Style style && (t == own || style.ApplyToDerivedTypes))
                    return style;
            return null;
        }

        /// <summary>Applies the explicit Style, or else the nearest implicit style for this type, as style-level values (local values win).</summary>
        internal void ApplyStyle()
        {
            Style style = Style ?? FindImplicitStyle();
            var values = new Dictionary<BindableProperty, object>();
            style?.Collect(this, values);
            Dictionary<BindableProperty, object> old;
            lock (styleValues) { old = styleValues; styleValues = values; }
            foreach (BindableProperty p in old.Keys)
                if (!values.ContainsKey(p)) ClearStyleValue(p);
            foreach (var pair in values)
                if (pair.Key != StyleProperty) SetStyleValue(pair.Key, pair.Value);
        }
    }

    public struct SizeRequest
    {
        public SizeRequest(Size request, Size minimum) { Request = request; Minimum = minimum; }
        public SizeRequest(Size request) : this(request, request) { }
        public Size Request { get; set; }
        public Size Minimum { get; set; }
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

        readonly ObservableCollection<IGestureRecognizer> gestureRecognizers = new ObservableCollection<IGestureRecognizer>();

        public View()
        {
            gestureRecognizers.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null) foreach (object o in e.OldItems) if (o is Element el) RemoveLogicalChild(el);
                if (e.NewItems != null) foreach (object o in e.NewItems) if (o is Element el) AddLogicalChild(el);
            };
        }

        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        public IList<IGestureRecognizer> GestureRecognizers => gestureRecognizers;
    }

    public interface IGestureRecognizer : INotifyPropertyChanged { }

    public class GestureRecognizer : Element, IGestureRecognizer { }

    public class TappedEventArgs : EventArgs
    {
        public TappedEventArgs(object parameter) { Parameter = parameter; }
        public object Parameter { get; }
    }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapGestureRecognizer), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TapGestureRecognizer), null);
        public static readonly BindableProperty NumberOfTapsRequiredProperty = BindableProperty.Create(nameof(NumberOfTapsRequired), typeof(int), typeof(TapGestureRecognizer), 1);

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public int NumberOfTapsRequired { get => (int)GetValue(NumberOfTapsRequiredProperty); set => SetValue(NumberOfTapsRequiredProperty, value); }

        public event EventHandler Tapped;

        /// <summary>A person tapped <paramref name="sender"/> (the view carrying this recognizer): runs Command and raises Tapped (a disabled view ignores taps).</summary>
        public void SendTapped(View sender)
        {
            if (sender != null && !sender.IsEnabled) return;
            ICommand cmd = Command;
            object parameter = CommandParameter;
            if (cmd != null && cmd.CanExecute(parameter)) cmd.Execute(parameter);
            Tapped?.Invoke(sender, new TappedEventArgs(parameter));
        }
    }

    public class Easing
    {
        readonly Func<double, double> easingFunc;
        public Easing(Func<double, double> easingFunc) { this.easingFunc = easingFunc ?? throw new ArgumentNullException(nameof(easingFunc)); }
        public double Ease(double v) => easingFunc(v);
        public static implicit operator Easing(Func<double, double> func) => func != null ? new Easing(func) : null;

        public static readonly Easing Linear = new Easing(x => x);
        public static readonly Easing SinOut = new Easing(x => Math.Sin(x * Math.PI * 0.5));
        public static readonly Easing SinIn = new Easing(x => 1.0 - Math.Cos(x * Math.PI * 0.5));
        public static readonly Easing SinInOut = new Easing(x => -Math.Cos(Math.PI * x) / 2.0 + 0.5);
        public static readonly Easing CubicIn = new Easing(x => x * x * x);
        public static readonly Easing CubicOut = new Easing(x => Math.Pow(x - 1.0, 3.0) + 1.0);
        public static readonly Easing CubicInOut = new Easing(x => x < 0.5f ? Math.Pow(x * 2.0, 3.0) / 2.0 : (Math.Pow((x - 1) * 2.0, 3.0) + 2.0) / 2.0);
    }

    /// <summary>Animations: nothing is drawn, so each one sets its end value and completes at once (false = not cancelled).</summary>
    public static class ViewExtensions
    {
        static Task<bool> Done() => Task.FromResult(false);

        public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250, Easing easing = null)
        {
            if (view == null) throw new ArgumentNullException(nameof(view));
            view.TranslationX = x;
            view.TranslationY = y;
            return Done();
        }

        public static Task<bool> ScaleTo(this VisualElement view, double scale, uint length = 250, Easing easing = null)
        {
            if (view == null) throw new ArgumentNullException(nameof(view));
            view.Scale = scale;
            return Done();
        }

        public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null)
        {
            if (view == null) throw new ArgumentNullException(nameof(view));
            view.Opacity = opacity;
            return Done();
        }

        public static Task<bool> RotateTo(this VisualElement view, double rotation, uint length = 250, Easing easing = null)
        {
            if (view == null) throw new ArgumentNullException(nameof(view));
            view.Rotation = rotation;
            return Done();
        }

        public static Task<bool> LayoutTo(this VisualElement view, Rectangle bounds, uint length = 250, Easing easing = null)
        {
            if (view == null) throw new ArgumentNullException(nameof(view));
            view.Layout(bounds);
            return Done();
        }

        /// <summary>
        /// This stub's body is empty, because its animations finish before they return;
        /// Xamarin.Forms aborts the element's running animations here.
        /// </summary>
        public static void CancelAnimations(this VisualElement view) { }
    }
}
