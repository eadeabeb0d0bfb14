/*
 * Text view that starts out with antialiased painting and black text.
 */
using Android.Content;
using Android.Graphics;
using Android.Widget;

namespace MiniBridge.AndroidApp.Controls
{
    public class MyTextView : TextView
    {
        public MyTextView(Context context) : base(context)
        {
            this.Paint.AntiAlias = true;
            this.SetTextColor(Color.Black);
        }
    }
}
