using Android.Content;
using Android.OS;
using System;
using Android.Widget;
using Android.Graphics;
using System.IO;

namespace MiniBridge.AndroidApp.Controls
{
    class OnlineDisclaimerDialog : MyDialog
    {
        /// <summary>
        /// Created in OnCreate together with the OK button, so it always exists by the time
        /// btnOkClick can run.
        /// </summary>
        CheckBox chkApprove;

        public OnlineDisclaimerDialog(Context context) : base(context)
        {
            base.SetTitle(context.Resources.GetString(Resource.String.disclaimer));

        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            LinearLayout parent = new LinearLayout(base.Context) { Orientation = Orientation.Vertical };
            parent.SetBackgroundColor(Color.Black);

            AddContentView(parent, new Android.Views.ViewGroup.LayoutParams(Tools.GetPixelSizeHorizontal(1000), Android.Views.ViewGroup.LayoutParams.WrapContent));

            MyTextView text = new MyTextView(base.Context) { LayoutParameters = new Android.Views.ViewGroup.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.WrapContent) };
            text.SetTextColor(Color.White);
            text.SetTextSize(Android.Util.ComplexUnitType.Px, Tools.GetPixelSize(50));
            parent.AddView(text);

            // Disposing the reader also closes the raw resource stream it wraps.
            using (StreamReader sr = new StreamReader(base.Context.Resources.OpenRawResource(Resource.Raw.disclaimer)))
            {
                text.Text = sr.ReadToEnd();
            }
            chkApprove = new CheckBox(base.Context);
            chkApprove.Text = base.Context.Resources.GetString(Resource.String.i_agree);
            parent.AddView(chkApprove);

            MyButton btnOk = new MyButton(base.Context);
            btnOk.Text = base.Context.Resources.GetString(Resource.String.ok);
            btnOk.Click += btnOkClick;
            parent.AddView(btnOk);
        }

        /// <summary>
        /// If this is left null, pressing OK with the box checked does nothing visible.
        /// </summary>
        public Action<OnlineDisclaimerDialog> OnAgree { get; set; }

        private void btnOkClick(object sender, EventArgs e)
        {
            // Agreement is checked on each press, so unchecking the box again blocks OK again.
            if (!chkApprove.Checked)
            {
                Android.Widget.Toast.MakeText(base.Context, base.Context.Resources.GetString(Resource.String.confirm_agree_to_continue), Android.Widget.ToastLength.Short).Show();
                return;
            }

            OnAgree?.Invoke(this);
        }
    }
}
