// Stand-in for Xamarin.Forms (not served here): cells, DataTemplate, ItemsView<T> and ListView (selection, pull-to-refresh, item appearing, cells built per item on request).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms.Internals
{
    public interface IDataTemplate
    {
        Func<object> LoadTemplate { get; set; }
    }
}

namespace Xamarin.Forms
{
    public class ElementTemplate : Internals.IDataTemplate
    {
        Func<object> loadTemplate;

        internal ElementTemplate() { }
        internal ElementTemplate(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            loadTemplate = () => Activator.CreateInstance(type);
        }
        internal ElementTemplate(Func<object> loadTemplate) { this.loadTemplate = loadTemplate ?? throw new ArgumentNullException(nameof(loadTemplate)); }

        Func<object> Internals.IDataTemplate.LoadTemplate { get => loadTemplate; set => loadTemplate = value; }

        /// <summary>Builds a fresh copy of the template's content.</summary>
        public object CreateContent()
        {
            if (loadTemplate == null) throw new InvalidOperationException("LoadTemplate should not be null");
            object item = loadTemplate();
            OnContentCreated(item);
            return item;
        }

        internal virtual void OnContentCreated(object content) { }
    }

    public class DataTemplate : ElementTemplate
    {
        public DataTemplate() { }
        public DataTemplate(Type type) : base(type) { }
        public DataTemplate(Func<object> loadTemplate) : base(loadTemplate) { }

        public IDictionary<BindableProperty, BindingBase> Bindings { get; } = new Dictionary<BindableProperty, BindingBase>();
        public IDictionary<BindableProperty, object> Values { get; } = new Dictionary<BindableProperty, object>();

        /// <summary>
        /// Null arguments go unchecked in this stub, so a null binding is stored. Xamarin.Forms
        /// throws ArgumentNullException for a null property or binding, in this method and in
        /// SetValue.
        /// </summary>
        public void SetBinding(BindableProperty property, BindingBase binding) { Values.Remove(property); Bindings[property] = binding; }
        public void SetValue(BindableProperty property, object value) { Bindings.Remove(property); Values[property] = value; }

        internal override void OnContentCreated(object content)
        {
            if (!(content is BindableObject bindable)) return;
            foreach (var pair in Values) bindable.SetValue(pair.Key, pair.Value);
            // Only bindings of type Binding are copied, and only their path, mode, converter,
            // converter parameter, string format and source. Xamarin.Forms clones every
            // BindingBase in full, so here other binding kinds are dropped and settings such as a
            // fallback value are lost.
            foreach (var pair in Bindings)
                if (pair.Value is Binding b)
                    bindable.SetBinding(pair.Key, new Binding(b.Path, b.Mode, b.Converter, b.ConverterParameter, b.StringFormat, b.Source));
        }
    }

    public abstract class Cell : Element
    {
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(Cell), true);

        readonly ObservedList<MenuItem> contextActions;

        protected Cell()
        {
            contextActions = new ObservedList<MenuItem>(AddLogicalChild, RemoveLogicalChild);
        }

        public IList<MenuItem> ContextActions => contextActions;
        public bool HasContextActions => contextActions.Count > 0;
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public double Height { get; set; } = -1;
        /// <summary>
        /// In this stub a positive Height always wins, and a cell with no ListView parent gives -1.
        /// Xamarin.Forms uses Height only when the parent list has HasUnevenRows set, and otherwise
        /// takes the list's RowHeight.
        /// </summary>
        public double RenderHeight => Height > 0 ? Height : (Parent as ListView)?.RowHeight ?? -1;

        public event EventHandler Appearing;
        public event EventHandler Disappearing;
        public event EventHandler Tapped;

        protected virtual void OnAppearing() => Appearing?.Invoke(this, EventArgs.Empty);
        protected virtual void OnDisappearing() => Disappearing?.Invoke(this, EventArgs.Empty);
        protected virtual void OnTapped() => Tapped?.Invoke(this, EventArgs.Empty);

        public void SendAppearing() => OnAppearing();
        public void SendDisappearing() => OnDisappearing();
        /// <summary>
        /// Does nothing in this stub. In Xamarin.Forms it asks the list to measure the row again
        /// when the list has uneven rows.
        /// </summary>
        public void ForceUpdateSize() { }
    }

    [ContentProperty("View")]
    public class ViewCell : Cell
    {
        View view;

        public View View
        {
            get => view;
            set
            {
                if (ReferenceEquals(view, value)) return;
                View old = view;
                view = value;
                if (old != null) RemoveLogicalChild(old);
                if (value != null) AddLogicalChild(value);
                OnPropertyChanged();
            }
        }
    }

    public class TextCell : Cell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextCell), null);
        public static readonly BindableProperty DetailProperty = BindableProperty.Create(nameof(Detail), typeof(string), typeof(TextCell), null);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(TextCell), Color.Default);
        public static readonly BindableProperty DetailColorProperty = BindableProperty.Create(nameof(DetailColor), typeof(Color), typeof(TextCell), Color.Default);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Detail { get => (string)GetValue(DetailProperty); set => SetValue(DetailProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Color DetailColor { get => (Color)GetValue(DetailColorProperty); set => SetValue(DetailColorProperty, value); }
    }

    public abstract class ItemsView<TVisual> : View where TVisual : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView<TVisual>), null,
            propertyChanged: (b, o, n) => ((ItemsView<TVisual>)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView<TVisual>), null);

        internal ItemsView() { }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

        internal virtual void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue) { }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem) : this(selectedItem, -1) { }
        public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex) { SelectedItem = selectedItem; SelectedItemIndex = selectedItemIndex; }
        public object SelectedItem { get; }
        public int SelectedItemIndex { get; }
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item) : this(group, item, -1) { }
        public ItemTappedEventArgs(object group, object item, int itemIndex) { Group = group; Item = item; ItemIndex = itemIndex; }
        public object Group { get; }
        public object Item { get; }
        public int ItemIndex { get; }
    }

    public sealed class ItemVisibilityEventArgs : EventArgs
    {
        public ItemVisibilityEventArgs(object item) : this(item, -1) { }
        public ItemVisibilityEventArgs(object item, int itemIndex) { Item = item; ItemIndex = itemIndex; }
        public object Item { get; }
        public int ItemIndex { get; }
    }

    public class ScrollToRequestedEventArgs : EventArgs
    {
        internal ScrollToRequestedEventArgs(object item, object group, ScrollToPosition position, bool animated) { Item = item; Group = group; Position = position; ShouldAnimate = animated; }
        public object Item { get; }
        public object Group { get; }
        public ScrollToPosition Position { get; }
        public bool ShouldAnimate { get; }
    }

    public class ListView : ItemsView<Cell>
    {
        public static readonly BindableProperty IsPullToRefreshEnabledProperty = BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ListView), false, BindingMode.TwoWay);
        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(ListView), null);
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null, BindingMode.OneWayToSource,
            propertyChanged: (b, o, n) => ((ListView)b).ItemSelected?.Invoke(b, new SelectedItemChangedEventArgs(n, ((ListView)b).IndexOf(n))));
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty RowHeightProperty = BindableProperty.Create(nameof(RowHeight), typeof(int), typeof(ListView), -1);
        public static readonly BindableProperty SeparatorVisibilityProperty = BindableProperty.Create(nameof(SeparatorVisibility), typeof(SeparatorVisibility), typeof(ListView), SeparatorVisibility.Default);
        public static readonly BindableProperty SeparatorColorProperty = BindableProperty.Create(nameof(SeparatorColor), typeof(Color), typeof(ListView), Color.Default);
        public static readonly BindableProperty IsGroupingEnabledProperty = BindableProperty.Create(nameof(IsGroupingEnabled), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty GroupHeaderTemplateProperty = BindableProperty.Create(nameof(GroupHeaderTemplate), typeof(DataTemplate), typeof(ListView), null);
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(object), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b).SwapLogical(o, n));
        public static readonly BindableProperty FooterProperty = BindableProperty.Create(nameof(Footer), typeof(object), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b).SwapLogical(o, n));
        public static readonly BindableProperty HeaderTemplateProperty = BindableProperty.Create(nameof(HeaderTemplate), typeof(DataTemplate), typeof(ListView), null);
        public static readonly BindableProperty FooterTemplateProperty = BindableProperty.Create(nameof(FooterTemplate), typeof(DataTemplate), typeof(ListView), null);

        public ListView() { }
        public ListView(ListViewCachingStrategy strategy) { CachingStrategy = strategy; }

        public ListViewCachingStrategy CachingStrategy { get; }
        public bool IsPullToRefreshEnabled { get => (bool)GetValue(IsPullToRefreshEnabledProperty); set => SetValue(IsPullToRefreshEnabledProperty, value); }
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public ICommand RefreshCommand { get => (ICommand)GetValue(RefreshCommandProperty); set => SetValue(RefreshCommandProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public int RowHeight { get => (int)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }
        public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); set => SetValue(SeparatorVisibilityProperty, value); }
        public Color SeparatorColor { get => (Color)GetValue(SeparatorColorProperty); set => SetValue(SeparatorColorProperty, value); }
        public bool IsGroupingEnabled { get => (bool)GetValue(IsGroupingEnabledProperty); set => SetValue(IsGroupingEnabledProperty, value); }
        public DataTemplate GroupHeaderTemplate { get => (DataTemplate)GetValue(GroupHeaderTemplateProperty); set => SetValue(GroupHeaderTemplateProperty, value); }
        public BindingBase GroupDisplayBinding { get; set; }
        public BindingBase GroupShortNameBinding { get; set; }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public object Footer { get => GetValue(FooterProperty); set => SetValue(FooterProperty, value); }
        public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }
        public DataTemplate FooterTemplate { get => (DataTemplate)GetValue(FooterTemplateProperty); set => SetValue(FooterTemplateProperty, value); }

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<ItemVisibilityEventArgs> ItemAppearing;
        public event EventHandler<ItemVisibilityEventArgs> ItemDisappearing;
        public event EventHandler Refreshing;
        public event EventHandler<ScrollToRequestedEventArgs> ScrollToRequested;

        void SwapLogical(object old, object now)
        {
            if (old is Element o) RemoveLogicalChild(o);
            if (now is Element n) AddLogicalChild(n);
        }

        int IndexOf(object item)
        {
            if (item == null || ItemsSource == null) return -1;
            int i = 0;
            foreach (object x in ItemsSource) { if (Equals(x, item)) return i; i++; }
            return -1;
        }

        /// <summary>Starts a refresh as pulling the list down does: IsRefreshing = true, raises Refreshing, runs RefreshCommand.</summary>
        public void BeginRefresh()
        {
            ICommand cmd = RefreshCommand;
            if (cmd != null && !cmd.CanExecute(null)) return;
            IsRefreshing = true;
            Refreshing?.Invoke(this, EventArgs.Empty);
            cmd?.Execute(null);
        }

        public void EndRefresh() => IsRefreshing = false;

        public void ScrollTo(object item, ScrollToPosition position, bool animated)
            => ScrollToRequested?.Invoke(this, new ScrollToRequestedEventArgs(item, null, position, animated));

        public void ScrollTo(object item, object group, ScrollToPosition position, bool animated)
            => ScrollToRequested?.Invoke(this, new ScrollToRequestedEventArgs(item, group, position, animated));

        /// <summary>Builds the cell the list shows for <paramref name="item"/>: a fresh ItemTemplate copy (a TextCell showing item.ToString() without a template) with the item as BindingContext and this list as Parent.</summary>
        public Cell CreateCellFor(object item) => Realize(ItemTemplate, item, i => new TextCell { Text = i?.ToString() });

        /// <summary>Builds the group header cell for <paramref name="group"/> (GroupHeaderTemplate, else a TextCell with GroupDisplayBinding's value).</summary>
        public Cell CreateGroupHeaderCellFor(object group)
            => Realize(GroupHeaderTemplate, group, g =>
            {
                var cell = new TextCell();
                if (GroupDisplayBinding != null) cell.SetBinding(TextCell.TextProperty, GroupDisplayBinding);
                else cell.Text = g?.ToString();
                return cell;
            });

        Cell Realize(DataTemplate template, object item, Func<object, Cell> fallback)
        {
            object content = template?.CreateContent();
            Cell cell = content as Cell ?? (content is View v ? new ViewCell { View = v } : fallback(item));
            cell.BindingContext = item;
            cell.Parent = this;
            return cell;
        }

        /// <summary>A row came on screen: raises ItemAppearing with its item.</summary>
        public void SendCellAppearing(object item) => ItemAppearing?.Invoke(this, new ItemVisibilityEventArgs(item, IndexOf(item)));
        public void SendCellAppearing(Cell cell) { cell?.SendAppearing(); SendCellAppearing(cell?.BindingContext); }
        public void SendCellDisappearing(object item) => ItemDisappearing?.Invoke(this, new ItemVisibilityEventArgs(item, IndexOf(item)));
        public void SendCellDisappearing(Cell cell) { cell?.SendDisappearing(); SendCellDisappearing(cell?.BindingContext); }

        /// <summary>A person tapped the row of <paramref name="item"/>: it becomes SelectedItem (ItemSelected) and ItemTapped is raised.</summary>
        public void SendItemTapped(object item)
        {
            if (!IsEnabled) return;
            SelectedItem = item;
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item, IndexOf(item)));
        }
    }
}
