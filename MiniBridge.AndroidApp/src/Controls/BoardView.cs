/*
 * Shows the cards played to the current trick, each placed in a fixed spot on the side of the
 * player who played it. The view subscribes to the round's OnBoardChanged event. On each change it
 * appends views only for cards beyond those already shown, or clears them all when the board is
 * empty, so child i of the card area always matches Board[i]. New cards fade in, and a sound plays
 * from a background task. AnimateTrickCard then marks the winning child by index.
 */
using Android.App;
using Android.Content;
using MiniBridge.Core.Model;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Android.Widget;
using Android.Graphics;
using Android.Views;
using Android.Content.Res;
using AText = Android.Text;
using Android.Text.Method;
using Android.Views.Animations;
using Android.OS;
using Android.Util;
using System.Linq;
using Hand = MiniBridge.Core.Model.Hand;
using Object = Java.Lang.Object;
using Animation = Android.Views.Animations.Animation;

namespace MiniBridge.AndroidApp.Controls
{
	public class BoardView : LinearLayout
	{
		Round _round;		
		/// <summary>
		/// Created on the first update; _cardLayout holds one child per board card, in board order.
		/// </summary>
		LinearLayout _boardLayout;
		FrameLayout _cardLayout;

		public BoardView(Context context, Round r, Func<Hand, PlayerHandViewPosition> getScreenPosition) : base(context)
		{
			Orientation = Orientation.Vertical;
			GetScreenPosition = getScreenPosition;

			_round = r;
			_round.OnBoardChanged += BoardChanged;

			UpdateView();
		}

		~BoardView()
		{
			_round.OnBoardChanged -= BoardChanged;
		}

		// The round outlives a discarded view and keeps it reachable, so the handler goes when the
		// view leaves its window.
		protected override void OnDetachedFromWindow()
		{
			_round.OnBoardChanged -= BoardChanged;
			base.OnDetachedFromWindow();
		}

		private void BoardChanged(Round r)
		{
			UpdateBoardView();
		}

		void UpdateView()
		{			
			UpdateBoardView();
		}

		/// <summary>
		/// Supplied by the owner; maps a hand to the screen side of its player, which selects where
		/// that hand's cards land.
		/// </summary>
		public Func<Hand, PlayerHandViewPosition> GetScreenPosition { get; }

		private void UpdateBoardView()
		{
			if (_boardLayout == null)
			{
				// Two side layouts of equal weight around the fixed-size card area keep the area
				// centred horizontally.
				_boardLayout = new LinearLayout(Context) { LayoutParameters = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent) { Weight = 1.0f }, Orientation = Orientation.Horizontal };
				AddView(_boardLayout);

				LinearLayout llLeft = new LinearLayout(Context) { LayoutParameters = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent) { Weight = 1.0f } };
				_boardLayout.AddView(llLeft);


				_cardLayout = new FrameLayout(Context) { LayoutParameters = new LayoutParams(Tools.GetPixelSize(500), Tools.GetPixelSize(399)) { Gravity = GravityFlags.Center } };
				_boardLayout.AddView(_cardLayout);

				LinearLayout llRight = new LinearLayout(Context) { LayoutParameters = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent) { Weight = 1.0f } };
				_boardLayout.AddView(llRight);
			}

			if (_round.Board.Count > 0)
			{

				// Adds only the missing cards, so the board is expected to grow until it is
				// cleared. Example: with 2 views shown and 3 board cards, one view is created for
				// Board[2].
				while (_cardLayout.ChildCount < _round.Board.Count)
				{

					int indexOfNewCard = _cardLayout.ChildCount;
					Card card = _round.Board[indexOfNewCard];

					// The player of the nth card is found through GetPlayerIndex(n), the same
					// mapping BidView uses for row order.
					PlayerHandViewPosition playerHandViewPosition = GetScreenPosition(_round.Hands[_round.GetPlayerIndex(indexOfNewCard)]);

					CardView cv = new CardView(Context) { Card = card };

					// The card starts invisible; after 300 ms it fades in over 250 ms.
					cv.Alpha = 0f;
					switch (playerHandViewPosition)
					{

						case PlayerHandViewPosition.Bottom:
							{
								// The view is added first because the frame assigns its default
								// layout parameters on add, and these carry the margins set next.
								_cardLayout.AddView(cv);
								var lp = cv.LayoutParameters as MarginLayoutParams;
								lp.MarginStart = Tools.GetPixelSize(115);
								lp.TopMargin = Tools.GetPixelSize(140);
								cv.LayoutParameters = lp;
							}
							break;
						case PlayerHandViewPosition.Left:
							{
								_cardLayout.AddView(cv);
								var lp = cv.LayoutParameters as MarginLayoutParams;
								lp.MarginStart = Tools.GetPixelSize(50);
								lp.TopMargin = Tools.GetPixelSize(60);
								cv.LayoutParameters = lp;
							}
							break;
						case PlayerHandViewPosition.Right:
							{
								_cardLayout.AddView(cv);
								var lp = cv.LayoutParameters as MarginLayoutParams;
								lp.MarginStart = Tools.GetPixelSize(230);
								lp.TopMargin = Tools.GetPixelSize(100);
								cv.LayoutParameters = lp;
							}
							break;
						case PlayerHandViewPosition.Top:
							{
								_cardLayout.AddView(cv);
								var lp = cv.LayoutParameters as MarginLayoutParams;
								lp.MarginStart = Tools.GetPixelSize(165);
								lp.TopMargin = Tools.GetPixelSize(15);
								cv.LayoutParameters = lp;
							}
							break;
					}

					cv.Animate().Alpha(1.0f).SetStartDelay(300).SetDuration(250);

					Task.Run(() =>
					{
						// The 450 ms wait makes the sound follow the card's fade-in. The trump
						// sound plays only when this card is a trump and the first card on the
						// board is not.
						Task.Delay(450).Wait();
						if (card.Suite == _round.TrumpSuite && _round.Board.First().Suite != _round.TrumpSuite)
							SoundPlayer.PlayTrumpCard();
						else
							SoundPlayer.PlayCardOnBoard();
					});
				}

			}
			else
				_cardLayout.RemoveAllViews();
		}

		/// <summary>
		/// winnerIndex is a board position and so also a child index. After 500 ms, every other
		/// card is greyed and shrunk to 90% while the winner grows to 110%. FillAfter keeps the
		/// final scale. An out-of-range index yields a null child, so only the losing cards
		/// animate.
		/// </summary>
		internal void AnimateTrickCard(int winnerIndex)
		{

			Task.Run(() =>
			{
				Task.Delay(500).Wait();

				List<View> cvs = new List<View>();
				for (int i = 0; i < _cardLayout.ChildCount; i++)
				{
					if (i != winnerIndex)
						cvs.Add(_cardLayout.GetChildAt(i));
				}
				((Activity)Context).RunOnUiThread(() => {
					cvs.ForEach(x =>
					{
						x.SetBackgroundColor(Color.Rgb(210, 210, 210));
						GameView.ScaleAnimation(x, 1f, 0.9f, a => { a.Duration = 150; a.FillAfter = true; });
					});

					View cv = _cardLayout.GetChildAt(winnerIndex);

					if (cv != null)
						GameView.ScaleAnimation(cv, 1f, 1.1f, a => { a.Duration = 150; a.FillAfter = true; });
				});
			});
		}
	}
}
