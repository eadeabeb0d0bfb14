/*
 * Builds the menu for starting an online game: two host buttons that share one click handler, a
 * join button, two help texts toggled by a checkbox, and a tappable link label. Hosting reads the
 * stored player, creates a game through OnlineClient, records the owner's nickname, stores the
 * game locally, then replaces this dialog with a status dialog. Joining replaces this dialog with
 * a join dialog. StartOnlineGame is copied into whichever dialog follows, so the caller must set
 * it before either button is pressed.
 */
using Android.Content;
using Android.OS;
using System;
using Android.Animation;
using Android.Widget;
using Android.Graphics;
using Android.Views;
using System.IO;
using Android.App;
using Android.Util;
using Android.Text;
using Android.Text.Method;
using System.Threading.Tasks;
using System.Collections.Generic;

using MiniBridge.Core.Model;
using MiniBridge.Core;

namespace MiniBridge.AndroidApp.Controls
{
    public class OnlineGameSelectionDialog : MyDialog
    {
        /// <summary>
        /// Only the short-game button carries this Tag. The long-game button has no Tag, which
        /// btnHostGameClick reads as a normal-length game.
        /// </summary>
        const int ShortGameButtonTag = 1;
        public OnlineGameSelectionDialog(Context context) : base(context)
        {
            base.SetTitle(context.Resources.GetString(Resource.String.online_new_or_join));

        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The LayoutTransition animates the help labels as they switch between Gone and
            // Visible.
            LinearLayout parent = new LinearLayout(base.Context) { Orientation = Orientation.Vertical, LayoutTransition = new LayoutTransition() };
            parent.SetBackgroundColor(Color.Black);

            AddContentView(parent, new Android.Views.ViewGroup.LayoutParams(Tools.GetPixelSizeHorizontal(1000), ViewGroup.LayoutParams.WrapContent));

            // One LayoutParams instance is shared by all three main buttons, so changing its
            // margins affects all of them.
            LinearLayout.LayoutParams p = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            p.SetMargins(Tools.GetPixelSize(200), Tools.GetPixelSize(30), Tools.GetPixelSize(200), Tools.GetPixelSize(30));

            MyButton hostGameBtn = new MyButton(base.Context);
            hostGameBtn.Text = base.Context.Resources.GetString(Resource.String.host_long_game);
            hostGameBtn.Click += btnHostGameClick;
            hostGameBtn.LayoutParameters = p;
            parent.AddView(hostGameBtn);

            MyButton hostShortGameBtn = new MyButton(base.Context);
            hostShortGameBtn.Tag = ShortGameButtonTag;
            hostShortGameBtn.Text = base.Context.Resources.GetString(Resource.String.host_short_game);
            hostShortGameBtn.Click += btnHostGameClick;
            hostShortGameBtn.LayoutParameters = p;
            parent.AddView(hostShortGameBtn);

            // Gone takes no layout space, so the help text stays hidden and collapsed until the
            // checkbox is ticked.
            MyTextView lblHostGame = new MyTextView(base.Context) { Visibility = ViewStates.Gone };
            LinearLayout.LayoutParams pHostGame = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            pHostGame.SetMargins(Tools.GetPixelSize(10), Tools.GetPixelSize(10), Tools.GetPixelSize(10), Tools.GetPixelSize(10));
            lblHostGame.LayoutParameters = pHostGame;
            lblHostGame.SetTextColor(Color.White);
            lblHostGame.SetTextSize(Android.Util.ComplexUnitType.Px, Tools.GetPixelSize(40));

            using (StreamReader sr = new StreamReader(base.Context.Resources.OpenRawResource(Resource.Raw.online_host_game)))
            {
                lblHostGame.Text = sr.ReadToEnd();
            }
            parent.AddView(lblHostGame);

            MyButton joinGameBtn = new MyButton(base.Context);
            joinGameBtn.Text = base.Context.Resources.GetString(Resource.String.join_game);
            joinGameBtn.Click += btnJoinGameClick;
            joinGameBtn.LayoutParameters = p;
            parent.AddView(joinGameBtn);

            MyTextView lblJoinGame = new MyTextView(base.Context) { Visibility = ViewStates.Gone };
            LinearLayout.LayoutParams pJoinGame = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            pJoinGame.SetMargins(Tools.GetPixelSize(10), Tools.GetPixelSize(10), Tools.GetPixelSize(10), Tools.GetPixelSize(10));
            lblJoinGame.LayoutParameters = pJoinGame;
            lblJoinGame.SetTextColor(Color.White);
            lblJoinGame.SetTextSize(Android.Util.ComplexUnitType.Px, Tools.GetPixelSize(40));

            using (StreamReader sr = new StreamReader(base.Context.Resources.OpenRawResource(Resource.Raw.online_join_game)))
            {
                lblJoinGame.Text = sr.ReadToEnd();
            }
            parent.AddView(lblJoinGame);

            Android.Widget.CheckBox showHelpChk = new Android.Widget.CheckBox(base.Context);
            showHelpChk.Text = base.Context.GetString(Resource.String.online_show_help);
            showHelpChk.CheckedChange += ShowHelp_CheckedChange;
            var chkParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            chkParams.Gravity = GravityFlags.CenterHorizontal;
            showHelpChk.LayoutParameters = chkParams;
            parent.AddView(showHelpChk);

            // Filled only in OnCreate, and ShowHelp_CheckedChange depends on it being set.
            _helpTexts = new List<View>() { lblJoinGame, lblHostGame };

            MyTextView lblTelegram = new MyTextView(base.Context);
            lblTelegram.TextFormatted = Android.Text.Html.FromHtml("<a href=\"http://t.me/example_group\">Join The Official Telegram group<br>@example_group</a>");
            lblTelegram.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent) { TopMargin = Tools.GetPixelSize(20), BottomMargin = Tools.GetPixelSize(20) };
            lblTelegram.Gravity = GravityFlags.CenterHorizontal;
            lblTelegram.SetTextSize(Android.Util.ComplexUnitType.Px, Tools.GetPixelSize(50));
            // Without LinkMovementMethod, the anchor from FromHtml is drawn as a link but does not
            // respond to taps.
            lblTelegram.MovementMethod = LinkMovementMethod.Instance;
            parent.AddView(lblTelegram);
        }

        private List<View> _helpTexts;

        private void ShowHelp_CheckedChange(object sender, Android.Widget.CompoundButton.CheckedChangeEventArgs e)
        {
            if (e.IsChecked)
            {
                _helpTexts.ForEach(x => x.Visibility = ViewStates.Visible);
            }
            else
            {
                _helpTexts.ForEach(x => x.Visibility = ViewStates.Gone);
            }
        }


        /// <summary>
        /// Read at click time and handed to the next dialog, so a value assigned after the click
        /// does not reach that dialog.
        /// </summary>
        public Action StartOnlineGame { get; set; }


        private void btnJoinGameClick(object sender, EventArgs e)
        {
            Dismiss();
            JoinOnlineGameDialog joinGameDlg = new JoinOnlineGameDialog(base.Context);
            joinGameDlg.StartOnlineGame = StartOnlineGame;
            joinGameDlg.Show();
        }

        /// <summary>
        /// The handler is async void, so every failure is caught here rather than propagated. The
        /// finally block closes the please-wait dialog on both success and failure.
        /// </summary>
        private async void btnHostGameClick(object sender, EventArgs e)
        {
            var dialog = Tools.GetPleaseWait(base.Context);
            try
            {
                var hostGameBtn = (MyButton)sender;
                OnlinePlayer onlinePlayer = LocalStorage.GetOnlinePlayer();
                // The null check must come first, because casting a null Tag to int would throw.
                // For example, the short button's Tag of 1 gives Short, and the long button's null
                // Tag gives Normal.
                GameLength gameLength = hostGameBtn.Tag != null && (int)hostGameBtn.Tag == ShortGameButtonTag ? GameLength.Short : GameLength.Normal;
                // If the server call throws, the steps below are skipped: nothing is stored
                // locally, this dialog stays open, and an alert is shown instead.
                var onlineGame = await new OnlineClient().CreateGame(onlinePlayer.Id, gameLength);
                // The nickname is set locally from the stored player before the game is saved,
                // rather than taken from the server response.
                onlineGame.OwnerNickname = onlinePlayer.Nickname;
                LocalStorage.StoreOnlineGame(onlineGame);
                // This dialog is dismissed only after the game is created and stored, so a failure
                // leaves the user on this menu.
                Dismiss();
                // The same length chosen from the button Tag is passed on, keeping the status
                // dialog consistent with the game that was created.
                var waitingDlg = new OnlineGameStatusDialog(base.Context, new NewOnlineGameSettings() { GameLength = gameLength });
                waitingDlg.StartOnlineGame = StartOnlineGame;
                waitingDlg.Show();
            }
            catch (Exception ex)
            {
                Log.Error("OnlineClient.CreateGame", ex.Message + " " + ex.StackTrace);
                Tools.ShowAlert(base.Context, base.Context.Resources.GetString(Resource.String.unable_to_create_online_game));
            }
            finally
            {
                dialog.Dismiss();
            }
        }
    }
}
