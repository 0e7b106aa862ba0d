// Stand-in for Xamarin.Forms (not served here): BindableProperty, BindableObject, Binding and the value conversion bindings use.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public sealed class BindableProperty
    {
        public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate object CoerceValueDelegate(BindableObject bindable, object value);
        public delegate object CreateDefaultValueDelegate(BindableObject bindable);

        public static readonly object UnsetValue = new object();

        BindableProperty(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode,
            ValidateValueDelegate validateValue, BindingPropertyChangedDelegate propertyChanged, BindingPropertyChangingDelegate propertyChanging,
            CoerceValueDelegate coerceValue, CreateDefaultValueDelegate defaultValueCreator, bool attached)
        {
            if (propertyName == null) throw new ArgumentNullException(nameof(propertyName));
            if (returnType == null) throw new ArgumentNullException(nameof(returnType));
            if (defaultBindingMode == BindingMode.Default) defaultBindingMode = BindingMode.OneWay;
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
                defaultValue = Activator.CreateInstance(returnType);
            else if (defaultValue != null && !returnType.IsInstanceOfType(defaultValue) && ValueConversion.TryConvert(defaultValue, returnType, out object converted))
                defaultValue = converted;
            PropertyName = propertyName;
            ReturnType = returnType;
            DeclaringType = declaringType;
            DefaultValue = defaultValue;
            DefaultBindingMode = defaultBindingMode;
            ValidateValue = validateValue;
            PropertyChanged = propertyChanged;
            PropertyChanging = propertyChanging;
            CoerceValue = coerceValue;
            DefaultValueCreator = defaultValueCreator;
            IsAttached = attached;
        }

        public string PropertyName { get; }
        public Type ReturnType { get; }
        public Type DeclaringType { get; }
        public object DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }
        /// <summary>
        /// Always false here, whereas Xamarin.Forms reports true for properties made by
        /// CreateReadOnly.
        /// </summary>
        public bool IsReadOnly => false;
        internal bool IsAttached { get; }
        internal ValidateValueDelegate ValidateValue { get; }
        internal BindingPropertyChangedDelegate PropertyChanged { get; }
        internal BindingPropertyChangingDelegate PropertyChanging { get; }
        internal CoerceValueDelegate CoerceValue { get; }
        internal CreateDefaultValueDelegate DefaultValueCreator { get; }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false);

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, true);

        public override string ToString() => (DeclaringType?.Name ?? "") + "." + PropertyName;
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        internal enum ValueSource { Local, Style, Binding, Dynamic }

        internal sealed class Slot
        {
            public object Local, StyleValue, CreatedDefault;
            public bool HasLocal, HasStyle, HasCreatedDefault;
            public BindingExpression Binding;
            public string DynamicKey;
        }

        readonly Dictionary<BindableProperty, Slot> slots = new Dictionary<BindableProperty, Slot>();
        object inheritedContext;

        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject), null,
            propertyChanged: (b, o, n) => { b.ApplyBindings(); b.OnBindingContextChanged(); });

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set => SetValue(BindingContextProperty, value);
        }

        internal Slot GetSlot(BindableProperty property, bool create)
        {
            lock (slots)
            {
                if (!slots.TryGetValue(property, out Slot slot) && create)
                    slots[property] = slot = new Slot();
                return slot;
            }
        }

        internal List<KeyValuePair<BindableProperty, Slot>> SlotSnapshot()
        {
            lock (slots) return slots.ToList();
        }

        object Effective(BindableProperty property, Slot slot)
        {
            if (slot != null)
            {
                if (slot.HasLocal) return slot.Local;
                if (slot.HasStyle) return slot.StyleValue;
            }
            return DefaultOf(property);
        }

        internal object DefaultOf(BindableProperty property)
        {
            if (property == BindingContextProperty) return inheritedContext;
            if (property.DefaultValueCreator == null) return property.DefaultValue;
            Slot slot = GetSlot(property, true);
            lock (slot)
            {
                if (!slot.HasCreatedDefault)
                {
                    slot.CreatedDefault = property.DefaultValueCreator(this);
                    slot.HasCreatedDefault = true;
                }
                return slot.CreatedDefault;
            }
        }

        public object GetValue(BindableProperty property)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            return Effective(property, GetSlot(property, false));
        }

        public void SetValue(BindableProperty property, object value) => SetValueCore(property, value, ValueSource.Local);

        public bool IsSet(BindableProperty property)
        {
            Slot slot = GetSlot(property, false);
            return slot != null && (slot.HasLocal || slot.HasStyle);
        }

        public void ClearValue(BindableProperty property)
        {
            Slot slot = GetSlot(property, false);
            if (slot == null || !slot.HasLocal) return;
            object old = Effective(property, slot);
            slot.HasLocal = false;
            slot.Local = null;
            RaiseChanged(property, old, Effective(property, slot));
        }

        internal static bool SameValue(BindableProperty property, object a, object b)
            => property == BindingContextProperty ? ReferenceEquals(a, b) : Equals(a, b);

        internal void SetValueCore(BindableProperty property, object value, ValueSource source)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            if (value == BindableProperty.UnsetValue) { if (source == ValueSource.Style) ClearStyleValue(property); else ClearValue(property); return; }
            if (!ValueConversion.TryConvert(value, property.ReturnType, out object converted))
                throw new ArgumentException(string.Format("Value of type {0} can not be assigned to {1} (of type {2})", value?.GetType(), property.PropertyName, property.ReturnType));
            value = converted;
            if (property.ValidateValue != null && !property.ValidateValue(this, value))
                throw new ArgumentException("Value was an invalid value for " + property.PropertyName, nameof(value));
            if (property.CoerceValue != null) value = property.CoerceValue(this, value);

            Slot slot = GetSlot(property, true);
            object old;
            BindingExpression pushBack = null;
            lock (slot)
            {
                old = Effective(property, slot);
                if (source == ValueSource.Style) { slot.StyleValue = value; slot.HasStyle = true; }
                else { slot.Local = value; slot.HasLocal = true; }
                if (source == ValueSource.Local)
                {
                    slot.DynamicKey = null;
                    BindingExpression b = slot.Binding;
                    if (b != null)
                    {
                        BindingMode mode = b.Mode;
                        if (mode == BindingMode.OneWay || mode == BindingMode.OneTime) { slot.Binding = null; b.Unapply(); }
                        else pushBack = b;
                    }
                }
                else if (source == ValueSource.Binding) slot.DynamicKey = null;
            }
            object now = Effective(property, slot);
            bool changed = !SameValue(property, old, now);
            if (changed) RaiseChanged(property, old, now);
            if (pushBack != null && (changed || pushBack.Mode == BindingMode.OneWayToSource)) pushBack.PushBack(now);
        }

        internal void SetStyleValue(BindableProperty property, object value) => SetValueCore(property, value, ValueSource.Style);

        internal void ClearStyleValue(BindableProperty property)
        {
            Slot slot = GetSlot(property, false);
            if (slot == null || !slot.HasStyle) return;
            object old = Effective(property, slot);
            slot.HasStyle = false;
            slot.StyleValue = null;
            object now = Effective(property, slot);
            if (!SameValue(property, old, now)) RaiseChanged(property, old, now);
        }

        /// <summary>
        /// Both delegates and the PropertyChanged event run after the new value is stored, and the
        /// PropertyChanging event is never raised; Xamarin.Forms raises PropertyChanging and calls
        /// the propertyChanging delegate before it stores the value.
        /// </summary>
        void RaiseChanged(BindableProperty property, object old, object now)
        {
            property.PropertyChanging?.Invoke(this, old, now);
            OnPropertyChanged(property.PropertyName);
            property.PropertyChanged?.Invoke(this, old, now);
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null)
            => PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));

        protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);

        // ---- bindings ----

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (targetProperty == null) throw new ArgumentNullException(nameof(targetProperty));
            if (binding == null) throw new ArgumentNullException(nameof(binding));
            // Xamarin.Forms also applies other BindingBase kinds, such as TemplateBinding and
            // MultiBinding, whereas this stub takes only Binding.
            if (!(binding is Binding b)) throw new NotSupportedException("Only Binding is supported by this stand-in.");
            RemoveBinding(targetProperty);
            var expression = new BindingExpression(b, this, targetProperty);
            Slot slot = GetSlot(targetProperty, true);
            lock (slot) { slot.Binding = expression; slot.DynamicKey = null; }
            expression.Apply(targetProperty == BindingContextProperty ? inheritedContext : BindingContext);
        }

        public void RemoveBinding(BindableProperty property)
        {
            Slot slot = GetSlot(property, false);
            if (slot == null) return;
            BindingExpression b;
            lock (slot) { b = slot.Binding; slot.Binding = null; }
            b?.Unapply();
        }

        internal BindingExpression GetBinding(BindableProperty property) => GetSlot(property, false)?.Binding;

        protected void ApplyBindings()
        {
            object context = BindingContext;
            foreach (var pair in SlotSnapshot())
                if (pair.Key != BindingContextProperty && pair.Value.Binding != null)
                    pair.Value.Binding.Apply(context);
        }

        protected void UnapplyBindings()
        {
            foreach (var pair in SlotSnapshot())
                pair.Value.Binding?.Unapply();
        }

        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            Slot slot = bindable.GetSlot(BindingContextProperty, false);
            object old = bindable.inheritedContext;
            bindable.inheritedContext = value;
            if (slot != null && slot.Binding != null) { slot.Binding.Apply(value); return; }
            if (slot != null && slot.HasLocal) return;
            if (!ReferenceEquals(old, value)) bindable.RaiseChanged(BindingContextProperty, old, value);
        }
    }

    public abstract class BindingBase
    {
        /// <summary>
        /// Settable at any time here, and an applied expression reads it live, whereas
        /// Xamarin.Forms throws InvalidOperationException when a binding's properties change after
        /// it has been applied.
        /// </summary>
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
        public object TargetNullValue { get; set; }
        public object FallbackValue { get; set; }

        internal virtual object GetSourceValue(object value, Type targetPropertyType)
        {
            if (value == null && TargetNullValue != null) return TargetNullValue;
            if (StringFormat != null) return string.Format(StringFormat, value);
            return value;
        }
    }

    public sealed class Binding : BindingBase
    {
        public const string SelfPath = ".";

        public Binding() { }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null, string stringFormat = null, object source = null)
        {
            // Only null is rejected here, whereas Xamarin.Forms also throws ArgumentException for
            // an empty or whitespace path, which the expression here treats as the source itself.
            if (path == null) throw new ArgumentNullException(nameof(path));
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
            Source = source;
        }

        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }

        internal override object GetSourceValue(object value, Type targetPropertyType)
        {
            if (Converter != null) value = Converter.Convert(value, targetPropertyType, ConverterParameter, CultureInfo.CurrentUICulture);
            return base.GetSourceValue(value, targetPropertyType);
        }

        internal object GetTargetValue(object value, Type sourcePropertyType)
            => Converter != null ? Converter.ConvertBack(value, sourcePropertyType, ConverterParameter, CultureInfo.CurrentUICulture) : value;
    }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, string stringFormat = null)
            => self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
    }

    /// <summary>One applied Binding: reads the source path (listening to INotifyPropertyChanged on every step) and writes back for two-way modes.</summary>
    internal sealed class BindingExpression
    {
        readonly Binding binding;
        readonly BindableObject target;
        readonly BindableProperty property;
        readonly string[] parts;
        readonly object gate = new object();
        readonly List<(INotifyPropertyChanged source, PropertyChangedEventHandler handler)> subscriptions = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
        object context;
        bool pushingBack;

        public BindingExpression(Binding binding, BindableObject target, BindableProperty property)
        {
            this.binding = binding;
            this.target = target;
            this.property = property;
            string path = (binding.Path ?? "").Trim();
            // Steps are split on dots only, so an indexer step such as Items[0], which
            // Xamarin.Forms resolves, is looked up as a property name, is not found, and the
            // fallback value is used.
            parts = path.Length == 0 || path == Binding.SelfPath
                ? new string[0]
                : path.Split('.').Select(p => p.Trim()).Where(p => p.Length > 0).ToArray();
        }

        public BindingMode Mode => binding.Mode == BindingMode.Default ? property.DefaultBindingMode : binding.Mode;

        public void Apply(object newContext)
        {
            BindingMode mode = Mode;
            object source;
            bool ok;
            object current;
            lock (gate)
            {
                context = newContext;
                Unsubscribe();
                source = binding.Source ?? newContext;
                current = source;
                ok = true;
                for (int i = 0; i < parts.Length; i++)
                {
                    if (current == null) { ok = false; break; }
                    if (mode != BindingMode.OneTime && current is INotifyPropertyChanged npc)
                    {
                        string name = parts[i];
                        PropertyChangedEventHandler handler = (s, e) =>
                        {
                            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name) OnSourceChanged();
                        };
                        // Handlers are attached strongly, so each source keeps this expression and
                        // its target alive until Unapply or the next Apply, whereas Xamarin.Forms
                        // subscribes through weak proxies.
                        npc.PropertyChanged += handler;
                        subscriptions.Add((npc, handler));
                    }
                    if (!TryGetMember(current, parts[i], out current)) { ok = false; break; }
                }
            }
            if (mode == BindingMode.OneWayToSource) { PushBack(target.GetValue(property)); return; }
            object value;
            if (ok)
                value = binding.GetSourceValue(current, property.ReturnType);
            else
                value = binding.FallbackValue ?? target.DefaultOf(property);
            if (!TryConvertToTarget(value, out object converted)) return;
            target.SetValueCore(property, converted, BindableObject.ValueSource.Binding);
        }

        bool TryConvertToTarget(object value, out object converted)
            => ValueConversion.TryConvert(value, property.ReturnType, out converted);

        void OnSourceChanged()
        {
            if (pushingBack) return;
            Apply(context);
        }

        public void Unapply()
        {
            lock (gate) { Unsubscribe(); context = null; }
        }

        void Unsubscribe()
        {
            foreach (var (source, handler) in subscriptions) source.PropertyChanged -= handler;
            subscriptions.Clear();
        }

        /// <summary>Writes a target value back to the source property (TwoWay / OneWayToSource).</summary>
        public void PushBack(object value)
        {
            if (parts.Length == 0) return;
            object current = binding.Source ?? context;
            for (int i = 0; i < parts.Length - 1; i++)
                if (current == null || !TryGetMember(current, parts[i], out current)) return;
            if (current == null) return;
            PropertyInfo pi = FindProperty(current.GetType(), parts[parts.Length - 1]);
            if (pi == null || !pi.CanWrite || pi.SetMethod == null || !pi.SetMethod.IsPublic) return;
            value = binding.GetTargetValue(value, pi.PropertyType);
            if (value is string s && IsNumeric(pi.PropertyType) && IsPartialNumber(s)) return;
            if (!ValueConversion.TryConvert(value, pi.PropertyType, out object converted)) return;
            if (Equals(pi.GetValue(current), converted)) return;
            pushingBack = true;
            try { pi.SetValue(current, converted); }
            finally { pushingBack = false; }
        }

        static bool IsNumeric(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            return t == typeof(double) || t == typeof(float) || t == typeof(decimal) || t == typeof(int) || t == typeof(long) || t == typeof(short);
        }

        // "12." or "-" while typing: XF does not convert these back (the source would lose the separator).
        static bool IsPartialNumber(string s)
        {
            string sep = CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator;
            return s == "-" || s.EndsWith(sep, StringComparison.Ordinal);
        }

        internal static PropertyInfo FindProperty(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                PropertyInfo pi = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (pi != null && pi.GetIndexParameters().Length == 0) return pi;
            }
            foreach (Type i in type.GetInterfaces())
            {
                PropertyInfo pi = i.GetProperty(name);
                if (pi != null) return pi;
            }
            return null;
        }

        static bool TryGetMember(object obj, string name, out object value)
        {
            value = null;
            PropertyInfo pi = FindProperty(obj.GetType(), name);
            if (pi == null || pi.GetMethod == null || !pi.GetMethod.IsPublic) return false;
            value = pi.GetValue(obj);
            return true;
        }
    }

    /// <summary>Conversions between source and target values (what XF's BindingExpression.TryConvert and the bindable property type checks do).</summary>
    internal static class ValueConversion
    {
        public static bool TryConvert(object value, Type to, out object result)
        {
            result = value;
            if (to == null || to == typeof(object)) return true;
            Type underlying = Nullable.GetUnderlyingType(to);
            if (value == null)
            {
                if (to.IsValueType && underlying == null) result = Activator.CreateInstance(to);
                return true;
            }
            if (to.IsInstanceOfType(value)) return true;
            Type target = underlying ?? to;
            if (target.IsInstanceOfType(value)) return true;
            try
            {
                if (target == typeof(string))
                {
                    result = value is IFormattable f ? f.ToString(null, CultureInfo.CurrentCulture) : value.ToString();
                    return true;
                }
                if (value is string s)
                {
                    if (underlying != null && s.Trim().Length == 0) { result = null; return true; }
                    if (target.IsEnum) { result = Enum.Parse(target, s.Trim(), true); return true; }
                    if (target == typeof(Color)) { result = Color.FromHex(s); return true; }
                    if (target == typeof(double) || target == typeof(float) || target == typeof(decimal))
                    {
                        result = Convert.ChangeType(s.Trim(), target, CultureInfo.InvariantCulture);
                        return true;
                    }
                }
                if (target.IsEnum && IsIntegral(value)) { result = Enum.ToObject(target, value); return true; }
                if (value.GetType().IsEnum && IsIntegralType(target))
                {
                    result = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType())); 
                    result = Convert.ChangeType(result, target, CultureInfo.InvariantCulture);
                    return true;
                }
                MethodInfo op = FindImplicit(target, value.GetType());
                if (op != null) { result = op.Invoke(null, new[] { value }); return true; }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                {
                    result = Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException || e is TargetInvocationException) { }
            result = null;
            return false;
        }

        static bool IsIntegralType(Type t) => t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(byte) || t == typeof(uint) || t == typeof(ulong) || t == typeof(ushort) || t == typeof(sbyte);
        static bool IsIntegral(object v) => IsIntegralType(v.GetType());

        static MethodInfo FindImplicit(Type to, Type from)
        {
            foreach (Type host in new[] { to, from })
                foreach (MethodInfo m in host.GetMethods(BindingFlags.Public | BindingFlags.Static))
                    if ((m.Name == "op_Implicit") && m.ReturnType == to)
                    {
                        ParameterInfo[] ps = m.GetParameters();
                        if (ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(from)) return m;
                    }
            return null;
        }
    }
}
