// Stand-in for Xamarin.Forms.Xaml (not served here): the run-time XAML loader behind the generated InitializeComponent.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    public static class XamlLoader
    {
        internal const string XfNs = "http://xamarin.com/schemas/2014/forms";
        internal const string XNs = "http://schemas.microsoft.com/winfx/2009/xaml";

        // Reads the embedded XAML <resourceName> from type's assembly and applies it onto the existing root.
        public static void Load(object root, Type type, string resourceName)
        {
            var asm = type.Assembly;
            using var stream = asm.GetManifestResourceStream(resourceName)
                ?? throw new XamlParseException($"XAML resource '{resourceName}' not found in assembly {asm.GetName().Name}");
            var doc = XDocument.Load(stream, LoadOptions.SetLineInfo);
            new XamlBuilder(root, asm, resourceName).Fill(root, doc.Root, new Scope(root, null), root as Element, null);
        }

        // The same from XAML text (for tests and code that builds pages by hand).
        public static void LoadXaml(object root, string xaml)
        {
            var doc = XDocument.Parse(xaml, LoadOptions.SetLineInfo);
            new XamlBuilder(root, root.GetType().Assembly, root.GetType().Name).Fill(root, doc.Root, new Scope(root, null), root as Element, null);
        }
    }

    // The chain of objects being built, innermost first: where {StaticResource} looks.
    internal sealed class Scope
    {
        public readonly object Obj;
        public readonly Scope Parent;
        public Scope(object obj, Scope parent) { Obj = obj; Parent = parent; }
    }

    internal sealed class XamlBuilder
    {
        static readonly XNamespace X = XamlLoader.XNs;
        static readonly ConcurrentDictionary<string, Type> TypeCache = new ConcurrentDictionary<string, Type>();
        static readonly Dictionary<string, Type> XTypes = new Dictionary<string, Type>
        {
            ["String"] = typeof(string), ["Object"] = typeof(object), ["Boolean"] = typeof(bool), ["Byte"] = typeof(byte),
            ["Int16"] = typeof(short), ["Int32"] = typeof(int), ["Int64"] = typeof(long), ["Single"] = typeof(float),
            ["Double"] = typeof(double), ["Decimal"] = typeof(decimal), ["Char"] = typeof(char), ["TimeSpan"] = typeof(TimeSpan),
            ["DateTime"] = typeof(DateTime), ["Uri"] = typeof(Uri), ["Type"] = typeof(Type),
        };

        readonly object root;      // the x:Class instance: events are wired to its methods
        readonly Assembly asm;     // clr-namespace without assembly= means this one
        readonly string source;    // resource name, for messages

        public XamlBuilder(object root, Assembly asm, string source) { this.root = root; this.asm = asm; this.source = source; }

        XamlParseException Error(XObject at, string message, Exception inner = null) =>
            new XamlParseException(source + ": " + message, at as IXmlLineInfo, inner);

        // ---- objects ----

        // Builds a new object from an element. names: where x:Name registers (null inside a template until its root exists).
        object Create(XElement e, Scope parent, Element names, bool templateRoot = false)
        {
            try
            {
                if (e.Name.Namespace == X) return CreateX(e, parent, names);
                if (e.Name.NamespaceName == XamlLoader.XfNs && e.Name.LocalName == "DataTemplate") return CreateTemplate(e, parent);
                var type = ResolveType(e.Name, e);
                if (!e.HasElements && !string.IsNullOrWhiteSpace(e.Value) && ContentPropertyName(type) == null)
                    return XamlValues.FromString(e.Value, type, type, n => ResolveTypeName(n, e));   // <Color x:Key="k">#F8F8F8</Color>
                var consumed = new HashSet<XName>();
                object obj = Instantiate(type, e, parent, consumed);
                if (templateRoot && names == null) names = obj as Element;
                Fill(obj, e, new Scope(obj, parent), names, consumed);
                return obj;
            }
            catch (XamlParseException) { throw; }
            catch (Exception ex)
            {
                if (ex is TargetInvocationException tie && tie.InnerException != null) ex = tie.InnerException;
                throw Error(e, $"{e.Name.LocalName}: {ex.Message}", ex);
            }
        }

        object Instantiate(Type type, XElement e, Scope parent, ISet<XName> consumed)
        {
            // x:FactoryMethod and x:Arguments are not read when the object is made. Instead, the
            // parameterless constructor is used, or else one whose parameters match attributes by
            // name. Xamarin.Forms, by contrast, calls the named factory method or the constructor
            // that fits the x:Arguments children.
            if (type.IsValueType || type.GetConstructor(Type.EmptyTypes) != null) return Activator.CreateInstance(type);
            // No parameterless constructor (Style(Type targetType)): match parameters to attributes by name.
            foreach (var c in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var ps = c.GetParameters();
                var args = new object[ps.Length];
                var used = new List<XName>();
                bool ok = true;
                for (int i = 0; i < ps.Length && ok; i++)
                {
                    string pname = ps[i].GetCustomAttribute<ParameterAttribute>()?.Name ?? ps[i].Name;
                    var a = e.Attributes().FirstOrDefault(x => !x.IsNamespaceDeclaration && x.Name.Namespace == XNamespace.None
                                                               && string.Equals(x.Name.LocalName, pname, StringComparison.OrdinalIgnoreCase));
                    if (a != null) { args[i] = Value(a.Value, ps[i].ParameterType, type, parent, a); used.Add(a.Name); }
                    else if (ps[i].HasDefaultValue) args[i] = ps[i].DefaultValue;
                    else ok = false;
                }
                if (!ok) continue;
                consumed.UnionWith(used);
                return c.Invoke(args);
            }
            throw Error(e, $"{type.FullName} has no constructor XAML can call");
        }

        object CreateX(XElement e, Scope parent, Element names)
        {
            string n = e.Name.LocalName;
            if (n == "Null") return null;
            if (n == "Array")
            {
                var ta = e.Attribute("Type") ?? throw Error(e, "x:Array needs Type");
                var itemType = (Type)Value(ta.Value, typeof(Type), null, parent, ta);
                var items = e.Elements().Select(c => Create(c, parent, names)).ToList();
                var arr = Array.CreateInstance(itemType, items.Count);
                for (int i = 0; i < items.Count; i++)
                    arr.SetValue(XamlValues.Coerce(items[i], itemType, null, s => ResolveTypeName(s, e)), i);
                return arr;
            }
            if (XTypes.TryGetValue(n, out var t) && t != typeof(Type))
                return t == typeof(string) ? e.Value : XamlValues.FromString(e.Value, t, null, s => ResolveTypeName(s, e));
            throw Error(e, $"x:{n} is not supported");
        }

        // The template's content is built anew from the XML each time a cell is needed.
        object CreateTemplate(XElement e, Scope parent)
        {
            var content = e.Elements().ToList();
            if (content.Count != 1) throw Error(e, "DataTemplate needs exactly one child element");
            var child = content[0];
            return new DataTemplate(() => Create(child, parent, null, templateRoot: true));
        }

        // Applies attributes and children of e onto an existing object.
        public void Fill(object obj, XElement e, Scope scope, Element names, ISet<XName> consumed)
        {
            var xname = e.Attribute(X + "Name");
            if (xname != null && names != null) names.RegisterName(xname.Value, obj);

            if (obj is Setter setter) ApplySetter(setter, e, scope);
            else
                foreach (var a in e.Attributes())
                {
                    // Every attribute in the x: namespace is passed over, so x:TypeArguments and
                    // x:FactoryMethod change nothing in this stub. Xamarin.Forms, by contrast,
                    // uses them to close a generic type or to choose a factory method.
                    if (a.IsNamespaceDeclaration || a.Name.Namespace == X || (consumed != null && consumed.Contains(a.Name))) continue;
                    ApplyAttribute(obj, a, scope, e);
                }

            // Property elements first (Resources before what uses them), then content.
            foreach (var c in e.Elements().Where(c => c.Name.LocalName.Contains('.'))) ApplyPropertyElement(obj, c, scope, names);
            var content = e.Elements().Where(c => !c.Name.LocalName.Contains('.')).ToList();
            var cp = ContentPropertyName(obj.GetType());
            if (content.Count > 0)
            {
                if (obj is ResourceDictionary rd)
                    foreach (var c in content) AddResource(rd, c, Create(c, scope, names));
                else if (cp != null) SetOrAdd(obj, cp, content, scope, names, e);
                else
                    foreach (var c in content) AddItem(obj, Create(c, scope, names), c);
            }
            else if (!e.HasElements && !string.IsNullOrWhiteSpace(e.Value) && cp != null)
                SetFromText(obj, cp, e.Value.Trim(), scope, e);
        }

        // ---- attributes ----

        void ApplyAttribute(object obj, XAttribute a, Scope scope, XElement e)
        {
            try
            {
                var t = obj.GetType();
                string name = a.Name.LocalName;
                int dot = name.LastIndexOf('.');
                if (dot > 0)
                {
                    var ns = a.Name.Namespace == XNamespace.None ? e.GetDefaultNamespace() : a.Name.Namespace;
                    var owner = ResolveType(ns + name.Substring(0, dot), a);
                    name = name.Substring(dot + 1);
                    if (!owner.IsAssignableFrom(t))
                    {
                        var abp = StaticBindableProperty(owner, name) ?? throw Error(a, $"{owner.Name} has no attached property {name}");
                        SetBindable((BindableObject)obj, abp, a.Value, scope, a);
                        return;
                    }
                }
                var ev = t.GetEvent(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (ev != null) { WireEvent(obj, ev, a.Value.Trim(), a); return; }
                var bp = FindBindableProperty(t, name);
                if (bp != null && obj is BindableObject bo) { SetBindable(bo, bp, a.Value, scope, a); return; }
                var p = FindProperty(t, name);
                if (p != null && p.SetMethod != null && p.SetMethod.IsPublic) { p.SetValue(obj, Value(a.Value, p.PropertyType, t, scope, a)); return; }
                throw Error(a, $"{t.Name} has no settable property or event '{name}'");
            }
            catch (XamlParseException) { throw; }
            catch (Exception ex)
            {
                if (ex is TargetInvocationException tie && tie.InnerException != null) ex = tie.InnerException;
                throw Error(a, $"{a.Name.LocalName}=\"{a.Value}\": {ex.Message}", ex);
            }
        }

        void SetBindable(BindableObject bo, BindableProperty bp, string raw, Scope scope, XObject at)
        {
            if (Markup.IsMarkup(raw))
            {
                var m = Markup.Parse(raw);
                switch (m.Name)
                {
                    case "Binding":
                        bo.SetBinding(bp, MakeBinding(m, scope, at));
                        return;
                    case "DynamicResource":
                        if (!(bo is Element el)) throw Error(at, "DynamicResource needs an Element");
                        el.SetDynamicResource(bp, m.Arg("Key"));
                        return;
                }
                bo.SetValue(bp, XamlValues.Coerce(Evaluate(m, scope, at), bp.ReturnType, bo.GetType(), s => ResolveTypeName(s, at)));
                return;
            }
            bo.SetValue(bp, XamlValues.FromString(Markup.Literal(raw), bp.ReturnType, bo.GetType(), s => ResolveTypeName(s, at)));
        }

        // A plain value for a CLR property / constructor parameter (markup extensions other than Binding allowed).
        object Value(string raw, Type target, Type ctx, Scope scope, XObject at)
        {
            if (Markup.IsMarkup(raw))
                return XamlValues.Coerce(Evaluate(Markup.Parse(raw), scope, at), target, ctx, s => ResolveTypeName(s, at));
            return XamlValues.FromString(Markup.Literal(raw), target, ctx, s => ResolveTypeName(s, at));
        }

        object Evaluate(Markup m, Scope scope, XObject at)
        {
            string n = m.Name;
            int colon = n.IndexOf(':');
            if (colon > 0 && Element(at).GetNamespaceOfPrefix(n.Substring(0, colon)) == X) n = "x:" + n.Substring(colon + 1);
            switch (n)
            {
                case "StaticResource": return Lookup(m.Arg("Key"), scope, at);
                case "x:Type": return ResolveTypeName(m.Arg("TypeName"), at);
                case "x:Null": return null;
                case "x:Static":
                    {
                        string member = m.Arg("Member");
                        int dot = member.LastIndexOf('.');
                        var t = ResolveTypeName(member.Substring(0, dot), at);
                        string mn = member.Substring(dot + 1);
                        const BindingFlags st = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
                        var f = t.GetField(mn, st);
                        if (f != null) return f.GetValue(null);
                        var p = t.GetProperty(mn, st) ?? throw Error(at, $"x:Static: {member} not found");
                        return p.GetValue(null);
                    }
                case "Binding":
                case "DynamicResource":
                    throw Error(at, $"{{{m.Name}}} needs a bindable property");
            }
            // Any other extension, such as {x:Reference}, {TemplateBinding}, {OnPlatform} or a
            // custom IMarkupExtension, throws in this stub. Xamarin.Forms evaluates them.
            throw Error(at, $"markup extension {{{m.Name}}} is not supported");
        }

        Binding MakeBinding(Markup m, Scope scope, XObject at)
        {
            // Only Path, StringFormat, Mode and Source are read, so Converter, ConverterParameter,
            // FallbackValue and TargetNullValue stay unset in this stub. The Xamarin.Forms
            // {Binding} extension applies them.
            var b = new Binding(m.Arg("Path") ?? ".");
            if (m.Named.TryGetValue("StringFormat", out var sf)) b.StringFormat = sf;
            if (m.Named.TryGetValue("Mode", out var mode)) b.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), mode, true);
            if (m.Named.TryGetValue("Source", out var src))
                b.Source = Markup.IsMarkup(src) ? Evaluate(Markup.Parse(src), scope, at) : src;
            return b;
        }

        // {StaticResource key}: the resources of the objects being built (innermost first), then the application's.
        object Lookup(string key, Scope scope, XObject at)
        {
            for (var s = scope; s != null; s = s.Parent)
            {
                var rd = s.Obj as ResourceDictionary ?? (s.Obj as Element)?.ResourcesCore;   // (core's internal: does not create one)
                if (rd != null && rd.TryGetValue(key, out var v)) return v;
            }
            var app = Application.Current?.ResourcesCore;
            if (app != null && app.TryGetValue(key, out var av)) return av;
            throw Error(at, $"StaticResource not found for key {key}");
        }

        void WireEvent(object target, EventInfo ev, string handler, XObject at)
        {
            for (var c = root.GetType(); c != null; c = c.BaseType)
                foreach (var m in c.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != handler) continue;
                    var d = Delegate.CreateDelegate(ev.EventHandlerType, root, m, false);
                    if (d == null) continue;
                    ev.GetAddMethod(true).Invoke(target, new object[] { d });
                    return;
                }
            throw Error(at, $"{root.GetType().Name} has no method {handler} fitting event {ev.Name} ({ev.EventHandlerType.Name})");
        }

        // <Setter Property="TextColor" Value="Gray"/>: Property against the Style's TargetType, Value converted to its type.
        void ApplySetter(Setter setter, XElement e, Scope scope)
        {
            var style = scope.Parent?.Obj as Style;
            var target = style?.TargetType ?? typeof(VisualElement);
            var pa = e.Attribute("Property") ?? throw Error(e, "Setter needs Property");
            string pn = pa.Value.Trim();
            int dot = pn.LastIndexOf('.');
            var bp = dot > 0
                ? StaticBindableProperty(ResolveTypeName(pn.Substring(0, dot), pa), pn.Substring(dot + 1))
                : FindBindableProperty(target, pn);
            if (bp == null) throw Error(pa, $"{target.Name} has no bindable property {pn}");
            setter.Property = bp;
            var va = e.Attribute("Value");
            if (va != null)
            {
                try
                {
                    setter.Value = Markup.IsMarkup(va.Value) && Markup.Parse(va.Value).Name == "Binding"
                        ? MakeBinding(Markup.Parse(va.Value), scope, va)
                        : Value(va.Value, bp.ReturnType, target, scope, va);
                }
                catch (XamlParseException) { throw; }
                catch (Exception ex) { throw Error(va, $"Setter {pn} Value=\"{va.Value}\": {ex.Message}", ex); }
            }
            foreach (var a in e.Attributes())
                if (!a.IsNamespaceDeclaration && a.Name.Namespace != X && a != pa && a != va) ApplyAttribute(setter, a, scope, e);
        }

        // ---- children ----

        // <ListView.ItemTemplate>, <Grid.RowDefinitions>, <ContentPage.Resources>, ...
        void ApplyPropertyElement(object obj, XElement pe, Scope scope, Element names)
        {
            string local = pe.Name.LocalName;
            int dot = local.LastIndexOf('.');
            string pn = local.Substring(dot + 1);
            var owner = ResolveType(pe.Name.Namespace + local.Substring(0, dot), pe);
            var children = pe.Elements().ToList();
            if (!owner.IsInstanceOfType(obj))
            {
                // attached property element: <Grid.Row>1</Grid.Row>
                var abp = StaticBindableProperty(owner, pn) ?? throw Error(pe, $"{owner.Name} has no attached property {pn}");
                var v = children.Count == 1 ? Create(children[0], scope, names) : pe.Value.Trim();
                ((BindableObject)obj).SetValue(abp, XamlValues.Coerce(v, abp.ReturnType, obj.GetType(), s => ResolveTypeName(s, pe)));
                return;
            }
            if (children.Count == 0)
            {
                if (!string.IsNullOrWhiteSpace(pe.Value)) SetFromText(obj, pn, pe.Value.Trim(), scope, pe);
                return;
            }
            SetOrAdd(obj, pn, children, scope, names, pe);
        }

        // One child that fits a settable property is set; otherwise children are added to the collection the property holds.
        void SetOrAdd(object obj, string pn, List<XElement> children, Scope scope, Element names, XElement at)
        {
            var t = obj.GetType();
            var p = FindProperty(t, pn);
            var bp = FindBindableProperty(t, pn);
            if (p == null && bp == null) throw Error(at, $"{t.Name} has no property {pn}");
            var ptype = p?.PropertyType ?? bp.ReturnType;
            bool writable = p != null ? p.SetMethod != null && p.SetMethod.IsPublic : true;
            if (children.Count == 1 && writable)
            {
                var v = Create(children[0], scope, names);
                if (v == null || ptype.IsInstanceOfType(v)) { SetMember(obj, p, bp, v); return; }
                AddItem(GetMember(obj, p, bp) ?? throw Error(at, $"{t.Name}.{pn} is null"), v, children[0]);
                return;
            }
            var coll = GetMember(obj, p, bp) ?? throw Error(at, $"{t.Name}.{pn} is null and takes one value");
            for (int i = 0; i < children.Count; i++) AddItem(coll, Create(children[i], scope, names), children[i]);
        }

        void SetFromText(object obj, string pn, string text, Scope scope, XElement at)
        {
            var bp = FindBindableProperty(obj.GetType(), pn);
            if (bp != null && obj is BindableObject bo) { SetBindable(bo, bp, text, scope, at); return; }
            var p = FindProperty(obj.GetType(), pn) ?? throw Error(at, $"{obj.GetType().Name} has no property {pn}");
            p.SetValue(obj, Value(text, p.PropertyType, obj.GetType(), scope, at));
        }

        static void SetMember(object obj, PropertyInfo p, BindableProperty bp, object v)
        {
            if (bp != null && obj is BindableObject bo && (p == null || !(p.SetMethod?.IsPublic ?? false))) bo.SetValue(bp, v);
            else p.SetValue(obj, v);
        }

        static object GetMember(object obj, PropertyInfo p, BindableProperty bp) =>
            p != null ? p.GetValue(obj) : ((BindableObject)obj).GetValue(bp);

        void AddItem(object coll, object item, XElement at)
        {
            if (coll is ResourceDictionary rd) { AddResource(rd, at, item); return; }
            var t = coll.GetType();
            var add = t.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1 && Fits(m.GetParameters()[0].ParameterType, item));
            if (add == null)
                foreach (var i in t.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>)))
                    if (Fits(i.GetGenericArguments()[0], item)) { add = i.GetMethod("Add"); break; }
            if (add != null) { add.Invoke(coll, new[] { item }); return; }
            if (coll is IList list && !(coll is Array)) { list.Add(item); return; }
            throw Error(at, $"cannot add {item?.GetType().Name ?? "null"} to {t.Name}");
        }

        static bool Fits(Type t, object v) => v == null ? !t.IsValueType : t.IsInstanceOfType(v);

        void AddResource(ResourceDictionary rd, XElement at, object v)
        {
            var key = at.Attribute(X + "Key")?.Value;
            if (key != null) rd.Add(key, v);
            else if (v is Style style) rd.Add(style);
            else throw Error(at, $"a {v?.GetType().Name} in a ResourceDictionary needs x:Key");
        }

        // ---- reflection helpers ----

        static string ContentPropertyName(Type t)
        {
            for (var c = t; c != null; c = c.BaseType)
            {
                var cpa = c.GetCustomAttribute<ContentPropertyAttribute>(false);
                if (cpa != null) return cpa.Name;
            }
            return null;
        }

        static BindableProperty FindBindableProperty(Type t, string name)
        {
            for (var c = t; c != null; c = c.BaseType)
            {
                var bp = StaticBindableProperty(c, name, BindingFlags.DeclaredOnly);
                if (bp != null) return bp;
            }
            return null;
        }

        static BindableProperty StaticBindableProperty(Type owner, string name, BindingFlags extra = BindingFlags.FlattenHierarchy)
        {
            var flags = BindingFlags.Public | BindingFlags.Static | extra;
            var f = owner.GetField(name + "Property", flags);
            if (f != null && typeof(BindableProperty).IsAssignableFrom(f.FieldType)) return (BindableProperty)f.GetValue(null);
            var p = owner.GetProperty(name + "Property", flags);
            if (p != null && typeof(BindableProperty).IsAssignableFrom(p.PropertyType)) return (BindableProperty)p.GetValue(null);
            return null;
        }

        // Most derived first (a 'new' property hides the base one).
        static PropertyInfo FindProperty(Type t, string name)
        {
            for (var c = t; c != null; c = c.BaseType)
            {
                var p = c.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null && p.GetIndexParameters().Length == 0) return p;
            }
            return null;
        }

        static XElement Element(XObject at) => at as XElement ?? at.Parent;

        // "Label", "local:MyEntry", "x:String" against the namespaces in scope at 'at'.
        Type ResolveTypeName(string name, XObject at)
        {
            name = name.Trim();
            var e = Element(at);
            int colon = name.IndexOf(':');
            var ns = colon < 0 ? e.GetDefaultNamespace() : e.GetNamespaceOfPrefix(name.Substring(0, colon))
                     ?? throw Error(at, $"unknown XML prefix in {name}");
            return ResolveType(ns + name.Substring(colon + 1), at);
        }

        Type ResolveType(XName n, XObject at)
        {
            string ns = n.NamespaceName, local = n.LocalName;
            if (ns == XamlLoader.XNs)
                return XTypes.TryGetValue(local, out var xt) ? xt : throw Error(at, $"unknown type x:{local}");
            // Only the Forms namespace URI and clr-namespace: mappings are known here, and any
            // other URI throws. Xamarin.Forms also maps URIs that assemblies declare with
            // XmlnsDefinitionAttribute.
            Assembly preferred;
            string full;
            if (ns == XamlLoader.XfNs) { preferred = typeof(Element).Assembly; full = "Xamarin.Forms." + local; }
            else if (ns.StartsWith("clr-namespace:"))
            {
                var parts = ns.Substring("clr-namespace:".Length).Split(';');
                full = parts[0].Trim() + "." + local;
                var an = parts.Skip(1).Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith("assembly="));
                preferred = an == null ? asm : Assembly.Load(an.Substring("assembly=".Length));
            }
            else throw Error(at, $"unknown XML namespace '{ns}' for {local}");
            var type = TypeCache.GetOrAdd(preferred.FullName + "|" + full, _ =>
                preferred.GetType(full) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(full)).FirstOrDefault(x => x != null));
            if (type == null) { TypeCache.TryRemove(preferred.FullName + "|" + full, out _); throw Error(at, $"type {full} not found"); }
            return type;
        }
    }
}
