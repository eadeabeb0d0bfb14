/*
 * Tests the scoring and bidding rules of Hand and Round, trick taking and the choice of trump, how
 * many cards each round deals, and Game's replay of a round, mostly on rounds built by
 * CoreKit.NewRound.
 */
using System;
using System.Linq;
using MiniBridge.Core.Model;
using Xunit;

namespace MiniBridge.Tests
{
    public class RulesTests
    {
        /// <summary>
        /// Only tricks equal to the bid score 10 plus the bid squared: 3 of 3 gives 10 + 9 = 19,
        /// and 13 of 13 gives 10 + 169 = 179. Any miss, over or under, scores 0.
        /// </summary>
        [Theory]
        [InlineData(0, 0, 10)]
        [InlineData(3, 3, 19)]
        [InlineData(13, 13, 179)]
        [InlineData(2, 3, 0)]
        [InlineData(3, 2, 0)]
        public void OnlyAnExactBidScoresTenPlusItsSquare(int bid, int tricks, int score)
        {
            var hand = new Hand { Bid = bid };
            for (int i = 0; i < tricks; i++) hand.Tricks.Add(new Trick());
            Assert.Equal(score, hand.Score);
        }

        /// <summary>
        /// NewRound(3) deals eight cards to each hand, so the total to avoid is 8. Bids of 2,2,2,2
        /// and 8,0,0,0 reach it and the last bid throws; 7 and 9 do not. The first three bids are
        /// accepted in bidding order from start 1.
        /// </summary>
        [Theory]
        [InlineData(new[] { 2, 2, 2, 2 }, true)]
        [InlineData(new[] { 2, 2, 2, 1 }, false)]
        [InlineData(new[] { 8, 0, 0, 0 }, true)]
        [InlineData(new[] { 8, 0, 0, 1 }, false)]
        public void OnlyTheLastBidThatMakesTheTotalEqualTheCardsDealtThrows(int[] bids, bool throws)
        {
            var r = CoreKit.NewRound(3, start: 1);
            for (int i = 0; i < 3; i++) Assert.True(r.SetPlayerBid(r.GetPlayerIndex(i), bids[i]));
            var last = Record.Exception(() => r.SetPlayerBid(r.GetPlayerIndex(3), bids[3]));
            Assert.Equal(throws, last is ApplicationException);
            // BidsList holds all four bids, even when the last bid threw.
            Assert.Equal(bids, r.BidsList);
        }

        [Fact]
        public void BidVetoedByPreBidSetIsNotRecorded()
        {
            var r = CoreKit.NewRound(2);
            // A PreBidSet that returns false makes SetPlayerBid return false and leaves both the
            // hand's bid and BidsList empty.
            r.PreBidSet = (h, bid) => false;
            Assert.False(r.SetPlayerBid(0, 1));
            Assert.Null(r.Hands[0].Bid);
            Assert.Empty(r.BidsList);
        }

        /// <summary>
        /// Spades are trump in this round: 2S beats AH, AS wins among spades, the off-suit AD loses
        /// to KH, and among hearts alone AH wins.
        /// </summary>
        [Theory]
        [InlineData("5H KH AD 9H", 1)]
        [InlineData("5H KH 2S AH", 2)]
        [InlineData("3S AS QS KS", 1)]
        [InlineData("AH 2H 3H 4H", 0)]
        public void TrickGoesToTheHighestTrumpElseTheHighestCardOfTheLedSuit(string board, int winnerPos)
        {
            var r = CoreKit.NewRound(4, start: 2);
            var cards = board.Split(' ').Select(CoreKit.Card).ToList();
            r.Hands.ForEach(h => h.Cards.Clear());
            // Start 2 puts card i in seat (2 + i) % 4. winnerPos is therefore a play position, so
            // 2 becomes seat 0.
            for (int i = 0; i < 4; i++) r.Hands[r.GetPlayerIndex(i)].Cards.Add(cards[i]);
            int takenPos = -1;
            Hand taker = null;
            r.OnTrick = (pos, round, h) => { takenPos = pos; taker = h; };

            for (int i = 0; i < 4; i++) CoreKit.PlayNext(r);

            var winner = r.Hands[(2 + winnerPos) % 4];
            Assert.Equal(winnerPos, takenPos);
            Assert.Same(winner, taker);
            Assert.Equal(cards, Assert.Single(winner.Tricks).Cards);
            // The winner leads next. The board still holds the four cards until it is cleared.
            Assert.Equal(r.Hands.IndexOf(winner), r.CurrentActiveHandIndex);
            Assert.Equal(cards, r.Board);
        }

        /// <summary>
        /// Rounds 4 to 7 of a short game, and round 14 of a normal game, deal all 52 cards and turn
        /// no trump card. In the short rounds the trump goes Spades, Hearts, Diamonds, Clubs.
        /// </summary>
        [Theory]
        [InlineData(GameLength.Short, 4, CardSuite.Spades)]
        [InlineData(GameLength.Short, 5, CardSuite.Hearts)]
        [InlineData(GameLength.Short, 6, CardSuite.Diamonds)]
        [InlineData(GameLength.Short, 7, CardSuite.Clubs)]
        [InlineData(GameLength.Normal, 14, CardSuite.Hearts)]
        public void FullDeckRoundsTakeTrumpsInTurn(GameLength length, int index, CardSuite trump)
        {
            var r = CoreKit.NewRound(index, length: length);
            Assert.Null(r.TrumpCard);
            Assert.Equal(trump, r.TrumpSuite);
            Assert.Equal(52, r.Hands.SelectMany(h => h.Cards).Distinct().Count());
        }

        /// <summary>
        /// Round 3 deals 32 cards and turns a 33rd as the trump card, which sets the trump suit. 52
        /// − 33 = 19 cards stay in the deck.
        /// </summary>
        [Fact]
        public void ShorterRoundsTurnATrumpCardThatNoHandHolds()
        {
            var r = CoreKit.NewRound(3);
            var dealt = r.Hands.SelectMany(h => h.Cards).Append(r.TrumpCard).ToList();
            Assert.Equal(33, dealt.Distinct().Count());
            Assert.Equal(r.TrumpCard.Suite, r.TrumpSuite);
            Assert.Equal(19, r.Deck.Cards.Count);
        }

        /// <summary>
        /// The card count equals the round index up to 13 and stays at 13 through round 16. It then
        /// falls by one a round: round 17 deals 12 and round 28 deals 1.
        /// </summary>
        [Theory]
        [InlineData(1, 1)]
        [InlineData(13, 13)]
        [InlineData(16, 13)]
        [InlineData(17, 12)]
        [InlineData(28, 1)]
        public void NormalGameRisesToThirteenHoldsFourRoundsAndFalls(int index, int cards)
        {
            Assert.Equal(cards, new Round(GameLength.Normal).GetStartCardCountOnRoundIndex(index));
        }

        [Theory]
        [InlineData(1)]
        [InlineData(3)]
        public void PlaySameRoundAgainDealsTheSameRoundWithTheSameStartingPlayer(int firstStart)
        {
            // StartingPlayerIndex is firstStart − 1, and two rounds later the start is expected to
            // be two seats on. For example, firstStart 3 gives index 2, and the start becomes (3 +
            // 1) % 4 = 0.
            var game = Game.CreateGame(Enumerable.Range(0, 4).Select(_ => (Player)new ComputerPlayer()).ToList());
            game.GameLength = GameLength.Short;
            game.StartingPlayerIndex = firstStart - 1;
            game.StartRound();
            game.StartRound();
            var first = game.CurrentRound;
            Round dealt = null;
            game.OnNewRound = (g, r) => dealt = r;

            // The replay replaces round 2 with a new Round passed to OnNewRound. The round count
            // stays at 2, and the new round deals the same 4 cards and starts from the same
            // player.
            game.PlaySameRoundAgain();

            Assert.Equal(2, game.Rounds.Count);
            Assert.Same(dealt, game.CurrentRound);
            Assert.NotSame(first, dealt);
            Assert.Equal(4, dealt.StartCardCount);
            Assert.Equal(first.CurrentStartPlayerIndex, dealt.CurrentStartPlayerIndex);
            Assert.Equal((firstStart + 1) % 4, dealt.CurrentStartPlayerIndex);
        }
    }
}
