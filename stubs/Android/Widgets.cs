// Stand-in for Android's Android.Widget (not the real platform): text, buttons, check boxes,
// images and layouts hold their state for the device's text screen; nothing is drawn.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1,
    }

    public enum LayoutRules
    {
        LeftOf = 0,
        RightOf = 1,
        Above = 2,
        Below = 3,
        AlignParentLeft = 9,
        AlignParentTop = 10,
        AlignParentRight = 11,
        AlignParentBottom = 12,
        CenterInParent = 13,
        CenterHorizontal = 14,
        CenterVertical = 15,
        AlignParentStart = 20,
        AlignParentEnd = 21,
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public class TextView : View
    {
        private string _text = string.Empty;
        private Java.Lang.ICharSequence _formatted;

        public TextView(Context context) : base(context)
        {
        }

        public string Text
        {
            get => _text;
            set
            {
                _text = value ?? string.Empty;
                _formatted = null;
            }
        }

        public Java.Lang.ICharSequence TextFormatted
        {
            get => _formatted ?? new Java.Lang.String(_text);
            set
            {
                _text = value?.ToString() ?? string.Empty;
                _formatted = value;
            }
        }

        public string Hint { get; set; }

        public GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Start;

        public float TextSize { get; private set; } = 42f;

        /// <summary>
        /// The unit is ignored and the size is stored as given; Android converts it to pixels,
        /// which is what TextSize then reads back.
        /// </summary>
        public void SetTextSize(ComplexUnitType unit, float size) => TextSize = size;

        public Color CurrentTextColor { get; private set; } = Color.Black;

        public void SetTextColor(Color color) => CurrentTextColor = color;

        public Typeface Typeface { get; private set; }

        internal TypefaceStyle TypefaceStyle { get; private set; }

        /// <summary>
        /// Stored as given; Android applies a nonzero style to the typeface, or to a default one
        /// when tf is null, so Typeface reads back the styled face.
        /// </summary>
        public void SetTypeface(Typeface tf, TypefaceStyle style)
        {
            Typeface = tf;
            TypefaceStyle = style;
        }

        public Paint Paint { get; } = new Paint();

        public TextUtils.TruncateAt Ellipsize { get; set; }

        internal bool SingleLine { get; private set; }

        public void SetSingleLine() => SingleLine = true;

        public void SetSingleLine(bool singleLine) => SingleLine = singleLine;

        public IMovementMethod MovementMethod { get; set; }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class CompoundButton : Button
    {
        private bool _checked;

        public CompoundButton(Context context) : base(context)
        {
        }

        /// <summary>Setting a different value raises CheckedChange.</summary>
        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value) return;
                _checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public void Toggle() => Checked = !Checked;

        /// <summary>Toggles (raising CheckedChange), then raises Click.</summary>
        public override bool PerformClick()
        {
            Toggle();
            base.PerformClick();
            // Always true here; Android returns whether a Click handler ran, which is false when
            // none is attached.
            return true;
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) => IsChecked = isChecked;

            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        internal int ImageResource { get; private set; }

        public void SetImageResource(int resId) => ImageResource = resId;
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public Orientation Orientation { get; set; } = Orientation.Horizontal;

        internal GravityFlags Gravity { get; private set; }

        public void SetGravity(GravityFlags gravity) => Gravity = gravity;

        internal override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
            => Orientation == Orientation.Vertical
                ? new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent)
                : new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        internal override bool CheckLayoutParams(ViewGroup.LayoutParams p) => p is LayoutParams;

        internal override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => new LayoutParams(p);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(int width, int height, float weight) : base(width, height)
            {
                Weight = weight;
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }

            public float Weight { get; set; }

            public GravityFlags Gravity { get; set; } = (GravityFlags)(-1);
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        internal override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
            => new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);

        internal override bool CheckLayoutParams(ViewGroup.LayoutParams p) => p is LayoutParams;

        internal override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => new LayoutParams(p);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }

            public GravityFlags Gravity { get; set; } = (GravityFlags)(-1);
        }
    }

    /// <summary>
    /// Takes any number of children in this stub; Android's ScrollView throws once a second direct
    /// child is added.
    /// </summary>
    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context)
        {
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }

        internal override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
            => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        internal override bool CheckLayoutParams(ViewGroup.LayoutParams p) => p is LayoutParams;

        internal override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => new LayoutParams(p);

        public new class LayoutParams : MarginLayoutParams
        {
            private readonly List<LayoutRules> _rules = new List<LayoutRules>();

            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }

            internal IReadOnlyList<LayoutRules> Rules => _rules;

            /// <summary>
            /// A repeated verb is stored again here; Android keeps one value per verb, so adding it
            /// twice changes nothing.
            /// </summary>
            public void AddRule(LayoutRules verb) => _rules.Add(verb);
        }
    }

    /// <summary>Show prints "toast: &lt;text&gt;" on the device.</summary>
    public class Toast : Java.Lang.Object
    {
        private readonly string _text;

        private Toast(string text) => _text = text;

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public static Toast MakeText(Context context, int resId, ToastLength duration)
            => new Toast((context?.Resources ?? Android.Host.Device.Resources).GetString(resId));

        public void Show() => Android.Host.Device.Print("toast: " + _text);
    }
}
