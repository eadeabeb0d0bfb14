/*
 * Base dialog that keeps the background undimmed and replaces the platform title bar with its own
 * bold, white, centred text view placed above the content. Subclasses add content through
 * AddContentView and set the text through SetTitle.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using static Android.Views.ViewGroup;

namespace MiniBridge.AndroidApp.Controls
{
    public abstract class MyDialog : Dialog
    {
        private TextView _titleTextView;
        public MyDialog(Context context) : base(context)
        {
            this.RequestWindowFeature((int)WindowFeatures.NoTitle);
            this.Window.ClearFlags(WindowManagerFlags.DimBehind);

            var titleTextView = new MyTextView(Context);
            titleTextView.Gravity = GravityFlags.Center;
            titleTextView.SetTextColor(Color.White);
            titleTextView.SetTypeface(null, Android.Graphics.TypefaceStyle.Bold);
            titleTextView.SetTextSize(Android.Util.ComplexUnitType.Px, Tools.GetPixelSize(60));
            titleTextView.SetPadding(0, Tools.GetPixelSize(5), 0, Tools.GetPixelSize(5));

            this._titleTextView = titleTextView;
        }

        /// <summary>
        /// The given params apply to the wrapper column rather than the view. Because the one title
        /// view can have only one parent, this is meant to be called once per dialog.
        /// </summary>
        public override void AddContentView(View? view, ViewGroup.LayoutParams? @params)
        {
            var ll = new LinearLayout(Context)
            {
                Orientation = Orientation.Vertical
            };

            ll.AddView(this._titleTextView);

            base.AddContentView(ll, @params);

            ll.AddView(view);
        }

        /// <summary>
        /// The window title feature is turned off in the constructor, so the text is copied into
        /// the custom title view.
        /// </summary>
        public override void SetTitle(Java.Lang.ICharSequence title)
        {
            base.SetTitle(title);

            this._titleTextView.Text = title.ToString()!;
        }
    }
}
