// Stand-in for Android's graphics, text and utility types (not the real platform): colours,
// drawables, metrics, logging and HTML text hold values only; nothing is drawn.
using System;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b, int a = 255)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        public byte A { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        public static Color Black => new Color(0, 0, 0);
        public static Color White => new Color(255, 255, 255);
        public static Color Silver => new Color(192, 192, 192);
        public static Color Red => new Color(255, 0, 0);
        public static Color Transparent => new Color(0, 0, 0, 0);

        public static Color Rgb(int red, int green, int blue) => new Color(red, green, blue);

        public static Color Argb(int alpha, int red, int green, int blue) => new Color(red, green, blue, alpha);

        /// <summary>Reads #RRGGBB or #AARRGGBB.</summary>
        public static Color ParseColor(string colorString)
        {
            var s = (colorString ?? string.Empty).Trim();
            // Named colours such as "red" throw ArgumentException here, while Android's parseColor
            // accepts a short list of colour names.
            if (s.StartsWith("#") && (s.Length == 7 || s.Length == 9)
                && uint.TryParse(s.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v))
            {
                if (s.Length == 7) v |= 0xFF000000;
                return new Color((int)((v >> 16) & 0xFF), (int)((v >> 8) & 0xFF), (int)(v & 0xFF), (int)(v >> 24));
            }
            throw new ArgumentException("Unknown color: " + colorString);
        }

        public int ToArgb() => (A << 24) | (R << 16) | (G << 8) | B;

        public static implicit operator int(Color c) => c.ToArgb();

        public override string ToString() => "#" + ((uint)ToArgb()).ToString("X8");
    }

    public class Point
    {
        public int X;
        public int Y;

        public Point()
        {
        }

        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }
    }

    public class Paint : Java.Lang.Object
    {
        public bool AntiAlias { get; set; }
    }

    public class Typeface : Java.Lang.Object
    {
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3,
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; }
    }

    public enum ShapeType
    {
        Rectangle = 0,
        Oval = 1,
        Line = 2,
        Ring = 3,
    }

    public class GradientDrawable : Drawable
    {
        public enum Orientation
        {
            TopBottom,
            TrBl,
            RightLeft,
            BrTl,
            BottomTop,
            BlTr,
            LeftRight,
            TlBr,
        }

        public GradientDrawable(Orientation orientation, int[] colors)
        {
            GradientOrientation = orientation;
            Colors = colors;
        }

        internal Orientation GradientOrientation { get; }
        internal int[] Colors { get; }
        internal float[] CornerRadii { get; private set; }
        internal ShapeType Shape { get; private set; }
        internal int StrokeWidth { get; private set; }
        internal Color StrokeColor { get; private set; }

        public void SetCornerRadii(float[] radii) => CornerRadii = radii;

        public void SetShape(ShapeType shape) => Shape = shape;

        public void SetStroke(int width, Color color)
        {
            StrokeWidth = width;
            StrokeColor = color;
        }
    }
}

namespace Android.OS
{
    /// <summary>
    /// Android's Bundle stores keyed values; this one has no members, so it carries nothing.
    /// </summary>
    public class Bundle : Java.Lang.Object
    {
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; }
        public float ScaledDensity { get; set; }
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
        Pt = 3,
        In = 4,
        Mm = 5,
    }

    /// <summary>The device prints each entry as "log &lt;level&gt; &lt;tag&gt;: &lt;message&gt;".</summary>
    public static class Log
    {
        public static int Error(string tag, string msg) => Write("error", tag, msg);
        public static int Warn(string tag, string msg) => Write("warn", tag, msg);
        public static int Info(string tag, string msg) => Write("info", tag, msg);
        public static int Debug(string tag, string msg) => Write("debug", tag, msg);

        private static int Write(string level, string tag, string msg)
        {
            var line = "log " + level + " " + tag + ": " + msg;
            // Entries go to the device's printed output, not to logcat as on Android.
            Android.Host.Device.Print(line);
            return line.Length;
        }
    }
}

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence
    {
    }

    public static class Html
    {
        private sealed class Spanned : Java.Lang.Object, ISpanned
        {
            private readonly string _text;
            public Spanned(string text) => _text = text;
            public override string ToString() => _text;
        }

        /// <summary>Keeps the text only: line breaks for br and p, other tags dropped.</summary>
        public static ISpanned FromHtml(string source)
        {
            // Bold, italic and links become plain text here, whereas Android keeps them as spans.
            var s = Regex.Replace(source ?? string.Empty, @"<\s*br\s*/?\s*>|<\s*/\s*p\s*>", "\n", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, "<[^>]*>", string.Empty);
            return new Spanned(WebUtility.HtmlDecode(s));
        }
    }

    public static class TextUtils
    {
        public enum TruncateAt
        {
            Start,
            Middle,
            End,
            Marquee,
        }
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod : Android.Runtime.IJavaObject
    {
    }

    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        /// <summary>
        /// This instance has no behaviour in this stub; on Android this movement method lets a
        /// TextView's links be followed by tapping.
        /// </summary>
        private static readonly LinkMovementMethod _instance = new LinkMovementMethod();

        public static IMovementMethod Instance => _instance;
    }
}
