using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MiniBridge.Core;
using MiniBridge.Core.Model;
using MiniBridge.Core.Model.Online;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MiniBridge.Tests
{
    /// <summary>OnlineClient against the game-server stand-in, started in-process.</summary>
    public class OnlineClientTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own client.
        /// </summary>
        private readonly OnlineClient c = new OnlineClient();

        /// <summary>
        /// This runs for every test instance. Repeated calls reuse the one running server.
        /// </summary>
        public OnlineClientTests() => GameServerHost.Start();

        /// <summary>
        /// A null ai marks a seat for a joined person. A number gives the computer level for that
        /// seat.
        /// </summary>
        private static GameStartPlayer Seat(Guid id, int position, int? ai = null)
            => new GameStartPlayer { PlayerId = id, Position = position, AILevel = ai };

        private Task Start(OnlineGame game, params GameStartPlayer[] seats)
            => c.StartGame(new OnlineGameStart { GameId = game.Id, OwnerToken = game.OwnerToken.Value, GameLength = game.GameLength, Players = seats.ToList() });

        private async Task<JObject> Info(OnlineGame game, Guid player, int round)
        {
            var res = await c.RoundInfo(game.Id, player, round);
            Assert.Equal(RoundInfoResultEnum.Ok, res.Status);
            return JObject.Parse(res.JsonData);
        }

        [Fact]
        public async Task APlayerCreatesJoinsStartsDealsBidsPlaysAndCleansUpATrick()
        {
            Guid owner = await c.CreatePlayer("Owner"), joiner = await c.CreatePlayer("Joiner");
            Assert.Equal("Joiner", (await c.GetPlayer(joiner)).Nickname);
            var game = await c.CreateGame(owner, GameLength.Short);

            // Looking up games by join token gives back exactly one open game, with the owner's
            // nickname and the game length.
            var open = Assert.Single(await c.GetGamesByJoinToken(game.JoinToken.Value));
            Assert.Equal((game.Id, "Owner", GameLength.Short), (open.Id, open.OwnerNickName, open.GameLength));
            Assert.True(await c.JoinGame(game.Id, joiner));
            var joined = Assert.Single(await c.GetJoinedPlayers(game.Id, game.OwnerToken.Value));
            // A joined player has no position until the game starts.
            Assert.Equal((joiner, "Joiner", (int?)null), (joined.Id, joined.Nickname, joined.Position));
            Assert.Equal(GameStatusResultEnum.NotStarted, (await c.GameStatus(game.Id, joiner)).Status);

            Guid cpu1 = Guid.NewGuid(), cpu2 = Guid.NewGuid();
            // The owner is not in the seat list. The status below expects the owner at position 0,
            // with the two computers and the joiner in the seats they were given.
            await Start(game, Seat(joiner, 2), Seat(cpu1, 1, 1), Seat(cpu2, 3, 1));
            var status = await c.GameStatus(game.Id, joiner);
            Assert.Equal(GameStatusResultEnum.Started, status.Status);
            Assert.Equal(new[] { owner, cpu1, joiner, cpu2 }, status.Players.Select(p => p.Id));
            Assert.Equal(new int?[] { 0, 1, 2, 3 }, status.Players.Select(p => p.Position));
            // AiLevel is null for the people and 1 for both computer seats.
            Assert.Equal(new int?[] { null, 1, null, 1 }, status.Players.Select(p => p.AiLevel));

            // The local game lists the players with the same Guids and in the same seat order as
            // the server. The cast requires CreateGame to return a RemoteGame for this mix of
            // players.
            var g = (RemoteGame)Game.CreateGame(new List<Player> {
                new HumanPlayer("Owner") { Guid = owner }, new ComputerPlayer(ComputerPlayerType.Advanced) { Guid = cpu1 },
                new RemotePlayer { Guid = joiner }, new ComputerPlayer(ComputerPlayerType.Advanced) { Guid = cpu2 } });
            g.GameLength = GameLength.Short;
            g.OnlineId = game.Id;
            g.OwnerToken = game.OwnerToken;
            // OnNewRound completes the task with the dealt round. TrySetResult ignores any later
            // call, and the wait is capped at 10 seconds.
            var dealt = new TaskCompletionSource<Round>();
            g.OnNewRound = (_, r) => dealt.TrySetResult(r);
            g.StartRound();
            var round = await dealt.Task.WaitAsync(TimeSpan.FromSeconds(10));
            // The round dealt locally is sent to the server as round 1.
            Assert.IsType<OkReply>(c.StartRound(game.Id, game.OwnerToken.Value, OnlineClient.GetStartRoundObject(g, round)));

            var o = await Info(game, joiner, 1);
            Assert.Equal(round.CurrentStartPlayerIndex, (int)o["startPosition"]);
            Assert.Equal(round.TrumpCard.Type.ToString(), (string)o["trumpCardType"]);
            var players = o["players"].Values().ToList();
            Assert.Equal(g.Players.Select(p => p.Guid), players.Select(p => Guid.Parse((string)p["playerId"])));
            // Each player's hand must hold exactly one card.
            Assert.All(players, p => Assert.Single(p["hand"].Values()));

            Assert.Equal(BidRequestResultEnum.Ok, c.Bid(game.Id, joiner, 1, 1));
            // The joiner sits at seat 2, bids 1 and plays its only card. Putting the same card
            // again returns InvalidCard, because the hand is now empty.
            var card = round.Hands[2].Cards[0];
            Assert.Equal(PutCardRequestResultEnum.Ok, c.PutCard(game.Id, joiner, 1, card.Suite.ToString(), card.Type.ToString()));
            Assert.Equal(PutCardRequestResultEnum.InvalidCard, c.PutCard(game.Id, joiner, 1, card.Suite.ToString(), card.Type.ToString()));
            o = await Info(game, owner, 1);
            // The owner's view keys players by seat, so "2" is the joiner, whose bid is stored and
            // whose hand is empty. Board "0" holds the joiner's card.
            Assert.Equal(1, (int)o["players"]["2"]["bid"]);
            Assert.Empty(o["players"]["2"]["hand"].Values());
            Assert.Equal(card, new Card(Enum.Parse<CardSuite>((string)o["board"]["0"]["suite"]), Enum.Parse<CardType>((string)o["board"]["0"]["type"])));

            // Each remaining seat plays its single card, which puts four cards on the board.
            foreach (int seat in new[] { 0, 1, 3 })
            {
                var h = round.Hands[seat];
                Assert.Equal(PutCardRequestResultEnum.Ok, c.PutCard(game.Id, h.Player.Guid, 1, h.Cards[0].Suite.ToString(), h.Cards[0].Type.ToString()));
            }
            // Both the owner and the joiner send CleanupBoard for round 1, with the joiner's id as
            // the last argument. After that the four cards are in oldBoard, the board is empty and
            // the current start position is 2, the joiner's seat.
            Assert.Equal(CleanupBoardResultEnum.Ok, c.CleanupBoard(game.Id, owner, 1, joiner));
            Assert.Equal(CleanupBoardResultEnum.Ok, c.CleanupBoard(game.Id, joiner, 1, joiner));
            o = await Info(game, joiner, 1);
            Assert.Equal((4, 0, 2), (o["oldBoard"].Children().Count(), o["board"].Children().Count(), (int)o["currentStartPosition"]));
        }

        [Fact]
        public async Task UnknownAbortedUnseatedAndLeavingPlayersGetTheirStatuses()
        {
            Assert.Null(await c.GetPlayer(Guid.NewGuid()));
            Assert.Null(await c.GetGame(Guid.NewGuid()));
            Guid owner = await c.CreatePlayer("O"), a = await c.CreatePlayer("A"), b = await c.CreatePlayer("B");
            var game = await c.CreateGame(owner, GameLength.Normal);
            Assert.Equal(GameLength.Normal, (await c.GetGame(game.Id)).GameLength);

            Assert.True(await c.JoinGame(game.Id, a));
            Assert.True(await c.JoinGame(game.Id, b));
            // A player who leaves drops out of the joined list and can join again.
            Assert.True(await c.LeaveGame(game.Id, b));
            Assert.Equal(new[] { a }, (await c.GetJoinedPlayers(game.Id, game.OwnerToken.Value)).Select(p => p.Id));
            Assert.True(await c.JoinGame(game.Id, b));

            // b joined but was not given a seat, so b gets StartedWithoutYou. No round has been
            // sent yet, so RoundInfo for round 1 gives NotFound.
            await Start(game, Seat(a, 1), Seat(Guid.NewGuid(), 2, 0), Seat(Guid.NewGuid(), 3, 2));
            Assert.Equal(GameStatusResultEnum.StartedWithoutYou, (await c.GameStatus(game.Id, b)).Status);
            Assert.Equal(RoundInfoResultEnum.NotFound, (await c.RoundInfo(game.Id, a, 1)).Status);

            // After the owner aborts, status, round info and bids all report the abort, and
            // GetGame returns null for the game.
            Assert.IsType<OkReply>(c.AbortGame(game.Id, game.OwnerToken.Value));
            Assert.Equal(GameStatusResultEnum.Aborted, (await c.GameStatus(game.Id, a)).Status);
            Assert.Equal(RoundInfoResultEnum.GameAborted, (await c.RoundInfo(game.Id, a, 1)).Status);
            Assert.Equal(BidRequestResultEnum.GameAborted, c.Bid(game.Id, a, 1, 0));
            Assert.Null(await c.GetGame(game.Id));
        }
    }
}
