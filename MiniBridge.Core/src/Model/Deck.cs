/*
 * A deck holds one card for every combination of CardSuite and CardType; Create builds and
 * shuffles it, and GetTopCard deals by removing cards from the end of the list until it is empty.
 */
using System;
using System.Collections.Generic;

namespace MiniBridge.Core.Model
{
    [Serializable]
    public class Deck
    {
        /// <summary>
        /// One Random is shared by every deck, so decks created in quick succession do not reuse
        /// the same time-based seed.
        /// </summary>
        private static Random rnd = new Random();

        public List<Card> Cards { get; set; }

        protected Deck()
        {
            Cards = new List<Card>();
            foreach (CardSuite suite in Enum.GetValues(typeof(CardSuite)))
            {
                foreach (var type in Enum.GetValues(typeof(CardType)))
                {
                    Cards.Add(new Card(suite, (CardType)type));
                }
            }
        }

        public void Shuffle()
        {
            // Runs a full Fisher–Yates pass 20 times; each pass swaps position n with a random
            // index from 0 to n inclusive, walking n down to 1.
            for (int s = 0; s < 20; s++)
            {
                int n = Cards.Count;
                while (n > 1)
                {
                    n--;
                    int k = rnd.Next(n + 1);
                    Card value = Cards[k];
                    Cards[k] = Cards[n];
                    Cards[n] = value;
                }
            }
        }

        public bool IsEmpty()
        {
            return Cards.Count == 0;
        }

        public Card GetTopCard()
        {
            // Dealing past the last card throws rather than returning null, so callers must not
            // request more cards than remain.
            if (Cards.Count == 0)
            {
                throw new ApplicationException("Deck is empty");
            }

            // The top of the deck is the last list element, so removing it leaves the rest in
            // order.
            var card = Cards[Cards.Count - 1];
            Cards.RemoveAt(Cards.Count - 1);

            return card;
        }

        public static Deck Create()
        {
            var d = new Deck();
            d.Shuffle();
            return d;
        }
    }
}
