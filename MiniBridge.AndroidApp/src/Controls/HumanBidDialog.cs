/*
 * Shows a dialog in which a human player picks a bid for a round. It offers one numbered button
 * per possible bid, five to a row, disables at most one value, and can highlight a trainer
 * suggestion. OnCreate builds the buttons from the Round and Hand stored by the constructor, and
 * GetTrainerBid with AnimateTrainerSuggestion marks the suggested value. A click reports round,
 * hand and bid through OnSelection and closes the dialog, while backing out fires OnDismiss
 * instead.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using MiniBridge.Core.Logic;
using MiniBridge.Core.Model;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace MiniBridge.AndroidApp.Controls
{
    public class HumanBidDialog : MyDialog
    {
        /// <summary>
        /// Receives the round, hand and chosen bid after a click; if it is unset, the dialog still
        /// closes but nothing is reported.
        /// </summary>
        public Action<Round, Hand, int> OnSelection;
        /// <summary>
        /// Raised only on the back-button path, never after a normal selection.
        /// </summary>
        public Action OnDismiss;
        private Round Round { get; }
        private Hand Hand { get; }

        public HumanBidDialog(Context context, Round r, Hand h)
            : base(context)
        {
            Round = r;
            Hand = h;
        }

        public override void OnBackPressed()
        {
            Dismiss();
            OnDismiss?.Invoke();
            base.OnBackPressed();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var ll = new LinearLayout(Context)
            {
                Orientation = Orientation.Vertical
            };
            AddContentView(ll, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));

            SetTitle(Context.Resources.GetString(Resource.String.title_choose_bid));


            // Once three bids are in, the last bid may not make the total equal the card count.
            // With StartCardCount 5 and bids 1, 2 and 0 (sum 3), bid 2 is disabled; if the bids
            // already exceed 5, no value is forbidden.
            int? forbiddenBid = null;
            if (Round.BidsList.Count == 3)
            {

                var bidSum = Round.BidsList.Sum(x => x);
                if (bidSum <= Round.StartCardCount)
                {
                    forbiddenBid = Round.StartCardCount - Round.BidsList.Sum(x => x);
                }
            }
            var trainerBid = this.GetTrainerBid(Round, Hand);
            LinearLayout? layout = null;

            // Makes one button per bid from 0 to StartCardCount inclusive, starting a new row at
            // each multiple of five, so 7 cards give rows 0 to 4 and 5 to 7. At j = 0 the first
            // row is always created, so layout is never null below.
            for (var j = 0; j <= Round.StartCardCount; j++)
            {
                if (j % 5 == 0)
                {
                    layout = new LinearLayout(Context);
                    ll.AddView(layout);
                }

                var btnSelection = new BidButton(Context)
                {
                    Text = j.ToString(),
                    Bid = j
                };

                AnimateTrainerSuggestion(trainerBid, btnSelection);

                // A null forbiddenBid equals no j, so then every button stays enabled.
                if (j == forbiddenBid)
                {
                    btnSelection.Enabled = false;
                }
                btnSelection.SetTextSize(ComplexUnitType.Px, Tools.GetPixelSize(50));
                var lp = new LinearLayout.LayoutParams(Tools.GetPixelSizeHorizontal(125), Tools.GetPixelSize(125))
                {
                    MarginStart = Tools.GetPixelSizeHorizontal(10),
                    MarginEnd = Tools.GetPixelSizeHorizontal(10),
                };
                if (j >= 5)
                {
                    lp.TopMargin = Tools.GetPixelSize(10);
                }
                lp.BottomMargin = Tools.GetPixelSize(10);
                btnSelection.LayoutParameters = lp;
                btnSelection.Click += btnBidClick;
                layout.AddView(btnSelection);
            }
        }

        private static void AnimateTrainerSuggestion(int? trainerBid, BidButton btnSelection)
        {
            // A null trainerBid matches no button. The matched button pulses for 700 ms each way,
            // reversing without end.
            if (btnSelection.Bid == trainerBid)
            {
                btnSelection.Background = btnSelection.HighlightBackground;
                GameView.ScaleAnimation(btnSelection, 1f, 0.75f, (a) =>
                {
                    a.Duration = 700;
                    a.RepeatMode = RepeatMode.Reverse;
                    a.RepeatCount = Animation.Infinite;
                });
            }
        }

        /// <summary>
        /// Returns null unless the hand's player is a HumanPlayer with a trainer level; in that
        /// case the bid logic for that level computes the suggestion for this round and hand.
        /// </summary>
        private int? GetTrainerBid(Round r, Hand h)
        {
            if (h.Player is HumanPlayer humanPlayer && humanPlayer.TrainerLevel != null)
            {
                var bidLogic = ComputerPlayerHandler.GetBidLogic(humanPlayer.TrainerLevel.Value);
                return bidLogic.GetBid(r, h);
            }
            return null;
        }

        /// <summary>
        /// The 150 ms wait runs on a thread-pool thread, so the UI thread is not blocked while it
        /// passes.
        /// </summary>
        private async void btnBidClick(object s, EventArgs e)
        {
            var btn = (BidButton)s;
            await Task.Run(() => Task.Delay(150).Wait());
            OnSelection?.Invoke(this.Round, this.Hand, btn.Bid);
            this.Dismiss();
        }

        private class BidButton : MyButton
        {
            public int Bid { get; set; }
            public BidButton(Context context)
                : base(context)
            {
            }
        }
    }
}
