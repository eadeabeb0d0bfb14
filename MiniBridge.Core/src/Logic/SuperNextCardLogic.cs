/*
 * Chooses a card by ranking candidate cards, each paired with a Hand and Round, on three ascending
 * keys inside DecideCard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiniBridge.Core.Model;

namespace MiniBridge.Core.Logic
{
    public class SuperNextCardLogic : AdvancedNextCardLogic
    {
        /// <summary>
        /// A candidate whose paired hand has a positive score sorts first, then lower human-side
        /// score, then non-trump cards; First throws if the list is empty.
        /// </summary>
        protected override Card DecideCard(Round r, List<Tuple<Card, Hand, Round>> cardResults)
        {
           
            return cardResults
                .OrderBy(x => (x.Item2.Score <= 0) ? 1 : 0)

                //prevent the team getting score from tack
                .ThenBy(x => GetHumanPlayerScore(x.Item2, x.Item3.Hands))

                //anti trump card
                .ThenBy(x => x.Item1.Suite == r.TrumpSuite ? 1 : 0)

                .First().Item1;
        }

        protected int GetHumanPlayerScore(Hand me, List<Hand> hands)
        {
            var otherHands = hands.Where(x => x != me);
            // With no other human hand this returns 0 even when remote hands score; otherwise a
            // human score of 2 plus a remote score of 3 returns 5.
            if(otherHands.Count(x => x.Player is HumanPlayer) == 0)
            {
                return 0;
            }
            return otherHands.Where(x => x.Player is HumanPlayer || x.Player is RemotePlayer)
                .Sum(x => x.Score);
        }

    }
}
