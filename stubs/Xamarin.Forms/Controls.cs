// Stand-in for Xamarin.Forms (not served here): controls (Label, Entry, Editor, SearchBar, Button, DatePicker, Picker, Image/ImageSource, ActivityIndicator, Switch, MenuItem, ToolbarItem, Keyboard) with their events and public Send* hooks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string oldTextValue, string newTextValue) { OldTextValue = oldTextValue; NewTextValue = newTextValue; }
        public string NewTextValue { get; }
        public string OldTextValue { get; }
    }

    public class DateChangedEventArgs : EventArgs
    {
        public DateChangedEventArgs(DateTime oldDate, DateTime newDate) { OldDate = oldDate; NewDate = newDate; }
        public DateTime NewDate { get; }
        public DateTime OldDate { get; }
    }

    public class ToggledEventArgs : EventArgs
    {
        public ToggledEventArgs(bool value) { Value = value; }
        public bool Value { get; }
    }

    public class Keyboard
    {
        readonly string name;
        internal Keyboard(string name) { this.name = name; }
        public static Keyboard Default { get; } = new Keyboard("Default");
        public static Keyboard Plain { get; } = new Keyboard("Plain");
        public static Keyboard Chat { get; } = new Keyboard("Chat");
        public static Keyboard Email { get; } = new Keyboard("Email");
        public static Keyboard Numeric { get; } = new Keyboard("Numeric");
        public static Keyboard Telephone { get; } = new Keyboard("Telephone");
        public static Keyboard Text { get; } = new Keyboard("Text");
        public static Keyboard Url { get; } = new Keyboard("Url");
        public static Keyboard Create(KeyboardFlags flags) => new Keyboard("Custom:" + flags);
        public override string ToString() => name;
    }

    static class FontDefaults
    {
        public static BindableProperty FontSize(Type owner) => BindableProperty.Create("FontSize", typeof(double), owner, -1d,
            defaultValueCreator: b => Device.GetNamedSize(NamedSize.Default, b.GetType()));
        public static BindableProperty FontAttributes(Type owner) => BindableProperty.Create("FontAttributes", typeof(FontAttributes), owner, Forms.FontAttributes.None);
        public static BindableProperty FontFamily(Type owner) => BindableProperty.Create("FontFamily", typeof(string), owner, null);
        public static BindableProperty TextColor(Type owner) => BindableProperty.Create("TextColor", typeof(Color), owner, Color.Default);
    }

    [ContentProperty("Text")]
    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Label), null);
        public static readonly BindableProperty TextColorProperty = FontDefaults.TextColor(typeof(Label));
        public static readonly BindableProperty FontSizeProperty = FontDefaults.FontSize(typeof(Label));
        public static readonly BindableProperty FontAttributesProperty = FontDefaults.FontAttributes(typeof(Label));
        public static readonly BindableProperty FontFamilyProperty = FontDefaults.FontFamily(typeof(Label));
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(Label), TextAlignment.Start);
        public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Create(nameof(VerticalTextAlignment), typeof(TextAlignment), typeof(Label), TextAlignment.Start);
        public static readonly BindableProperty LineBreakModeProperty = BindableProperty.Create(nameof(LineBreakMode), typeof(LineBreakMode), typeof(Label), LineBreakMode.WordWrap);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
        public LineBreakMode LineBreakMode { get => (LineBreakMode)GetValue(LineBreakModeProperty); set => SetValue(LineBreakModeProperty, value); }
    }

    /// <summary>Base of Entry, Editor and SearchBar: two-way Text raising TextChanged on every change.</summary>
    public class InputView : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(InputView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((InputView)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)o, (string)n)));
        public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(InputView), Keyboard.Default);
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(InputView), null);
        public static readonly BindableProperty PlaceholderColorProperty = BindableProperty.Create(nameof(PlaceholderColor), typeof(Color), typeof(InputView), Color.Default);
        public static readonly BindableProperty TextColorProperty = FontDefaults.TextColor(typeof(InputView));
        public static readonly BindableProperty FontSizeProperty = FontDefaults.FontSize(typeof(InputView));
        public static readonly BindableProperty FontAttributesProperty = FontDefaults.FontAttributes(typeof(InputView));
        public static readonly BindableProperty FontFamilyProperty = FontDefaults.FontFamily(typeof(InputView));
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(InputView), TextAlignment.Start);
        public static readonly BindableProperty MaxLengthProperty = BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(InputView), int.MaxValue);
        public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create(nameof(IsReadOnly), typeof(bool), typeof(InputView), false);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty); set => SetValue(KeyboardProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public Color PlaceholderColor { get => (Color)GetValue(PlaceholderColorProperty); set => SetValue(PlaceholderColorProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public int MaxLength { get => (int)GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }

        public event EventHandler<TextChangedEventArgs> TextChanged;
    }

    public class Entry : InputView
    {
        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(Entry), false);
        public static readonly BindableProperty ReturnCommandProperty = BindableProperty.Create(nameof(ReturnCommand), typeof(ICommand), typeof(Entry), null);

        public bool IsPassword { get => (bool)GetValue(IsPasswordProperty); set => SetValue(IsPasswordProperty, value); }
        public ICommand ReturnCommand { get => (ICommand)GetValue(ReturnCommandProperty); set => SetValue(ReturnCommandProperty, value); }

        public event EventHandler Completed;

        /// <summary>The person pressed the keyboard's return key: runs ReturnCommand and raises Completed.</summary>
        public void SendCompleted()
        {
            if (!IsEnabled) return;
            ICommand cmd = ReturnCommand;
            if (cmd != null && cmd.CanExecute(null)) cmd.Execute(null);
            Completed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class Editor : InputView
    {
        public event EventHandler Completed;

        /// <summary>The person finished editing: raises Completed.</summary>
        public void SendCompleted()
        {
            if (!IsEnabled) return;
            Completed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class SearchBar : InputView
    {
        /// <summary>
        /// No propertyChanged handler is attached, so setting SearchCommand never hooks
        /// CanExecuteChanged or updates IsEnabled in this stub; Xamarin.Forms ties the search bar's
        /// IsEnabled to the command's CanExecute, as Button does below.
        /// </summary>
        public static readonly BindableProperty SearchCommandProperty = BindableProperty.Create(nameof(SearchCommand), typeof(ICommand), typeof(SearchBar), null);
        public static readonly BindableProperty SearchCommandParameterProperty = BindableProperty.Create(nameof(SearchCommandParameter), typeof(object), typeof(SearchBar), null);
        public static readonly BindableProperty CancelButtonColorProperty = BindableProperty.Create(nameof(CancelButtonColor), typeof(Color), typeof(SearchBar), Color.Default);

        public ICommand SearchCommand { get => (ICommand)GetValue(SearchCommandProperty); set => SetValue(SearchCommandProperty, value); }
        public object SearchCommandParameter { get => GetValue(SearchCommandParameterProperty); set => SetValue(SearchCommandParameterProperty, value); }
        public Color CancelButtonColor { get => (Color)GetValue(CancelButtonColorProperty); set => SetValue(CancelButtonColorProperty, value); }

        public event EventHandler SearchButtonPressed;

        /// <summary>The person pressed the search key: runs SearchCommand and raises SearchButtonPressed.</summary>
        public void OnSearchButtonPressed()
        {
            ICommand cmd = SearchCommand;
            object parameter = SearchCommandParameter;
            if (cmd != null && !cmd.CanExecute(parameter)) return;
            cmd?.Execute(parameter);
            SearchButtonPressed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class Button : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Button), null);
        public static readonly BindableProperty TextColorProperty = FontDefaults.TextColor(typeof(Button));
        public static readonly BindableProperty FontSizeProperty = FontDefaults.FontSize(typeof(Button));
        public static readonly BindableProperty FontAttributesProperty = FontDefaults.FontAttributes(typeof(Button));
        public static readonly BindableProperty FontFamilyProperty = FontDefaults.FontFamily(typeof(Button));
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Button), Color.Default);
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(Button), -1d);
        public static readonly BindableProperty BorderRadiusProperty = BindableProperty.Create(nameof(BorderRadius), typeof(int), typeof(Button), 5);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(int), typeof(Button), -1);
        public static readonly BindableProperty ImageProperty = BindableProperty.Create(nameof(Image), typeof(FileImageSource), typeof(Button), null);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(Button), null,
            propertyChanged: (b, o, n) => ((Button)b).OnCommandChanged((ICommand)o, (ICommand)n));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(Button), null,
            propertyChanged: (b, o, n) => ((Button)b).CommandCanExecuteChanged(b, EventArgs.Empty));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
        public int BorderRadius { get => (int)GetValue(BorderRadiusProperty); set => SetValue(BorderRadiusProperty, value); }
        public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public FileImageSource Image { get => (FileImageSource)GetValue(ImageProperty); set => SetValue(ImageProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        public event EventHandler Clicked;
        public event EventHandler Pressed;
        public event EventHandler Released;

        void OnCommandChanged(ICommand old, ICommand now)
        {
            if (old != null) old.CanExecuteChanged -= CommandCanExecuteChanged;
            if (now != null) { now.CanExecuteChanged += CommandCanExecuteChanged; CommandCanExecuteChanged(this, EventArgs.Empty); }
            else IsEnabled = true;
        }

        void CommandCanExecuteChanged(object sender, EventArgs e)
        {
            ICommand cmd = Command;
            if (cmd != null) IsEnabled = cmd.CanExecute(CommandParameter);
        }

        /// <summary>A person clicked the button: runs Command and raises Clicked (a disabled button does nothing).</summary>
        public void SendClicked()
        {
            if (!IsEnabled) return;
            // Pressed and Released are raised here on every click, before Command runs and Clicked
            // is raised; in Xamarin.Forms, Pressed and Released come only from the separate
            // SendPressed and SendReleased calls, and clicking raises neither.
            Pressed?.Invoke(this, EventArgs.Empty);
            Released?.Invoke(this, EventArgs.Empty);
            ICommand cmd = Command;
            object parameter = CommandParameter;
            if (cmd != null && cmd.CanExecute(parameter)) cmd.Execute(parameter);
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class DatePicker : View
    {
        public static readonly BindableProperty FormatProperty = BindableProperty.Create(nameof(Format), typeof(string), typeof(DatePicker), "d");
        public static readonly BindableProperty DateProperty = BindableProperty.Create(nameof(Date), typeof(DateTime), typeof(DatePicker), default(DateTime), BindingMode.TwoWay,
            coerceValue: (b, v) => { var p = (DatePicker)b; var d = ((DateTime)v).Date; return d < p.MinimumDate ? p.MinimumDate : d > p.MaximumDate ? p.MaximumDate : d; },
            propertyChanged: (b, o, n) => ((DatePicker)b).DateSelected?.Invoke(b, new DateChangedEventArgs((DateTime)o, (DateTime)n)),
            defaultValueCreator: b => DateTime.Today);
        public static readonly BindableProperty MinimumDateProperty = BindableProperty.Create(nameof(MinimumDate), typeof(DateTime), typeof(DatePicker), new DateTime(1900, 1, 1));
        public static readonly BindableProperty MaximumDateProperty = BindableProperty.Create(nameof(MaximumDate), typeof(DateTime), typeof(DatePicker), new DateTime(2100, 12, 31));
        public static readonly BindableProperty TextColorProperty = FontDefaults.TextColor(typeof(DatePicker));
        public static readonly BindableProperty FontSizeProperty = FontDefaults.FontSize(typeof(DatePicker));

        public string Format { get => (string)GetValue(FormatProperty); set => SetValue(FormatProperty, value); }
        public DateTime Date { get => (DateTime)GetValue(DateProperty); set => SetValue(DateProperty, value); }
        public DateTime MinimumDate { get => (DateTime)GetValue(MinimumDateProperty); set => SetValue(MinimumDateProperty, value); }
        public DateTime MaximumDate { get => (DateTime)GetValue(MaximumDateProperty); set => SetValue(MaximumDateProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }

        /// <summary>Raised whenever Date changes (a person picking a date sets Date).</summary>
        public event EventHandler<DateChangedEventArgs> DateSelected;
    }

    public class Picker : View
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Picker), null);
        public static readonly BindableProperty TextColorProperty = FontDefaults.TextColor(typeof(Picker));
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(Picker), -1, BindingMode.TwoWay,
            coerceValue: (b, v) => { int count = ((Picker)b).Count; int i = (int)v; return count == 0 ? -1 : Math.Max(-1, Math.Min(i, count - 1)); },
            propertyChanged: (b, o, n) => ((Picker)b).OnSelectedIndexChanged());
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(Picker), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Picker)b).OnSelectedItemChanged(n));
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(Picker), null,
            propertyChanged: (b, o, n) => ((Picker)b).ClampSelection());

        readonly ObservableCollection<string> items = new ObservableCollection<string>();

        public Picker()
        {
            items.CollectionChanged += (s, e) => ClampSelection();
        }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public IList<string> Items => items;
        public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

        public event EventHandler SelectedIndexChanged;

        int Count => ItemsSource?.Count ?? items.Count;
        object ItemAt(int i) => ItemsSource != null ? ItemsSource[i] : items[i];

        void ClampSelection()
        {
            int i = SelectedIndex;
            if (i >= Count) SetValueCore(SelectedIndexProperty, Count - 1, ValueSource.Binding);
            else OnSelectedIndexChanged();
        }

        void OnSelectedIndexChanged()
        {
            int i = SelectedIndex;
            object item = i >= 0 && i < Count ? ItemAt(i) : null;
            if (!Equals(SelectedItem, item)) SelectedItem = item;
            SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }

        void OnSelectedItemChanged(object item)
        {
            int index = -1;
            for (int i = 0; i < Count; i++) if (Equals(ItemAt(i), item)) { index = i; break; }
            if (SelectedIndex != index) SelectedIndex = index;
        }
    }

    public class ActivityIndicator : View
    {
        public static readonly BindableProperty IsRunningProperty = BindableProperty.Create(nameof(IsRunning), typeof(bool), typeof(ActivityIndicator), false);
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(ActivityIndicator), Color.Default);
        public bool IsRunning { get => (bool)GetValue(IsRunningProperty); set => SetValue(IsRunningProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    public class Switch : View
    {
        public static readonly BindableProperty IsToggledProperty = BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(Switch), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Switch)b).Toggled?.Invoke(b, new ToggledEventArgs((bool)n)));
        public bool IsToggled { get => (bool)GetValue(IsToggledProperty); set => SetValue(IsToggledProperty, value); }
        public event EventHandler<ToggledEventArgs> Toggled;
    }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(Image), null,
            propertyChanged: (b, o, n) => { var img = (Image)b; if (o is Element old) img.RemoveLogicalChild(old); if (n is Element now) img.AddLogicalChild(now); });
        public static readonly BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(Image), Aspect.AspectFit);
        public static readonly BindableProperty IsOpaqueProperty = BindableProperty.Create(nameof(IsOpaque), typeof(bool), typeof(Image), false);

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
        public bool IsOpaque { get => (bool)GetValue(IsOpaqueProperty); set => SetValue(IsOpaqueProperty, value); }
        /// <summary>
        /// Always false in this stub, unlike Xamarin.Forms, where IsLoading is a read-only bindable
        /// property that is true while the source is being loaded.
        /// </summary>
        public bool IsLoading => false;
    }

    public abstract class ImageSource : Element
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };
        public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = token => Task.Run(stream, token) };
        public static ImageSource FromUri(Uri uri)
        {
            if (!uri.IsAbsoluteUri) throw new ArgumentException("uri is relative");
            return new UriImageSource { Uri = uri };
        }
        /// <summary>
        /// Treats the resource name as a plain file name in this stub; Xamarin.Forms instead builds
        /// a StreamImageSource that reads the embedded resource from an assembly.
        /// </summary>
        public static ImageSource FromResource(string resource) => new FileImageSource { File = resource };

        public virtual bool IsEmpty => false;

        public static implicit operator ImageSource(string source)
            => source == null ? null : Uri.TryCreate(source, UriKind.Absolute, out Uri uri) && uri.Scheme != "file" ? FromUri(uri) : FromFile(source);
        public static implicit operator ImageSource(Uri uri) => uri == null ? null : FromUri(uri);
    }

    public sealed class FileImageSource : ImageSource
    {
        public static readonly BindableProperty FileProperty = BindableProperty.Create(nameof(File), typeof(string), typeof(FileImageSource), null);
        public string File { get => (string)GetValue(FileProperty); set => SetValue(FileProperty, value); }
        public override bool IsEmpty => string.IsNullOrEmpty(File);
        public static implicit operator FileImageSource(string file) => file == null ? null : (FileImageSource)FromFile(file);
        public static implicit operator string(FileImageSource file) => file?.File;
        public override string ToString() => "File: " + File;
    }

    public sealed class StreamImageSource : ImageSource
    {
        public static readonly BindableProperty StreamProperty = BindableProperty.Create(nameof(Stream), typeof(Func<CancellationToken, Task<Stream>>), typeof(StreamImageSource), null);
        public Func<CancellationToken, Task<Stream>> Stream { get => (Func<CancellationToken, Task<Stream>>)GetValue(StreamProperty); set => SetValue(StreamProperty, value); }
        public override bool IsEmpty => Stream == null;
    }

    public sealed class UriImageSource : ImageSource
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(nameof(Uri), typeof(Uri), typeof(UriImageSource), null);
        public Uri Uri { get => (Uri)GetValue(UriProperty); set => SetValue(UriProperty, value); }
        public override bool IsEmpty => Uri == null;
        public override string ToString() => "Uri: " + Uri;
    }

    public class MenuItem : Element
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MenuItem), null);
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(FileImageSource), typeof(MenuItem), null);
        public static readonly BindableProperty IsDestructiveProperty = BindableProperty.Create(nameof(IsDestructive), typeof(bool), typeof(MenuItem), false);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(MenuItem), true);
        /// <summary>
        /// No change handler is attached, so a command's CanExecute never alters IsEnabled in this
        /// stub; in Xamarin.Forms, setting Command subscribes to CanExecuteChanged and keeps the
        /// item's enabled state in step with it.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(MenuItem), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(MenuItem), null);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public FileImageSource Icon { get => (FileImageSource)GetValue(IconProperty); set => SetValue(IconProperty, value); }
        public bool IsDestructive { get => (bool)GetValue(IsDestructiveProperty); set => SetValue(IsDestructiveProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        public event EventHandler Clicked;

        /// <summary>A person chose this item (context action or toolbar item): runs Command and raises Clicked.</summary>
        public void Activate()
        {
            if (!IsEnabled) return;
            ICommand cmd = Command;
            object parameter = CommandParameter;
            if (cmd != null && cmd.CanExecute(parameter)) cmd.Execute(parameter);
            OnClicked();
        }

        protected virtual void OnClicked() => Clicked?.Invoke(this, EventArgs.Empty);
    }

    public class ToolbarItem : MenuItem
    {
        public ToolbarItem() { }
        public ToolbarItem(string name, string icon, Action activated, ToolbarItemOrder order = ToolbarItemOrder.Default, int priority = 0)
        {
            Text = name;
            Icon = icon;
            Order = order;
            Priority = priority;
            if (activated != null) Clicked += (s, e) => activated();
        }

        public static readonly BindableProperty OrderProperty = BindableProperty.Create(nameof(Order), typeof(ToolbarItemOrder), typeof(ToolbarItem), ToolbarItemOrder.Default);
        public static readonly BindableProperty PriorityProperty = BindableProperty.Create(nameof(Priority), typeof(int), typeof(ToolbarItem), 0);

        public ToolbarItemOrder Order { get => (ToolbarItemOrder)GetValue(OrderProperty); set => SetValue(OrderProperty, value); }
        public int Priority { get => (int)GetValue(PriorityProperty); set => SetValue(PriorityProperty, value); }
        public string Name { get => Text; set => Text = value; }
    }
}
