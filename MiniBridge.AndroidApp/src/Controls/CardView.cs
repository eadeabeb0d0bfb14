/*
 * Draws one playing card as a white text view, and UpdateView rebuilds its text, colour and size
 * whenever Card, Scale or the flipped state changes. The face shows the rank followed by a suit
 * symbol, in red for hearts and diamonds and black otherwise, while a flipped card shows only the
 * back pattern. Width and height are the reference size times Scale percent, converted by
 * Tools.GetPixelSize. A tap is passed on to OnCardClick.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using MiniBridge.Core.Model;
using System;

namespace MiniBridge.AndroidApp.Controls
{
    /// <summary>
    /// One card: face up its rank and suit as text (for example A♠ or 10♥), flipped only its back.
    /// Sizes follow Scale, a percentage of the reference card size.
    /// </summary>
    public class CardView : TextView
    {
        private const int ReferenceWidth = 160;
        private const int ReferenceHeight = 246;
        private const string CardBack = "▒▒";

        private Card _card;
        private int _scale = 100;
        private bool _flipped;

        public CardView(Context context) : base(context)
        {
            Gravity = GravityFlags.Center;
            SetBackgroundColor(Color.White);
            SetTextColor(Color.Black);
            SetPadding(Padding, Padding, Padding, Padding);
            // Passes this view as the argument, so one handler can serve many cards; nothing
            // happens while OnCardClick is unset.
            Click += (s, e) => OnCardClick?.Invoke(this);
            // Runs once with no card, so an empty view already gets its size and blank text.
            UpdateView();
        }

        public Card Card
        {
            get => _card;
            set { _card = value; UpdateView(); }
        }

        public int Scale
        {
            get => _scale;
            set { _scale = value; UpdateView(); }
        }

        /// <summary>
        /// With Scale 75 the width is 160 × 0.75 = 120; the height is 246 × 0.75 = 184.5, which
        /// Math.Round takes to the even 184.
        /// </summary>
        public int CalculatedWidth => Tools.GetPixelSize(Convert.ToInt32(Math.Round(ReferenceWidth * (_scale / 100d))));

        public int CalculatedHeight => Tools.GetPixelSize(Convert.ToInt32(Math.Round(ReferenceHeight * (_scale / 100d))));

        public int Margin => Tools.GetPixelSize(5);

        public int Padding => Tools.GetPixelSize(5);

        public Action<CardView> OnCardClick { get; set; }

        public void SetFlipped(bool flipped)
        {
            _flipped = flipped;
            UpdateView();
        }

        private void UpdateView()
        {
            // No card gives empty text, whatever the flipped state; without a card the previous
            // text colour also stays.
            Text = _card == null ? string.Empty : _flipped ? CardBack : GetRank(_card.Type) + GetSuit(_card.Suite);
            if (_card != null)
            {
                SetTextColor(_card.Suite == CardSuite.Hearts || _card.Suite == CardSuite.Diamonds ? Color.Red : Color.Black);
            }
            // Text height is a quarter of the card height, so it follows Scale.
            SetTextSize(Android.Util.ComplexUnitType.Px, CalculatedHeight / 4f);
            // Replaced on every update, with LinearLayout parameters.
            LayoutParameters = new LinearLayout.LayoutParams(CalculatedWidth, CalculatedHeight);
        }

        private static string GetRank(CardType type)
        {
            switch (type)
            {
                case CardType.Ace: return "A";
                case CardType.King: return "K";
                case CardType.Queen: return "Q";
                case CardType.Jack: return "J";
                // Ranks other than the four face cards print their numeric enum value.
                default: return ((int)type).ToString();
            }
        }

        private static string GetSuit(CardSuite suite)
        {
            switch (suite)
            {
                case CardSuite.Spades: return "♠";
                case CardSuite.Hearts: return "♥";
                case CardSuite.Diamonds: return "♦";
                // Any suit not named above is drawn as clubs.
                default: return "♣";
            }
        }
    }
}
