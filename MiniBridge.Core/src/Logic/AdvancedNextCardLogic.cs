/*
 * Chooses a card by playing out the rest of the deal once for each candidate and judging the
 * results. When the player can follow the led suit, only those cards are candidates; otherwise the
 * whole hand is. Each simulation starts from its own copy of the round, rebuilt from one XML
 * snapshot. In the copy, SimpleNextCardLogic plays every other seat and every later trick.
 * DecideCard then picks a winner from the finished copies.
 */
using MiniBridge.Core.Model;
using MiniBridge.Core.XML;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiniBridge.Core.Logic
{
    public class AdvancedNextCardLogic : INextCardLogic
    {
        public Card NextCard(Hand h, Round r)
        {
            // A single remaining card is returned without simulating.
            if (h.Cards.Count == 1)
            {
                return h.Cards.First();
            }

            // if already something on the board
            if (r.Board.Count > 0)
            {
                Card firstCard = r.Board.First();
                // Pick card with same suite if you can
                List<Card> sameSuiteCards = h.Cards.Where(x => x.Suite == firstCard.Suite).ToList();
                if (sameSuiteCards.Count > 0)
                {
                    return FindBestResultCardBySimulation(sameSuiteCards, h, r);
                }
            }

            return FindBestResultCardBySimulation(h.Cards, h, r);
        }

        protected virtual Card FindBestResultCardBySimulation(IList<Card> cards, Hand h, Round r)
        {
            // Locates the same seat inside each copy, because the copies hold different Hand
            // objects.
            var handIndex = r.Hands.IndexOf(h);
            // Serialized once; each candidate deserializes its own copy, so simulations never
            // change r or each other.
            var roundSerialized = XmlConvert.SerializeObject(r);
            List<Tuple<Card, Hand, Round>> cardResults = new List<Tuple<Card, Hand, Round>>();

            // Sort cards putting trump suit at the end 
            // (so we evaluate other cards first)
            List<Card> sortedCards = cards.OrderBy(x => x.Suite == r.TrumpSuite ? 1 : 0).ToList();
            foreach (var c in sortedCards)
            {
                Round nr = XmlConvert.DeserializeObject<Round>(roundSerialized);
                Hand pnr = nr.Hands[handIndex];
                pnr.PickCard(c, nr);

                // until player picks card -> computer behaviour
                for (int p = nr.Board.Count; p < 4; p++)
                {
                    // The count starts at the board size, so only the seats still to act in the
                    // current trick play.
                    Hand cnr = nr.Hands[nr.GetPlayerIndex(p)];
                    Card nc = new SimpleNextCardLogic().NextCard(cnr, nr);
                    cnr.PickCard(nc, nr);
                }

                // process board
                nr.ClearBoard();

                // rest of rounds
                while (nr.Hands[0].Cards.Count > 0)
                {
                    // Later tricks run until seat 0 is out of cards, with all four seats played by
                    // SimpleNextCardLogic.
                    for (int p = 0; p < 4; p++)
                    {
                        Hand cnr = nr.Hands[nr.GetPlayerIndex(p)];
                        Card nc = new SimpleNextCardLogic().NextCard(cnr, nr);
                        cnr.PickCard(nc, nr);
                    }

                    nr.ClearBoard();
                }

                // Stores the hand from the copy, whose Score reflects the finished simulation.
                cardResults.Add(new Tuple<Card, Hand, Round>(c, pnr, nr));
            }

            return DecideCard(r, cardResults);
        }

        protected virtual Card DecideCard(Round r, List<Tuple<Card, Hand, Round>> cardResults)
        {
            // Candidates with a positive simulated Score come first, then non-trump ones. The sort
            // is stable, so remaining ties keep the evaluation order. Example: a trump with Score
            // 2 beats a non-trump with Score 0.
            return cardResults.OrderBy(x => x.Item2.Score > 0 ? 0 : 1).ThenBy(x => x.Item1.Suite == r.TrumpSuite ? 1 : 0).First().Item1;
        }
    }
}
