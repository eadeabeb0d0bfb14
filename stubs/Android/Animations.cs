// Stand-in for Android's view animations and value animators (not the real platform): no time
// passes; an animation is at its end value as soon as it starts, and a repeating one simply stays
// set on its view until it is cancelled or cleared.
using System;
using System.Collections.Generic;

namespace Android.Views.Animations
{
    public enum RepeatMode
    {
        Restart = 1,
        Reverse = 2,
    }

    public enum Dimension
    {
        Absolute = 0,
        RelativeToSelf = 1,
        RelativeToParent = 2,
    }

    public abstract class Animation : Java.Lang.Object
    {
        public const int Infinite = -1;

        public long Duration { get; set; }
        public long StartOffset { get; set; }
        public bool FillAfter { get; set; }
        public int RepeatCount { get; set; }
        public RepeatMode RepeatMode { get; set; } = RepeatMode.Restart;

        internal bool Started { get; private set; }
        internal bool Canceled { get; private set; }

        private EventHandler<AnimationRepeatEventArgs> _animationRepeat;

        /// <summary>No time passes on this device: the next repeat of a running animation comes
        /// when a handler is attached to it. After that repeat a finite one has ended.</summary>
        public event EventHandler<AnimationRepeatEventArgs> AnimationRepeat
        {
            add
            {
                _animationRepeat += value;
                if (IsRunning) Android.Host.Device.Post(Repeat);
            }
            remove { _animationRepeat -= value; }
        }

        /// <summary>Started, not cancelled and still repeating: shown as pulsing.</summary>
        internal bool IsRunning => Started && !Canceled && RepeatCount != 0;

        private void Repeat()
        {
            if (!IsRunning) return;
            _animationRepeat?.Invoke(this, new AnimationRepeatEventArgs(this));
            if (RepeatCount != Infinite) Canceled = true;
        }

        internal void MarkStarted()
        {
            Started = true;
            Canceled = false;
        }

        public void Cancel() => Canceled = true;

        public class AnimationRepeatEventArgs : EventArgs
        {
            public AnimationRepeatEventArgs(Animation animation) => Animation = animation;

            public Animation Animation { get; }
        }
    }

    public class ScaleAnimation : Animation
    {
        public ScaleAnimation(float fromX, float toX, float fromY, float toY,
            Dimension pivotXType, float pivotXValue, Dimension pivotYType, float pivotYValue)
        {
            ToX = toX;
            ToY = toY;
        }

        internal float ToX { get; }
        internal float ToY { get; }
    }

    public class RotateAnimation : Animation
    {
        public RotateAnimation(float fromDegrees, float toDegrees,
            Dimension pivotXType, float pivotXValue, Dimension pivotYType, float pivotYValue)
        {
            ToDegrees = toDegrees;
        }

        internal float ToDegrees { get; }
    }

    public class AnimationSet : Animation
    {
        private readonly List<Animation> _animations = new List<Animation>();

        public AnimationSet(bool shareInterpolator)
        {
        }

        public void AddAnimation(Animation a) => _animations.Add(a);
    }
}

namespace Android.Animation
{
    /// <summary>Start raises Update once, with the end value.</summary>
    public class ValueAnimator : Java.Lang.Object
    {
        private readonly float[] _values;

        private ValueAnimator(float[] values) => _values = values ?? new float[0];

        public static ValueAnimator OfFloat(params float[] values) => new ValueAnimator(values);

        public long Duration { get; private set; } = 300;

        public ValueAnimator SetDuration(long duration)
        {
            Duration = duration;
            return this;
        }

        /// <summary>A boxed float.</summary>
        public object AnimatedValue { get; private set; }

        public event EventHandler<AnimatorUpdateEventArgs> Update;

        public void Start()
        {
            AnimatedValue = _values.Length == 0 ? 0f : _values[_values.Length - 1];
            Update?.Invoke(this, new AnimatorUpdateEventArgs(this));
        }

        public class AnimatorUpdateEventArgs : EventArgs
        {
            public AnimatorUpdateEventArgs(ValueAnimator animation) => Animation = animation;

            public ValueAnimator Animation { get; }
        }
    }

    public class LayoutTransition : Java.Lang.Object
    {
    }
}
