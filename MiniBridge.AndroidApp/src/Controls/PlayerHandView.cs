/*
 * Shows one player's cards as a row or column of overlapping card views that follows its Hand. The
 * constructor picks the direction from the screen position and subscribes UpdateView to the hand's
 * CardsChanged event. From then on, new cards are appended as views and cards that left the hand
 * fade out, while Refresh rebuilds every view from scratch. Flip state and CardScale are read only
 * when card views are created, which is why SetFlipped ends with a Refresh. Card clicks travel
 * from each CardView through InnerCardClick to OnCardClick, with this view as the sender.
 */
using Android.Content;
using Android.Widget;
using Android.Views;
using Android.Views.Animations;
using MiniBridge.Core.Model;
using System;
using System.Linq;
using AndroidX.Preference;
using Android.Animation;
using Android.OS;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace MiniBridge.AndroidApp.Controls
{
    public class PlayerHandView : LinearLayout
    {
        readonly Hand _hand;
        /// <summary>
        /// Face state given to every card view that UpdateView creates, so rebuilt views match the
        /// last SetFlipped call.
        /// </summary>
        bool _flipped;

        public PlayerHandViewPosition ScreenPosition { get; set; }
        public Hand Hand => _hand;
        public bool HumanCardClicked { get; set; }
        public bool Flipped => _flipped;
		/// <summary>
		/// Card size in percent, 100 by default, scaling both the card views and their overlap
		/// margins. Only UpdateView reads it, so cards already shown keep their old size until
		/// Refresh.
		/// </summary>
		public int CardScale { get; set; } = 100;

        public PlayerHandView(Context context, Hand hand, PlayerHandViewPosition pos) : base(context)
        {
            ScreenPosition = pos;

            if(pos == PlayerHandViewPosition.Bottom || pos == PlayerHandViewPosition.Top)
            {
                SetPadding(Tools.GetPixelSize(10), 0, Tools.GetPixelSize(10), 0);
                Orientation = Orientation.Horizontal;
                // Forced left-to-right so cards run in the same order on a device set to a
                // right-to-left language.
                LayoutDirection = LayoutDirection.Ltr;
            }
            else
            {
                Orientation = Orientation.Vertical;
            }
            _hand = hand;
            // The constructor subscribes here; leaving the window unsubscribes, so a discarded
            // view is no longer kept alive and updated by the hand.
            _hand.CardsChanged += UpdateView;
            // Builds the initial card views at once, with the values set at this point: scale 100
            // and unflipped.
            UpdateView(_hand);            
        }

        /// <summary>
        /// Flips the existing cards, then Refresh discards them all and rebuilds them from the hand
        /// using the stored flag, which also drops cards faded out earlier.
        /// </summary>
        public void SetFlipped(bool flipped)
        {
            this._flipped = flipped;
            for (int i = 0; i < ChildCount; i++)
            {
                if (GetChildAt(i) is CardView cardView)
                {
                    cardView.SetFlipped(flipped);
                }
            }
            Refresh();
        }

        /// <summary>
        /// With every child removed first, UpdateView finds no existing card views and creates one
        /// per card in the hand, in hand order, with current margins and scale.
        /// </summary>
        public void Refresh()
        {
            RemoveAllViews();
            UpdateView(_hand);
        }

        public void AnimateToVisibility()
        {
            var cardViews = new System.Collections.Generic.List<CardView>();
            for (int i = 0; i < ChildCount; i++)
            {
                if (GetChildAt(i) is CardView cardView)
                {
                    cardViews.Add(cardView);
                }
            }
            // All cards start transparent, then each fades in over 150 ms after a staggered delay:
            // 50 ms per position with fewer than 8 cards, 35 ms otherwise, so with 13 cards the
            // last starts at 12 × 35 = 420 ms.
            cardViews.ForEach(x => x.Alpha = 0);
            int totalDelay = 0;
            foreach (var view in cardViews)
            {
                var animator = view.Animate().Alpha(1);
                animator.SetStartDelay(totalDelay * (cardViews.Count < 8 ? 50 : 35));
                animator.SetDuration(150);
                animator.Start();
                totalDelay++;
            }
        }

        void UpdateView(Hand h)
        {
            // cardViews is collected before anything is added, so the checks below compare the
            // hand only against views that existed when this update began.
            var cardViews = new System.Collections.Generic.List<CardView>();

            for (int i = 0; i < ChildCount; i++)
            {
                if (GetChildAt(i) is CardView cardView)
                {
                    cardViews.Add(cardView);
                }
            }

            foreach (var card in h.Cards)
            {
                if (!cardViews.Any(x => x.Card == card))
                {
                    var view = new CardView(Context) { Card = card, Scale = CardScale };
                    view.SetFlipped(_flipped);
                    // The first child gets no margin; each later one gets a negative margin so it
                    // overlaps its predecessor.
                    if (ChildCount > 0)
                    {
                        var layoutP = (LinearLayout.LayoutParams)view.LayoutParameters;
                        if(Orientation == Orientation.Vertical)
                        {
                            // Side hands stack downward, each card pulled up by round(246 × scale)
                            // − 15; at CardScale 100 that is 231, passed to Tools.GetPixelSize.
                            layoutP.TopMargin = -Tools.GetPixelSize(Convert.ToInt32(Math.Round(246.0 * (CardScale / 100d))) - 15);
                        }
                        else
                        {
                            // Human hands wrap into two rows when this preference is on (default
                            // true); other players, or the preference off, get a single row
                            // overlapping by 111 at scale 100.
                            bool twoRows = PreferenceManager.GetDefaultSharedPreferences(Context).GetBoolean("TwoRowsOfCardForPlayerKey", true);
                            if (!(h.Player is HumanPlayer) || !twoRows)
                            {
                                layoutP.MarginStart = -Tools.GetPixelSize(Convert.ToInt32(Math.Round(111.0 * (CardScale / 100d))));
                            }
                            else
                            {
                                int customMarginStart = Tools.GetPixelSize(Convert.ToInt32(Math.Round(45.0 * (CardScale / 100d))));
                                //when there is 8 cards in a row
                                if(ChildCount > 6)
                                {
                                    // Once seven children exist, this view gets a new height of
                                    // the card height plus 80 scaled units, and the new card is
                                    // moved 80 units down and 1000 units toward the start.
                                    LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, view.CalculatedHeight + Tools.GetPixelSize(Convert.ToInt32(80.0 * (CardScale / 100d))));
                                    layoutP.TopMargin = Tools.GetPixelSize(Convert.ToInt32(Math.Round(80.0 * (CardScale / 100d))));
                                    layoutP.MarginStart = -Tools.GetPixelSize(1000);

                                    //when there is 9 cards in a row
                                    if(ChildCount > 7)
                                    {
                                        // From the ninth card on, cards use the normal two-row
                                        // overlap and this view's width is set to 1080 units.
                                        layoutP.MarginStart = -customMarginStart;
                                        var p = (LinearLayout.LayoutParams)LayoutParameters;
                                        p.Width = Tools.GetPixelSize(1080);
                                    }
                                }
                                else
                                {
                                    // Cards in the first row overlap by 5 pixels more than
                                    // customMarginStart, which is 45 units at scale 100.
                                    layoutP.MarginStart = -customMarginStart - 5;
                                }
                            }
                        }
                    }
                    view.OnCardClick = InnerCardClick;
                    AddView(view);
                }
            }
            // Cards no longer in the hand fade out over 350 ms and become Invisible rather than
            // removed, so they keep their slot and the other cards do not shift until a Refresh.
            for (int i = cardViews.Count - 1; i >= 0; i--)
            {
                if (!h.Cards.Any(x => x == cardViews[i].Card))
                {
                    var view = cardViews[i];
                    view.Animate().Alpha(0).SetDuration(350).WithEndAction(new Java.Lang.Runnable(() =>
                    {
                        view.Visibility = ViewStates.Invisible;
                    }));
                }
            }

            // When no card views existed before this update, the minimum height is set to a sample
            // card's calculated height plus 5 units, so the area keeps its height even with an
            // empty hand.
            if (cardViews.Count == 0)
            {
                var sampleCard = new CardView(Context) { Card = new Card(CardSuite.Clubs, CardType.Ace), Scale = CardScale };
                this.SetMinimumHeight(sampleCard.CalculatedHeight + Tools.GetPixelSize(5));
            }
        }


        void InnerCardClick(CardView c)
        {
            OnCardClick?.Invoke(this, c);
        }

        public Action<PlayerHandView, CardView> OnCardClick { get; set; }

        ~PlayerHandView()
        {
            _hand.CardsChanged -= UpdateView;
        }

        protected override void OnDetachedFromWindow()
        {
            _hand.CardsChanged -= UpdateView;
            base.OnDetachedFromWindow();
        }

        internal void AnimateSuggestedCard(Card c)
        {
            // With at most one card left nothing is animated; DisableSuggestedCardAnimation uses
            // the same guard.
            if(Hand.Cards.Count <= 1)
            {
                return;
            }

            for (int i = 0; i < ChildCount; i++)
            {
                if (GetChildAt(i) is CardView card)
                {
                    if(card.Card == c)
                    {
                        // Each child showing the suggested card pulses between scale 1 and 1.1,
                        // 400 ms per pass, repeating in reverse until its animation is cleared.
                        GameView.ScaleAnimation(card, 1, 1.1f, ani =>
                        {
                            ani.Duration = 400;
                            ani.RepeatCount = Animation.Infinite;
                            ani.RepeatMode = RepeatMode.Reverse;
                        });
                    }
                }
            }
        }

        internal void DisableSuggestedCardAnimation()
        {
			if (Hand.Cards.Count <= 1)
			{
				return;
			}

			for (int i = 0; i < ChildCount; i++)
			{
				if (GetChildAt(i) is CardView card)
				{
                    // Clears the animation on every card, not only the suggested one.
                    card.ClearAnimation();
				}
			}
		}
    }
}
