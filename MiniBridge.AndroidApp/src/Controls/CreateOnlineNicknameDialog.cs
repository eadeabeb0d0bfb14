/*
 * Shows a text field and an OK button for choosing the online nickname. SetNickName may run before
 * or after OnCreate: the value is kept in a field and copied into the text box once it exists. OK
 * trims the entry, then either shows a toast for an empty one or passes the name to
 * NicknameSelected.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;

namespace MiniBridge.AndroidApp.Controls
{
    /// <summary>
    /// Asks for the online nickname; NicknameSelected runs on OK with a non-empty nickname and
    /// the caller decides when to close the dialog.
    /// </summary>
    public class CreateOnlineNicknameDialog : MyDialog
    {
        private EditText _txtNickname;
        private string _nickname;

        public Action<CreateOnlineNicknameDialog, string> NicknameSelected { get; set; }

        public CreateOnlineNicknameDialog(Context context) : base(context)
        {
            SetTitle(context.Resources.GetString(Resource.String.online_nickname_title));
        }

        /// <summary>
        /// Prefills the text field, also before the dialog is shown.
        /// </summary>
        public void SetNickName(string nickname)
        {
            // Kept for OnCreate, which builds the text box later and prefills it from this field.
            _nickname = nickname;
            if (_txtNickname != null)
            {
                _txtNickname.Text = nickname;
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var parent = new LinearLayout(Context) { Orientation = Orientation.Vertical };
            parent.SetBackgroundColor(Color.Black);
            AddContentView(parent, new ViewGroup.LayoutParams(Tools.GetPixelSizeHorizontal(1000), ViewGroup.LayoutParams.WrapContent));

            // Prefilled from any nickname set before the dialog was created.
            _txtNickname = new EditText(Context) { Hint = Context.Resources.GetString(Resource.String.online_nickname_hint), Text = _nickname };
            _txtNickname.SetTextColor(Color.White);
            parent.AddView(_txtNickname);

            var btnOk = new MyButton(Context) { Text = Context.Resources.GetString(Resource.String.ok) };
            btnOk.Click += BtnOkClick;
            parent.AddView(btnOk);
        }

        private void BtnOkClick(object sender, EventArgs e)
        {
            // A null text, or one made only of spaces, trims to empty and is refused.
            var nickname = _txtNickname.Text?.Trim();
            if (string.IsNullOrEmpty(nickname))
            {
                Toast.MakeText(Context, Context.Resources.GetString(Resource.String.online_nickname_empty), ToastLength.Short).Show();
                return;
            }
            // The dialog is not dismissed here; it stays open until the handler closes it.
            NicknameSelected?.Invoke(this, nickname);
        }
    }
}
