/*
 * Gives every app button a click sound and four rounded gradient backgrounds, built once in the
 * constructor. The touch override swaps in the pressed shape and puts back whatever was showing
 * before, while the Enabled override switches between the default and disabled shapes. A highlight
 * set from outside survives presses but not a change to Enabled. Subclasses that rebuild
 * DefaultBackground must assign Background again, because the constructor has already applied the
 * base default.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using System;

namespace MiniBridge.AndroidApp.Controls
{
    /// <summary>
    /// Base button with a click sound and its own backgrounds for default, pressed, disabled and
    /// highlighted states.
    /// </summary>
    public class MyButton: Button
    {
        /// <summary>
        /// Holds the background showing when the last press began, so a highlight or custom
        /// background returns after release.
        /// </summary>
        private Android.Graphics.Drawables.Drawable? _beforeClick;

        /// <summary>
        /// The null! values are placeholders only; CreateStyle replaces all four before the
        /// constructor finishes.
        /// </summary>
        public Android.Graphics.Drawables.Drawable DefaultBackground { get; set; } = null!;

        public Android.Graphics.Drawables.Drawable ClickBackground { get; set; } = null!;

        public Android.Graphics.Drawables.Drawable DisabledBackground { get; set; } = null!;

        /// <summary>
        /// Not applied by this class itself; callers set Background to it to mark a button.
        /// </summary>
        public Android.Graphics.Drawables.Drawable HighlightBackground { get; set; } = null!;

        public MyButton(Context context)
            : base(context)
        {
            this.SetTextColor(Color.Black);
            // Styles must exist before the default background is assigned below; subclasses that
            // replace DefaultBackground must also set Background again themselves.
            this.CreateStyle();
            this.Background = DefaultBackground;
            // Subscribed in the constructor, so every instance plays the sound on each click
            // without callers adding it.
            this.Click += MyButton_Click;
        }

        /// <summary>
        /// All shapes share the same rounded corners; the pressed state reverses the gradient and
        /// uses a black border. The highlight has no stroke.
        /// </summary>
        private void CreateStyle()
        {
            var drawable = new Android.Graphics.Drawables.GradientDrawable(Android.Graphics.Drawables.GradientDrawable.Orientation.TlBr, new int[]
            {
                Color.ParseColor("#C17626"),
                Color.ParseColor("#E2B285"),
            });
            // Eight values are four corners, each with an x and y radius.
            drawable.SetCornerRadii(new float[]
            {
                Tools.GetPixelSize(20),
                Tools.GetPixelSize(20),
                Tools.GetPixelSize(20),
                Tools.GetPixelSize(20),
                Tools.GetPixelSize(20),
                Tools.GetPixelSize(20),
                Tools.GetPixelSize(20),
                Tools.GetPixelSize(20)
            });
            drawable.SetShape(Android.Graphics.Drawables.ShapeType.Rectangle);
            // Silver stroke on the default shape; the pressed shape uses black, so a press changes
            // both the gradient direction and the border.
            drawable.SetStroke(Tools.GetPixelSize(3), Color.Silver);
            this.DefaultBackground = drawable;

            drawable = new Android.Graphics.Drawables.GradientDrawable(Android.Graphics.Drawables.GradientDrawable.Orientation.TlBr, new int[]
            {
                Color.ParseColor("#E2B285"),
                Color.ParseColor("#C17626"),
            });
            drawable.SetCornerRadii(new float[]
            {
                Tools.GetPixelSize(20),
                Tools.GetPixelSize(20),
                Tools.GetPixelSize(20),
                Tools.GetPixelSize(20),
                Tools.GetPixelSize(20),
                Tools.GetPixelSize(20),
                Tools.GetPixelSize(20),
                Tools.GetPixelSize(20)
            });
            drawable.SetShape(Android.Graphics.Drawables.ShapeType.Rectangle);
            drawable.SetStroke(Tools.GetPixelSize(3), Color.Black);
            this.ClickBackground = drawable;

            drawable = new Android.Graphics.Drawables.GradientDrawable(Android.Graphics.Drawables.GradientDrawable.Orientation.TlBr, new int[]
            {
                Color.ParseColor("#FFF7D3"),
                Color.ParseColor("#FFC877"),
            });
            drawable.SetCornerRadii(new float[]
            {
                Tools.GetPixelSize(20),
                Tools.GetPixelSize(20),
                Tools.GetPixelSize(20),
                Tools.GetPixelSize(20),
                Tools.GetPixelSize(20),
                Tools.GetPixelSize(20),
                Tools.GetPixelSize(20),
                Tools.GetPixelSize(20)
            });
            // No SetStroke call, so the highlight shape has no border, unlike the other three.
            drawable.SetShape(Android.Graphics.Drawables.ShapeType.Rectangle);
            this.HighlightBackground = drawable;

            drawable = new Android.Graphics.Drawables.GradientDrawable(Android.Graphics.Drawables.GradientDrawable.Orientation.TlBr, new int[]
            {
                Color.ParseColor("#666666"),
                Color.ParseColor("#CCCCCC"),
            });
            drawable.SetCornerRadii(new float[]
            {
                Tools.GetPixelSize(20),
                Tools.GetPixelSize(20),
                Tools.GetPixelSize(20),
                Tools.GetPixelSize(20),
                Tools.GetPixelSize(20),
                Tools.GetPixelSize(20),
                Tools.GetPixelSize(20),
                Tools.GetPixelSize(20)
            });
            drawable.SetShape(Android.Graphics.Drawables.ShapeType.Rectangle);
            drawable.SetStroke(Tools.GetPixelSize(3), Color.Silver);
            // Same silver stroke as the default, so a disabled button keeps its outline and only
            // the fill turns grey.
            this.DisabledBackground = drawable;
        }

        private void MyButton_Click(object? sender, EventArgs e)
        {
            SoundPlayer.PlayButtonClick();
        }

        /// <summary>
        /// Changing Enabled also swaps the background, which wipes out any highlight set before it.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }

            set
            {
                base.Enabled = value;
                // Re-enabling always resets to DefaultBackground, not to the background shown
                // before disabling.
                if (value == true)
                {
                    this.Background = this.DefaultBackground;
                }
                else
                {
                    this.Background = this.DisabledBackground;
                }
            }
        }

        /// <summary>
        /// Saves the current background on press so release, or a cancelled gesture, restores it,
        /// which keeps a highlight after the press.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent? e)
        {
            // Disabled buttons skip the background swap, so the grey disabled shape stays during a
            // touch.
            if (this.Enabled == true)
            {
                if (e.Action == MotionEventActions.Down)
                {
                    // Saved before the swap, so a highlighted button goes back to its highlight on
                    // release, not to the plain default.
                    _beforeClick = this.Background;
                    this.Background = this.ClickBackground;
                    // Forces a redraw so the pressed shape appears at once.
                    this.Invalidate();
                }
                else if (e.Action == MotionEventActions.Up || e.Action == MotionEventActions.Cancel)
                {
                    // Cancel is handled like Up, so a gesture that slides off the button still
                    // restores the saved background.
                    this.Background = _beforeClick;
                    this.Invalidate();
                };
            }
            // The base handler still runs for every event, so click detection and the click sound
            // stay as for a normal Button.
            return base.OnTouchEvent(e);
        }
    }
}
