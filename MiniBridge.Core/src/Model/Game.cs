/*
 * Game owns the players and the ordered list of rounds and drives their sequence: StartRound
 * either reports the end through OnFinished once RoundCount rounds exist, or builds the next Round
 * with a new shuffled deck and a starting seat that rotates by one each round. StartRoundInternal,
 * AfterRoundCreated and InternalPlayRoundAgain are virtual so RemoteGame can fetch rounds from a
 * server instead. Scores are summed only over rounds where every hand has run out of cards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace MiniBridge.Core.Model
{
    [Serializable]
    [XmlInclude(typeof(RemoteGame))]
    public class Game
    {
        [XmlIgnore]
        public Action<Game, Round> OnNewRound;

        public GameLength GameLength { get; set; } = GameLength.Normal;

        /// <summary>
        /// The number of rounds is the integer value of the GameLength enum member.
        /// </summary>
        public int RoundCount => (int)GameLength;

        /// <summary>
        /// Null until the first round, when DecideFirstPlayer picks it at random.
        /// </summary>
        public int? StartingPlayerIndex { get; set; }

        public List<Round> Rounds { get; set; } = new List<Round>();

        public List<Player> Players { get; set; } = new List<Player>();

        public Round CurrentRound
        {
            // Throws while Rounds is empty, so read it only after a round has started.
            get { return Rounds[Rounds.Count - 1]; }
        }

        [XmlIgnore]
        public Action<Game> OnFinished { get; set; }

        public Game()
        {
        }

        public static Game CreateGame(List<Player> players)
        {
            // A single RemotePlayer among the players is enough to make this a RemoteGame.
            var g = players.Any(x => x is RemotePlayer) ? new RemoteGame() : new Game();
            g.Players = players;
            g.Rounds = new List<Round>();

            return g;
        }

        public void StartRound()
        {
            // Once the list holds RoundCount rounds no round is created; only OnFinished is
            // raised.
            if (this.Rounds.Count >= this.RoundCount)
            {
                OnFinished?.Invoke(this);

                return;
            }

            StartRoundInternal();
        }

        protected virtual void StartRoundInternal()
        {
            if (StartingPlayerIndex == null)
            {
                DecideFirstPlayer();
            }
            else
            {
                // Later rounds move the start one seat on and wrap, so with 4 players seat 3 is
                // followed by seat 0.
                StartingPlayerIndex++;
                if (StartingPlayerIndex >= Players.Count)
                {
                    StartingPlayerIndex = 0;
                }
            }

            var handsList = new List<Hand>();

            foreach (var p in Players)
            {
                var h = new Hand();
                h.Player = p;
                handsList.Add(h);
            }
            // Round numbers are 1-based, which is what Round uses to pick the card count and the
            // trump.
            Round r = new Round(this.Rounds.Count + 1, handsList, Deck.Create(), this.StartingPlayerIndex.Value, this.GameLength);
            AfterRoundCreated(r);
        }

        protected virtual void AfterRoundCreated(Round r)
        {
            this.Rounds.Add(r);
            this.OnNewRound?.Invoke(this, r);
        }

        private void DecideFirstPlayer()
        {
            Random rnd = new Random();
            StartingPlayerIndex = rnd.Next(Players.Count);
        }

        public int GetPlayerScore(Player p)
        {
            // Rounds still in play are skipped by requiring every hand to have no cards, and the
            // player's hands are matched by Guid.
            return this.Rounds.Where(x => x.Hands.All(y => y.Cards.Count == 0)).Sum(x => x.Hands.Where(y => y.Player.Guid == p.Guid).Sum(y => y.Score));
        }

        public void PlaySameRoundAgain()
        {
            //undone last round
            Rounds.RemoveAt(Rounds.Count - 1);

            //undone last round increment index
            StartingPlayerIndex--;

            // The decrement above cancels the increment StartRoundInternal makes, so the same seat
            // starts again; from seat 0 it goes to -1 and back to 0. The hook runs after the round
            // is removed and before StartRound.
            InternalPlayRoundAgain();

            //start the round
            StartRound();
        }

        /// <summary>
        /// Empty in the base game; RemoteGame uses it to clear the replayed round on the server.
        /// </summary>
        protected virtual void InternalPlayRoundAgain()
        {
        }
    }
}
