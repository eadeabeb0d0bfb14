/*
 * Checks the computer players' bid and card logic against rounds built by CoreKit. The first
 * theory plays a whole round at each level: it asks for bids in turn order, then plays cards in
 * the order the Round reports through CurrentActiveHandIndex, clearing the board after every four
 * cards. The second theory gives SimpleBidLogic a hand-made last hand and three earlier bids, and
 * compares the last bid with an expected number.
 */
using System.Linq;
using MiniBridge.Core.Logic;
using MiniBridge.Core.Model;
using Xunit;

namespace MiniBridge.Tests
{
    public class ComputerPlayerTests
    {
        [Theory]
        [InlineData(ComputerPlayerType.Simple)]
        [InlineData(ComputerPlayerType.Advanced)]
        [InlineData(ComputerPlayerType.Super)]
        public void EachLevelBidsWithinTheDealAndFollowsTheLedSuit(ComputerPlayerType type)
        {
            // Round index 4 with start seat 1. The final assertion expects 13 tricks in all, so
            // the test relies on this round dealing 13 cards to each hand.
            var r = CoreKit.NewRound(4, start: 1, type: type);
            var bidLogic = ComputerPlayerHandler.GetBidLogic(type);
            var cardLogic = ComputerPlayerHandler.GetNextCardLogic(type);

            // Bids are asked in turn order, mapped through GetPlayerIndex from the starting seat,
            // so each bid logic sees the bids set before it.
            for (int i = 0; i < 4; i++)
            {
                var h = r.Hands[r.GetPlayerIndex(i)];
                int bid = bidLogic.GetBid(r, h);
                Assert.InRange(bid, 0, r.StartCardCount);
                r.SetPlayerBid(r.GetPlayerIndex(i), bid);
            }

            // Each pass of this loop plays one trick. The loop runs until every hand is empty.
            while (r.Hands.Any(h => h.Cards.Count > 0))
            {
                for (int i = 0; i < 4; i++)
                {
                    var h = r.Hands[r.CurrentActiveHandIndex];
                    var card = cardLogic.NextCard(h, r);
                    Assert.Contains(card, h.Cards);
                    // The follow-suit check applies only when the hand holds a card of the led
                    // suit; otherwise any card from the hand passes.
                    if (r.Board.Count > 0 && h.Cards.Any(c => c.Suite == r.Board[0].Suite))
                        Assert.Equal(r.Board[0].Suite, card.Suite);
                    h.PickCard(card, r);
                }
                // The board is cleared before the next trick, so that Board[0] is the new lead.
                r.ClearBoard();
            }
            // Every trick goes to one hand, so the taken tricks add up to the cards dealt per
            // hand.
            Assert.Equal(13, r.Hands.Sum(h => h.Tricks.Count));
        }

        /// <summary>
        /// Each row gives the round index, the last hand's cards, the three earlier bids and the
        /// expected last bid. In the second row the earlier bids add to 4, the number of cards the
        /// hand holds, and the expected bid is 1 rather than 0.
        /// </summary>
        [Theory]
        [InlineData(2, "2H 3H 4D 5C", new[] { 2, 2, 2 }, 0)]
        [InlineData(2, "2H 3H 4D 5C", new[] { 2, 1, 1 }, 1)]
        [InlineData(2, "AS KS 2H 3H", new[] { 1, 1, 0 }, 3)]
        [InlineData(2, "AS KD 2H 3H", new[] { 1, 1, 0 }, 1)]
        [InlineData(1, "AS", new[] { 0, 0, 0 }, 0)]
        [InlineData(1, "2H", new[] { 1, 0, 0 }, 1)]
        public void LastBidderNeverBidsBelowZeroOrOntoTheForbiddenTotal(int index, string cards, int[] declared, int expected)
        {
            var r = CoreKit.NewRound(index);
            // Spades are trump, so the aces and kings of spades in the rows count as trump cards.
            r.TrumpCard = CoreKit.Card("2S");
            // Seats 0 to 2 bid, which leaves Hands[3] as the last bidder.
            for (int i = 0; i < 3; i++) r.SetPlayerBid(i, declared[i]);
            var last = r.Hands[3];
            // The dealt cards are replaced, so the hand is exactly the row's card list.
            last.Cards.Clear();
            foreach (var c in cards.Split(' ')) last.Cards.Add(CoreKit.Card(c));

            Assert.Equal(expected, new SimpleBidLogic().GetBid(r, last));
        }
    }
}
