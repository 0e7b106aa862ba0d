// Stand-in for Xamarin.Forms (not served here): value types (Color, Thickness, LayoutOptions, GridLength, Rectangle, Point, Size) and enums.
using System;
using System.Globalization;

namespace Xamarin.Forms
{
    public struct Color : IEquatable<Color>
    {
        readonly bool isDefault;
        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }

        Color(double r, double g, double b, double a, bool isDefault)
        {
            if (isDefault) { R = G = B = A = -1; } else { R = Clamp(r); G = Clamp(g); B = Clamp(b); A = Clamp(a); }
            this.isDefault = isDefault;
        }

        public Color(double r, double g, double b, double a) : this(r, g, b, a, false) { }
        public Color(double r, double g, double b) : this(r, g, b, 1, false) { }
        public Color(double value) : this(value, value, value, 1, false) { }

        static double Clamp(double v) => v < 0 ? 0 : v > 1 ? 1 : v;

        public bool IsDefault => isDefault;

        public static Color FromRgba(double r, double g, double b, double a) => new Color(r, g, b, a);
        public static Color FromRgb(double r, double g, double b) => new Color(r, g, b);
        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);
        public static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);
        public static Color FromUint(uint argb) => FromRgba((int)((argb >> 16) & 0xff), (int)((argb >> 8) & 0xff), (int)(argb & 0xff), (int)(argb >> 24));

        /// <summary>#RGB, #ARGB, #RRGGBB or #AARRGGBB (the leading # optional).</summary>
        public static Color FromHex(string hex)
        {
            if (hex == null) return Default;
            string h = hex.Trim().TrimStart('#');
            Func<int, int> one = i => { int v = int.Parse(h.Substring(i, 1), NumberStyles.HexNumber); return v * 17; };
            Func<int, int> two = i => int.Parse(h.Substring(i, 2), NumberStyles.HexNumber);
            // A hex digit that does not parse makes this stub return Default; Xamarin.Forms
            // instead reads such a digit as 0 and still builds a color.
            try
            {
                switch (h.Length)
                {
                    case 3: return FromRgb(one(0), one(1), one(2));
                    case 4: return FromRgba(one(1), one(2), one(3), one(0));
                    case 6: return FromRgb(two(0), two(2), two(4));
                    case 8: return FromRgba(two(2), two(4), two(6), two(0));
                }
            }
            catch (FormatException) { }
            return Default;
        }

        public string ToHex()
        {
            int c(double v) => (int)Math.Round(v * 255);
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", c(A), c(R), c(G), c(B));
        }

        public Color MultiplyAlpha(double alpha) => new Color(R, G, B, A * alpha);
        public Color WithAlpha(double alpha) => new Color(R, G, B, alpha);

        public bool Equals(Color o) => isDefault == o.isDefault && (isDefault || (R == o.R && G == o.G && B == o.B && A == o.A));
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => isDefault ? -1 : HashCode.Combine(R, G, B, A);
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);
        /// <summary>
        /// Prints only A, R, G and B; Xamarin.Forms also prints Hue, Saturation and Luminosity.
        /// </summary>
        public override string ToString() => isDefault ? "[Color: Default]" : string.Format(CultureInfo.InvariantCulture, "[Color: A={0}, R={1}, G={2}, B={3}]", A, R, G, B);

        public static readonly Color Default = new Color(-1, -1, -1, -1, true);
        public static Color Accent { get; internal set; } = FromHex("#FF3F51B5");
        public static readonly Color Transparent = FromRgba(255, 255, 255, 0);
        public static readonly Color White = FromHex("#FFFFFF");
        public static readonly Color Black = FromHex("#000000");
        public static readonly Color Gray = FromHex("#808080");
        public static readonly Color LightGray = FromHex("#D3D3D3");
        public static readonly Color DarkGray = FromHex("#A9A9A9");
        public static readonly Color Silver = FromHex("#C0C0C0");
        public static readonly Color Red = FromHex("#FF0000");
        public static readonly Color Green = FromHex("#008000");
        public static readonly Color LimeGreen = FromHex("#32CD32");
        public static readonly Color Blue = FromHex("#0000FF");
        public static readonly Color Yellow = FromHex("#FFFF00");
        public static readonly Color Orange = FromHex("#FFA500");
        public static readonly Color Teal = FromHex("#008080");
        public static readonly Color Navy = FromHex("#000080");
        public static readonly Color Purple = FromHex("#800080");
        public static readonly Color Pink = FromHex("#FFC0CB");
        public static readonly Color Aqua = FromHex("#00FFFF");
        public static readonly Color Fuchsia = FromHex("#FF00FF");
        public static readonly Color Lime = FromHex("#00FF00");
        public static readonly Color Maroon = FromHex("#800000");
        public static readonly Color Olive = FromHex("#808000");
    }

    public struct Thickness : IEquatable<Thickness>
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public double HorizontalThickness => Left + Right;
        public double VerticalThickness => Top + Bottom;

        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }

        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);
        public bool Equals(Thickness o) => Left == o.Left && Top == o.Top && Right == o.Right && Bottom == o.Bottom;
        public override bool Equals(object obj) => obj is Thickness t && Equals(t);
        public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);
        public static bool operator ==(Thickness a, Thickness b) => a.Equals(b);
        public static bool operator !=(Thickness a, Thickness b) => !a.Equals(b);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", Left, Top, Right, Bottom);
    }

    public enum LayoutAlignment { Start = 0, Center = 1, End = 2, Fill = 3 }

    public struct LayoutOptions : IEquatable<LayoutOptions>
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }
        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }

        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);

        public bool Equals(LayoutOptions o) => Alignment == o.Alignment && Expands == o.Expands;
        public override bool Equals(object obj) => obj is LayoutOptions l && Equals(l);
        public override int GetHashCode() => (int)Alignment * 2 + (Expands ? 1 : 0);
        public override string ToString() => Alignment + (Expands ? "AndExpand" : "");
    }

    public enum GridUnitType { Absolute, Star, Auto }

    public struct GridLength : IEquatable<GridLength>
    {
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        public GridLength(double value, GridUnitType type)
        {
            if (value < 0 || double.IsNaN(value)) throw new ArgumentException("value is less than 0 or is not a number", nameof(value));
            Value = value; GridUnitType = type;
        }
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public bool IsAbsolute => GridUnitType == GridUnitType.Absolute;
        public bool IsAuto => GridUnitType == GridUnitType.Auto;
        public bool IsStar => GridUnitType == GridUnitType.Star;

        public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);
        public static readonly GridLength Star = new GridLength(1, GridUnitType.Star);
        public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);

        public bool Equals(GridLength o) => Value == o.Value && GridUnitType == o.GridUnitType;
        public override bool Equals(object obj) => obj is GridLength g && Equals(g);
        public override int GetHashCode() => HashCode.Combine(Value, GridUnitType);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0}.{1}", Value, GridUnitType);
    }

    public struct Point : IEquatable<Point>
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
        public static Point Zero => new Point();
        public bool Equals(Point o) => X == o.X && Y == o.Y;
        public override bool Equals(object obj) => obj is Point p && Equals(p);
        public override int GetHashCode() => HashCode.Combine(X, Y);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{X={0} Y={1}}}", X, Y);
    }

    public struct Size : IEquatable<Size>
    {
        /// <summary>
        /// Accepts a NaN width or height; Xamarin.Forms throws ArgumentException for either.
        /// </summary>
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
        public static readonly Size Zero = new Size();
        public bool Equals(Size o) => Width == o.Width && Height == o.Height;
        public override bool Equals(object obj) => obj is Size s && Equals(s);
        public override int GetHashCode() => HashCode.Combine(Width, Height);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{Width={0} Height={1}}}", Width, Height);
    }

    public struct Rectangle : IEquatable<Rectangle>
    {
        public Rectangle(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public Rectangle(Point loc, Size sz) : this(loc.X, loc.Y, sz.Width, sz.Height) { }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Left => X;
        public double Top => Y;
        public double Right => X + Width;
        public double Bottom => Y + Height;
        public Point Location => new Point(X, Y);
        public Size Size => new Size(Width, Height);
        public static readonly Rectangle Zero = new Rectangle();
        public bool Equals(Rectangle o) => X == o.X && Y == o.Y && Width == o.Width && Height == o.Height;
        public override bool Equals(object obj) => obj is Rectangle r && Equals(r);
        public override int GetHashCode() => HashCode.Combine(X, Y, Width, Height);
        public static bool operator ==(Rectangle a, Rectangle b) => a.Equals(b);
        public static bool operator !=(Rectangle a, Rectangle b) => !a.Equals(b);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{X={0} Y={1} Width={2} Height={3}}}", X, Y, Width, Height);
    }

    [Flags] public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }
    public enum TextAlignment { Start, Center, End }
    public enum StackOrientation { Vertical, Horizontal }
    public enum ScrollOrientation { Vertical, Horizontal, Both }
    public enum ScrollToPosition { MakeVisible, Start, Center, End }
    public enum SeparatorVisibility { Default, None }
    public enum Aspect { AspectFit, AspectFill, Fill }
    public enum ToolbarItemOrder { Default, Primary, Secondary }
    public enum NamedSize { Default, Micro, Small, Medium, Large }
    public enum ListViewCachingStrategy { RetainElement = 0, RecycleElement = 1 }
    [Flags] public enum AbsoluteLayoutFlags { None = 0, XProportional = 1, YProportional = 2, WidthProportional = 4, HeightProportional = 8, PositionProportional = 3, SizeProportional = 12, All = -1 }
    [Flags] public enum KeyboardFlags { None = 0, CapitalizeSentence = 1, Spellcheck = 2, Suggestions = 4, All = -1 }
    public enum TargetPlatform { Other, iOS, Android, WinPhone, Windows }
    public enum TargetIdiom { Unsupported, Phone, Tablet, Desktop, TV, Watch }
}
