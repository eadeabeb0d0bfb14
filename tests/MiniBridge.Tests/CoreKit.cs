/*
 * Builds rounds and cards for tests and advances a round with each hand's own player logic. Card
 * parses codes such as "10S" or "QC" into a rank and a suit. BidAll and PlayNext follow the
 * round's own turn order, so they can be called on a round that is already partly bid or partly
 * played.
 */
using System.Collections.Generic;
using System.Linq;
using MiniBridge.Core.Logic;
using MiniBridge.Core.Model;

namespace MiniBridge.Tests
{
    internal static class CoreKit
    {
        public static Round NewRound(int index, int start = 0, GameLength length = GameLength.Short, ComputerPlayerType type = ComputerPlayerType.Simple)
        {
            var hands = Enumerable.Range(0, 4).Select(_ => new Hand { Player = new ComputerPlayer(type) }).ToList();
            return new Round(index, hands, Deck.Create(), start, length);
        }

        public static Card Card(string code)
        {
            // Everything but the last character is the rank, so "10S" gives "10" and "QC" gives
            // "Q".
            var rank = code.Substring(0, code.Length - 1);
            var type = rank switch
            {
                "J" => CardType.Jack,
                "Q" => CardType.Queen,
                "K" => CardType.King,
                "A" => CardType.Ace,
                _ => (CardType)int.Parse(rank)
            };
            // The suit letter's position in "SHDC" is cast to CardSuite: S gives 0, H 1, D 2 and C
            // 3. A letter that is not in the string gives -1.
            return new Card((CardSuite)"SHDC".IndexOf(code[code.Length - 1]), type);
        }

        public static void BidAll(Round r)
        {
            // The loop starts at BidsList.Count, so bids already set are kept. i is a turn offset
            // that GetPlayerIndex maps to a seat.
            for (int i = r.BidsList.Count; i < r.Hands.Count; i++)
            {
                var h = r.Hands[r.GetPlayerIndex(i)];
                r.SetPlayerBid(r.GetPlayerIndex(i), h.Player.BidLogic.GetBid(r, h));
            }
        }

        public static Card PlayNext(Round r)
        {
            var h = r.Hands[r.CurrentActiveHandIndex];
            // When the player has no NextCardLogic, SimpleNextCardLogic chooses the card.
            var card = (h.Player.NextCardLogic ?? new SimpleNextCardLogic()).NextCard(h, r);
            h.PickCard(card, r);
            return card;
        }
    }
}
