// Stand-in for Xamarin.Forms (not served here): Element (parent chain, logical children, dynamic resources, name scope), ResourceDictionary, Style, Setter, ContentPropertyAttribute.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Xamarin.Forms
{
    public class ElementEventArgs : EventArgs
    {
        public ElementEventArgs(Element element) { Element = element ?? throw new ArgumentNullException(nameof(element)); }
        public Element Element { get; }
    }

    public abstract class Element : BindableObject
    {
        Element parent;
        readonly List<Element> logicalChildren = new List<Element>();
        Dictionary<string, object> names;
        static readonly object namesGate = new object();
        ResourceDictionary resources;

        public static readonly BindableProperty ClassIdProperty = BindableProperty.Create(nameof(ClassId), typeof(string), typeof(Element), null);

        public string ClassId { get => (string)GetValue(ClassIdProperty); set => SetValue(ClassIdProperty, value); }
        public string StyleId { get; set; }
        /// <summary>
        /// AutomationId is a plain auto-property here and can be set again, whereas Xamarin.Forms
        /// throws an InvalidOperationException when AutomationId is set a second time.
        /// </summary>
        public string AutomationId { get; set; }
        public Guid Id { get; } = Guid.NewGuid();

        public event EventHandler<ElementEventArgs> ChildAdded;
        public event EventHandler<ElementEventArgs> ChildRemoved;

        public Element Parent
        {
            get => parent;
            set
            {
                if (ReferenceEquals(parent, value)) return;
                parent = value;
                // When Parent is set to null, this stub keeps the inherited BindingContext,
                // whereas Xamarin.Forms resets the inherited context to null when the parent is
                // removed.
                if (value != null) SetInheritedBindingContext(this, value.BindingContext);
                OnParentSet();
                ApplyResourcesDeep();
                OnPropertyChanged(nameof(Parent));
            }
        }

        public ReadOnlyCollection<Element> LogicalChildren
        {
            get { lock (logicalChildren) return new ReadOnlyCollection<Element>(logicalChildren.ToList()); }
        }

        protected virtual void OnParentSet() { }

        protected virtual void OnChildAdded(Element child)
        {
            child.Parent = this;
            // This stub raises only ChildAdded, whereas Xamarin.Forms also raises DescendantAdded
            // for the child and each of its descendants, an event this stub lacks.
            ChildAdded?.Invoke(this, new ElementEventArgs(child));
        }

        protected virtual void OnChildRemoved(Element child)
        {
            if (ReferenceEquals(child.Parent, this)) child.Parent = null;
            // This stub raises only ChildRemoved, without the DescendantRemoved event that
            // Xamarin.Forms raises for the child and its descendants.
            ChildRemoved?.Invoke(this, new ElementEventArgs(child));
        }

        /// <summary>Makes <paramref name="child"/> a logical child: Parent, BindingContext, resources and implicit styles flow to it.</summary>
        internal void AddLogicalChild(Element child)
        {
            if (child == null) return;
            lock (logicalChildren) { if (!logicalChildren.Contains(child)) logicalChildren.Add(child); }
            OnChildAdded(child);
        }

        internal void RemoveLogicalChild(Element child)
        {
            if (child == null) return;
            bool removed;
            lock (logicalChildren) removed = logicalChildren.Remove(child);
            if (removed) OnChildRemoved(child);
        }

        protected override void OnBindingContextChanged()
        {
            object context = BindingContext;
            foreach (Element child in LogicalChildren) SetInheritedBindingContext(child, context);
            base.OnBindingContextChanged();
        }

        // ---- resources ----

        internal ResourceDictionary ResourcesCore
        {
            get => resources;
            set
            {
                if (ReferenceEquals(resources, value)) return;
                ResourceDictionary old = resources;
                if (old != null) old.ValuesChanged -= OnResourcesValuesChanged;
                resources = value;
                if (value != null) value.ValuesChanged += OnResourcesValuesChanged;
                if ((old != null && old.Count > 0) || (value != null && value.Count > 0)) ApplyResourcesDeep();
            }
        }

        void OnResourcesValuesChanged(object sender, EventArgs e) => ApplyResourcesDeep();

        /// <summary>Looks a key up in this element's resources, then its parents', then Application.Current.Resources, then the built-in Device.Styles.</summary>
        internal bool TryGetResource(string key, out object value)
        {
            bool reachedApplication = false;
            for (Element e = this; e != null; e = e.parent)
            {
                if (e is Application) reachedApplication = true;
                if (e.resources != null && e.resources.TryGetValue(key, out value)) return true;
            }
            Application app = Application.Current;
            if (!reachedApplication && app?.ResourcesCore != null && app.ResourcesCore.TryGetValue(key, out value)) return true;
            return Device.Styles.TryGet(key, out value);
        }

        public void SetDynamicResource(BindableProperty property, string key)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            if (string.IsNullOrEmpty(key)) throw new ArgumentNullException(nameof(key));
            RemoveBinding(property);
            Slot slot = GetSlot(property, true);
            lock (slot) slot.DynamicKey = key;
            ResolveDynamic(property, key);
        }

        public void RemoveDynamicResource(BindableProperty property)
        {
            Slot slot = GetSlot(property, false);
            if (slot != null) lock (slot) slot.DynamicKey = null;
        }

        void ResolveDynamic(BindableProperty property, string key)
        {
            if (TryGetResource(key, out object value)) SetValueCore(property, value, ValueSource.Dynamic);
        }

        /// <summary>Re-resolves dynamic resources and styles for this element and everything below it.</summary>
        internal void ApplyResourcesDeep()
        {
            ApplyResources();
            foreach (Element child in LogicalChildren) child.ApplyResourcesDeep();
        }

        internal virtual void ApplyResources()
        {
            foreach (var pair in SlotSnapshot())
            {
                string key = pair.Value.DynamicKey;
                if (key != null) ResolveDynamic(pair.Key, key);
            }
        }

        // ---- name scope ----

        /// <summary>Registers a named element in the name scope this element roots (the XAML loader calls it on the page or template root).</summary>
        public void RegisterName(string name, object scopedElement)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));
            lock (namesGate)
            {
                if (names == null) names = new Dictionary<string, object>();
                if (names.ContainsKey(name)) throw new ArgumentException("An element with the name \"" + name + "\" already exists in this NameScope", nameof(name));
                names[name] = scopedElement;
            }
        }

        /// <summary>Finds a named element in the nearest name scope (this element or an ancestor that has names).</summary>
        public object FindByName(string name)
        {
            // When neither this element nor any ancestor has registered names, this stub returns
            // null, whereas Xamarin.Forms throws an InvalidOperationException for an element
            // outside a name scope.
            lock (namesGate)
                for (Element e = this; e != null; e = e.parent)
                    if (e.names != null)
                        return e.names.TryGetValue(name, out object found) ? found : null;
            return null;
        }
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name) => (T)element.FindByName(name);
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>Names a constructor parameter after the property XAML sets it from (Style's TargetType).</summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class ParameterAttribute : Attribute
    {
        public ParameterAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>
    /// This stub implements only IEnumerable, whereas the Xamarin.Forms ResourceDictionary also
    /// implements IDictionary&lt;string, object&gt; and supports MergedDictionaries and Source,
    /// which this one lacks.
    /// </summary>
    public class ResourceDictionary : IEnumerable<KeyValuePair<string, object>>
    {
        readonly Dictionary<string, object> inner = new Dictionary<string, object>();

        internal event EventHandler ValuesChanged;

        public void Add(string key, object value)
        {
            lock (inner)
            {
                if (inner.ContainsKey(key)) throw new ArgumentException("A resource with the key '" + key + "' is already present in the ResourceDictionary.");
                inner.Add(key, value);
            }
            ValuesChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Adds an implicit style (keyed by its TargetType's full name).</summary>
        public void Add(Style implicitStyle)
        {
            if (implicitStyle == null) throw new ArgumentNullException(nameof(implicitStyle));
            Add(implicitStyle.TargetType.FullName, implicitStyle);
        }

        public object this[string index]
        {
            get
            {
                lock (inner)
                    if (inner.TryGetValue(index, out object value)) return value;
                throw new KeyNotFoundException("The resource '" + index + "' is not present in the dictionary.");
            }
            set
            {
                lock (inner) inner[index] = value;
                ValuesChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// This stub searches only its own entries, whereas Xamarin.Forms also searches merged
        /// dictionaries.
        /// </summary>
        public bool TryGetValue(string key, out object value) { lock (inner) return inner.TryGetValue(key, out value); }
        public bool ContainsKey(string key) { lock (inner) return inner.ContainsKey(key); }
        public int Count { get { lock (inner) return inner.Count; } }
        public ICollection<string> Keys { get { lock (inner) return inner.Keys.ToList(); } }
        public ICollection<object> Values { get { lock (inner) return inner.Values.ToList(); } }

        public bool Remove(string key)
        {
            bool removed;
            lock (inner) removed = inner.Remove(key);
            if (removed) ValuesChanged?.Invoke(this, EventArgs.Empty);
            return removed;
        }

        public void Clear()
        {
            lock (inner) inner.Clear();
            ValuesChanged?.Invoke(this, EventArgs.Empty);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() { lock (inner) return inner.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    [ContentProperty("Setters")]
    public sealed class Style
    {
        public Style([Parameter("TargetType")] Type targetType)
        {
            TargetType = targetType ?? throw new ArgumentNullException(nameof(targetType));
        }

        public Type TargetType { get; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        /// <summary>
        /// BasedOn is accepted here without any check, whereas Xamarin.Forms throws an
        /// ArgumentException when the base style's TargetType is not compatible with this style's
        /// TargetType.
        /// </summary>
        public Style BasedOn { get; set; }
        public string BaseResourceKey { get; set; }
        public bool ApplyToDerivedTypes { get; set; }
        public bool CanCascade { get; set; }

        /// <summary>Collects the setter values for <paramref name="target"/>: the base style first (BasedOn, else BaseResourceKey looked up from the target), then this style's setters.</summary>
        internal void Collect(Element target, Dictionary<BindableProperty, object> values, int depth = 0)
        {
            if (depth > 16) return;
            Style baseStyle = BasedOn;
            if (baseStyle == null && !string.IsNullOrEmpty(BaseResourceKey) && target.TryGetResource(BaseResourceKey, out object found))
                baseStyle = found as Style;
            if (baseStyle != null && !ReferenceEquals(baseStyle, this)) baseStyle.Collect(target, values, depth + 1);
            foreach (Setter setter in Setters.ToList())
                if (setter?.Property != null) values[setter.Property] = setter.Value;
        }
    }

    [ContentProperty("Value")]
    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
    }
}
