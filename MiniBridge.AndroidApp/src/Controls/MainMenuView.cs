/*
 * Builds the main menu as a vertical column with a title and five buttons: offline game, online
 * game, settings, rules and language. When a saved game file exists, the offline button asks
 * whether to start fresh or resume, and it reports the choice through StartOfflineGameClick or
 * ResumeOfflineGameClick. The online button runs a chain of dialogs: a disclaimer if not yet
 * agreed to, a server check of any stored game, a nickname dialog that verifies or creates the
 * online player, then the game selection dialog, which receives StartOnlineGameClick. Server
 * failures are logged and shown as an alert.
 */
using Android.App;
using MiniBridge.Core.Model;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using System.IO;

namespace MiniBridge.AndroidApp.Controls
{
    public class MainMenuView : LinearLayout
    {
        /// <summary>
        /// Passed through Tools.GetPixelSizeHorizontal, as is ButtonTextSize, so button width and
        /// text size scale the same way.
        /// </summary>
        private const int ButtonWidth = 550;
        private const int ButtonTextSize = 40;
        /// <summary>
        /// Callbacks set by the host; each is invoked with ?. so an unset one is skipped.
        /// </summary>
        public Action StartOfflineGameClick;
        public Action ResumeOfflineGameClick;
        public Action StartOnlineGameClick;

        private TextView GetTextView()
        {
            var tv = new MyTextView(Context);
            tv.SetTextSize(ComplexUnitType.Px, Tools.GetPixelSizeHorizontal(120));
            tv.TextAlignment = TextAlignment.Center;
            return tv;
        }

        public MainMenuView(Context context)
            : base(context)
        {
            this.Orientation = Android.Widget.Orientation.Vertical;

           // One height shared by all five buttons.
           var buttonHeight = Tools.GetPixelSizeVertical(140);

            var tvTitle = GetTextView();
            tvTitle.Text = this.Resources.GetString(Resource.String.app_title);
            tvTitle.LayoutParameters = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
            {
                Gravity = GravityFlags.Center,
                TopMargin = Tools.GetPixelSize(100),
                BottomMargin = Tools.GetPixelSize(100),
            };
            this.AddView(tvTitle);

            var btnStart = new BlackBorderButton(Context)
            {
                Text = this.Resources.GetString(Resource.String.main_menu_start_game),
                LayoutParameters = new LayoutParams(Tools.GetPixelSizeHorizontal(ButtonWidth), buttonHeight)
                {
                    Gravity = GravityFlags.Center,
                    BottomMargin = Tools.GetPixelSize(20),
                },
            };
            btnStart.Click += StartTheGameClick;
            btnStart.SetTextSize(ComplexUnitType.Px, Tools.GetPixelSizeHorizontal(ButtonTextSize));
            this.AddView(btnStart);


            // The 400 bottom margin below this button separates the two game buttons from the
            // settings, rules and language group.
            var btnOnline = new BlackBorderButton(Context)
            {
                Text = this.Resources.GetString(Resource.String.main_menu_start_online_game),
                LayoutParameters = new LayoutParams(Tools.GetPixelSizeHorizontal(ButtonWidth), buttonHeight)
                {
                    Gravity = GravityFlags.Center,
                    BottomMargin = Tools.GetPixelSize(400),
                },
            };
            btnOnline.Click += OnlineGameClick;
            btnOnline.SetTextSize(ComplexUnitType.Px, Tools.GetPixelSizeHorizontal(ButtonTextSize));
            this.AddView(btnOnline);

            var btnSettings = new BlackBorderButton(Context)
            {
                Text = this.Resources.GetString(Resource.String.main_menu_settings),
                LayoutParameters = new LayoutParams(Tools.GetPixelSizeHorizontal(ButtonWidth), buttonHeight)
                {
                    Gravity = GravityFlags.Center,
                    BottomMargin = Tools.GetPixelSize(20),
                },
            };
            btnSettings.SetTextSize(ComplexUnitType.Px, Tools.GetPixelSizeHorizontal(ButtonTextSize));
            btnSettings.Click += btnSettingsClick;
            this.AddView(btnSettings);

            var btnRules = new BlackBorderButton(Context)
            {
                Text = this.Resources.GetString(Resource.String.main_menu_rules),
                LayoutParameters = new LayoutParams(Tools.GetPixelSizeHorizontal(ButtonWidth), buttonHeight)
                {
                    Gravity = GravityFlags.Center,
                    BottomMargin = Tools.GetPixelSize(20),
                },
            };
            btnRules.SetTextSize(ComplexUnitType.Px, Tools.GetPixelSizeHorizontal(ButtonTextSize));
            btnRules.Click += BtnRules_Click;
            this.AddView(btnRules);

            var btnLanguage = new BlackBorderButton(Context)
            {
                Text = this.Resources.GetString(Resource.String.main_menu_language),
                LayoutParameters = new LayoutParams(Tools.GetPixelSizeHorizontal(ButtonWidth), buttonHeight)
                {
                    Gravity = GravityFlags.Center,
                    BottomMargin = Tools.GetPixelSize(20),
                },
            };
            btnLanguage.SetTextSize(ComplexUnitType.Px, Tools.GetPixelSizeHorizontal(ButtonTextSize));
            // The context must be an Activity, because the button is registered for a context menu
            // that its click then opens.
            btnLanguage.Click += BtnLanguage_Click;
            ((Activity)context).RegisterForContextMenu(btnLanguage);            
            this.AddView(btnLanguage);
        }

        private void BtnLanguage_Click(object? sender, EventArgs e)
        {
            ((Activity)this.Context).OpenContextMenu((Button)sender);
        }

        private void BtnRules_Click(object? sender, EventArgs e)
        {
            var rd = new RulesDialog(Context);
            rd.Show();
        }

        private void btnSettingsClick(object? sender, EventArgs e)
        {
            var intent = new Intent(Context, typeof(SettingsActivity));
            Context.StartActivity(intent);
        }

        /// <summary>
        /// A file at LastGamePath means a saved offline game. The positive button starts a new
        /// game, the negative one resumes the saved one, and dismissing the box does neither.
        /// </summary>
        private void StartTheGameClick(object? sender, EventArgs e)
        {
            if (File.Exists(LocalStorage.LastGamePath))
            {
                var dlg = new Android.App.AlertDialog.Builder(Context)
                    .SetMessage(Resources.GetString(Resource.String.main_menu_start_game_messageBox))
                    .SetPositiveButton(Resource.String.general_continue, (s, ex) =>
                    {
                        this.StartOfflineGameClick?.Invoke();
                    })
                    .SetNegativeButton(Resource.String.general_resume, (s, ex) =>
                    {
                        this.ResumeOfflineGameClick?.Invoke();
                    });
                dlg.Show();
            }
            else
            {
                this.StartOfflineGameClick?.Invoke();
            }
        }

        /// <summary>
        /// Agreeing to the disclaimer calls OnAgree, which records the agreement and calls this
        /// method again with a null sender.
        /// </summary>
        private void OnlineGameClick(object? sender, EventArgs e)
        {
            if (LocalStorage.OnlineDisclaimerAgreementExists == false)
            {
                var dlg = new OnlineDisclaimerDialog(Context);
                dlg.OnAgree = OnAgree;
                dlg.Show();
            }
            else
            {
                ShowOnlineGameOptions();
            }
        }

        /// <summary>
        /// This is async void, but every awaited call sits inside the try, whose catch logs the
        /// error, alerts and returns. A stored game the server still knows leads to the resume
        /// prompt and an early return. No stored player or game, or a game the server no longer
        /// returns, falls through to the nickname dialog.
        /// </summary>
        private async void ShowOnlineGameOptions()
        {
            var op = LocalStorage.GetOnlinePlayer();
            if (op != null)
            {
                var og = LocalStorage.GetOnlineGame();
                if (og != null)
                {
                    // This indicator is not cancelable; the finally dismisses it on every path,
                    // including the early returns.
                    var p = Tools.GetPleaseWait(Context, cancelable: false);
                    try
                    {
                        var client = new Core.OnlineClient();
                        var returnedGame = await client.GetGame(og.Id);
                        if (returnedGame != null)
                        {
                            var dlg = new Android.App.AlertDialog.Builder(Context)
                            .SetMessage(Resources.GetString(Resource.String.main_menu_start_game_messageBox))
                            .SetPositiveButton(Resource.String.general_continue, (s, ex) =>
                            {
                                // Starting over aborts the old game on the server only when an
                                // owner token is stored, in a background task that is not awaited.
                                // The stored game is then cleared and this method runs again for
                                // the new state.
                                if (og.OwnerToken != null)
                                {
                                    System.Threading.Tasks.Task.Run(() =>
                                    {
                                        new Core.OnlineClient().AbortGame(og.Id, og.OwnerToken.Value);
                                    });
                                }
                                LocalStorage.ClearStoredOnlineGame();
                                ShowOnlineGameOptions();
                            })
                            .SetNegativeButton(Resource.String.general_resume, async (s, ex) =>
                            {
                                // Resuming checks whether the stored game has already begun. If it
                                // has, the host is told to start at once; if not, the status
                                // dialog is shown and given the same start callback.
                                var g = new OnlineGameStatusDialog(Context, new NewOnlineGameSettings()
                                {
                                    GameLength = og.GameLength,
                                });
                                if (await g.GameAlreadyStarted())
                                {
                                    this.StartOnlineGameClick?.Invoke();
                                }
                                else
                                {
                                    g.StartOnlineGame = this.StartOnlineGameClick;
                                    g.Show();
                                }
                            });
                            // Show returns the dialog, so its window can drop the dimming behind
                            // it.
                            dlg.Show().Window.ClearFlags(WindowManagerFlags.DimBehind);

                            return;
                        }
                        else
                        {
                            // The server returned no game, so the local record is dropped and the
                            // nickname dialog follows.
                            LocalStorage.ClearStoredOnlineGame();
                        }
                    }
                    catch (Exception ex)
                    {
                        Android.Util.Log.Error("OnlineClient.CreateGame", ex.Message + ' ' + ex.StackTrace);
                        Tools.ShowAlert(Context, Context.Resources.GetString(Resource.String.general_error_msg));
                        return;
                    }
                    finally
                    {
                        p.Dismiss();
                    }
                }
            }

            // A stored player's nickname is prefilled, so confirming it unchanged takes the reuse
            // path in OnlineNickNameSelected.
            var nicknameDialog = new CreateOnlineNicknameDialog(Context);
            nicknameDialog.NicknameSelected += OnlineNickNameSelected;

            if (op != null)
            {
                nicknameDialog.SetNickName(op.Nickname);
            }

            nicknameDialog.Show();
        }

        private void ShowOnlineGameSelection()
        {
            var dlg = new OnlineGameSelectionDialog(Context);
            dlg.StartOnlineGame = this.StartOnlineGameClick;
            dlg.Show();
        }

        /// <summary>
        /// With an unchanged nickname, this first checks that the stored player still exists on the
        /// server; if so, it goes straight to game selection. A new nickname, or a stored player
        /// the server no longer returns, leads to creating a player. The nickname dialog closes
        /// only on success, so after an error it stays open for another try.
        /// </summary>
        private async void OnlineNickNameSelected(CreateOnlineNicknameDialog dlg, string nickname)
        {
            var op = LocalStorage.GetOnlinePlayer();

            if (op != null && op.Nickname == nickname)
            {
                // This indicator is dismissed in finally before the creation step opens its own.
                var p = Tools.GetPleaseWait(Context, cancelable: false);
                try
                {
                    var client = new Core.OnlineClient();
                    var returnedPlayer = await client.GetPlayer(op.Id);
                    if (returnedPlayer != null)
                    {
                        dlg.Dismiss();
                        ShowOnlineGameSelection();
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Android.Util.Log.Error("OnlineClient.GetPlayer", ex.Message + ' ' + ex.StackTrace);
                    Tools.ShowAlert(Context, Context.Resources.GetString(Resource.String.general_error_msg));
                    // A failed lookup stops here rather than falling through to player creation.
                    return;
                }
                finally
                {
                    p.Dismiss();
                }
            }
            var progress = Tools.GetPleaseWait(Context, cancelable: false);
            try
            {
                var client = new Core.OnlineClient();
                // The server assigns the id, and it is stored with the nickname that the
                // unchanged-nickname check above compares against.
                var playerId = await client.CreatePlayer(nickname);
                LocalStorage.StoreOnlinePlayer(new OnlinePlayer()
                {
                    Id = playerId,
                    Nickname = nickname,
                });
                dlg.Dismiss();
                ShowOnlineGameSelection();
            }
            catch (Exception ex)
            {
                Android.Util.Log.Error("OnlineClient.CreatePlayer", ex.Message + ' ' + ex.StackTrace);
                Tools.ShowAlert(Context, Context.Resources.GetString(Resource.String.general_error_msg));
            }
            finally
            {
                progress.Dismiss();
            }
        }

        /// <summary>
        /// Re-entering OnlineGameClick with no sender re-checks the agreement flag after recording
        /// it.
        /// </summary>
        private void OnAgree(OnlineDisclaimerDialog dlg)
        {
            dlg.Dismiss();
            LocalStorage.MarkDisclaimerAgreement();
            this.OnlineGameClick(null, System.EventArgs.Empty);
        }
    }
}
