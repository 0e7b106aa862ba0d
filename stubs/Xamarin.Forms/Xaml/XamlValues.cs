// Stand-in for Xamarin.Forms.Xaml (not served here): the type converters (attribute text to typed value) and markup-extension parsing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Xamarin.Forms.Xaml
{
    internal static class XamlValues
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        // Converts attribute/element text to the target type. ctx is the element type (for named font sizes);
        // typeByName resolves "Label" / "local:MyEntry" against the XML namespaces in scope.
        public static object FromString(string s, Type t, Type ctx, Func<string, Type> typeByName)
        {
            if (t == typeof(string) || t == typeof(object)) return s;
            var u = Nullable.GetUnderlyingType(t);
            if (u != null)
            {
                if (string.IsNullOrWhiteSpace(s)) return null;
                t = u;
            }
            s = s.Trim();
            if (t.IsEnum) return Enum.Parse(t, s.Replace('|', ','), true);
            if (t == typeof(Type)) return typeByName(s);
            if (t == typeof(bool)) return bool.Parse(s);
            if (t == typeof(double))
            {
                if (double.TryParse(s, NumberStyles.Float, Inv, out var d)) return d;
                if (Enum.TryParse<NamedSize>(s, true, out var named)) return Device.GetNamedSize(named, ctx ?? typeof(Label));
                throw new FormatException($"'{s}' is not a number or a named size");
            }
            if (t.IsPrimitive || t == typeof(decimal)) return Convert.ChangeType(s, t, Inv);
            if (t == typeof(DateTime)) return DateTime.Parse(s, Inv);
            if (t == typeof(TimeSpan)) return TimeSpan.Parse(s, Inv);
            if (t == typeof(Uri)) return new Uri(s, UriKind.RelativeOrAbsolute);
            if (t == typeof(Color)) return ParseColor(s);
            if (t == typeof(Thickness))
            {
                var n = Numbers(s);
                switch (n.Length)
                {
                    case 1: return new Thickness(n[0]);
                    case 2: return new Thickness(n[0], n[1]);
                    case 4: return new Thickness(n[0], n[1], n[2], n[3]);
                }
                throw new FormatException($"'{s}' is not a Thickness");
            }
            if (t == typeof(GridLength))
            {
                if (s.Equals("Auto", StringComparison.OrdinalIgnoreCase)) return GridLength.Auto;
                if (s == "*") return GridLength.Star;
                if (s.EndsWith("*")) return new GridLength(double.Parse(s.TrimEnd('*'), Inv), GridUnitType.Star);
                return new GridLength(double.Parse(s, Inv), GridUnitType.Absolute);
            }
            if (t == typeof(Rectangle))
            {
                var p = s.Split(',').Select(x => x.Trim())
                    .Select(x => x.Equals("AutoSize", StringComparison.OrdinalIgnoreCase) ? AbsoluteLayout.AutoSize : double.Parse(x, Inv)).ToArray();
                if (p.Length != 4) throw new FormatException($"'{s}' is not a Rectangle (x,y,w,h)");
                return new Rectangle(p[0], p[1], p[2], p[3]);
            }
            if (t == typeof(FileImageSource)) return new FileImageSource { File = s };
            // Every string becomes a file source in this stub. The Xamarin.Forms converter instead
            // gives a URI source for an absolute non-file URI such as an http address.
            if (t == typeof(ImageSource)) return ImageSource.FromFile(s);

            // Named static members: LayoutOptions.CenterAndExpand, Keyboard.Email, ...
            const BindingFlags st = BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase | BindingFlags.FlattenHierarchy;
            var f = t.GetField(s, st);
            if (f != null && t.IsAssignableFrom(f.FieldType)) return f.GetValue(null);
            var sp = t.GetProperty(s, st);
            if (sp != null && t.IsAssignableFrom(sp.PropertyType) && sp.GetIndexParameters().Length == 0) return sp.GetValue(null);
            var op = t.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(m => (m.Name == "op_Implicit" || m.Name == "Parse") && t.IsAssignableFrom(m.ReturnType)
                                     && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(string));
            if (op != null) return op.Invoke(null, new object[] { s });
            throw new FormatException($"cannot convert '{s}' to {t.Name}");
        }

        // A value already built (a resource, a markup extension result) made fit for the target type.
        public static object Coerce(object v, Type t, Type ctx, Func<string, Type> typeByName)
        {
            if (v == null || t.IsInstanceOfType(v)) return v;
            if (v is string s) return FromString(s, t, ctx, typeByName);
            var u = Nullable.GetUnderlyingType(t) ?? t;
            if (v is IConvertible && (u.IsPrimitive || u == typeof(decimal))) return Convert.ChangeType(v, u, Inv);
            return v;
        }

        static double[] Numbers(string s) => s.Split(',').Select(x => double.Parse(x.Trim(), Inv)).ToArray();

        public static Color ParseColor(string s)
        {
            if (s.StartsWith("#"))
            {
                string h = s.Substring(1);
                if (h.Length == 3 || h.Length == 4) h = string.Concat(h.Select(c => new string(c, 2)));
                if (h.Length != 6 && h.Length != 8) throw new FormatException($"'{s}' is not a colour");
                return Color.FromHex("#" + h);
            }
            const BindingFlags st = BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase;
            var f = typeof(Color).GetField(s, st);
            if (f != null && f.FieldType == typeof(Color)) return (Color)f.GetValue(null);
            var p = typeof(Color).GetProperty(s, st);
            if (p != null && p.PropertyType == typeof(Color)) return (Color)p.GetValue(null);
            var known = System.Drawing.Color.FromName(s);
            if (known.IsKnownColor) return Color.FromHex($"#{known.A:X2}{known.R:X2}{known.G:X2}{known.B:X2}");
            throw new FormatException($"'{s}' is not a colour");
        }
    }

    // "{Name pos, Key=Value, Key='quoted', Key={nested}}"
    internal sealed class Markup
    {
        public string Name;
        public readonly List<string> Positional = new List<string>();
        public readonly Dictionary<string, string> Named = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string Arg(string key) =>
            Named.TryGetValue(key, out var v) ? v : Positional.Count > 0 ? Positional[0] : null;

        public static bool IsMarkup(string s) => s != null && s.StartsWith("{") && !s.StartsWith("{}") && s.TrimEnd().EndsWith("}");

        // "{}{0}" is the escape for a literal starting with a brace.
        public static string Literal(string s) => s != null && s.StartsWith("{}") ? s.Substring(2) : s;

        public static Markup Parse(string s)
        {
            string inner = s.Trim();
            inner = inner.Substring(1, inner.Length - 2).Trim();
            int sp = 0;
            while (sp < inner.Length && !char.IsWhiteSpace(inner[sp]) && inner[sp] != ',') sp++;
            var m = new Markup { Name = inner.Substring(0, sp) };
            foreach (var part in Split(inner.Substring(sp)))
            {
                int eq = TopLevelIndex(part, '=');
                if (eq < 0) m.Positional.Add(Unquote(part));
                else m.Named[part.Substring(0, eq).Trim()] = Unquote(part.Substring(eq + 1));
            }
            return m;
        }

        static IEnumerable<string> Split(string s)
        {
            var cur = new StringBuilder();
            int depth = 0; char quote = '\0';
            foreach (char c in s)
            {
                if (quote != '\0') { if (c == quote) quote = '\0'; cur.Append(c); continue; }
                if (c == '\'' || c == '"') quote = c;
                else if (c == '{') depth++;
                else if (c == '}') depth--;
                else if (c == ',' && depth == 0) { if (cur.ToString().Trim().Length > 0) yield return cur.ToString().Trim(); cur.Clear(); continue; }
                cur.Append(c);
            }
            if (cur.ToString().Trim().Length > 0) yield return cur.ToString().Trim();
        }

        static int TopLevelIndex(string s, char ch)
        {
            int depth = 0; char quote = '\0';
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (quote != '\0') { if (c == quote) quote = '\0'; continue; }
                if (c == '\'' || c == '"') quote = c;
                else if (c == '{') depth++;
                else if (c == '}') depth--;
                else if (c == ch && depth == 0) return i;
            }
            return -1;
        }

        static string Unquote(string s)
        {
            s = s.Trim();
            if (s.Length >= 2 && (s[0] == '\'' || s[0] == '"') && s[s.Length - 1] == s[0]) return s.Substring(1, s.Length - 2);
            return s;
        }
    }
}
