/*
 * Builds and drives the table screen for the current round of a four-seat card game: a header,
 * four player views placed around the local player, and a middle area with the bid panel, the
 * trump display and the board. It takes over the Game's new-round and finished callbacks and the
 * current Round's active-player and trick callbacks, so play moves forward through this view.
 * Bidding goes seat by seat. Computer bids are set directly, and the loop stops at the first
 * human, who is handed to StartHumanBidAction and resumed through AfterHumanBid. Once every hand
 * has a bid, OnActivePlayerChanged either pulses a human's icon and waits for a card tap, or runs
 * the computer's card choice on a background task. After each trick a button appears; tapping it
 * continues the round, starts the next round or replays the round, and StoreGame is invoked at
 * each turn point.
 */
using System;
using System.Collections.Generic;

using Android.Content;
using Android.Widget;
using MiniBridge.Core.Model;
using Android.Views;
using Android.Views.Animations;
using System.Linq;
using Android.Runtime;
using Android.Graphics;
using Android.Graphics.Drawables;
using MiniBridge.Core.Logic;
using System.Threading.Tasks;
using Java.Util;

namespace MiniBridge.AndroidApp.Controls
{
    public class GameView : LinearLayout
	{
		public Game Game { get; }

		/// <summary>
		/// These layout fields and the placeholders below are rebuilt by UpdateView on every round,
		/// so references from an earlier round are stale.
		/// </summary>
		LinearLayout _middleLayout, _middleCenterLayout;
		TextView _topPanelText;
		BoardView _boardView;
		LinearLayout _centerTopPlaceHolder;
		RelativeLayout _centerBottomPlaceHolder;

		protected BidView BidView { get; set; }
		/// <summary>
		/// Filled by InitPlayerViews in the order bottom, left, top, right, so a list position is
		/// not a seat index.
		/// </summary>
		protected List<PlayerView> PlayerViews { get; private set; } = new List<PlayerView>();

		public GameView(Context context, Game game) : base(context)
		{
			Orientation = Orientation.Vertical;
			Game = game;
			// Plain assignment, so this view replaces any earlier handler for new rounds and game
			// end.
			Game.OnNewRound = NewRound;
			this.Game.OnFinished = GameFinished;
			UpdateView();
		}

        private void GameFinished(Game g)
        {
			OnGameFinished?.Invoke(this);
		}

        public Action<GameView> OnGameFinished { get; set; } 

		/// <summary>
		/// The Context is cast to an Activity so the rebuild, deal animation and bidding run on the
		/// UI thread; the Context must therefore be an Activity.
		/// </summary>
		protected virtual void NewRound(Game g, Round r)
		{
			((Android.App.Activity)Context).RunOnUiThread(() =>
			{
				UpdateView();
				foreach (var item in PlayerViews)
					item.PlayerHandView.AnimateToVisibility();
				SoundPlayer.PlayCardHandDeal();
				GetBids(g, r);
			});
		}

		public void ContinueBids()
			=> GetBids(this.Game, this.Game.CurrentRound);
		
		/// <summary>
		/// Hook for subclasses: returning true refreshes BidView and stops the bidding loop, and
		/// play then waits until ContinueBids is called.
		/// </summary>
		protected virtual bool ExtraBidCheck(Game g, Round r, Hand h, int playerIndex) => false;

		/// <summary>
		/// Starts at BidsList.Count so bids already placed are skipped; i is the bidding order,
		/// which GetPlayerIndex maps to a hand. For example, with two bids placed, the loop begins
		/// at i = 2 and asks the third bidder.
		/// </summary>
		protected void GetBids(Game g, Round r)
		{
			for (int i = r.BidsList.Count; i < g.Players.Count; i++)
			{
				var h = r.Hands[r.GetPlayerIndex(i)];

				if (ExtraBidCheck(g, r, h, r.GetPlayerIndex(i)))
				{
					BidView.UpdateView();
					return;
				}
				
				if (h.Player is ComputerPlayer)
				{
					// If SetPlayerBid refuses the bid, the method returns without refreshing
					// BidView or starting play.
					if (!r.SetPlayerBid(r.GetPlayerIndex(i), h.Player.BidLogic.GetBid(r, h), false))
                    {
						return;
					}
				}
				else
				{
					// The loop breaks here; AfterHumanBid calls GetBids again, which recomputes
					// its start from BidsList.Count.
					GetHumanBid(r, h);
					break;
				}
			}
			BidView.UpdateView();
			// Card play only begins once every hand has a bid, starting from the round's current
			// active hand.
			if (r.Hands.All(x => x.Bid.HasValue))
				OnActivePlayerChanged(r, r.CurrentActiveHandIndex);
		}

        private void GetHumanBid(Round r, Hand h)
        {
			// The game is stored before control is handed to the human, so a saved state resumes
			// at this waiting point.
			StoreGame?.Invoke();
			StartHumanBidAction?.Invoke(r, h);
		}

		public Action<Round, Hand> StartHumanBidAction;

		public void AfterHumanBid(Round r)
		{
			GetBids(this.Game, r);
		}

		public void UpdatePlayerViews()
		{
			PlayerViews.ForEach(x => x.PlayerHandView.Refresh());
		}

		/// <summary>
		/// Also assigns _topPanelText, which UpdateView fills with the round text right after this
		/// call returns.
		/// </summary>
		private View SetupRoundStageView(Round r)
		{
			var rl = new RelativeLayout(Context)
			{ LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent) };

			_topPanelText = new MyTextView(Context);
			_topPanelText.SetTextSize(Android.Util.ComplexUnitType.Px, Tools.GetPixelSize(48));
			_topPanelText.SetTypeface(null, TypefaceStyle.Bold);
			_topPanelText.Gravity = GravityFlags.Center;
			_topPanelText.SetPadding(Tools.GetPixelSize(10), Tools.GetPixelSize(10), Tools.GetPixelSize(10), Tools.GetPixelSize(10));

			RelativeLayout.LayoutParams p = new RelativeLayout.LayoutParams(
				ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			_topPanelText.LayoutParameters = p;
			p.AddRule(LayoutRules.CenterInParent);


			var menu = new ImageView(Context);
			menu.SetImageResource(Resource.Drawable.settings48);

			RelativeLayout.LayoutParams p2 = new RelativeLayout.LayoutParams(
				Tools.GetPixelSize(80), Tools.GetPixelSize(80));
			p2.RightMargin = Tools.GetPixelSize(30);
			p2.TopMargin = Tools.GetPixelSize(10);
			menu.LayoutParameters = p2;
			p2.AddRule(LayoutRules.AlignParentRight);

			((Android.App.Activity)Context).RegisterForContextMenu(menu);
			// The click sound plays and the handler waits 100 ms before opening the Activity's
			// context menu registered for this icon.
			menu.Click += async (s, e) =>
			{
				SoundPlayer.PlayButtonClick();
				await Task.Delay(100);
				((Android.App.Activity)Context).OpenContextMenu(menu);
			};

			rl.AddView(_topPanelText);
			rl.AddView(menu);

			return rl;
		}

		internal void ContinueGame()
		{
			OnActivePlayerChanged(Game.CurrentRound, Game.CurrentRound.CurrentActiveHandIndex);
		}

		/// <summary>
		/// A CardView at scale 110 is created in both branches because the suit icon takes its
		/// height, margins and padding from it. For example, a card height of 300 px gives an icon
		/// 200 px high.
		/// </summary>
		private View CreateTrumpView(Round r)
		{
			var ll = new LinearLayout(Context)
			{
				LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent),
				Orientation = Orientation.Vertical
			};

			int padding = Tools.GetPixelSize(10);
			ll.SetPadding(padding, padding, padding, padding);

			var trumpTitle = new MyTextView(Context);
			trumpTitle.SetSingleLine();
			trumpTitle.Text = Resources.GetString(AndroidApp.Resource.String.Trump);
			trumpTitle.SetTextSize(Android.Util.ComplexUnitType.Px, Tools.GetPixelSize(38));
			trumpTitle.SetTypeface(null, TypefaceStyle.Bold);
			trumpTitle.Gravity = GravityFlags.Center;
			trumpTitle.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent) { Gravity = GravityFlags.Center };

			View v = null;
			var c = new CardView(Context) { Scale = 110 };

			if (r.TrumpCard != null)
			{
				c.Card = r.TrumpCard;
				v = c;
				v.LayoutParameters = new RelativeLayout.LayoutParams(c.CalculatedWidth, c.CalculatedHeight);
			}
			else
			{
				var iv = new ImageView(Context);
				var p = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, Convert.ToInt32(c.CalculatedHeight / 1.5));
				p.MarginStart = c.Margin;
				p.MarginEnd = c.Margin;
				p.TopMargin = c.Margin;
				p.BottomMargin = c.Margin;
				iv.LayoutParameters = p;
				iv.SetPadding(c.Padding, c.Padding, c.Padding, c.Padding);
				v = iv;
				// Only these four suits set an image; any other TrumpSuite value leaves the
				// ImageView without one.
				switch (r.TrumpSuite)
				{
					case CardSuite.Hearts:
						iv.SetImageResource(AndroidApp.Resource.Drawable.HeartTransparent);
						break;
					case CardSuite.Spades:
						iv.SetImageResource(AndroidApp.Resource.Drawable.SpadesTransparent);
						break;
					case CardSuite.Diamonds:
						iv.SetImageResource(AndroidApp.Resource.Drawable.DiamondTransparent);
						break;
					case CardSuite.Clubs:
						iv.SetImageResource(AndroidApp.Resource.Drawable.ClubsTransparent);
						break;
				}
			}

			ll.AddView(trumpTitle);
			var rl = new RelativeLayout(Context);
			((RelativeLayout.LayoutParams)v.LayoutParameters).AddRule(LayoutRules.CenterHorizontal);
			ll.AddView(rl);
			rl.AddView(v);

			return ll;
		}

		/// <summary>
		/// Removes every child and rebuilds the whole tree for Game.CurrentRound, hooking that
		/// round's callbacks each time.
		/// </summary>
		private void UpdateView()
		{
			RemoveAllViews();

			_middleLayout = new LinearLayout(Context) { Orientation = Orientation.Horizontal };
			_middleLayout.LayoutDirection = Android.Views.LayoutDirection.Ltr;
			_middleLayout.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent) { Weight = 1 };

			// With no rounds yet, the view is left empty.
			if (Game.Rounds.Count > 0)
			{
				var r = Game.CurrentRound;
				r.OnActivePlayerChanged = OnActivePlayerChanged;

				var outerMenu = SetupRoundStageView(r);
				// The format arguments are the number of rounds so far, used as the round number,
				// and the round's starting card count.
				_topPanelText.Text = string.Format(Resources.GetText(AndroidApp.Resource.String.RoundNumberCards), Game.Rounds.Count, r.StartCardCount);

				// This handler is added with +=, while OnActivePlayerChanged and OnTrick are
				// assigned.
				r.OnBoardChanged += BoardChanged;
				r.OnTrick = OnTrick;

				PlayerView left, right, top, bottom;
				InitPlayerViews(r, out bottom, out left, out top, out right);

				_middleCenterLayout = new LinearLayout(Context) { Orientation = Orientation.Vertical };
				_middleCenterLayout.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent) { Weight = 1, Gravity = GravityFlags.CenterVertical };

				// Right-to-left direction puts the first child, BidView, on the right and the
				// trump display on its left.
				_centerTopPlaceHolder = new LinearLayout(Context)
				{
					LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent),
					LayoutDirection = Android.Views.LayoutDirection.Rtl
				};

				_middleCenterLayout.AddView(_centerTopPlaceHolder);

				BidView = new BidView(Context, r);
				_centerTopPlaceHolder.AddView(BidView);

				_centerTopPlaceHolder.AddView(CreateTrumpView(r));

				BidView.UpdateView();

				_boardView = new BoardView(Context, r, GetScreenPosition);
				_boardView.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent) { Weight = 1, Gravity = GravityFlags.CenterVertical };
				_middleCenterLayout.AddView(_boardView);


				_centerBottomPlaceHolder = new RelativeLayout(Context) { LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, Tools.GetPixelSize(120)) };
				_middleCenterLayout.AddView(_centerBottomPlaceHolder);

				//set the horizontal orientation of the player views
				if (r.StartCardCount == 1)
				{//One card orientation is different to accommodate the trump card
					top.SetFlipped(false);
					left.SetFlipped(false);
					right.SetFlipped(false);
					bottom.SetFlipped(true);
				}
				else
				{
					top.SetFlipped(true);
					left.SetFlipped(true);
					right.SetFlipped(true);
					bottom.SetFlipped(false);
				}

				// This order produces the vertical stack: header, top player, the middle row
				// (left, centre, right), and the bottom player.
				AddView(outerMenu);
				AddView(top);
				AddView(_middleLayout);
				_middleLayout.AddView(left);
				_middleLayout.AddView(_middleCenterLayout);
				_middleLayout.AddView(right);
				AddView(bottom);
			}
		}

		/// <summary>
		/// Subclasses override this to put a different hand at the bottom of the screen.
		/// </summary>
		protected virtual int LocalPlayerIndex => 0;

		/// <summary>
		/// Wraps seat numbers modulo four. For example, with LocalPlayerIndex 2, left gets hand 3,
		/// top gets hand 0 and right gets hand 1.
		/// </summary>
		private int GetNextIndex(int idx) => idx % 4;

		private void InitPlayerViews(Round round, out PlayerView bottom, out PlayerView left, out PlayerView top, out PlayerView right)
		{
			// Cleared because UpdateView calls this on every round with new views.
			PlayerViews.Clear();

			bottom = new PlayerView(Context, round.Hands[LocalPlayerIndex], PlayerHandViewPosition.Bottom)
			{ CardScale = 115 };
			bottom.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
			{ Gravity = GravityFlags.Center, BottomMargin = Tools.GetPixelSize(25) };
			// Only the bottom, local view receives card taps.
			bottom.OnCardClick = PlayerHandCardClick;
			PlayerViews.Add(bottom);
			var cardScale = 100;

			left = new PlayerView(Context, round.Hands[GetNextIndex(LocalPlayerIndex + 1)], PlayerHandViewPosition.Left)
			{ CardScale = cardScale };
			left.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
			{ Gravity = GravityFlags.CenterVertical };
			PlayerViews.Add(left);

			top = new PlayerView(Context, round.Hands[GetNextIndex(LocalPlayerIndex + 2)], PlayerHandViewPosition.Top)
			{ CardScale = cardScale };
			top.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
			{ Gravity = GravityFlags.Center };
			PlayerViews.Add(top);

			right = new PlayerView(Context, round.Hands[GetNextIndex(LocalPlayerIndex + 3)], PlayerHandViewPosition.Right)
			{ CardScale = cardScale };
			right.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
			{ Gravity = GravityFlags.CenterVertical };
			right.SetGravity(GravityFlags.Right | GravityFlags.CenterVertical);
			PlayerViews.Add(right);

			// Only computer hands get the delayed put-on-board callback.
			PlayerViews.Where(x => x.PlayerHandView.Hand.Player is ComputerPlayer)
				.ToList()
				.ForEach(x => x.PlayerHandView.Hand.BeforePutOnBoard = AnimateCardPutOnBoard);

			PlayerViews.ForEach(x =>
			{
				PlayerViewSetup(x);
			});

			PlayerViews.ForEach(x => {
				x.GetScore = GetPlayerScore;
				x.UpdateScore();
				if (x.PlayerHandView.Hand.Player is RemotePlayer)
				{
					GradientDrawable drawable = new GradientDrawable(
						GradientDrawable.Orientation.TlBr,
						new int[] { Color.ParseColor("#CBBF63"), Color.ParseColor("#FAFAF2") });
					// The eight radii are x and y pairs for the four corners, giving every corner
					// the same rounding.
					drawable.SetCornerRadii(new float[] { Tools.GetPixelSize(20), Tools.GetPixelSize(20), Tools.GetPixelSize(20), Tools.GetPixelSize(20), Tools.GetPixelSize(20), Tools.GetPixelSize(20), Tools.GetPixelSize(20), Tools.GetPixelSize(20) });
					drawable.SetShape(ShapeType.Rectangle);
					x.PlayerInfoView.Background = drawable;
				}
			});
				
		}

        protected virtual void PlayerViewSetup(PlayerView x)
        {
        }

        private int GetPlayerScore(Player p) => Game.GetPlayerScore(p);

		/// <summary>
		/// Waits 250 ms on a new thread, then runs the continuation on the UI thread, so a computer
		/// card reaches the board after a short pause.
		/// </summary>
		private void AnimateCardPutOnBoard(Card c, Action actionAfter)
		{
			var thread = new System.Threading.Thread(() =>
			{
				System.Threading.Thread.Sleep(250);
				((Android.App.Activity)Context).RunOnUiThread(() =>
				{
					actionAfter();
				});
			});
			thread.Start();
		}

		/// <summary>
		/// Hands are matched to views by reference. A HumanPlayer is only highlighted, and play
		/// waits for PlayerHandCardClick; every other player type goes through ComputerMove.
		/// </summary>
		private async void OnActivePlayerChanged(Round r, int playerIndex)
		{
			StoreGame?.Invoke();

			var hand = r.Hands[playerIndex];
			if (hand.Player is HumanPlayer)
			{
				var pv = PlayerViews.First(x => x.PlayerHandView.Hand == hand);
				// The icon pulses between full and half size every 400 ms until a repeat handler
				// limits RepeatCount.
				ScaleAnimation(pv.PlayerIcon, 1, 0.5f, a =>
				{
					a.Duration = 400;
					a.RepeatMode = RepeatMode.Reverse;
					a.RepeatCount = Animation.Infinite;
				});

				var hp = pv.PlayerHandView.Hand.Player as HumanPlayer;

				// For a trainer level, the matching computer logic picks a card for the human's
				// hand, and that card is animated as a suggestion.
				if (hp.TrainerLevel.HasValue)
				{
					var logic = ComputerPlayerHandler.GetNextCardLogic(hp.TrainerLevel.Value);
					var c = logic.NextCard(pv.PlayerHandView.Hand, r);
					pv.PlayerHandView.AnimateSuggestedCard(c);
				}
			}
			else
			{
				var pv = PlayerViews.First(x => x.PlayerHandView.Hand == hand);

				var anim = ScaleAnimation(pv.PlayerIcon, 1, 0.5f, a =>
				{
					a.Duration = 400;
					a.RepeatMode = RepeatMode.Reverse;
					a.RepeatCount = Animation.Infinite;
				});
				await ComputerMove(r, hand, anim);
			}
		}

		/// <summary>
		/// The card is chosen inside Task.Run, off the UI thread. The repeat handler is then
		/// attached so the icon pulse winds down, and the card is played and the game stored.
		/// </summary>
		protected virtual async Task ComputerMove(Round r, Hand hand, Animation anim)
		{
			var c = await Task.Run(() =>
			{
				return hand.Player.NextCardLogic.NextCard(hand, r);
			});
			anim.AnimationRepeat += PlayerIconAnimationOnRepeat;
			hand.PickCard(c, r);
			StoreGame?.Invoke();
		}

		/// <summary>
		/// Counts completed repeats until StopRepeatCount is set, so the stop handler can read the
		/// phase of the pulse.
		/// </summary>
		private class PlayerIconScaleAnimation : ScaleAnimation
		{
			public PlayerIconScaleAnimation(float fromX, float toX, float fromY, float toY, [GeneratedEnum] Dimension pivotXType, float pivotXValue, [GeneratedEnum] Dimension pivotYType, float pivotYValue) : base(fromX, toX, fromY, toY, pivotXType, pivotXValue, pivotYType, pivotYValue)
			{
				AnimationRepeat += PlayerIconScaleAnimation_AnimationRepeat;
			}

			public int RunRepeatCount { get; private set; }

			public bool StopRepeatCount { get; set; } = false;

			private void PlayerIconScaleAnimation_AnimationRepeat(object sender, AnimationRepeatEventArgs e)
			{
				if (!StopRepeatCount)
					RunRepeatCount++;
			}
		}

		/// <summary>
		/// Freezes the repeat count and replaces the infinite repeat with 1 or 0 more repeats. The
		/// parity of RunRepeatCount tells whether the current reverse-mode pass shrinks or grows
		/// the icon.
		/// </summary>
		private void PlayerIconAnimationOnRepeat(object sender, Animation.AnimationRepeatEventArgs e)
		{
			if (e.Animation is PlayerIconScaleAnimation a)
			{
				a.StopRepeatCount = true;
				if (a.RunRepeatCount % 2 == 0)
					a.RepeatCount = 1;
				else
					a.RepeatCount = 0;
			}
		}

		/// <summary>
		/// Passed to BoardView so it can map a hand to the screen side of its player view.
		/// </summary>
		private PlayerHandViewPosition GetScreenPosition(Hand hand)
		{
			return this.PlayerViews.FirstOrDefault(x => x.PlayerHandView.Hand == hand).Position;
		}

		public Action StoreGame { get; set; }

		protected void BackToMainMenuEvent(object sender, EventArgs e)
			=> ((Android.App.Activity)Context).OnBackPressed();

		/// <summary>
		/// Stores the game, fades in a button over 700 ms, pulses the winner's info and animates
		/// the trick toward the winner, then sets the button's text and tap action for one of three
		/// outcomes.
		/// </summary>
		protected virtual void OnTrick(int winnerIndex, Round r, Hand h)
		{
			StoreGame?.Invoke();
			var tv = new BlackBorderButton(Context);
			tv.SetTextSize(Android.Util.ComplexUnitType.Px, Tools.GetPixelSizeHorizontal(44));
			tv.Alpha = 0;
			RelativeLayout.LayoutParams p = new RelativeLayout.LayoutParams(
				Tools.GetPixelSizeHorizontal(420), ViewGroup.LayoutParams.WrapContent);
			tv.LayoutParameters = p;
			p.AddRule(LayoutRules.CenterInParent);
			tv.Animate().Alpha(1).SetDuration(700);
			_centerBottomPlaceHolder.AddView(tv);
			AnimateTrickHand(h);
			_boardView.AnimateTrickCard(winnerIndex);
			// The round counts as finished as soon as any hand has no cards left.
			if (r.Hands.Any(x => x.Cards.Count == 0))
			{
				//Round is finished
				PlayerViews.ForEach(x => x.UpdateScore());
				// The game is over when the number of rounds played equals Game.RoundCount.
				if (Game.Rounds.Count == Game.RoundCount)
					tv.Text = Resources.GetString(AndroidApp.Resource.String.ItsGameOver);
				else
					tv.Text = Resources.GetString(AndroidApp.Resource.String.ItsRoundOver);
				foreach (var item in PlayerViews)
				{
					item.ShowRoundScore();
				}

                // When the scores of all four hands add up to zero, the button's text is replaced
                // and tapping it replays the same round. A failure is logged, the app goes back
                // and a server error is shown.
                if (PlayerViews.Sum(x => x.PlayerHandView.Hand.Score) == 0)
                {
					tv.Text = Resources.GetString(AndroidApp.Resource.String.ItsTollerance);
					tv.Click += (s, e) =>
					{
						try
						{
							Game.PlaySameRoundAgain();
						}
						catch (Exception ex)
						{
							Android.Util.Log.Error("Player round again", ex.Message + " " + ex.StackTrace);
							BackToMainMenuEvent(this, EventArgs.Empty);
							Tools.ShowServerError(Context);
						}
						return;
					};
					return;
                }
				else
				{
					tv.Click += (s, e) =>
					{ Game.StartRound(); };
				}
			}
			else
			{
				tv.Text = Resources.GetString(AndroidApp.Resource.String.ItsTrickOver);
				// Removing the button first keeps a tap from being handled twice before the next
				// trick starts.
				tv.Click += (s, e) =>
				{
					_centerBottomPlaceHolder.RemoveView(tv);
					NextRoundStep(r);
				};
			}
		}

        /// <summary>
        /// Both pivots are at the centre of the view. The callback configures the animation before
        /// it starts, and the animation is returned so callers can attach repeat handlers.
        /// </summary>
        public static Animation ScaleAnimation(View v, float startScale, float endScale, Action<Animation> a)
        {
            var animation = new PlayerIconScaleAnimation(startScale, endScale, startScale, endScale, Dimension.RelativeToSelf, 0.5f, Dimension.RelativeToSelf, 0.5f);
            if (a != null)
                a(animation);

            v.StartAnimation(animation);
			return animation;
        }

        private void AnimateTrickHand(Hand h)
		{
			var pv = PlayerViews.First(x => x.PlayerHandView.Hand == h);

			// One pass plus three reversed repeats gives four passes of 300 ms (shrink, grow,
			// shrink, grow), so the info view ends at full size.
			ScaleAnimation(pv.PlayerInfo, 1, 0.7f, a =>
			{
				a.Duration = 300;
				a.RepeatCount = 3;
				a.RepeatMode = RepeatMode.Reverse;
			});
		}

		/// <summary>
		/// Resets the tap guard on every view so the human can play in the next trick, then clears
		/// the board and activates the next hand.
		/// </summary>
		public void NextRoundStep(Round r)
		{
			PlayerViews.ForEach(x =>
			{
				x.PlayerHandView.HumanCardClicked = false;
			});
			r.ClearBoard();
			OnActivePlayerChanged(r, r.CurrentActiveHandIndex);
		}

		private void BoardChanged(Round r)
		{
		}

		/// <summary>
		/// Ignores the tap when this view has already played a card this trick, when it is not this
		/// player's turn, or when the card does not follow suit.
		/// </summary>
		private void PlayerHandCardClick(PlayerHandView h, CardView cv)
		{
			if (h.HumanCardClicked)
				return;

			//Check if player is trying to play out of turn

			if(Game.CurrentRound.Board.Count < 3)
            {
				var round = Game.CurrentRound;
				var playerIndex = round.GetPlayerPlayOrderIndex(round.Hands.IndexOf(h.Hand));
				if (playerIndex > round.Board.Count)
					return;
			}

			if (Game.CurrentRound.Board.Count > 0)
			{
				var firstCard = Game.CurrentRound.Board[0];
				// A card is refused only when it differs from the led suit and the hand still
				// holds at least one card of that suit.
				if (firstCard.Suite != cv.Card.Suite && !h.Hand.Cards.All(x => x.Suite != firstCard.Suite))
				{
					//Card doesn't follow suit - player not allowed
					//Wiggle animation

					var acs = new AnimationSet(true);
					// Wiggle: +15° for 75 ms, then -30° for 150 ms from 75 ms, then +15° for 75 ms
					// from 225 ms, about 300 ms in total.
					int duration = 75;
					RotateAnimation ra = new RotateAnimation(0, 15, Dimension.RelativeToSelf, 0.5f, Dimension.RelativeToSelf, 0.5f);
					ra.Duration = duration;
					acs.AddAnimation(ra);
					ra = new RotateAnimation(0, -30, Dimension.RelativeToSelf, 0.5f, Dimension.RelativeToSelf, 0.5f);
					ra.StartOffset = duration;
					ra.Duration = duration * 2;
					acs.AddAnimation(ra);
					ra = new RotateAnimation(0, 15, Dimension.RelativeToSelf, 0.5f, Dimension.RelativeToSelf, 0.5f);
					ra.Duration = duration;
					ra.StartOffset = duration * 3;
					acs.AddAnimation(ra);
					cv.StartAnimation(acs);
					SoundPlayer.PlayWrongCard();
					return;
				}
			}

			h.DisableSuggestedCardAnimation();
			// Every running icon pulse gets the stop handler so it winds down now that a card is
			// played.
			PlayerViews.Where(x => x.PlayerIcon.Animation != null).ToList().ForEach(x => x.PlayerIcon.Animation.AnimationRepeat += PlayerIconAnimationOnRepeat);
			// Set before PickCard so a second tap arriving during the play is ignored.
			h.HumanCardClicked = true;
			h.Hand.PickCard(cv.Card, Game.CurrentRound);
		}
	}
}
