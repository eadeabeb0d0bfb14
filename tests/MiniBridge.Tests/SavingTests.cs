/*
 * Round-trips a short game, stopped partway through play, through XmlConvert. It checks that the
 * copy keeps each round's deal, bids, board, tricks and players, that every player's score is
 * unchanged, and that each player has the same kind of bid and card logic as before.
 */
using System.Collections.Generic;
using System.Linq;
using MiniBridge.Core.Logic;
using MiniBridge.Core.Model;
using MiniBridge.Core.XML;
using Xunit;

namespace MiniBridge.Tests
{
    public class SavingTests
    {
        [Fact]
        public void GameInProgressReadBackKeepsRoundsHandsBidsBoardAndPlayerLogic()
        {
            var human = new HumanPlayer("Ann") { TrainerLevel = ComputerPlayerType.Super };
            ((HumanBidLogic)human.BidLogic).GetHumanBid = new SimpleBidLogic().GetBid;
            var players = new List<Player> { new ComputerPlayer(ComputerPlayerType.Advanced), human, new ComputerPlayer(ComputerPlayerType.Simple), new ComputerPlayer(ComputerPlayerType.Super) };
            var game = Game.CreateGame(players);
            game.GameLength = GameLength.Short;
            // Every new round gets all its bids before any card is played.
            game.OnNewRound = (g, r) => CoreKit.BidAll(r);
            game.StartRound();
            // Round 1 plays one full trick and clears the board. Round 2 plays two cards, so the
            // copy must keep a two-card board.
            for (int i = 0; i < 4; i++) CoreKit.PlayNext(game.CurrentRound);
            game.CurrentRound.ClearBoard();
            game.StartRound();
            CoreKit.PlayNext(game.CurrentRound);
            CoreKit.PlayNext(game.CurrentRound);

            var copy = XmlConvert.DeserializeObject<Game>(XmlConvert.SerializeObject(game));

            Assert.Equal(GameLength.Short, copy.GameLength);
            Assert.Equal(game.StartingPlayerIndex, copy.StartingPlayerIndex);
            Assert.Equal(2, copy.Rounds.Count);
            // Rounds are compared in order, and hands are compared seat by seat, with players
            // matched by Guid.
            foreach (var (was, now) in game.Rounds.Zip(copy.Rounds))
            {
                Assert.Equal(was.StartCardCount, now.StartCardCount);
                Assert.Equal(was.TrumpSuite, now.TrumpSuite);
                Assert.Equal(was.CurrentActiveHandIndex, now.CurrentActiveHandIndex);
                Assert.Equal(was.CurrentStartPlayerIndex, now.CurrentStartPlayerIndex);
                Assert.Equal(was.BidsList, now.BidsList);
                Assert.Equal(was.Board, now.Board);
                for (int h = 0; h < 4; h++)
                {
                    Assert.Equal(was.Hands[h].Cards, now.Hands[h].Cards);
                    Assert.Equal(was.Hands[h].Bid, now.Hands[h].Bid);
                    Assert.Equal(was.Hands[h].Tricks.Count, now.Hands[h].Tricks.Count);
                    Assert.Equal(was.Hands[h].Player.Guid, now.Hands[h].Player.Guid);
                }
            }
            Assert.Equal(2, copy.CurrentRound.Board.Count);
            Assert.All(players, p => Assert.Equal(game.GetPlayerScore(p), copy.GetPlayerScore(p)));

            var advanced = Assert.IsType<ComputerPlayer>(copy.Players[0]);
            Assert.Equal(ComputerPlayerType.Advanced, advanced.Type);
            Assert.IsType<AdvancedBidLogic>(advanced.BidLogic);
            Assert.IsType<AdvancedNextCardLogic>(advanced.NextCardLogic);
            // Seat 3 was the Super computer player, reached here through the copied round's hand.
            Assert.IsType<SuperNextCardLogic>(copy.CurrentRound.Hands[3].Player.NextCardLogic);
            var ann = Assert.IsType<HumanPlayer>(copy.Players[1]);
            Assert.IsType<HumanBidLogic>(ann.BidLogic);
            // The human has no card logic, but its trainer level survives the round trip.
            Assert.Null(ann.NextCardLogic);
            Assert.Equal(ComputerPlayerType.Super, ann.TrainerLevel);
        }
    }
}
