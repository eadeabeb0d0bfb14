/*
 * Plays a whole short game of four Simple computer players through Game's callbacks. OnNewRound
 * runs PlayOut, which bids and plays every trick of the round and checks the trick counts and the
 * running totals. OnFinished records how many rounds the game holds. The main loop replays a round
 * whose scores sum to zero and otherwise starts the next one, until OnFinished has fired.
 */
using System.Collections.Generic;
using System.Linq;
using MiniBridge.Core.Model;
using Xunit;

namespace MiniBridge.Tests
{
    public class GameTests
    {
        [Fact]
        public void ShortGameOfComputerPlayersRunsTenRoundsAndTotalsTheirScores()
        {
            var players = Enumerable.Range(0, 4).Select(_ => (Player)new ComputerPlayer(ComputerPlayerType.Simple)).ToList();
            var game = Game.CreateGame(players);
            game.GameLength = GameLength.Short;
            // This stays -1 until OnFinished sets it to the round count, and the loop below runs
            // for as long as it is negative.
            int finishedAfterRounds = -1;
            game.OnFinished = g => finishedAfterRounds = g.Rounds.Count;
            // Each round is bid and played from inside this callback, not in the loop below.
            game.OnNewRound = PlayOut;

            game.StartRound();
            for (int guard = 0; finishedAfterRounds < 0; guard++)
            {
                // The guard fails the test after 200 passes instead of looping forever.
                Assert.True(guard < 200);
                // A round whose hand scores add to zero is played again instead of being followed
                // by a new round.
                if (game.CurrentRound.Hands.Sum(h => h.Score) == 0)
                    game.PlaySameRoundAgain();
                else
                    game.StartRound();
            }

            Assert.Equal(10, finishedAfterRounds);
            // The short game's deal sizes rise to 13 and then fall back to 1.
            Assert.Equal(new[] { 1, 4, 8, 13, 13, 13, 13, 8, 4, 1 }, game.Rounds.Select(r => r.StartCardCount));
            AssertScoresAreSumsOf(game, game.Rounds);
            // The players must have scored more than zero points in total.
            Assert.True(players.Sum(game.GetPlayerScore) > 0);
        }

        private static void AssertScoresAreSumsOf(Game game, IEnumerable<Round> finished)
        {
            foreach (var p in game.Players)
                Assert.Equal(finished.Sum(r => r.Hands.Single(h => h.Player == p).Score), game.GetPlayerScore(p));
        }

        private static void PlayOut(Game game, Round r)
        {
            CoreKit.BidAll(r);
            // Before the new round is played, each player's total must equal their score summed
            // over every other stored round.
            AssertScoresAreSumsOf(game, game.Rounds.Where(x => x != r));
            int tricks = 0;
            // OnTrick counts the tricks so the count can be compared with StartCardCount.
            r.OnTrick = (pos, round, taker) => tricks++;
            while (r.Hands.Any(h => h.Cards.Count > 0))
            {
                for (int i = 0; i < 4; i++)
                {
                    var h = r.Hands[r.CurrentActiveHandIndex];
                    var card = h.Player.NextCardLogic.NextCard(h, r);
                    Assert.Contains(card, h.Cards);
                    h.PickCard(card, r);
                }
                // All four cards must be on the board before it is cleared.
                Assert.Equal(4, r.Board.Count);
                r.ClearBoard();
            }
            Assert.Equal(r.StartCardCount, tricks);
            Assert.Equal(r.StartCardCount, r.Hands.Sum(h => h.Tricks.Count));
        }
    }
}
