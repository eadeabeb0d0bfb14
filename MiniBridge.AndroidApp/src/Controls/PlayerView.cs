/*
 * Builds one player's seat: an info panel with score, trick count, name and a type icon, and a
 * PlayerHandView centered between two stretching spacers. The panel sits above the cards except at
 * the bottom position, where it follows them. PlayerHandView has to exist before
 * BuildPlayerInfoView runs, because the panel reads the player through its Hand. Trick text is
 * refreshed through the hand's TricksChanged callback; the score text stays empty until outside
 * code calls UpdateScore, which reads GetScore.
 */
using AndroidX.Preference;
using Android.Content;
using Android.Animation;
using Android.OS;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using MiniBridge.Core.Model;
using System;

namespace MiniBridge.AndroidApp.Controls
{
    public class PlayerView : LinearLayout
    {
        /// <summary>
        /// Labels created by BuildPlayerInfoView; UpdateTricks and UpdateScore write to them, so
        /// neither may run before it.
        /// </summary>
        private TextView _playerName;
        private TextView _tricks;
        private TextView _score;

        const int SmallPadding = 4;
        const int Padding = 10;
        const int Margins = 10;
        const int RoundCornerSize = 20;
        /// <summary>
        /// Kept only so the OnCardClick getter can return what was set; the live handler sits on
        /// PlayerHandView.
        /// </summary>
        private Action<PlayerHandView, CardView> _onCardClick;

        public PlayerHandView PlayerHandView { get; }
        public PlayerHandViewPosition Position { get; }
        public View PlayerInfo { get; private set; }
        public View PlayerIcon { get; private set; }

        /// <summary>
        /// Optional score source, read by GetPlayerScore on each UpdateScore; left null, the score
        /// shows 0.
        /// </summary>
        public Func<Player, int> GetScore;

        TextView GetTextView()
        {
            // Shared style for the three labels: text size 40 units in pixels, 4 dp padding,
            // centered with weight 1 so they split spare space in a horizontal panel.
            var result = new MyTextView(Context);
            result.SetTextSize(ComplexUnitType.Px, Tools.GetPixelSize(40));
            result.SetPadding(Tools.DpToPx(SmallPadding), Tools.DpToPx(SmallPadding), Tools.DpToPx(SmallPadding), Tools.DpToPx(SmallPadding));
            result.LayoutParameters = new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent) { Gravity = GravityFlags.Center, Weight = 1 };
            return result;
        }

        View BuildPlayerInfoView()
        {
            var result = new LinearLayout(Context) { LayoutParameters = new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent) { Gravity = GravityFlags.Center } };
            result.Orientation = Orientation.Vertical;
            ((LayoutParams)result.LayoutParameters).SetMargins(Tools.GetPixelSize(Padding), Tools.GetPixelSize(Padding), Tools.GetPixelSize(Padding), Tools.GetPixelSize(Padding));

            _playerName = GetTextView();
            if (PlayerHandView.Hand.Player is HumanPlayer)
            {
                _playerName.SetTypeface(null, TypefaceStyle.Bold);
            }
            _playerName.Text = PlayerHandView.Hand.Player.DisplayName;

            // Right-to-left mirrors a horizontal panel: children added as score, tricks, name,
            // icon read icon, name, tricks, score from the left.
            result.LayoutDirection = LayoutDirection.Rtl;

            _tricks = GetTextView();
            // Fills the trick count once now; later counts arrive through the hand's TricksChanged
            // callback.
            UpdateTricks(PlayerHandView.Hand);
            _score = GetTextView();

            result.AddView(_score);
            result.AddView(_tricks);
            result.AddView(_playerName);

            PlayerIcon = GeneratePlayerIconView();
            result.AddView(PlayerIcon);

            // Top and bottom panels lay out in one line with wider side padding on tricks and
            // name; side panels stay vertical at a fixed width of 225 horizontal units.
            if (Position == PlayerHandViewPosition.Bottom || Position == PlayerHandViewPosition.Top)
            {
                result.Orientation = Orientation.Horizontal;
                _tricks.SetPadding(Tools.DpToPx(Padding), Tools.DpToPx(SmallPadding), Tools.DpToPx(Padding), Tools.DpToPx(SmallPadding));
                _playerName.SetPadding(Tools.DpToPx(Padding), Tools.DpToPx(SmallPadding), Tools.DpToPx(Padding), Tools.DpToPx(SmallPadding));
            }
            else
            {
                result.LayoutParameters.Width = Tools.GetPixelSizeHorizontal(225);
            }

            // Diagonal gradient from top left to bottom right; the eight radii are the x and y
            // radius of each of the four corners, all 20 units.
            var shape = new GradientDrawable(GradientDrawable.Orientation.TlBr, new int[]
            {
                Android.Graphics.Color.ParseColor("#2BB1FF"),
                Android.Graphics.Color.ParseColor("#9EFFFB")
            });
            shape.SetCornerRadii(new float[] { Tools.GetPixelSize(RoundCornerSize) ,Tools.GetPixelSize(RoundCornerSize),
                                            Tools.GetPixelSize(RoundCornerSize) , Tools.GetPixelSize(RoundCornerSize),
                                            Tools.GetPixelSize(RoundCornerSize) , Tools.GetPixelSize(RoundCornerSize),
                                            Tools.GetPixelSize(RoundCornerSize) , Tools.GetPixelSize(RoundCornerSize)
            });
            shape.SetShape(ShapeType.Rectangle);
            result.Background = shape;

            PlayerInfo = result;
            return result;
        }

        private View GeneratePlayerIconView()
        {
            var icon = new ImageView(Context)
            {
                LayoutParameters = new LinearLayout.LayoutParams(Tools.GetPixelSize(100), Tools.GetPixelSize(60))
                {
                    Gravity = GravityFlags.Center
                }
            };
            var layoutP = (LinearLayout.LayoutParams)icon.LayoutParameters;
            layoutP.TopMargin = Tools.GetPixelSize(SmallPadding);
            layoutP.MarginEnd = Tools.GetPixelSize(Padding);
            layoutP.MarginStart = Tools.GetPixelSize(Padding);
            layoutP.BottomMargin = Tools.GetPixelSize(SmallPadding);
            // Icon by player type: human, remote, and otherwise the player is taken as a
            // ComputerPlayer with one icon per level; an unlisted ComputerPlayerType throws
            // NotImplementedException.
            if (PlayerHandView.Hand.Player is HumanPlayer)
            {
                icon.SetImageResource(Resource.Drawable.ic_human);
            }
            else if (PlayerHandView.Hand.Player is RemotePlayer)
            {
                icon.SetImageResource(Resource.Drawable.ic_wifi);
            }
            else
            {
                var comp = PlayerHandView.Hand.Player as ComputerPlayer;
                switch (comp.Type)
                {
                    case ComputerPlayerType.Simple:
                        icon.SetImageResource(Resource.Drawable.ic_dumb);
                        break;
                    case ComputerPlayerType.Advanced:
                        icon.SetImageResource(Resource.Drawable.ic_bot);
                        break;
                    case ComputerPlayerType.Super:
                        icon.SetImageResource(Resource.Drawable.ic_window);
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }
            return icon;
        }

        /// <summary>
        /// Forwards to the hand view, whose constructor already built cards at the default 100, so
        /// a new value reaches only cards created later or after a Refresh.
        /// </summary>
        public int CardScale
        {
            get { return PlayerHandView.CardScale; }
            set { PlayerHandView.CardScale = value; }
        }

        public View PlayerInfoView { get; }

        public PlayerView(Context context, Hand hand, PlayerHandViewPosition position) : base(context)
        {
            // Assigned, not added to, so this view takes over the hand's trick notifications; the
            // handler writes _tricks, which BuildPlayerInfoView creates a few lines below.
            hand.TricksChanged = UpdateTricks;
            Position = position;

            // Must come before BuildPlayerInfoView, which reads the player from
            // PlayerHandView.Hand and uses Position.
            PlayerHandView = new PlayerHandView(Context, hand, position);
            Orientation = Orientation.Vertical;
            PlayerInfoView = BuildPlayerInfoView();
            if (position != PlayerHandViewPosition.Bottom)
            {
                AddView(PlayerInfoView);
            }
            // Top and bottom hands fill the height; side hands are fixed at 530.
            int handHeight = ViewGroup.LayoutParams.MatchParent;
            if (position == PlayerHandViewPosition.Left || position == PlayerHandViewPosition.Right)
            {
                handHeight = Tools.GetPixelSize(530);
            }

            var layout = new LinearLayout(Context) { LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent) };
            layout.Orientation = Orientation.Horizontal;
            AddView(layout);
            // Weight-1 spacers on both sides of the wrap-content hand share the leftover width
            // equally, centering the cards.
            layout.AddView(new LinearLayout(Context) { LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent, 1f)});
            PlayerHandView.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, handHeight);
            layout.AddView(PlayerHandView);
            layout.AddView(new LinearLayout(Context) { LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent, 1f)});
            if (position == PlayerHandViewPosition.Bottom)
            {
                AddView(PlayerInfoView);
            }
        }

        private void UpdateTricks(Hand h)
        {
            // Produces "<label> : <count>", so three won tricks give "<label> : 3".
            _tricks.Text = string.Format("{0} : {1}", Resources.GetString(Resource.String.GameStatus_Trick), h.Tricks.Count);
        }

        public void SetFlipped(bool flipped)
        {
            PlayerHandView.SetFlipped(flipped);
        }

        public Action<PlayerHandView, CardView> OnCardClick
        {
            get
            {
                return _onCardClick;
            }
            set
            {
                // Also handed to PlayerHandView, which invokes it with itself and the clicked
                // card.
                PlayerHandView.OnCardClick = value;
                _onCardClick = value;
            }
        }

        private int GetPlayerScore()
        {
            if(GetScore != null)
            {
                return GetScore(PlayerHandView.Hand.Player);
            }
            return 0;
        }

        /// <summary>
        /// Same "&lt;label&gt; : &lt;value&gt;" format; with no GetScore the value is 0.
        /// </summary>
        internal void UpdateScore() => _score.Text = string.Format("{0} : {1}", Resources.GetString(Resource.String.GameStatus_Score), GetPlayerScore());

        internal void ShowRoundScore()
        {
            // A round score of zero or less leaves the cards untouched.
            var roundScore = PlayerHandView.Hand.Score;
            if (roundScore > 0)
            {
                var rScore = new MyTextView(Context);
                rScore.LayoutParameters = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent) { Gravity = GravityFlags.Center };
                rScore.TextAlignment = TextAlignment.Center;
                rScore.Text = "+" + roundScore.ToString();
                // The card views are replaced by the label; as it is not a CardView, a later
                // UpdateView leaves it in place and only a Refresh removes it.
                PlayerHandView.RemoveAllViews();
                PlayerHandView.AddView(rScore);
                // Text size grows from 0 to 70 units over 500 ms, applied in pixels on each
                // animation frame.
                ValueAnimator animator = ValueAnimator.OfFloat(0, Tools.GetPixelSize(70));
                animator.SetDuration(500);
                animator.Update += (object s, ValueAnimator.AnimatorUpdateEventArgs e) =>
                {
                    rScore.SetTextSize(ComplexUnitType.Px, (float)e.Animation.AnimatedValue);
                };
                animator.Start();
            }
        }
    }
}
