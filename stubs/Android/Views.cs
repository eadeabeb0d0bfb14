// Stand-in for Android's Android.Views (not the real platform): views and view groups hold their
// state (text lives in Android.Widget), nothing is measured or drawn. A tree that leaves its window
// gets OnDetachedFromWindow, as on a device.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Views
{
    using ViewAnimation = global::Android.Views.Animations.Animation;

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        CenterHorizontal = 1,
        Left = 3,
        Right = 5,
        CenterVertical = 16,
        Center = 17,
        Top = 48,
        Bottom = 80,
        Start = 8388611,
        End = 8388613,
    }

    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public enum TextAlignment
    {
        Inherit = 0,
        Gravity = 1,
        TextStart = 2,
        TextEnd = 3,
        Center = 4,
        ViewStart = 5,
        ViewEnd = 6,
    }

    public enum TextDirection
    {
        Inherit = 0,
        FirstStrong = 1,
        AnyRtl = 2,
        Ltr = 3,
        Rtl = 4,
        Locale = 5,
    }

    public enum LayoutDirection
    {
        Ltr = 0,
        Rtl = 1,
        Inherit = 2,
        Locale = 3,
    }

    [Flags]
    public enum WindowManagerFlags
    {
        DimBehind = 2,
        NotFocusable = 8,
        NotTouchModal = 32,
        KeepScreenOn = 128,
        Fullscreen = 1024,
    }

    public enum WindowFeatures
    {
        NoTitle = 1,
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        internal MotionEvent(MotionEventActions action) => Action = action;

        public MotionEventActions Action { get; }
    }

    public class View : Java.Lang.Object
    {
        private EventHandler _click;
        private bool _enabled = true;
        private ViewPropertyAnimator _animator;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public Resources Resources => Context?.Resources ?? Android.Host.Device.Resources;

        internal ViewGroup Parent { get; set; }

        internal bool IsAttachedToWindow { get; private set; }

        public ViewStates Visibility { get; set; }

        public float Alpha { get; set; } = 1f;

        public virtual bool Enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        public bool Selected { get; set; }

        /// <summary>Any value: Tag = 1 and (int)Tag work.</summary>
        public object Tag { get; set; }

        /// <summary>Shown on the device's screen for a view without text or image.</summary>
        public string ContentDescription { get; set; }

        /// <summary>
        /// Null is accepted here; Android's setLayoutParams throws a NullPointerException for null.
        /// </summary>
        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public Drawable Background { get; set; }

        /// <summary>
        /// A new ColorDrawable is made every time here; Android recolors an existing ColorDrawable
        /// background in place instead.
        /// </summary>
        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);

        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public int MinimumHeight { get; private set; }

        public void SetMinimumHeight(int minHeight) => MinimumHeight = minHeight;

        /// <summary>
        /// Reads back whatever was set, Inherit by default; on Android the getter gives the
        /// resolved direction, Ltr or Rtl.
        /// </summary>
        public LayoutDirection LayoutDirection { get; set; } = LayoutDirection.Inherit;

        public TextAlignment TextAlignment { get; set; } = TextAlignment.Gravity;

        /// <summary>
        /// Reads back as set, Inherit by default; Android's getter gives the resolved direction,
        /// FirstStrong by default.
        /// </summary>
        public TextDirection TextDirection { get; set; } = TextDirection.Inherit;

        public bool ScrollbarFadingEnabled { get; set; } = true;

        public event EventHandler Click
        {
            add => _click += value;
            remove => _click -= value;
        }

        internal bool HasClickHandler => _click != null;

        /// <summary>Raises Click; false when no handler is attached.</summary>
        public virtual bool PerformClick()
        {
            var handler = _click;
            if (handler == null) return false;
            handler(this, EventArgs.Empty);
            return true;
        }

        /// <summary>A release (Up) on an enabled view performs the click.</summary>
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            // Here an Up alone clicks, synchronously; on Android the click needs an earlier Down
            // that pressed the view, and it is posted to the UI thread's queue.
            if (e != null && e.Action == MotionEventActions.Up && Enabled) PerformClick();
            return _click != null;
        }

        /// <summary>
        /// Does nothing in this stub; on Android it schedules a redraw of the view.
        /// </summary>
        public void Invalidate()
        {
        }

        /// <summary>The view's animator: every property reaches its end value at once.</summary>
        public ViewPropertyAnimator Animate() => _animator ??= new ViewPropertyAnimator(this);

        /// <summary>The last started animation, until ClearAnimation.</summary>
        public ViewAnimation Animation { get; private set; }

        public void StartAnimation(ViewAnimation animation)
        {
            Animation = animation;
            animation?.MarkStarted();
        }

        public void ClearAnimation()
        {
            Animation?.Cancel();
            Animation = null;
        }

        protected virtual void OnDetachedFromWindow()
        {
        }

        /// <summary>
        /// Only the flag is set here, and no OnAttachedToWindow callback exists, unlike Android,
        /// which calls it on each attached view.
        /// </summary>
        internal void DispatchAttachedToWindow()
        {
            if (IsAttachedToWindow) return;
            IsAttachedToWindow = true;
            if (this is ViewGroup group)
                foreach (var child in group.ChildrenSnapshot()) child.DispatchAttachedToWindow();
        }

        /// <summary>Children first, then the view itself, as on a device.</summary>
        internal void DispatchDetachedFromWindow()
        {
            if (!IsAttachedToWindow) return;
            if (this is ViewGroup group)
                foreach (var child in group.ChildrenSnapshot()) child.DispatchDetachedFromWindow();
            IsAttachedToWindow = false;
            OnDetachedFromWindow();
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount
        {
            get { lock (_children) return _children.Count; }
        }

        public global::Android.Animation.LayoutTransition LayoutTransition { get; set; }

        /// <summary>Null when there is no child at that index.</summary>
        public View GetChildAt(int index)
        {
            lock (_children) return index >= 0 && index < _children.Count ? _children[index] : null;
        }

        internal View[] ChildrenSnapshot()
        {
            lock (_children) return _children.ToArray();
        }

        public virtual void AddView(View child) => AddViewInner(child, child?.LayoutParameters);

        public virtual void AddView(View child, LayoutParams @params) => AddViewInner(child, @params);

        private void AddViewInner(View child, LayoutParams p)
        {
            // Android throws IllegalArgumentException for a null child and IllegalStateException
            // for a child that already has a parent; this stub throws .NET exceptions instead.
            if (child == null) throw new ArgumentNullException(nameof(child), "Cannot add a null child view to a ViewGroup");
            if (child.Parent != null)
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            if (p == null) p = GenerateDefaultLayoutParams();
            else if (!CheckLayoutParams(p)) p = GenerateLayoutParams(p);
            child.LayoutParameters = p;
            lock (_children) _children.Add(child);
            child.Parent = this;
            if (IsAttachedToWindow) child.DispatchAttachedToWindow();
        }

        public virtual void RemoveView(View view)
        {
            int index;
            lock (_children) index = _children.IndexOf(view);
            if (index >= 0) RemoveViewAt(index);
        }

        public virtual void RemoveViewAt(int index)
        {
            View child;
            lock (_children)
            {
                // An index out of range is ignored here; Android throws.
                if (index < 0 || index >= _children.Count) return;
                child = _children[index];
                _children.RemoveAt(index);
            }
            Detach(child);
        }

        public virtual void RemoveAllViews()
        {
            View[] removed;
            lock (_children)
            {
                removed = _children.ToArray();
                _children.Clear();
            }
            foreach (var child in removed) Detach(child);
        }

        private void Detach(View child)
        {
            child.Parent = null;
            if (IsAttachedToWindow) child.DispatchDetachedFromWindow();
        }

        internal virtual LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        internal virtual bool CheckLayoutParams(LayoutParams p) => true;

        internal virtual LayoutParams GenerateLayoutParams(LayoutParams p) => p;

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public LayoutParams(LayoutParams source) : this(source.Width, source.Height)
            {
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public MarginLayoutParams(LayoutParams source) : base(source)
            {
                if (source is MarginLayoutParams m)
                {
                    LeftMargin = m.LeftMargin;
                    TopMargin = m.TopMargin;
                    RightMargin = m.RightMargin;
                    BottomMargin = m.BottomMargin;
                    MarginStart = m.MarginStart;
                    MarginEnd = m.MarginEnd;
                }
            }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
            public int MarginStart { get; set; }
            public int MarginEnd { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }

    /// <summary>view.Animate(): values are set at once, end actions are posted to the UI thread.</summary>
    public sealed class ViewPropertyAnimator : Java.Lang.Object
    {
        private readonly View _view;

        internal ViewPropertyAnimator(View view) => _view = view;

        public ViewPropertyAnimator Alpha(float value)
        {
            _view.Alpha = value;
            return this;
        }

        /// <summary>
        /// The delay is ignored here, as is the duration below; Android waits and then animates
        /// over them.
        /// </summary>
        public ViewPropertyAnimator SetStartDelay(long startDelay) => this;

        public ViewPropertyAnimator SetDuration(long duration) => this;

        public ViewPropertyAnimator WithEndAction(Java.Lang.IRunnable runnable)
        {
            // Posted at once in this stub; Android runs it on the UI thread only when the
            // animation ends.
            if (runnable != null) Android.Host.Device.Post(runnable.Run);
            return this;
        }

        public void Start()
        {
        }
    }

    public class Window : Java.Lang.Object
    {
        internal WindowManagerFlags Flags { get; private set; } = WindowManagerFlags.DimBehind;

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;

        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
    }

    public interface IWindowManager : Android.Runtime.IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    public class Display : Java.Lang.Object
    {
        internal Display()
        {
        }

        public void GetSize(Point outSize)
        {
            outSize.X = Android.Host.Device.ScreenWidth;
            outSize.Y = Android.Host.Device.ScreenHeight;
        }
    }

    public interface IMenuItem : Android.Runtime.IJavaObject
    {
        int GroupId { get; }
        int ItemId { get; }
        int Order { get; }
        string Title { get; }
    }

    public interface IContextMenuContextMenuInfo : Android.Runtime.IJavaObject
    {
    }

    public interface IContextMenu : Android.Runtime.IJavaObject
    {
        IContextMenu SetHeaderTitle(string title);
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem Add(string title);
    }
}
