/*
 * Runs the waiting room for an online game and builds one of two screens in OnCreate, chosen by
 * whether the stored game has an OwnerToken. The owner screen polls the server every three seconds
 * for joined players and lists them with check boxes. The owner ticks one to three players, picks
 * a computer level and starts the game; empty seats are filled with computer players. The joiner
 * screen polls the game status every three seconds, shows a status text and offers a leave button.
 * Both loops end once Dismiss sets the shared stop flags, and StartOnlineGame is invoked when a
 * game begins.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using MiniBridge.Core;
using MiniBridge.Core.Model;
using MiniBridge.Core.XML;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace MiniBridge.AndroidApp.Controls
{
    /// <summary>
    /// A single instance shows either the owner controls or the joiner controls, never both, so
    /// fields used only by one mode stay null in the other.
    /// </summary>
    class OnlineGameStatusDialog : MyDialog
    {
        /// <summary>
        /// Static and assigned in each constructor call, so the settings from the most recently
        /// built dialog replace earlier ones for every reader of the class.
        /// </summary>
        public static NewOnlineGameSettings NewOnlineGameSettings { get; private set; }

        /// <summary>
        /// Loaded from LocalStorage in OnCreate. Its Id is used by every server call, and its
        /// OwnerToken decides the mode.
        /// </summary>
        private OnlineGame _onlineGame;

        /// <summary>
        /// Exists only on the owner screen. Its single child is a vertical LinearLayout whose rows
        /// each hold a CheckBox at index 0 and an ExtraTextView at index 1.
        /// </summary>
        private ScrollView _playerScrollView;
        /// <summary>
        /// Used as a spinner in both modes. Alpha 0 hides it but keeps its space in the layout.
        /// </summary>
        private ImageView _loadingImage;

        private TextView _playerSelectionStatus;

        /// <summary>
        /// Both flags start true, so no loop runs until OnCreate clears the flag for its own mode;
        /// Dismiss sets both back to true.
        /// </summary>
        private bool _stopPollingJoinedPlayers = true;
        private bool _stopPollingJoinedGameStatus = true;

        private RelativeLayout _computerLevelRow;

        /// <summary>
        /// Sent as the integer AILevel of each computer seat. It is overwritten by the saved
        /// settings and by taps on the level row.
        /// </summary>
        private ComputerPlayerType _playerType = ComputerPlayerType.Advanced;

        /// <summary>
        /// Exists only on the joiner screen and shows the text from GetJoinedGameStatusText between
        /// polls.
        /// </summary>
        private TextView _txtGameStatus;

        public OnlineGameStatusDialog(Context context, NewOnlineGameSettings newOnlineGameSettings)
           : base(context)
        {
            SetTitle(context.Resources.GetString(Resource.String.online_dialog_title));
            NewOnlineGameSettings = newOnlineGameSettings;
        }


        /// <summary>
        /// Returns false when no game is stored. Otherwise it asks the server using the stored
        /// player Id, and only Started yields true, so StartedWithoutYou and every other status
        /// give false. Exceptions from the client reach the caller.
        /// </summary>
        public async Task<Boolean> GameAlreadyStarted()
        {
            OnlineGame onlineGame = LocalStorage.GetOnlineGame();
            if (onlineGame != null)
            {
                OnlineClient client = new OnlineClient();
                GameStatusResult res = await client.GameStatus(onlineGame.Id, LocalStorage.GetOnlinePlayer().Id);
                return res.Status == GameStatusResultEnum.Started;

            }
            return false;
        }


        /// <summary>
        /// Every text in the dialog shares this white style, sized in raw pixels from the value
        /// Tools.GetPixelSize(50) returns.
        /// </summary>
        private ExtraTextView GetTextView()
        {
            ExtraTextView textView = new ExtraTextView(Context);
            textView.SetTextColor(Color.White);
            textView.SetTextSize(ComplexUnitType.Px, Tools.GetPixelSize(50));
            return textView;
        }

        /// <summary>
        /// Sets the stop flags before closing, so a poll whose request is still running drops its
        /// result once its await returns.
        /// </summary>
        public override void Dismiss()
        {
            StopPollingGameStatus();
            base.Dismiss();
        }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Without a stored game there is nothing to show, so the dialog closes at once and
            // builds no views.
            OnlineGame onlineGame = LocalStorage.GetOnlineGame();
            if (onlineGame == null)
            {
                Dismiss();
                return;
            }
            this._onlineGame = onlineGame;

            // Restores the last chosen computer level. An unreadable or invalid settings file is
            // ignored, and the level stays at Advanced.
            if (File.Exists(LocalStorage.LastOnlineGameSettingsPath))
            {
                try
                {
                    OnlineGameSettings onlineGameSettings = XmlConvert.DeserializeObject<OnlineGameSettings>(File.ReadAllText(LocalStorage.LastOnlineGameSettingsPath));
                    _playerType = onlineGameSettings.ComputerType;
                }
                catch
                { }
            }
            LinearLayout layout = new LinearLayout(Context) { Orientation = Orientation.Vertical };
            layout.SetBackgroundColor(Color.Black);

            // The root width is 900 units passed through Tools.GetPixelSizeHorizontal, and its
            // height follows the content.
            AddContentView(layout, new ViewGroup.LayoutParams(Tools.GetPixelSizeHorizontal(900), ViewGroup.LayoutParams.WrapContent));

            // The same LayoutParams object is given to several views. Its weight of 1 makes the
            // label and the value in a row share the width equally.
            LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent, 1f);
            SetMargins(lp);

            LinearLayout row;
            ExtraTextView tvInvitation;
            // An OwnerToken means this device created the game, so only the owner sees the join
            // token. A null JoinToken is shown as five asterisks.
            if (onlineGame.OwnerToken != null)
            {
                row = new LinearLayout(Context) { Orientation = Orientation.Horizontal };
                layout.AddView(row);
                tvInvitation = GetTextView();
                tvInvitation.LayoutParameters = lp;
                tvInvitation.Text = Context.Resources.GetString(Resource.String.online_dialog_url_invitation);
                row.AddView(tvInvitation);
                tvInvitation = GetTextView();
                tvInvitation.LayoutParameters = lp;
                tvInvitation.Gravity = GravityFlags.Center;
                tvInvitation.Text = onlineGame.JoinToken == null ? "*****" : onlineGame.JoinToken.Value.ToString();
                row.AddView(tvInvitation);
            }

            row = new LinearLayout(Context) { Orientation = Orientation.Horizontal };
            layout.AddView(row);
            tvInvitation = GetTextView();
            tvInvitation.LayoutParameters = lp;
            tvInvitation.Text = Context.Resources.GetString(Resource.String.online_dialog_creator);
            row.AddView(tvInvitation);
            tvInvitation = GetTextView();
            tvInvitation.LayoutParameters = lp;
            tvInvitation.Gravity = GravityFlags.Center;
            tvInvitation.Text = onlineGame.OwnerNickname;
            row.AddView(tvInvitation);


            // Owner screen: waiting label with spinner, player list, selection count, computer
            // level row and start button.
            if (onlineGame.OwnerToken != null)
            {
                RelativeLayout layout2 = new RelativeLayout(Context);
                layout.AddView(layout2);

                tvInvitation = GetTextView();
                tvInvitation.LayoutParameters = lp;
                tvInvitation.Gravity = GravityFlags.Center;
                tvInvitation.Text = Context.Resources.GetString(Resource.String.waiting_for_joinees);
                layout2.AddView(tvInvitation);

                _loadingImage = new ImageView(Context);
                _loadingImage.Alpha = 0f;
                _loadingImage.SetImageResource(Resource.Drawable.progress_large_material);
                // A 60×60 spinner pinned to the end of the waiting label's row and centred
                // vertically.
                RelativeLayout.LayoutParams rp = new RelativeLayout.LayoutParams(Tools.GetPixelSize(60), Tools.GetPixelSize(60));
                _loadingImage.LayoutParameters = rp;
                rp.MarginEnd = Tools.GetPixelSize(20);
                rp.AddRule(LayoutRules.CenterVertical);
                rp.AddRule(LayoutRules.AlignParentEnd);
                layout2.AddView(_loadingImage);

                row = new LinearLayout(Context) { Orientation = Orientation.Horizontal };
                layout.AddView(row);

                _playerScrollView = new ScrollView(Context);
                _playerScrollView.ScrollbarFadingEnabled = false;

                _playerScrollView.SetBackgroundColor(Color.Argb(200, 86, 86, 86));
                // lp is replaced by a new object here, so the views added earlier keep the old
                // margins and weight. The list has a fixed height of 550 scaled units.
                lp = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, Tools.GetPixelSize(550), 1f);
                lp.SetMargins(Tools.GetPixelSize(20), Tools.GetPixelSize(20), Tools.GetPixelSize(20), Tools.GetPixelSize(20));
                _playerScrollView.LayoutParameters = lp;

                row.AddView(_playerScrollView);

                row = new LinearLayout(Context);
                layout.AddView(row);

                _playerSelectionStatus = GetTextView();
                _playerSelectionStatus.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                _playerSelectionStatus.Gravity = GravityFlags.Center;
                row.AddView(_playerSelectionStatus);
                // The scroll view has no child yet, so GetSelection returns an empty list and the
                // count starts at 0.
                UpdatePlayerSelectionStatus();

                ExtraTextView txtComputers = GetTextView();
                txtComputers.Text = Context.GetString(Resource.String.new_online_game_choose_computer);
                txtComputers.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent)
                {
                    TopMargin = Tools.GetPixelSize(30)
                };

                txtComputers.Gravity = GravityFlags.Center;
                layout.AddView(txtComputers);

                _computerLevelRow = new RelativeLayout(Context);
                _computerLevelRow.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                // Needs _computerLevelRow to exist first, because the built row is added into it.
                BuildComputerLevelSelectionRow();
                layout.AddView(_computerLevelRow);


                row = new LinearLayout(Context);
                layout.AddView(row);

                MyButton btnOk = new MyButton(Context);
                btnOk.Text = Context.Resources.GetString(Resource.String.online_dialog_start);
                btnOk.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent)
                {
                    TopMargin = Tools.GetPixelSize(15),
                    BottomMargin = Tools.GetPixelSize(15),
                    LeftMargin = Tools.GetPixelSize(200),
                    RightMargin = Tools.GetPixelSize(200)
                };

                btnOk.Click += StartClick;
                row.AddView(btnOk);

                // Clears the flag before the first call; with the flag still true the loop would
                // end after its first request without updating the list.
                _stopPollingJoinedPlayers = false;
                StartPollingJoinedPlayers();
            }
            else
            {
                // Joiner screen: status label with the status text and spinner stacked in the
                // centre of one cell, plus a leave button.
                row = new LinearLayout(Context) { Orientation = Orientation.Horizontal };
                layout.AddView(row);
                ExtraTextView tvStatus = GetTextView();
                tvStatus.LayoutParameters = lp;
                tvStatus.Text = Context.Resources.GetString(Resource.String.online_dialog_status);
                row.AddView(tvStatus);
                RelativeLayout layout2 = new RelativeLayout(Context);
                layout2.LayoutParameters = lp;
                row.AddView(layout2);
                this._txtGameStatus = GetTextView();
                RelativeLayout.LayoutParams rp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                rp.AddRule(LayoutRules.CenterInParent);
                _txtGameStatus.LayoutParameters = rp;
                layout2.AddView(_txtGameStatus);

                _loadingImage = new ImageView(Context);
                _loadingImage.Alpha = 0f;
                _loadingImage.SetImageResource(Resource.Drawable.progress_large_material);
                rp = new RelativeLayout.LayoutParams(Tools.GetPixelSize(60), Tools.GetPixelSize(60));
                rp.AddRule(LayoutRules.CenterInParent);
                _loadingImage.LayoutParameters = rp;
                layout2.AddView(_loadingImage);

                row = new LinearLayout(Context);
                layout.AddView(row);
                MyButton btnLeave = new MyButton(Context);
                btnLeave.Text = Context.Resources.GetString(Resource.String.alert_all_leave);
                btnLeave.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent)
                {
                    TopMargin = Tools.GetPixelSize(15),
                    BottomMargin = Tools.GetPixelSize(15),
                    LeftMargin = Tools.GetPixelSize(200),
                    RightMargin = Tools.GetPixelSize(200)
                };
                btnLeave.Click += btnLeaveClick;
                row.AddView(btnLeave);


                // Clears the flag before the first call, for the same reason as on the owner
                // screen.
                _stopPollingJoinedGameStatus = false;
                StartPollingJoinedGameStatus();
            }
        }

        /// <summary>
        /// Delegates to NewGameDialog's builder, passing the current _playerType as the only
        /// selected level, and centres the result in _computerLevelRow.
        /// </summary>
        private void BuildComputerLevelSelectionRow()
        {
            LinearLayout computerLevelRow = NewGameDialog.BuildComputerLevelSelectionRow(Context, Tools.GetPixelSize(10), String.Empty, 0, new List<ComputerPlayerType> { _playerType }, computerLevelSelectionClick, null);
            RelativeLayout.LayoutParams rp = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent)
            {
                TopMargin = Tools.GetPixelSize(10),
                BottomMargin = Tools.GetPixelSize(10)
            };
            rp.AddRule(LayoutRules.CenterInParent);
            computerLevelRow.LayoutParameters = rp;
            _computerLevelRow.AddView(computerLevelRow);
        }

        /// <summary>
        /// The sender is cast to NewGameDialog.ComputerLevelImageView to read the chosen level. The
        /// whole row is then rebuilt so that the new selection is drawn.
        /// </summary>
        private void computerLevelSelectionClick(object sender, EventArgs e)
        {
            SoundPlayer.PlayButtonClick();
            NewGameDialog.ComputerLevelImageView computerLevelImageView = (NewGameDialog.ComputerLevelImageView)sender;
            this._playerType = computerLevelImageView.ComputerPlayerType;
            _computerLevelRow.RemoveAllViews();
            BuildComputerLevelSelectionRow();
        }

        private static void SetMargins(LinearLayout.LayoutParams lp)
        {
            lp.SetMargins(Tools.GetPixelSize(20), Tools.GetPixelSize(20), Tools.GetPixelSize(20), Tools.GetPixelSize(20));
        }

        /// <summary>
        /// Shows a wait dialog while leaving. On success it clears the stored game and closes. On
        /// any failure it shows the general error and keeps both the stored game and this dialog.
        /// The wait dialog is closed in every case.
        /// </summary>
        private async void btnLeaveClick(object sender, EventArgs e)
        {
            global::Android.App.AlertDialog wait = Tools.GetPleaseWait(Context);
            try
            {
                OnlineClient onlineClient = new OnlineClient();
                await onlineClient.LeaveGame(_onlineGame.Id, LocalStorage.GetOnlinePlayer().Id);
                LocalStorage.ClearStoredOnlineGame();
                Dismiss();
            }
            catch
            {
                Tools.ShowAlert(Context, Context.Resources.GetString(Resource.String.joined_online_dialog_general_error));
            }
            finally
            {
                wait.Dismiss();
            }

        }

        /// <summary>
        /// Requires one to three ticked players. Remaining seats are filled with computer players,
        /// the three seats are shuffled and numbered, and the start request is sent.
        /// </summary>
        private async void StartClick(object sender, EventArgs e)
        {
            List<Guid> sel = GetSelection();
            if (sel.Count < 1 || sel.Count > 3)
            {
                Tools.ShowAlert(Context, Context.Resources.GetString(Resource.String.online_dialog_selectcount));
                return;
            }

            var onlineGameSettings = new OnlineGameSettings() { ComputerType = _playerType };
            // The level is saved before the request, so it is kept even when the start fails, and
            // OnCreate restores it next time.
            File.WriteAllText(LocalStorage.LastOnlineGameSettingsPath, XmlConvert.SerializeObject(onlineGameSettings));

            // OwnerToken.Value is read here; the start button is only built in owner mode, where
            // OwnerToken is not null.
            OnlineGameStart onlineGameStart = new OnlineGameStart { GameId = _onlineGame.Id, OwnerToken = _onlineGame.OwnerToken.Value, Players = new List<GameStartPlayer>() };
            foreach (Guid id in sel)
            {
                onlineGameStart.Players.Add(new GameStartPlayer { PlayerId = id });
            }
            // With one ticked player this adds two computer seats, each with a fresh Guid and the
            // current level, for three seats in all.
            while (onlineGameStart.Players.Count < 3)
            {
                onlineGameStart.Players.Add(new GameStartPlayer { AILevel = (int)_playerType, PlayerId = Guid.NewGuid() });
            }

            // Sorting by a new Guid per seat gives a random order, for example [A, C1, C2] may
            // become [C2, A, C1].
            onlineGameStart.Players = onlineGameStart.Players.OrderBy(x => Guid.NewGuid()).ToList();

            // Positions run from 1 to 3 in the shuffled order, so in the example above C2 gets 1,
            // A gets 2 and C1 gets 3.
            for (Int32 i = 1; i <= 3; ++i)
            {
                onlineGameStart.Players[i - 1].Position = i;
            }

            global::Android.App.AlertDialog wait = Tools.GetPleaseWait(Context);

            try
            {
                OnlineClient client = new OnlineClient();
                await client.StartGame(onlineGameStart);
                // Dismiss runs first, which stops polling, and the caller's StartOnlineGame
                // handler then takes over.
                Dismiss();
                StartOnlineGame?.Invoke();
            }
            catch
            {
                Tools.ShowAlert(Context, Context.Resources.GetString(Resource.String.joined_online_dialog_general_error));
            }
            finally
            {
                wait.Dismiss();
            }

        }

        /// <summary>
        /// Set by the caller and invoked when the owner's start succeeds or when the joiner's poll
        /// sees Started. When it is null, nothing happens.
        /// </summary>
        public Action StartOnlineGame { get; set; }

        /// <summary>
        /// Reads the Ids back from the list by child position. It depends on each row keeping the
        /// CheckBox at index 0 and the ExtraTextView with the Id string at index 1, and returns an
        /// empty list before the first poll builds the list.
        /// </summary>
        private List<Guid> GetSelection()
        {
            List<Guid> sel = new List<Guid>();
            if (_playerScrollView.ChildCount > 0)
            {
                LinearLayout list = (LinearLayout)_playerScrollView.GetChildAt(0);
                for (int i = 0; i < list.ChildCount; ++i)
                {
                    if (((CheckBox)((ViewGroup)list.GetChildAt(i)).GetChildAt(0)).Checked)
                    {
                        ExtraTextView txt = ((ExtraTextView)((ViewGroup)list.GetChildAt(i)).GetChildAt(1));
                        sel.Add(Guid.Parse(txt.CustomData));
                    }
                }
            }
            return sel;

        }

        private void UpdatePlayerSelectionStatus()
        {
            // The resource string is used as a format string, with the ticked count as its only
            // argument.
            _playerSelectionStatus.Text = String.Format(Context.Resources.GetString(Resource.String.new_game_dialog_players_selected), GetSelection().Count);
        }

        /// <summary>
        /// The first call creates the list. Later calls keep existing rows, so ticks survive each
        /// poll, remove rows whose Id the server no longer returns, and append new players. For
        /// example, if rows A and B are shown and the server returns B and C, A is removed, B keeps
        /// its tick and C is added.
        /// </summary>
        private void UpdatePlayersList(List<JoinedOnlinePlayer> players, ScrollView v)
        {
            LinearLayout list;
            List<string> ids = new List<string>();
            if (v.ChildCount == 0)
            {
                list = new LinearLayout(Context) { Orientation = Orientation.Vertical };
                v.AddView(list);
            }
            else
            {
                list = (LinearLayout)v.GetChildAt(0);
                // Walks backwards so that RemoveViewAt never shifts a row that has not been
                // visited yet.
                for (int i = list.ChildCount - 1; i >= 0; --i)
                {
                    string pId = ((ExtraTextView)((ViewGroup)list.GetChildAt(i)).GetChildAt(1)).CustomData;
                    // Removal only checks that the Id is present, so a listed player who now has a
                    // Position keeps its row.
                    if (!players.Any(x => x.Id == Guid.Parse(pId)))
                    {
                        list.RemoveViewAt(i);
                    }
                    else
                    {
                        ids.Add(pId);
                    }
                }
            }

            // Only players without a Position get new rows, and Ids already shown are skipped so
            // no player appears twice.
            foreach (JoinedOnlinePlayer player in players.Where(x => x.Position == null))
            {
                if (!ids.Contains(player.Id.ToString()))
                {
                    LinearLayout row = new LinearLayout(Context) { Orientation = Orientation.Horizontal };
                    list.AddView(row);

                    CheckBox chkSelected = new CheckBox(Context);
                    chkSelected.Click += chkSelectedClick;
                    row.AddView(chkSelected);

                    ExtraTextView txtName = GetTextView();
                    txtName.CustomData = player.Id.ToString();
                    txtName.Text = player.Nickname;
                    txtName.TextDirection = TextDirection.Locale;
                    // Tapping the name toggles the box in code and refreshes the count, because
                    // setting Checked directly does not raise the box's Click.
                    txtName.Click += (s, e) =>
                    {
                        chkSelected.Checked = !chkSelected.Checked;
                        chkSelectedClick(s, e);
                    };
                    txtName.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent)
                    {
                        MarginStart = Tools.GetPixelSize(10)
                    };
                    row.AddView(txtName);
                }
            }

        }

        /// <summary>
        /// Any tick change only needs the count refreshed; the selection itself is read again from
        /// the views on start.
        /// </summary>
        private void chkSelectedClick(object sender, EventArgs e)
        {
            UpdatePlayerSelectionStatus();
        }

        /// <summary>
        /// Asks once for the joiner's game status. Unless stopped, it waits three seconds and calls
        /// itself again, so there is at most one request at a time. The stop flag is only checked
        /// after the await, so a request that finishes after Dismiss is dropped.
        /// </summary>
        private async void StartPollingJoinedGameStatus()
        {
            try
            {
                // The spinner replaces the status text while the request runs.
                _loadingImage.Alpha = 1f;
                _loadingImage.StartAnimation(new Android.Views.Animations.RotateAnimation(0f, 360f, Dimension.RelativeToSelf, 0.5f, Dimension.RelativeToSelf, 0.5f) { RepeatCount = Animation.Infinite, Duration = 1000 });
                _txtGameStatus.Visibility = ViewStates.Gone;
                OnlineClient client = new OnlineClient();
                GameStatusResult res = await client.GameStatus(_onlineGame.Id, LocalStorage.GetOnlinePlayer().Id);
                // Started means the host has started the game. The dialog closes and hands over to
                // StartOnlineGame, and polling stops.
                if (res.Status == GameStatusResultEnum.Started && !_stopPollingJoinedGameStatus)
                {
                    Dismiss();
                    StartOnlineGame?.Invoke();
                    _stopPollingJoinedGameStatus = true;
                }
                else
                {
                    // Any other status is shown as text. The three-second wait runs on the thread
                    // pool before the next call.
                    if (!_stopPollingJoinedGameStatus)
                    {
                        _txtGameStatus.Text = GetJoinedGameStatusText(res.Status);
                        _loadingImage.Alpha = 0f;
                        _loadingImage.Animation.Cancel();
                        _txtGameStatus.Visibility = ViewStates.Visible;
                        // The flag is not checked again after the wait, so a Dismiss during the
                        // wait still lets one more request go out, and its result is then ignored.
                        await Task.Run(() => { Task.Delay(3000).Wait(); });
                        StartPollingJoinedGameStatus();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any error ends the loop for good: no later poll is scheduled, and the last
                // status text is shown again next to the alert.
                global::Android.Util.Log.Error("OnlineClient.GameStatus", ex.Message + " " + ex.StackTrace);
                Tools.ShowAlert(Context, Context.Resources.GetString(Resource.String.joined_online_dialog_general_error));
                _loadingImage.Animation.Cancel();
                _loadingImage.Alpha = 0f;
                _txtGameStatus.Visibility = ViewStates.Visible;
            }

        }

        /// <summary>
        /// Maps each status to a message, and any status not listed falls to the generic
        /// no-information text.
        /// </summary>
        private string GetJoinedGameStatusText(GameStatusResultEnum res)
        {
            switch (res)
            {
                case GameStatusResultEnum.NotStarted:
                    return Context.Resources.GetString(Resource.String.waiting_for_selection);
                case GameStatusResultEnum.Aborted:
                    return Context.Resources.GetString(Resource.String.game_not_found_selection);
                case GameStatusResultEnum.StartedWithoutYou:
                    return Context.Resources.GetString(Resource.String.left_game_selection);
                default:
                    return Context.Resources.GetString(Resource.String.no_information_selection);
            }
        }

        /// <summary>
        /// Same single-request loop as the joiner's: it requests the list with the owner token,
        /// stops if the flag was set during the await, and otherwise refreshes the list and count,
        /// waits three seconds and calls itself.
        /// </summary>
        private async void StartPollingJoinedPlayers()
        {
            try
            {
                _loadingImage.Alpha = 1f;
                _loadingImage.StartAnimation(new Android.Views.Animations.RotateAnimation(0f, 360f, Dimension.RelativeToSelf, 0.5f, Dimension.RelativeToSelf, 0.5f) { RepeatCount = Animation.Infinite, Duration = 1000 });
                OnlineClient client = new OnlineClient();
                List<JoinedOnlinePlayer> players = await client.GetJoinedPlayers(_onlineGame.Id, _onlineGame.OwnerToken.Value);
                if (!_stopPollingJoinedPlayers)
                {
                    _loadingImage.Alpha = 0f;
                    _loadingImage.Animation.Cancel();

                    UpdatePlayersList(players, _playerScrollView);
                    UpdatePlayerSelectionStatus();

                    await Task.Run(() => { Task.Delay(3000).Wait(); });
                    StartPollingJoinedPlayers();
                }
            }
            catch (Exception ex)
            {
                // An error ends polling for good; the list keeps its last state and the owner can
                // still press start.
                global::Android.Util.Log.Error("OnlineClient.GetJoinedPlayers", ex.Message + " " + ex.StackTrace);
                Tools.ShowAlert(Context, Context.Resources.GetString(Resource.String.joined_online_dialog_general_error));
                _loadingImage.Animation.Cancel();
                _loadingImage.Alpha = 0f;
            }
        }

        /// <summary>
        /// No request is cancelled; each loop simply stops at its next flag check after an await.
        /// </summary>
        private void StopPollingGameStatus()
        {
            this._stopPollingJoinedPlayers = true;
            this._stopPollingJoinedGameStatus = true;
        }

        /// <summary>
        /// A MyTextView with a string slot, used in list rows to carry the player's Id as text for
        /// GetSelection and UpdatePlayersList.
        /// </summary>
        private class ExtraTextView : MyTextView
        {
            public String CustomData { get; set; }
            public ExtraTextView(Context context) : base(context)
            {
            }
        }
    }
}
