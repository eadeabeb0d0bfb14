/*
 * Lets the player type a numeric join code, lists the games the server returns for it and joins
 * the one tapped. BtnFindClick fills _gamesList with one tappable line per game, each bound to its
 * own game through JoinGame. A successful join stores the game locally, closes this dialog and
 * opens OnlineGameStatusDialog for the game's length, passing on the StartOnlineGame callback.
 * Server failures are logged and reported with Tools.ShowServerError, and the please-wait dialog
 * is dismissed in every case.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using MiniBridge.Core;
using MiniBridge.Core.Model;
using System;

namespace MiniBridge.AndroidApp.Controls
{
    /// <summary>
    /// Finds the games of a join code; picking one joins it, stores it as the online game and
    /// opens the status dialog, which starts the game through StartOnlineGame.
    /// </summary>
    public class JoinOnlineGameDialog : MyDialog
    {
        private EditText _txtCode;
        private LinearLayout _gamesList;

        public Action StartOnlineGame { get; set; }

        public JoinOnlineGameDialog(Context context) : base(context)
        {
            SetTitle(context.Resources.GetString(Resource.String.join_game));
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var parent = new LinearLayout(Context) { Orientation = Orientation.Vertical };
            parent.SetBackgroundColor(Color.Black);
            AddContentView(parent, new ViewGroup.LayoutParams(Tools.GetPixelSizeHorizontal(1000), ViewGroup.LayoutParams.WrapContent));

            _txtCode = new EditText(Context) { Hint = Context.Resources.GetString(Resource.String.join_game_code) };
            _txtCode.SetTextColor(Color.White);
            parent.AddView(_txtCode);

            var btnFind = new MyButton(Context) { Text = Context.Resources.GetString(Resource.String.join_game_find) };
            btnFind.Click += BtnFindClick;
            parent.AddView(btnFind);

            _gamesList = new LinearLayout(Context) { Orientation = Orientation.Vertical };
            parent.AddView(_gamesList);
        }

        private MyTextView GetTextView(string text)
        {
            var tv = new MyTextView(Context) { Text = text };
            tv.SetTextColor(Color.White);
            tv.SetTextSize(ComplexUnitType.Px, Tools.GetPixelSize(45));
            return tv;
        }

        private async void BtnFindClick(object sender, EventArgs e)
        {
            // Cleared first, so a new search replaces the previous results instead of adding to
            // them.
            _gamesList.RemoveAllViews();
            // Text that is not an integer, such as an empty field or "12a", shows the no-games
            // line without calling the server.
            if (!int.TryParse(_txtCode.Text, out var code))
            {
                _gamesList.AddView(GetTextView(Context.Resources.GetString(Resource.String.join_game_none)));
                return;
            }
            var wait = Tools.GetPleaseWait(Context);
            try
            {
                var games = await new OnlineClient().GetGamesByJoinToken(code);
                if (games == null || games.Count == 0)
                {
                    _gamesList.AddView(GetTextView(Context.Resources.GetString(Resource.String.join_game_none)));
                    // This early return still runs the finally block, so the wait dialog closes.
                    return;
                }
                foreach (var game in games)
                {
                    var length = Context.Resources.GetString(game.GameLength == GameLength.Short ? Resource.String.game_length_short : Resource.String.game_length_normal);
                    // For a game created at 14:05 local time, the line reads the owner's nickname,
                    // then "14:05", then the short or normal length text.
                    var tv = GetTextView($"{game.OwnerNickName} - {game.CreatedOn.ToLocalTime():HH:mm} - {length}");
                    // The lambda captures this iteration's game, so each line joins its own game.
                    tv.Click += (s, ev) => JoinGame(game);
                    _gamesList.AddView(tv);
                }
            }
            catch (Exception ex)
            {
                // Caught here because an async void handler has no caller that could observe the
                // exception.
                Log.Error("OnlineClient.GetGamesByJoinToken", ex.Message + " " + ex.StackTrace);
                Tools.ShowServerError(Context);
            }
            finally
            {
                wait.Dismiss();
            }
        }

        private async void JoinGame(AvailableOnlineGame game)
        {
            var wait = Tools.GetPleaseWait(Context);
            try
            {
                if (!await new OnlineClient().JoinGame(game.Id, LocalStorage.GetOnlinePlayer().Id))
                {
                    // A refusal becomes an exception so that it takes the same logging and
                    // server-error path as a failed request.
                    throw new ApplicationException("JoinGame refused");
                }
                // Stored before this dialog closes, so later calls to LocalStorage.GetOnlineGame
                // return this game.
                LocalStorage.StoreOnlineGame(new OnlineGame { Id = game.Id, OwnerNickname = game.OwnerNickName, GameLength = game.GameLength });
                Dismiss();
                var statusDialog = new OnlineGameStatusDialog(Context, new NewOnlineGameSettings { GameLength = game.GameLength });
                // Handed on so that the status dialog, not this one, starts the game.
                statusDialog.StartOnlineGame = StartOnlineGame;
                statusDialog.Show();
            }
            catch (Exception ex)
            {
                Log.Error("OnlineClient.JoinGame", ex.Message + " " + ex.StackTrace);
                Tools.ShowServerError(Context);
            }
            finally
            {
                wait.Dismiss();
            }
        }
    }
}
