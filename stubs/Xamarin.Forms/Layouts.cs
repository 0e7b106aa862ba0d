// Stand-in for Xamarin.Forms (not served here): layouts (Layout, Layout<T>, ContentView, StackLayout, Grid, AbsoluteLayout, ScrollView, Frame, BoxView); children become logical children; simple arithmetic layout, nothing drawn.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    /// <summary>A list whose adds/removes are reported (used for children collections).</summary>
    internal sealed class ObservedList<T> : Collection<T>
    {
        readonly Action<T> added, removed;
        public ObservedList(Action<T> added, Action<T> removed) { this.added = added; this.removed = removed; }
        protected override void InsertItem(int index, T item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            base.InsertItem(index, item);
            added(item);
        }
        protected override void RemoveItem(int index)
        {
            T item = this[index];
            base.RemoveItem(index);
            removed(item);
        }
        protected override void SetItem(int index, T item)
        {
            T old = this[index];
            base.SetItem(index, item);
            removed(old);
            added(item);
        }
        protected override void ClearItems()
        {
            List<T> old = this.ToList();
            base.ClearItems();
            foreach (T item in old) removed(item);
        }
    }

    public abstract class Layout : View
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness),
            defaultValueCreator: b => b is Frame ? new Thickness(20) : default(Thickness));
        public static readonly BindableProperty IsClippedToBoundsProperty = BindableProperty.Create(nameof(IsClippedToBounds), typeof(bool), typeof(Layout), false);

        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public bool IsClippedToBounds { get => (bool)GetValue(IsClippedToBoundsProperty); set => SetValue(IsClippedToBoundsProperty, value); }

        public event EventHandler LayoutChanged;

        protected abstract void LayoutChildren(double x, double y, double width, double height);

        internal virtual IEnumerable<View> LayoutChildViews => LogicalChildren.OfType<View>();

        /// <summary>Lays the children out again inside this layout's current size minus Padding.</summary>
        protected void UpdateChildrenLayout()
        {
            Thickness p = Padding;
            double w = Math.Max(0, Width - p.HorizontalThickness);
            double h = Math.Max(0, Height - p.VerticalThickness);
            LayoutChildren(p.Left, p.Top, w, h);
            LayoutChanged?.Invoke(this, EventArgs.Empty);
        }

        public void ForceLayout() => UpdateChildrenLayout();

        /// <summary>
        /// Empty here, so a change to a child or a property does not trigger layout again; layout
        /// runs only on size allocation or ForceLayout, whereas Xamarin.Forms queues a new layout
        /// pass.
        /// </summary>
        protected virtual void InvalidateLayout() { }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            UpdateChildrenLayout();
        }

        internal static double RequestedWidth(VisualElement v, double available) => v.WidthRequest >= 0 ? v.WidthRequest : available;
        internal static double RequestedHeight(VisualElement v, double available) => v.HeightRequest >= 0 ? v.HeightRequest : available;

        /// <summary>Places <paramref name="child"/> in <paramref name="region"/>, honouring its Margin, size requests and layout options.</summary>
        public static void LayoutChildIntoBoundingRegion(VisualElement child, Rectangle region)
        {
            if (child == null) return;
            if (child is View view)
            {
                Thickness m = view.Margin;
                region = new Rectangle(region.X + m.Left, region.Y + m.Top, Math.Max(0, region.Width - m.HorizontalThickness), Math.Max(0, region.Height - m.VerticalThickness));
                // A child that is not Fill and has no size request takes the whole region in that
                // direction here; Xamarin.Forms measures the child and aligns it at its desired
                // size.
                double w = view.HorizontalOptions.Alignment == LayoutAlignment.Fill || view.WidthRequest < 0 ? region.Width : Math.Min(region.Width, view.WidthRequest);
                double h = view.VerticalOptions.Alignment == LayoutAlignment.Fill || view.HeightRequest < 0 ? region.Height : Math.Min(region.Height, view.HeightRequest);
                double x = Align(region.X, region.Width, w, view.HorizontalOptions.Alignment);
                double y = Align(region.Y, region.Height, h, view.VerticalOptions.Alignment);
                region = new Rectangle(x, y, w, h);
            }
            child.Layout(region);
        }

        static double Align(double start, double space, double size, LayoutAlignment a)
            => a == LayoutAlignment.Center ? start + (space - size) / 2 : a == LayoutAlignment.End ? start + space - size : start;
    }

    [ContentProperty("Children")]
    public abstract class Layout<T> : Layout where T : View
    {
        readonly ObservedList<T> children;

        protected Layout()
        {
            children = new ObservedList<T>(v => { AddLogicalChild(v); OnAdded(v); }, v => { RemoveLogicalChild(v); OnRemoved(v); });
        }

        public IList<T> Children => children;

        protected virtual void OnAdded(T view) { }
        protected virtual void OnRemoved(T view) { }
    }

    [ContentProperty("Content")]
    public class ContentView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView), null,
            propertyChanged: (b, o, n) =>
            {
                var self = (ContentView)b;
                if (o is View old) self.RemoveLogicalChild(old);
                if (n is View now) self.AddLogicalChild(now);
            });

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            View content = Content;
            if (content != null) LayoutChildIntoBoundingRegion(content, new Rectangle(x, y, width, height));
        }
    }

    public class StackLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);
        public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(StackLayout), 6d);

        public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }

        /// <summary>
        /// The Expand part of LayoutOptions is ignored, so extra space is never shared among
        /// AndExpand children as Xamarin.Forms does.
        /// </summary>
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            double pos = Orientation == StackOrientation.Vertical ? y : x;
            foreach (View child in Children.ToList().Where(c => c.IsVisible))
            {
                if (Orientation == StackOrientation.Vertical)
                {
                    double h = child.HeightRequest >= 0 ? child.HeightRequest : child.Measure(width, double.PositiveInfinity).Request.Height;
                    h += child.Margin.VerticalThickness;
                    LayoutChildIntoBoundingRegion(child, new Rectangle(x, pos, width, h));
                    pos += h + Spacing;
                }
                else
                {
                    double w = child.WidthRequest >= 0 ? child.WidthRequest : child.Measure(double.PositiveInfinity, height).Request.Width;
                    w += child.Margin.HorizontalThickness;
                    LayoutChildIntoBoundingRegion(child, new Rectangle(pos, y, w, height));
                    pos += w + Spacing;
                }
            }
        }
    }

    public sealed class RowDefinition : BindableObject
    {
        public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(GridLength), typeof(RowDefinition), GridLength.Star);
        public GridLength Height { get => (GridLength)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
    }

    public sealed class ColumnDefinition : BindableObject
    {
        public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(GridLength), typeof(ColumnDefinition), GridLength.Star);
        public GridLength Width { get => (GridLength)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
    }

    public sealed class RowDefinitionCollection : Collection<RowDefinition> { }
    public sealed class ColumnDefinitionCollection : Collection<ColumnDefinition> { }

    public class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0, validateValue: (b, v) => (int)v >= 0);
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1, validateValue: (b, v) => (int)v >= 1);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0, validateValue: (b, v) => (int)v >= 0);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1, validateValue: (b, v) => (int)v >= 1);
        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(Grid), 6d);
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(Grid), 6d);
        public static readonly BindableProperty RowDefinitionsProperty = BindableProperty.Create(nameof(RowDefinitions), typeof(RowDefinitionCollection), typeof(Grid), null,
            defaultValueCreator: b => new RowDefinitionCollection());
        public static readonly BindableProperty ColumnDefinitionsProperty = BindableProperty.Create(nameof(ColumnDefinitions), typeof(ColumnDefinitionCollection), typeof(Grid), null,
            defaultValueCreator: b => new ColumnDefinitionCollection());

        public RowDefinitionCollection RowDefinitions { get => (RowDefinitionCollection)GetValue(RowDefinitionsProperty); set => SetValue(RowDefinitionsProperty, value); }
        public ColumnDefinitionCollection ColumnDefinitions { get => (ColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty); set => SetValue(ColumnDefinitionsProperty, value); }
        public double RowSpacing { get => (double)GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }
        public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }

        public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);
        public static int GetRowSpan(BindableObject bindable) => (int)bindable.GetValue(RowSpanProperty);
        public static int GetColumn(BindableObject bindable) => (int)bindable.GetValue(ColumnProperty);
        public static int GetColumnSpan(BindableObject bindable) => (int)bindable.GetValue(ColumnSpanProperty);
        public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
        public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);
        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
        public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);

        static double[] Sizes(IList<GridLength> defs, int needed, double space, double spacing, Func<int, double> autoSize)
        {
            var lengths = defs.ToList();
            while (lengths.Count < needed) lengths.Add(GridLength.Star);
            var sizes = new double[lengths.Count];
            double used = spacing * Math.Max(0, lengths.Count - 1), stars = 0;
            for (int i = 0; i < lengths.Count; i++)
            {
                if (lengths[i].IsAbsolute) sizes[i] = lengths[i].Value;
                else if (lengths[i].IsAuto) sizes[i] = autoSize(i);
                else { stars += lengths[i].Value; continue; }
                used += sizes[i];
            }
            double left = Math.Max(0, space - used);
            for (int i = 0; i < lengths.Count; i++)
                if (lengths[i].IsStar) sizes[i] = stars > 0 ? left * lengths[i].Value / stars : 0;
            return sizes;
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            List<View> kids = Children.ToList();
            int rowsNeeded = kids.Count == 0 ? 0 : kids.Max(c => GetRow(c) + GetRowSpan(c));
            int colsNeeded = kids.Count == 0 ? 0 : kids.Max(c => GetColumn(c) + GetColumnSpan(c));
            double[] cols = Sizes(ColumnDefinitions.Select(d => d.Width).ToList(), colsNeeded, width, ColumnSpacing,
                i => kids.Where(c => GetColumn(c) == i).Select(c => c.WidthRequest >= 0 ? c.WidthRequest : c.Measure(width, height).Request.Width).DefaultIfEmpty(0).Max());
            double[] rows = Sizes(RowDefinitions.Select(d => d.Height).ToList(), rowsNeeded, height, RowSpacing,
                i => kids.Where(c => GetRow(c) == i).Select(c => c.HeightRequest >= 0 ? c.HeightRequest : c.Measure(width, height).Request.Height).DefaultIfEmpty(0).Max());
            foreach (View child in kids)
            {
                int r = GetRow(child), c = GetColumn(child);
                double cx = x + cols.Take(c).Sum() + c * ColumnSpacing;
                double cy = y + rows.Take(r).Sum() + r * RowSpacing;
                int cs = Math.Min(GetColumnSpan(child), cols.Length - c), rs = Math.Min(GetRowSpan(child), rows.Length - r);
                double cw = cols.Skip(c).Take(cs).Sum() + Math.Max(0, cs - 1) * ColumnSpacing;
                double rh = rows.Skip(r).Take(rs).Sum() + Math.Max(0, rs - 1) * RowSpacing;
                LayoutChildIntoBoundingRegion(child, new Rectangle(cx, cy, cw, rh));
            }
        }
    }

    public class AbsoluteLayout : Layout<View>
    {
        public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.CreateAttached("LayoutBounds", typeof(Rectangle), typeof(AbsoluteLayout), new Rectangle(0, 0, AutoSize, AutoSize));
        public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.CreateAttached("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout), AbsoluteLayoutFlags.None);

        public static double AutoSize => -1;

        public static Rectangle GetLayoutBounds(BindableObject bindable) => (Rectangle)bindable.GetValue(LayoutBoundsProperty);
        public static AbsoluteLayoutFlags GetLayoutFlags(BindableObject bindable) => (AbsoluteLayoutFlags)bindable.GetValue(LayoutFlagsProperty);
        public static void SetLayoutBounds(BindableObject bindable, Rectangle bounds) => bindable.SetValue(LayoutBoundsProperty, bounds);
        public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags) => bindable.SetValue(LayoutFlagsProperty, flags);

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            foreach (View child in Children.ToList())
            {
                Rectangle b = GetLayoutBounds(child);
                AbsoluteLayoutFlags f = GetLayoutFlags(child);
                bool Has(AbsoluteLayoutFlags flag) => f != AbsoluteLayoutFlags.None && (f & flag) == flag;
                SizeRequest req = child.Measure(width, height);
                double w = b.Width == AutoSize ? req.Request.Width : Has(AbsoluteLayoutFlags.WidthProportional) ? b.Width * width : b.Width;
                double h = b.Height == AutoSize ? req.Request.Height : Has(AbsoluteLayoutFlags.HeightProportional) ? b.Height * height : b.Height;
                double cx = Has(AbsoluteLayoutFlags.XProportional) ? (width - w) * b.X : b.X;
                double cy = Has(AbsoluteLayoutFlags.YProportional) ? (height - h) * b.Y : b.Y;
                child.Layout(new Rectangle(x + cx, y + cy, w, h));
            }
        }
    }

    public class ScrolledEventArgs : EventArgs
    {
        public ScrolledEventArgs(double x, double y) { ScrollX = x; ScrollY = y; }
        public double ScrollX { get; }
        public double ScrollY { get; }
    }

    [ContentProperty("Content")]
    public class ScrollView : Layout
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(ScrollOrientation), typeof(ScrollView), ScrollOrientation.Vertical);
        public static readonly BindableProperty ScrollXProperty = BindableProperty.Create(nameof(ScrollX), typeof(double), typeof(ScrollView), 0d);
        public static readonly BindableProperty ScrollYProperty = BindableProperty.Create(nameof(ScrollY), typeof(double), typeof(ScrollView), 0d);

        View content;

        public View Content
        {
            get => content;
            set
            {
                if (ReferenceEquals(content, value)) return;
                View old = content;
                content = value;
                if (old != null) RemoveLogicalChild(old);
                if (value != null) AddLogicalChild(value);
                OnPropertyChanged();
            }
        }

        public ScrollOrientation Orientation { get => (ScrollOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double ScrollX => (double)GetValue(ScrollXProperty);
        public double ScrollY => (double)GetValue(ScrollYProperty);

        public event EventHandler<ScrolledEventArgs> Scrolled;

        /// <summary>
        /// The animated argument is ignored and the task completes at once; in Xamarin.Forms the
        /// platform performs the scroll, animating it when asked, and the task completes when the
        /// scroll ends.
        /// </summary>
        public Task ScrollToAsync(double x, double y, bool animated)
        {
            SetValue(ScrollXProperty, x);
            SetValue(ScrollYProperty, y);
            Scrolled?.Invoke(this, new ScrolledEventArgs(x, y));
            return Task.CompletedTask;
        }

        /// <summary>Scrolls so that <paramref name="element"/> is at the requested position (completes at once).</summary>
        public Task ScrollToAsync(Element element, ScrollToPosition position, bool animated)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));
            double x = 0, y = 0;
            for (Element e = element; e != null && !ReferenceEquals(e, this); e = e.Parent)
                if (e is VisualElement v) { x += v.X; y += v.Y; }
            double h = element is VisualElement ve && ve.Height > 0 ? ve.Height : 0;
            if (position == ScrollToPosition.End) y = Math.Max(0, y + h - Height);
            else if (position == ScrollToPosition.Center) y = Math.Max(0, y + h / 2 - Height / 2);
            return ScrollToAsync(Orientation == ScrollOrientation.Horizontal ? x : ScrollX, Orientation == ScrollOrientation.Horizontal ? ScrollY : y, animated);
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            if (content == null) return;
            // Content gets the viewport's size unless its size request is larger; Xamarin.Forms
            // measures the content without a limit in the scroll direction, so content can exceed
            // the viewport without a request.
            double h = Orientation == ScrollOrientation.Horizontal ? height : Math.Max(height, content.HeightRequest);
            double w = Orientation == ScrollOrientation.Vertical ? width : Math.Max(width, content.WidthRequest);
            LayoutChildIntoBoundingRegion(content, new Rectangle(x, y, w, h));
        }
    }

    public class Frame : ContentView
    {
        public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(Frame), true);
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Frame), Color.Default);
        public static readonly BindableProperty OutlineColorProperty = BorderColorProperty;
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(Frame), -1.0f);

        public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public Color OutlineColor { get => BorderColor; set => BorderColor = value; }
        public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }

    public class BoxView : View
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(BoxView), Color.Default);
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }
}
