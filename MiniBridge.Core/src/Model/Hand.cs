/*
 * A hand is one player's cards and won tricks for a single round, with each change to either
 * collection forwarded through CardsChanged or TricksChanged. OrderCards sorts the cards for
 * display and then rotates whole suits as many times as the shared GetSuitsOrderShiftCount asks.
 * PickCard lets the CardPicked hook veto a play, removes the card, then hands it to the round's
 * PutOnBoard, directly or through BeforePutOnBoard. Score gives points only for an exact bid.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

namespace MiniBridge.Core.Model
{
    [Serializable]
    public class Hand
    {
        /// <summary>
        /// Null until the player bids; Score treats a null bid as a miss.
        /// </summary>
        public int? Bid { get; set; }

        public Player Player { get; set; }

        public ObservableCollection<Card> Cards { get; private set; } = new ObservableCollection<Card>();

        public ObservableCollection<Trick> Tricks { get; private set; } = new ObservableCollection<Trick>();

        [XmlIgnore]
        public Action<Hand> CardsChanged { get; set; }

        [XmlIgnore]
        public Action<Hand> TricksChanged { get; set; }

        /// <summary>
        /// Static, so one setting applies to every hand; null means no rotation after ordering.
        /// </summary>
        public static Func<int> GetSuitsOrderShiftCount;


        public Hand()
        {
            // The handlers are attached here because the collections are created once and their
            // setters are private.
            this.Cards.CollectionChanged += (o, e) =>
            {
                this.CardsChanged?.Invoke(this);
            };

            this.Tricks.CollectionChanged += (o, e) =>
            {
                this.TricksChanged?.Invoke(this);
            };
        }

        public void OrderCards()
        {
            // Diamonds sort with key -2 when any heart is held and 2 otherwise, and clubs with -1
            // when no spade is held and 3 otherwise; other suits use their enum value, and cards
            // within a suit go by Type.
            var diamondValue = Cards.Any(x => x.Suite == CardSuite.Hearts) ? -2 : 2;
            var clubValue = !Cards.Any(x => x.Suite == CardSuite.Spades) ? -1 : 3;

            var ordered = Cards.OrderBy(x => x.Suite == CardSuite.Diamonds ? diamondValue : x.Suite == CardSuite.Clubs ? clubValue : (int)x.Suite).ThenBy(x => x.Type).ToList();
            // Clearing and refilling the same collection raises CardsChanged once for the clear
            // and once per card added.
            Cards.Clear();
            foreach (var c in ordered)
            {
                 Cards.Add(c);
            }
            
            if (GetSuitsOrderShiftCount != null)
            {
                // The delegate is called again on every loop test, so it should return a stable
                // count.
                for (int i = 0; i < GetSuitsOrderShiftCount(); i++)
                {
                    this.ShiftSuitsOrder();
                }
            }
        }

        public void ShiftSuitsOrder()
        {
            // Fewer than two cards, or all cards of one suit, return early; otherwise the loop
            // below would never find a different suit and would never end.
            if (Cards.Count < 2)
            {
                return;
            }

            var list = Cards.Select(x => x.Suite).Distinct();

            //if all cards are from the same suite
            if (list.Count() == 1)
            {
                return;
            }

            // Moves cards of the leading suit one by one to the end until another suit is first;
            // hearts, hearts, spades becomes spades, hearts, hearts.
            var sLast = Cards[0].Suite;
            //repeat till we hit a >different< suite
            while (Cards[0].Suite == sLast)
            {
                Card c = Cards[0];
                Cards.RemoveAt(0);
                Cards.Add(c);
            }
        }

        /// <summary>
        /// calculates the score
        /// </summary>
        public int Score
        {
            get
            {
                // An exact bid scores 10 plus the bid squared, so bidding 3 and taking 3 tricks
                // gives 19 and bidding 0 and taking none gives 10; any miss gives 0.
                if (this.Bid != null && this.Bid == this.Tricks.Count)
                {
                    return 10 + Convert.ToInt32(Math.Pow(this.Bid.Value, 2));
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Returning false from this hook cancels the play and leaves the card in the hand.
        /// </summary>
        [XmlIgnore]
        public Func<Hand, Card, Round, bool> CardPicked;

        /// <summary>
        /// Receives the card and a continuation; the round only advances when the handler calls
        /// that continuation.
        /// </summary>
        [XmlIgnore]
        public Action<Card, Action> BeforePutOnBoard;

        public void PickCard(Card c, Round r)
        {
            if(CardPicked != null && !CardPicked(this, c, r))
            {
                return;
            }

            // The card leaves the hand before it reaches the board, so it is gone even if the
            // continuation is never called.
            this.Cards.Remove(c);
            if (BeforePutOnBoard != null)
            {
                BeforePutOnBoard(c, () => r.PutOnBoard(c));
            }
            else
            {
                r.PutOnBoard(c);
            }
        }
    }
}
