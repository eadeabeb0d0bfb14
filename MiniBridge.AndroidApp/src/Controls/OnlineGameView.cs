/*
 * Runs a card game against a server through the RemoteGame callbacks. Bids and cards from the
 * local human are posted to the server before they take effect, and so are those of computer
 * players when this device hosts. Bids and cards of remote players, and of computer players on a
 * guest, are fetched by polling round info. The constructor attaches the callbacks to the rounds
 * that already exist, and NewRound attaches them to each later round; when this device hosts,
 * NewRound also reports the round start to the server. The polling loops share the
 * StopOnlinePolling flag, and every abort or finish reply goes through IsGameAbortedFinished.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using MiniBridge.Core.Model.Online;
using MiniBridge.Core.Model;
using MiniBridge.Core;
using Newtonsoft.Json.Linq;

namespace MiniBridge.AndroidApp.Controls
{
    public class OnlineGameView : GameView
    {
        /// <summary>
        /// The game passed in must be a RemoteGame, because the RemoteGame property casts to it.
        /// LocalStorage must already hold the online game, since its Id and OwnerToken are copied
        /// here. GetRemoteRound is only attached on a guest, which is the side that rebuilds rounds
        /// from the server.
        /// </summary>
        public OnlineGameView(Context context, Game game) : base(context, game)
        {
            OnlineGame onlineGame = LocalStorage.GetOnlineGame();
            RemoteGame.OnlineId = onlineGame.Id;
            RemoteGame.OwnerToken = onlineGame.OwnerToken;
            RemoteGame.StartWaitForOnlineRound = StartWaitForOnlineRound;
            RemoteGame.EndWaitForOnlineRound = EndWaitForOnlineRound;
            if (!RemoteGame.Hosted) RemoteGame.GetRemoteRound = GetRemoteRound;
            RemoteGame.Rounds.ForEach(x=>
            {
                x.PreBidSet = PreBidSet;
                x.AfterBidSet = AfterBidSet;
            });
        }

        /// <summary>
        /// A null value means no round-wait dialog is showing. The field is only read and written
        /// inside RunOnUiThread callbacks.
        /// </summary>
        AlertDialog _pleaseWaitForRemoteRound = null;

        /// <summary>
        /// Milliseconds between two server checks for a pending bid.
        /// </summary>
        const int BidCheckInterval = 1500;

        /// <summary>
        /// Clears the field after dismissing, so a later StartWaitForOnlineRound can show a new
        /// dialog.
        /// </summary>
        private void EndWaitForOnlineRound(RemoteGame g)
        {
            MainApplication.CurrentActivity?.RunOnUiThread(() =>
            {
                _pleaseWaitForRemoteRound?.Dismiss();
                _pleaseWaitForRemoteRound = null;
            });

        }

        private void StartWaitForOnlineRound(RemoteGame g)
        {
            MainApplication.CurrentActivity?.RunOnUiThread(() =>
            {
                // The null check keeps a second wait dialog from stacking on the first. An
                // abandoned game shows no dialog.
                if (_pleaseWaitForRemoteRound == null && !RemoteGame.Abandoned)
                {
                    _pleaseWaitForRemoteRound = Tools.GetPleaseWait(this.Context, this.Context.Resources.GetString(Resource.String.please_wait_for_next_round_from_online), true, true);
                    _pleaseWaitForRemoteRound.SetCanceledOnTouchOutside(false);
                    // Cancelling the wait leaves the game and returns to the main menu.
                    _pleaseWaitForRemoteRound.CancelEvent += BackToMainMenuEvent;
                }
            });
        }

        /// <summary>
        /// Setting the flag ends the polling loops at their next check. Abandoned keeps wait
        /// dialogs and error handlers from acting after the view is gone.
        /// </summary>
        protected override void OnDetachedFromWindow()
        {
            StopOnlinePolling = true;
            this.RemoteGame.Abandoned = true;
            base.OnDetachedFromWindow();
        }

        /// <summary>
        /// Returns true when the bid for this hand must come from the server rather than be asked
        /// for locally. That applies to remote players always, and to computer players only on a
        /// guest, because the host computes its computer bids itself and posts them through
        /// PreBidSet.
        /// </summary>
        protected override bool ExtraBidCheck(Game g, Round r, Hand h, int playerIndex)
        {
            if (h.Player is RemotePlayer || (h.Player is ComputerPlayer && !RemoteGame.Hosted))
            {
                StopOnlinePolling = false;
                //we need to ask the server for this bid
                AlertDialog wait = Tools.GetPleaseWait(this.Context, string.Format(this.Context.Resources.GetString(Resource.String.waiting_for_player_0_s_bid_from_online), h.Player.DisplayName), true, true);
                wait.SetCanceledOnTouchOutside(false);
                wait.CancelEvent += BackToMainMenuEvent;
                // The loop runs off the UI thread and fetches the whole round every
                // BidCheckInterval ms until the player's bid appears, polling is stopped, or an
                // error occurs.
                Task.Run(() =>
                {
                    try
                    {
                        while (true)
                        {
                            Round nr = GetRemoteRound(this.RemoteGame, g.Rounds.Count);
                            try
                            {
                                // The flag is checked after the request returns, so a stop that
                                // happened during the request throws away the result.
                                if (StopOnlinePolling) return;

                                Hand p = nr.Hands.First(x => x.Player.Guid == h.Player.Guid);
                                if (p.Bid.HasValue)
                                {
                                    // The flag is set before the UI update is posted, so no later
                                    // iteration acts on the same bid. On the UI thread, GetBids is
                                    // called to carry on with bidding only when SetPlayerBid
                                    // returns true.
                                    StopOnlinePolling = true;
                                    //we have our value.
                                    MainApplication.CurrentActivity?.RunOnUiThread(() =>
                                    {
                                        //we need to update the bidlist
                                        if (r.SetPlayerBid(playerIndex, p.Bid.Value, true)) GetBids(g, r);
                                    });
                                    break;
                                }
                                else
                                {
                                    Task.Delay(BidCheckInterval).Wait();
                                }
                            }
                            catch (Exception ex)
                            {
                                Android.Util.Log.Error("ExtraBidCheck", ex.Message + " " + ex.StackTrace);
                                // Ends the poll and returns to the menu with a server error, unless
                                // an abort or finish, or leaving the view, already ended the game.
                                MainApplication.CurrentActivity?.RunOnUiThread(() =>
                                {
                                    if (RemoteGame.Abandoned) return;
                                    this.BackToMainMenuEvent(this, EventArgs.Empty);
                                    Tools.ShowServerError(this.Context);
                                });
                                return;
                            }
                        }
                    }
                    finally
                    {
                        // Runs on every exit from the loop: bid found, polling stopped, or error.
                        wait.Dismiss();
                    }
                });

                return true;
            }
            return false;
        }

        /// <summary>
        /// Asks the server to clear the board of the current round, which is identified by
        /// Game.Rounds.Count, for the trick won by h.Player, sending the Guid of player 0. On an
        /// abort or a finish, base.OnTrick is skipped.
        /// </summary>
        protected override void OnTrick(int winnerIndex, Round r, Hand h)
        {
            var cleanupResult = new OnlineClient().CleanupBoard(this.RemoteGame.OnlineId, this.Game.Players[0].Guid, this.Game.Rounds.Count, h.Player.Guid);
            if (cleanupResult == CleanupBoardResultEnum.GameAborted)
            {
                IsGameAbortedFinished(new GameAbortedReply());
                return;
            }
            else if (cleanupResult == CleanupBoardResultEnum.GameFinished)
            {
                IsGameAbortedFinished(new GameFinishedReply());
                return;
            }
            else if (cleanupResult != CleanupBoardResultEnum.Ok)
            {
                // Any result other than Ok shows the raw status and returns to the menu
                // when dismissed. base.OnTrick still runs afterwards.
                var al = Tools.ShowAlert(this.Context, "Cleanupboard - " + cleanupResult.ToString());
                al.DismissEvent += this.BackToMainMenuEvent;
            }
            base.OnTrick(winnerIndex, r, h);
        }

        /// <summary>
        /// Throws InvalidCastException if the game is not a RemoteGame.
        /// </summary>
        public RemoteGame RemoteGame => (RemoteGame)this.Game;

        /// <summary>
        /// One flag shared by the bid loop, the card polling, OnDetachedFromWindow and
        /// IsGameAbortedFinished.
        /// </summary>
        private bool StopOnlinePolling { get; set; } = false;

        /// <summary>
        /// Blocks the calling thread until the server answers, then rebuilds a Round from the JSON
        /// reply. It returns null for any status other than Ok.
        /// </summary>
        private Round GetRemoteRound(Game g, int roundIndex)
        {
            OnlinePlayer lp = LocalStorage.GetOnlinePlayer();
            var res = Task.Run(() => new OnlineClient().RoundInfo(RemoteGame.OnlineId, lp.Id, roundIndex)).Result;

            if (res.Status == RoundInfoResultEnum.Ok)
            {
                Round nr = new Round(g.GameLength);
                // The card count of the round that was asked for.
                nr.StartCardCount = nr.GetStartCardCountOnRoundIndex(roundIndex);
                JObject o = JObject.Parse(res.JsonData);
                // The server's startPosition becomes the round's start player, and
                // currentStartPosition becomes the active hand.
                nr.CurrentStartPlayerIndex = o["startPosition"].Value<int>();
                nr.CurrentActiveHandIndex = o["currentStartPosition"].Value<int>();
                nr.TrumpSuite = (CardSuite)Enum.Parse(typeof(CardSuite), o["trumpCardSuite"].Value<string>());
                // A trump card is built only when trumpCardType is present and not empty;
                // otherwise the round gets just a trump suit.
                if (o["trumpCardType"] != null && o["trumpCardType"].ToString().Length > 0)
                {
                    nr.TrumpCard = new Card(nr.TrumpSuite, (CardType)Enum.Parse(typeof(CardType), o["trumpCardType"].Value<string>()));
                }
                nr.Hands = new List<Hand>();
                var serverPlayers = o["players"].Values();
                // A hand is created for every game player in game order first, so server players
                // can be matched by Guid. First throws if the server lists a Guid the game does
                // not have.
                foreach (Player item in g.Players) nr.Hands.Add(new Hand() { Player = item });
                foreach (var serverPlayer in serverPlayers)
                {
                    Guid pId = Guid.Parse(serverPlayer["playerId"].Value<string>());
                    var hand = nr.Hands.First(x => x.Player.Guid == pId);
                    // The bid stays null for a player who has not bid yet.
                    hand.Bid = serverPlayer["bid"].Value<int?>();
                    foreach (var card in serverPlayer["hand"].Values())
                        hand.Cards.Add(new Card((CardSuite)Enum.Parse(typeof(CardSuite), card["suite"].ToString()), (CardType)Enum.Parse(typeof(CardType), card["type"].ToString())));
                }
                UpdateBidList(nr);
                return nr;
            }
            else
            {
                // Abort and finish are handled on the UI thread. Other non-Ok statuses only yield
                // null.
                MainApplication.CurrentActivity?.RunOnUiThread(() =>
                {
                    if (res.Status == RoundInfoResultEnum.GameAborted)
                    {
                        IsGameAbortedFinished(new GameAbortedReply());
                    }
                    if (res.Status == RoundInfoResultEnum.GameFinished)
                    {
                        IsGameAbortedFinished(new GameFinishedReply());
                    }
                });
                return null;
            }
        }

        /// <summary>
        /// Walks the four seats in bidding order through GetPlayerIndex and appends bids up to the
        /// first missing one. For example, if seats 0 and 1 have bid, seat 2 has not and seat 3
        /// has, BidsList gets two entries.
        /// </summary>
        private void UpdateBidList(Round r)
        {
            for (int i = 0; i < 4; i++)
            {
                var p = r.Hands[r.GetPlayerIndex(i)];
                if (p.Bid.HasValue)
                    r.BidsList.Add(p.Bid.Value);
                else
                    break;
            }
        }

        protected override async void NewRound(Game g, Round r)
        {
            // Rounds created after construction also need the server-side bid check and the
            // refresh after a bid.
            r.PreBidSet = PreBidSet;
            r.AfterBidSet = AfterBidSet;
            if (RemoteGame.Hosted)
            {
                // On the host, the new round is reported to the server before play starts.
                // OwnerToken.Value throws if no owner token is stored.
                var o = OnlineClient.GetStartRoundObject(g, r);
                // This wait dialog shows no message text.
                AlertDialog wait = Tools.GetPleaseWait(this.Context, null, true, false);
                try
                {
                    var res = await Task.Run(() => { return new OnlineClient().StartRound(RemoteGame.OnlineId, RemoteGame.OwnerToken.Value, o); });
                    // On an abort, a finish or a server error, base.NewRound is skipped.
                    if (IsGameAbortedFinished(res)) return;
                    else if (!(res is OkReply)) throw new ApplicationException("StartRound status code " + res.StatusCode.ToString());
                }
                catch (Exception ex)
                {
                    // A thrown exception and a non-Ok reply both end here: the game returns to the
                    // menu and base.NewRound is skipped.
                    Android.Util.Log.Error("NewRound.StartRound", ex.Message + " " + ex.StackTrace);
                    this.BackToMainMenuEvent(this, EventArgs.Empty);
                    Tools.ShowServerError(this.Context);
                    return;
                }
                finally
                {
                    wait.Dismiss();
                }
            }
            // Reached on a guest, or on the host once the server has accepted the round.
            base.NewRound(g, r);
        }

        protected override int LocalPlayerIndex => RemoteGame.LocalPlayerIndex;

        protected override Task ComputerMove(Round r, Hand hand, Animation anim)
        {
            // Only the host's computer players are moved locally; every other non-local hand waits
            // for its card from the server.
            if (RemoteGame.Hosted && hand.Player is ComputerPlayer) return base.ComputerMove(r, hand, anim);

            // PollRemotePlayerCardMove is async void, so the polling carries on by itself after
            // this task's delegate has returned.
            return Task.Run(() =>
            {
                PollRemotePlayerCardMove(r, hand);
            });
        }

        protected override void PlayerViewSetup(PlayerView x)
        {
            // Replaces the hand's CardPicked handler so each card choice passes through
            // OnCardPicked.
            base.PlayerViewSetup(x);
            var p = x.PlayerHandView.Hand;
            p.CardPicked = this.OnCardPicked;
        }

        /// <summary>
        /// Returning false rejects the pick. The player icon's animation is cancelled first, so it
        /// must not be null. Cards of remote players, and of computer players on a guest, were
        /// already taken from the server and are accepted without posting.
        /// </summary>
        private bool OnCardPicked(Hand h, Card c, Round r)
        {
            var pv = this.PlayerViews.First(x => x.PlayerHandView.Hand == h);
            pv.PlayerIcon.Animation.Cancel();

            if (h.Player is HumanPlayer)
            {
                //here we test with the server, to see if its okay for round and bids.
                return PostPutCard(h, c);
            }
            else
            {
                if (RemoteGame.Hosted && h.Player is ComputerPlayer) return PostPutCard(h, c);

                return true;
            }
        }

        /// <summary>
        /// Calls the server synchronously and returns true only on Ok. Abort and finish go to
        /// IsGameAbortedFinished and return false. Any other result throws, which is logged and
        /// sends the game back to the menu with a server error.
        /// </summary>
        private bool PostPutCard(Hand h, Card c)
        {
            try
            {
                PutCardRequestResultEnum putRes = new OnlineClient().PutCard(RemoteGame.OnlineId, h.Player.Guid, Game.Rounds.Count , c.Suite.ToString(), c.Type.ToString());
                switch (putRes)
                {
                    case PutCardRequestResultEnum.GameAborted:
                        IsGameAbortedFinished(new GameAbortedReply());
                        break;
                    case PutCardRequestResultEnum.Ok:
                        return true;
                    default:
                        if (putRes == PutCardRequestResultEnum.GameFinished)
                            IsGameAbortedFinished(new GameFinishedReply());
                        else
                            throw new ApplicationException("Results was - " + putRes.ToString());
                        break;
                }
                return false;
            }
            catch (Exception ex)
            {
                Android.Util.Log.Error("PostPutCard", ex.Message + " " + ex.StackTrace);
                this.BackToMainMenuEvent(this, EventArgs.Empty);
                Tools.ShowServerError(this.Context);
                return false;
            }
        }

        /// <summary>
        /// Polls once, then calls itself again after CardMovePollInterval ms while no new card is
        /// found and polling is not stopped. The request uses the Guid of the player at
        /// LocalPlayerIndex.
        /// </summary>
        private async void PollRemotePlayerCardMove(Round r, Hand hand)
        {
            try
            {
                StopOnlinePolling = false;
                var res = await new OnlineClient().RoundInfo(RemoteGame.OnlineId, Game.Players[LocalPlayerIndex].Guid, Game.Rounds.Count);

                MainApplication.CurrentActivity?.RunOnUiThread(() =>
                {
                    if (res.Status == RoundInfoResultEnum.GameAborted)
                    {
                        IsGameAbortedFinished(new GameAbortedReply());
                    }
                    if (res.Status == RoundInfoResultEnum.GameFinished)
                    {
                        IsGameAbortedFinished(new GameFinishedReply());
                    }
                });

                // After an abort or a finish, polling simply ends without raising an error.
                if (res.Status == RoundInfoResultEnum.GameAborted || res.Status == RoundInfoResultEnum.GameFinished) return;

                if (res.Status != RoundInfoResultEnum.Ok) throw new ApplicationException("RoundInfo result = " + res.Status.ToString());

                // A false result means the server board holds no card beyond the local one.
                if (!RemotePlayerCardSelected(res, r, hand))
                {
                    await Task.Delay(CardMovePollInterval);
                    if (!StopOnlinePolling) PollRemotePlayerCardMove(r, hand);
                }
            }
            catch (Exception ex)
            {
                Android.Util.Log.Error("PollRemotePlayerCardMove", ex.Message + " " + ex.StackTrace);
                MainApplication.CurrentActivity?.RunOnUiThread(() =>
                {
                    this.BackToMainMenuEvent(this, EventArgs.Empty);
                    Tools.ShowServerError(this.Context);
                });
            }
        }

        const int CardMovePollInterval = 1000;

        /// <summary>
        /// Finds the next card on the server that is not yet on the local board. If the server's
        /// board has more cards than the local one, the card is taken from it at the local count.
        /// Otherwise the trick may already have been completed and moved to oldBoard. For example,
        /// with three local cards, an empty server board and four cards in oldBoard that match the
        /// first three, oldBoard[3] is played.
        /// </summary>
        private bool RemotePlayerCardSelected(RoundInfoResult res, Round r, Hand hand)
        {
            JObject o = JObject.Parse(res.JsonData);

            string boardName = "board";
            if (o[boardName].Children().Count() <= r.Board.Count)
            {
                if (o[(boardName = "oldBoard")].Children().Count() == 4 && r.Board.Count > 0)
                {
                    //check if this is the last set!
                    var boardCards = GetBoardCards(o[boardName]);
                    for (int i = 0; i < r.Board.Count; i++)
                    {
                        if (r.Board[i] != boardCards[i]) return false;
                    }
                }
                else
                    return false;
            }

            //there is a new card.
            var cards = GetBoardCards(o[boardName]);
            // The local board count is the index of the first card not yet shown locally.
            var playedCard = cards[r.Board.Count];
            MainApplication.CurrentActivity?.RunOnUiThread(() =>
            {
                // The card is played through the round's active hand on the UI thread, then the
                // game is stored.
                r.Hands[r.CurrentActiveHandIndex].PickCard(playedCard, r);
                this.StoreGame?.Invoke();
            });

            return true;
        }

        /// <summary>
        /// Card suite and type come as enum names; Enum.Parse throws on any unknown name.
        /// </summary>
        private List<Card> GetBoardCards(JToken board)
        {
            return board.Values().ToList().Select(x => new Card((CardSuite)Enum.Parse(typeof(CardSuite), x["suite"].ToString()), (CardType)Enum.Parse(typeof(CardType), x["type"].ToString()))).ToList();
        }

        /// <summary>
        /// Returns true for any abort or finish reply. The side effects happen only the first time,
        /// guarded by RemoteGame.Deleted.
        /// </summary>
        private bool IsGameAbortedFinished(ReplyBase res)
        {
            if (res is GameAbortedReply || res is GameFinishedReply)
            {
                if (!RemoteGame.Deleted)
                {
                    // Deleted is set first, so replies that arrive later, for example from both a
                    // bid poll and a card poll, do not show a second alert.
                    RemoteGame.Deleted = true;
                    this.RemoteGame.Abandoned = true;
                    // Any open round-wait dialog is closed.
                    this.RemoteGame.EndWaitForOnlineRound?.Invoke(this.RemoteGame);
                    StopOnlinePolling = true;
                    // The stored online game is removed.
                    LocalStorage.ClearStoredOnlineGame();
                    string msg = res is GameAbortedReply ? this.Context.Resources.GetString(Resource.String.abilitiy_to_play_the_game_online_is_aborted) :
                        this.Context.Resources.GetString(Resource.String.the_game_was_played_until_the_end);

                    var al = Tools.ShowAlert(this.Context, msg);
                    // A finished game leaves through GameFinishedAction when the alert is
                    // dismissed; an aborted game goes straight back to the main menu.
                    if (res is GameFinishedReply)
                    {
                        //go back to menu via the gameFinished event.
                        al.DismissEvent += this.GameFinishedAction;
                    }
                    else
                    {
                        //go back to menu via the backtomain event.
                        al.DismissEvent += this.BackToMainMenuEvent;
                    }
                }
                return true;
            }
            return false;
        }

        private void GameFinishedAction(object sender, EventArgs e)
        {
            this.OnGameFinished?.Invoke(this);
        }

        /// <summary>
        /// Runs after a bid is accepted: refreshes the bid view and stores the game.
        /// </summary>
        private void AfterBidSet(Hand h, int bid)
        {
            this.BidView.UpdateView();
            this.StoreGame?.Invoke();
        }

        /// <summary>
        /// Cancels the bid if it returns false.
        /// </summary>
        private bool PreBidSet(Hand h, int bid)
        {
            // Blocks on the server call; only Ok lets the bid through. Abort and finish are
            // handled on the UI thread. Any other status or exception is logged and sends the game
            // back to the menu, and every non-Ok path ends at return false.
            try
            {
                // Game.Rounds.Count identifies the round, the same way it does for PutCard and
                // CleanupBoard.
                var br = new OnlineClient().Bid(this.RemoteGame.OnlineId, h.Player.Guid, this.Game.Rounds.Count, bid);
                switch (br)
                {
                    case BidRequestResultEnum.Ok:
                        return true;
                    case BidRequestResultEnum.GameAborted:
                        MainApplication.CurrentActivity.RunOnUiThread(() =>
                        {
                            IsGameAbortedFinished(new GameAbortedReply());
                        });
                        break;
                    case BidRequestResultEnum.GameFinished:
                        MainApplication.CurrentActivity.RunOnUiThread(() =>
                        {
                            IsGameAbortedFinished(new GameFinishedReply());
                        });
                        break;
                    default:
                        throw new ApplicationException("unhandled BidRequestResultEnum - " + br.ToString());
                }
            }
            catch (Exception ex)
            {
                Android.Util.Log.Error("OnBidSet", ex.Message + " " + ex.StackTrace);
                MainApplication.CurrentActivity.RunOnUiThread(() =>
                {
                    this.BackToMainMenuEvent(this, EventArgs.Empty);
                    Tools.ShowServerError(this.Context);
                });
            }
            return false;
        }
    }
}
