/*
 * Dialog titled with the rules string that shows the raw rules resource as white text on black,
 * inside a scroll view of 1000 by 1500 units.
 */
using Android.Content;
using System;
using Android.Views;
using Android.Widget;
using Android.OS;
using System.IO;
using Android.Graphics;

namespace MiniBridge.AndroidApp.Controls
{
    class RulesDialog : MyDialog
    {
        public RulesDialog(Context context) : base(context)
        {
            this.SetTitle(context.Resources.GetString(Resource.String.action_rules));
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var scroll = new ScrollView(Context);
            scroll.SetBackgroundColor(Color.Black);
            AddContentView(scroll, new ViewGroup.LayoutParams(Tools.GetPixelSize(1000), Tools.GetPixelSize(1500)));
            var text = new MyTextView(Context) { LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent) };
            text.SetTextColor(Color.White);
            text.SetTextSize(Android.Util.ComplexUnitType.Px, Tools.GetPixelSize(40));
            scroll.AddView(text);
            // The whole resource is read as text when the dialog is created; disposing the reader
            // also closes the resource stream.
            using (var reader = new StreamReader(Context.Resources.OpenRawResource(Resource.Raw.rules)))
            {
                text.Text = reader.ReadToEnd();
            }
        }
    }
}
