/*
 * Drives the app on a device through online games against a local game server, while OnlineClient
 * plays the other side through the server's API. The helpers build on each other: EnterOnline
 * reaches the host-or-join dialog, HostWithJoiner hosts a game and has the client join it,
 * StartedGame starts that game, and Bids polls the screen and the server until a round's bidding
 * ends. The test reads the game id, join token and owner token from the OnlineGame.xml file that
 * the app stores in its data folder. Each test begins by calling Start, and the constructor calls
 * GameServerHost.Start before that.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Android.Host;
using MiniBridge.Core;
using MiniBridge.Core.Model;
using MiniBridge.Core.XML;
using Newtonsoft.Json.Linq;
using Xunit;
using static MiniBridge.Tests.AppKit;

namespace MiniBridge.Tests
{
    /// <summary>Online play through the app on the device; the other side is played by OnlineClient calls.</summary>
    [Collection(DeviceCollection.Name)]
    public class OnlinePlayTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so each test gets its own
        /// client, and every helper in that test uses it.
        /// </summary>
        private readonly OnlineClient c = new OnlineClient();

        /// <summary>
        /// Runs before every test. The server test calls it again in a finally block after it has
        /// pointed the app at a port with nothing listening.
        /// </summary>
        public OnlinePlayTests() => GameServerHost.Start();

        /// <summary>Polls until the condition holds; false after the timeout.</summary>
        private static async Task<bool> Until(Func<Task<bool>> condition, double seconds = 10)
        {
            // The condition is checked before the deadline, so it runs at least once even with a
            // zero timeout, and a condition that already holds returns true at once. Otherwise it
            // is polled every 100 ms, which is about 100 checks for the default 10 seconds.
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!await condition())
            {
                if (DateTime.UtcNow > end) return false;
                await Task.Delay(100);
            }
            return true;
        }

        private static OnlineGame StoredGame(string data)
        {
            var path = Path.Combine(FilesFolder(data), "OnlineGame.xml");
            // Returns null when the file does not exist. Two tests rely on this to see that the
            // app has dropped its stored online game.
            return File.Exists(path) ? XmlConvert.DeserializeObject<OnlineGame>(File.ReadAllText(path)) : null;
        }

        /// <summary>On a fresh app: Play online, the disclaimer and the nickname, up to the host-or-join dialog.</summary>
        private static void EnterOnline(string nickname)
        {
            Device.Tap("Play online");
            See("== dialog: Disclaimer ==");
            Device.Tap("I agree");
            Device.Tap("OK");
            See("Your nickname");
            Device.Type(1, nickname);
            Device.Tap("OK");
            See("Host or join a game");
        }

        /// <summary>The device hosts a short game that a joiner (OnlineClient) joins; returns before the start.</summary>
        private async Task<(string Data, OnlineGame Game, Guid Joiner)> HostWithJoiner()
        {
            var data = Start();
            EnterOnline("Hostess");
            Device.Tap("Host a short game");
            See("Join code:");
            var game = StoredGame(data);
            // The join code shown on the host's screen must be the JoinToken of the stored game.
            Assert.Contains(game.JoinToken.ToString(), Device.Screen());
            var joiner = await c.CreatePlayer("Joiner");
            // The join token must find exactly one open game, and the client joins that game.
            var open = Assert.Single(await c.GetGamesByJoinToken(game.JoinToken.Value));
            Assert.True(await c.JoinGame(open.Id, joiner));
            // The joiner's name on the host's screen shows that the app has seen the join through
            // the server.
            See("Joiner", 5);
            return (data, game, joiner);
        }

        /// <summary>The host selects the joiner and starts the game.</summary>
        private async Task<(string Data, OnlineGame Game, Guid Joiner)> StartedGame()
        {
            var h = await HostWithJoiner();
            Device.Tap("Joiner");
            // Selecting the joiner is confirmed before Start game is tapped.
            See("1 players selected");
            Device.Tap("Start game");
            return h;
        }

        /// <summary>The joiner bids 0 (1 when last and 0 would make the total 1) once the bidders before it have bid.</summary>
        private async Task JoinerBids(OnlineGame game, Guid joiner, int roundIndex)
        {
            var info = await c.RoundInfo(game.Id, joiner, roundIndex);
            // Returns quietly until the server can give the round, so that Bids can call this on
            // every poll.
            if (info.Status != RoundInfoResultEnum.Ok) return;
            var players = JObject.Parse(info.JsonData)["players"].Values().ToList();
            // The Round is built only for its seat-order mapping from startPosition.
            // GetPlayerPlayOrderIndex gives the joiner's place in the bidding, and GetPlayerIndex
            // gives the seat of the i-th bidder.
            var round = new Round { CurrentStartPlayerIndex = (int)JObject.Parse(info.JsonData)["startPosition"], Hands = players.Select(_ => new Hand()).ToList() };
            var bids = players.Select(p => (int?)p["bid"]).ToList();
            var seat = players.FindIndex(p => Guid.Parse((string)p["playerId"]) == joiner);
            var order = round.GetPlayerPlayOrderIndex(seat);
            // The joiner bids only if it has no bid yet and every earlier bidder has bid. Sum
            // skips the joiner's own null bid. For example, if the host bid 1 and the others bid
            // 0, the total is 1; the last bidder then bids 1, because 0 would make the total equal
            // the one card dealt.
            if (bids[seat] == null && Enumerable.Range(0, order).All(i => bids[round.GetPlayerIndex(i)] != null))
                Assert.Equal(BidRequestResultEnum.Ok, c.Bid(game.Id, joiner, roundIndex, order == 3 && bids.Sum() == 1 ? 1 : 0));
        }

        /// <summary>The player's bid in the round as the server holds it.</summary>
        private async Task<int?> ServerBid(OnlineGame game, Guid player, int roundIndex)
            => (int?)JObject.Parse((await c.RoundInfo(game.Id, player, roundIndex)).JsonData)["players"].Values()
                .Single(p => Guid.Parse((string)p["playerId"]) == player)["bid"];

        /// <summary>
        /// A 1-card round's bids (round 1 unless given): the joiner bids on its turn, the host taps its
        /// first allowed bid. Ends at the host's bid dialog when stopAtHostBid, else when the game view
        /// is on top; returns the host's bid.
        /// </summary>
        private async Task<int?> Bids(OnlineGame game, Guid joiner, bool stopAtHostBid, int roundIndex = 1)
        {
            int? hostBid = null;
            // The loop checks its 20 second deadline before reading each screen. A failure message
            // includes the screen and everything the app printed.
            for (var end = DateTime.UtcNow.AddSeconds(20); ; await Task.Delay(100))
            {
                var screen = Device.Screen();
                Assert.True(DateTime.UtcNow < end, "The bids did not end:\n" + screen + string.Join("\n", Device.Printed));
                // The game view showing this round's title means the bidding is over. hostBid
                // stays null if the host's bid dialog never appeared during this call.
                if (screen.StartsWith("== MainActivity ==") && screen.Contains($"Round {roundIndex} - 1 cards")) return hostBid;
                if (screen.StartsWith("== dialog: Choose your bid =="))
                {
                    // With stopAtHostBid the method returns at the first sight of the dialog,
                    // without tapping, so the host's bid is still open.
                    if (stopAtHostBid) return null;
                    hostBid = TapFirstAllowedBid(screen);
                }
                // The joiner's turn is tried on every poll, whatever the screen shows, so the
                // joiner bids as soon as the server shows its turn has come.
                await JoinerBids(game, joiner, roundIndex);
            }
        }

        /// <summary>In the host's bid dialog: taps the first allowed bid, waits for the dialog to close, returns the bid.</summary>
        private static int TapFirstAllowedBid(string screen)
        {
            // Takes the first numbered line that is not marked disabled. A line such as "[1] 0"
            // taps "1" and returns 0, because int.Parse accepts the leading space.
            var line = screen.Split('\n').First(l => l.StartsWith("[") && !l.Contains("disabled"));
            Device.Tap(line.Substring(1, line.IndexOf(']') - 1));
            while (Device.Screen().StartsWith("== dialog: Choose your bid ==")) Thread.Sleep(50);
            return int.Parse(line.Substring(line.IndexOf(']') + 1));
        }

        [Fact]
        public async Task TheHostStartsTheGameWithAJoinedPlayerAndDealsRoundOne()
        {
            var (_, game, joiner) = await StartedGame();
            GameStatusResult status = null;
            // The joiner's view of the game must reach Started. The status must then list four
            // players.
            Assert.True(await Until(async () => (status = await c.GameStatus(game.Id, joiner)).Status == GameStatusResultEnum.Started));
            Assert.Equal(4, status.Players.Count);
            RoundInfoResult info = null;
            Assert.True(await Until(async () => (info = await c.RoundInfo(game.Id, joiner, 1)).Status == RoundInfoResultEnum.Ok));
            // In round 1 every player's hand holds exactly one card. The test then bids through to
            // the game view.
            Assert.All(JObject.Parse(info.JsonData)["players"].Values(), p => Assert.Single(p["hand"].Values()));
            await Bids(game, joiner, stopAtHostBid: false);
        }

        [Fact]
        public async Task AServerThatStopsAnsweringWhileTheHostWaitsForABidSendsItToTheMenu()
        {
            await StartedGame();
            // The host bids when it is asked, but the joiner never bids here, so the app ends up
            // waiting for the joiner.
            for (var end = DateTime.UtcNow.AddSeconds(20); !Device.Screen().Contains("Waiting for Joiner's bid"); await Task.Delay(100))
            {
                var screen = Device.Screen();
                Assert.True(DateTime.UtcNow < end, "No wait for the joiner's bid:\n" + screen);
                if (screen.StartsWith("== dialog: Choose your bid ==")) TapFirstAllowedBid(screen);
            }
            await Task.Delay(3500); // past the closed status dialog's last poll, 3 s after the start
            // Binding to port 0 gets a free port from the system. Stopping the listener right away
            // leaves a port on which nothing answers.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            var port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            // The app is expected to pick up this URL on its next poll and fail to reach the
            // server.
            Environment.SetEnvironmentVariable("MINIBRIDGE_SERVER_URL", $"http://127.0.0.1:{port}/minibridge");
            try
            {
                See("The game server could not be reached");
            }
            finally
            {
                // Runs even if See fails.
                GameServerHost.Start();
            }
            // Dismissing the error leaves the app at the main menu.
            Device.Back();
            See("Play online");
        }

        [Fact]
        public async Task AJoinerLeavesTheWaitingGame()
        {
            // The client owns the game, and the device joins it with the join token.
            var owner = await c.CreatePlayer("Owner");
            var game = await c.CreateGame(owner, GameLength.Short);
            var data = Start();
            EnterOnline("Leaver");
            Device.Tap("Join a game");
            See("Find games");
            Device.Type(1, game.JoinToken.ToString());
            Device.Tap("Find games");
            See("Owner - ");
            Device.Tap("Owner - ");
            See("Leave game");
            // Before leaving, the device is the only player that has joined.
            Assert.Single(await c.GetJoinedPlayers(game.Id, game.OwnerToken.Value));
            Device.Tap("Leave game");
            Assert.True(await Until(async () => (await c.GetJoinedPlayers(game.Id, game.OwnerToken.Value)).Count == 0));
            // After leaving, the app must also delete its stored game file.
            Assert.True(await Until(() => Task.FromResult(StoredGame(data) == null)));
        }

        [Fact]
        public async Task AHostStartingANewGameAbortsTheStoredOne()
        {
            var (data, game, joiner) = await HostWithJoiner();
            // Backing out leaves a stored game, so Play online now offers New game.
            Device.Back();
            See("Play online");
            Device.Tap("Play online");
            See("New game");
            Device.Tap("New game");
            // Starting a new game must abort the old one on the server, as the joiner sees it, and
            // delete the stored file.
            Assert.True(await Until(async () => (await c.GameStatus(game.Id, joiner)).Status == GameStatusResultEnum.Aborted));
            Assert.Null(StoredGame(data));
        }

        [Fact]
        public async Task AHostBacksOutOfTheBidAndResumesTheGame()
        {
            var (_, game, joiner) = await StartedGame();
            // Stops with the host's bid dialog open, then backs out and resumes.
            await Bids(game, joiner, stopAtHostBid: true);
            Device.Back();
            See("Play online");
            Device.Tap("Play online");
            See("Resume");
            Device.Tap("Resume");
            // The second pass taps the host's bid and returns it. The host is the player at
            // position 0.
            var hostBid = await Bids(game, joiner, stopAtHostBid: false);
            var host = (await c.GameStatus(game.Id, joiner)).Players.First(p => p.Position == 0).Id;
            Assert.Equal(hostBid, await ServerBid(game, host, 1));
        }

        [Fact]
        public async Task TheLastRoundOfAShortGameTakesTheJoinersBidFromTheServer()
        {
            var (data, game, joiner) = await StartedGame();
            // Stops at the host's bid in round 1, so the app is in the menu and has a saved game
            // to edit.
            await Bids(game, joiner, stopAtHostBid: true);
            Device.Back();
            See("Play online");
            // The stored play moved on to the end of round 9: every hand played out, each bid 0 made.
            var path = Path.Combine(FilesFolder(data), "LastOnlineGame.xml");
            var stored = XmlConvert.DeserializeObject<Game>(File.ReadAllText(path));
            stored.Rounds = Enumerable.Range(1, 9).Select(i =>
            {
                // Each round is built on a fresh deck. Its hands are then emptied and every bid is
                // set to 0.
                var r = new Round(i, stored.Players.Select(p => new Hand { Player = p }).ToList(), Deck.Create(), 0, GameLength.Short);
                r.Hands.ForEach(h => { h.Cards.Clear(); h.Bid = 0; });
                return r;
            }).ToList();
            File.WriteAllText(path, XmlConvert.SerializeObject(stored));
            Device.Tap("Play online");
            See("Resume");
            Device.Tap("Resume");
            // Bids for round 10, then waits until the server holds the joiner's bid, bidding for
            // the joiner again if it has not bid yet.
            await Bids(game, joiner, stopAtHostBid: false, roundIndex: 10);
            int? joinerBid = null;
            Assert.True(await Until(async () =>
            {
                await JoinerBids(game, joiner, 10);
                return (joinerBid = await ServerBid(game, joiner, 10)) != null;
            }));
            // The screen must show the joiner's name followed by the bid the app took from the
            // server.
            See($"Joiner\n{joinerBid}\n");
        }
    }
}
