/*
 * Replaces the two background shapes that MyButton builds in its own constructor, so the border
 * colors swap: black when idle and silver while pressed. The disabled and highlight backgrounds
 * come unchanged from the base class. Because the Enabled setter and the touch handling in
 * MyButton read DefaultBackground and ClickBackground, the new shapes also apply after re-enabling
 * and on every press.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;

namespace MiniBridge.AndroidApp.Controls
{
    /// <summary>
    /// Same as MyButton but with a black border by default and a silver border while pressed.
    /// </summary>
    public class BlackBorderButton : MyButton
    {
        public BlackBorderButton(Context context)
            : base(context)
        {
            // Same two gradient colors and direction as the base default, so only the stroke color
            // differs from a plain MyButton.
            var drawable = new GradientDrawable(GradientDrawable.Orientation.TlBr, new int[]
            {
                                Color.ParseColor("#C17626"),
                                Color.ParseColor("#E2B285"),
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
            drawable.SetShape(ShapeType.Rectangle);
            // Stroke width goes through Tools scaling like the corner radii, so the border
            // thickens with the screen size.
            drawable.SetStroke(Tools.GetPixelSize(3), Color.Black);
            this.DefaultBackground = drawable;
            // Must be set again here because the base constructor already applied its own default
            // background.
            this.Background = this.DefaultBackground;

            // The pressed shape lists the colors in reverse order, so the gradient flips while the
            // finger is down.
            drawable = new GradientDrawable(GradientDrawable.Orientation.TlBr, new int[]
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
            drawable.SetShape(ShapeType.Rectangle);
            drawable.SetStroke(Tools.GetPixelSize(3), Color.Silver);
            // No Background assignment is needed here, since MyButton only shows ClickBackground
            // during a touch.
            this.ClickBackground = drawable;
        }
    }
}
