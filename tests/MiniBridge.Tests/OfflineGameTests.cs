using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Host;
using MiniBridge.Core.Model;
using MiniBridge.Core.XML;
using Xunit;

namespace MiniBridge.Tests
{
    [Collection(DeviceCollection.Name)]
    public class OfflineGameTests
    {
        /// <summary>
        /// A short game stored at round 2 (4 cards, clubs trump): the player holds one card of
        /// each suit, and so does every computer.
        /// </summary>
        private static string StartWithStoredGame(int startIndex, int[] bids, params string[] playedCards)
        {
            var players = new List<Player> { new HumanPlayer("You") };
            players.AddRange(Enumerable.Range(0, 3).Select(_ => new ComputerPlayer(ComputerPlayerType.Simple)));
            var game = Game.CreateGame(players);
            game.GameLength = GameLength.Short;
            game.StartingPlayerIndex = startIndex;
            // Round 1 is stored with its hands emptied. Round 2 is the round that resumes.
            var first = new Round(1, players.Select(p => new Hand { Player = p }).ToList(), Deck.Create(), startIndex, GameLength.Short);
            first.Hands.ForEach(h => h.Cards.Clear());
            var round = new Round(2, players.Select(p => new Hand { Player = p }).ToList(), Deck.Create(), startIndex, GameLength.Short);
            // Hands are set by seat index, so the first string goes to the human seat.
            var hands = new[] { "AS KH QD JC", "2S 3H 4D 5C", "6S 7H 8D 9C", "10S JH 10D 10C" };
            for (int i = 0; i < 4; i++)
            {
                round.Hands[i].Cards.Clear();
                foreach (var code in hands[i].Split(' ')) round.Hands[i].Cards.Add(CoreKit.Card(code));
            }
            round.TrumpCard = CoreKit.Card("QC");
            // Each bid goes to the next seat in turn, found from BidsList.Count. For example,
            // start seat 1 with three bids fills seats 1, 2 and 3, and the human at seat 0 bids
            // last.
            foreach (var bid in bids) round.SetPlayerBid(round.GetPlayerIndex(round.BidsList.Count), bid);
            // Cards are played by whichever hand is active, so they are applied after the bids and
            // in turn order.
            foreach (var code in playedCards) round.Hands[round.CurrentActiveHandIndex].PickCard(CoreKit.Card(code), round);
            game.Rounds = new List<Round> { first, round };

            var data = AppKit.NewDataFolder();
            Directory.CreateDirectory(AppKit.FilesFolder(data));
            // The game is written before the app starts, and the start screen is then expected to
            // offer a resume.
            File.WriteAllText(Path.Combine(AppKit.FilesFolder(data), "LastGame.xml"), XmlConvert.SerializeObject(game));
            AppKit.Start(data);
            Device.Tap("Start game");
            AppKit.See("Start a new game or resume");
            Device.Tap("Resume");
            return data;
        }

        [Fact]
        public void NewGameFromTheDialogReachesTheBidDialogWithTheTrainersBidMarked()
        {
            AppKit.Start();
            Device.Tap("Start game");
            AppKit.See("== dialog: New game ==");
            // Taps the first clickable bot image after the "Trainer" line, using its bracketed
            // button number.
            Device.Tap(AppKit.NumberOf("[image: ic_bot]", after: "Trainer").ToString());
            Device.Tap("Short game");
            Device.Tap("Start");

            var screen = AppKit.See("== dialog: Choose your bid ==");
            var buttons = screen.Split('\n').Where(x => x.StartsWith("[")).ToList();
            // The new game's first round gives exactly two bid buttons, 0 and 1, and exactly one
            // of them is marked as pulsing.
            Assert.Equal(2, buttons.Count);
            Assert.StartsWith("[1] 0", buttons[0]);
            Assert.StartsWith("[2] 1", buttons[1]);
            Assert.Single(buttons, x => x.Contains("(pulsing)"));
        }

        [Fact]
        public void StoredGameResumesWithItsRoundBidsAndHandsAndTheLastBidderCannotMakeTheTotal()
        {
            // Seats 1 to 3 each bid 1, which leaves the human last. The earlier bids add to 3, so
            // a bid of 1 would reach 4, the card count, and that button is disabled. Bids 0 to 4
            // make five buttons.
            StartWithStoredGame(1, new[] { 1, 1, 1 });

            var screen = AppKit.See("== dialog: Choose your bid ==");
            Assert.Contains("[2] 1 (disabled)", screen);
            Assert.Contains("[5] 4", screen);
            Assert.Equal(5, screen.Split('\n').Count(x => x.StartsWith("[")));

            Device.Tap("3");
            screen = AppKit.See("Round 2 - 4 cards");
            foreach (var card in new[] { "A♠", "K♥", "Q♦", "J♣" }) Assert.Contains(card, screen);
            // Carriage returns are removed so the match works with either line ending.
            Assert.Contains("Bids\n+1\n", screen.Replace("\r", ""));
        }

        [Fact]
        public void BidAndPlayedCardMoveTheRoundOn()
        {
            // With start seat 0 and no stored bids, the human bids first.
            StartWithStoredGame(0, new int[0]);
            AppKit.See("== dialog: Choose your bid ==");
            Device.Tap("2");
            AppKit.See("[image: ic_human] (pulsing)");

            Device.Tap("A♠");
            var screen = AppKit.See("Next trick");
            // While the finished trick waits for "Next trick", no seat is pulsing.
            Assert.DoesNotContain("(pulsing)", screen);
            Device.Tap("Next trick");
            AppKit.See("Tricks : 1");
        }

        [Fact]
        public void CardOffTheLedSuitIsRefusedWhileTheHandHoldsThatSuit()
        {
            // With start seat 3, the bids fall on seats 3, 0, 1 and 2, and seat 3 leads the ten of
            // spades. The human holds A♠, so a club is off the led suit.
            StartWithStoredGame(3, new[] { 1, 0, 1, 1 }, "10S");
            AppKit.See("[image: ic_human] (pulsing)");
            Device.ClearPrinted();

            Device.Tap("J♣");
            // A refused card prints the WrongCard sound and stays in the hand.
            Assert.Contains("sound: WrongCard", Device.Printed);
            var screen = Device.Screen();
            Assert.Contains("J♣", screen);
            Assert.DoesNotContain("Next trick", screen);

            Device.Tap("A♠");
            AppKit.See("Next trick");
        }

        [Fact]
        public void TheBoardOfAGameLeftForTheMenuTakesNoMoreCards()
        {
            StartWithStoredGame(0, new[] { 1, 0, 1, 1 });
            AppKit.See("[image: ic_human] (pulsing)");
            Device.ClearPrinted();

            Device.Tap("A♠");
            Device.Back();
            AppKit.See("Start game");
            // Two seconds pass so that sounds played after the return to the menu would show up.
            // Exactly one card sound may be printed, the one for the human's card.
            System.Threading.Thread.Sleep(2000);
            Assert.Single(Device.Printed, x => x == "sound: CardOnBoard" || x == "sound: TrumpCard");
        }
    }
}
