/*
 * One deal of the game: the constructor deals StartCardCount cards to each hand, sets trump either
 * from a fixed schedule on 13-card rounds or from the next deck card, and sorts human and remote
 * hands. Bids are recorded through SetPlayerBid, then cards flow from Hand.PickCard into
 * PutOnBoard, which advances the active player or, once every hand has played, lets BoardToTrick
 * award the trick. Hand indices are seats, board positions count from CurrentStartPlayerIndex, and
 * GetPlayerIndex and GetPlayerPlayOrderIndex convert between them.
 */
using MiniBridge.Core.XML;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

namespace MiniBridge.Core.Model
{
    [Serializable]
    public class Round
    {
        /// <summary>
        /// The parameterless constructor, needed for XML deserialization, only wires board changes
        /// to OnBoardChanged.
        /// </summary>
        public Round()
        {
            _board.CollectionChanged += BoardChanged;
        }

        public Round(GameLength gl) : this()
        {
            _gameLength = gl;
        }

        [XmlIgnore]
        public Action<Round, int> OnActivePlayerChanged;

        [XmlIgnore]
        public Action<int, Round, Hand> OnTrick;

        /// <summary>
        /// Backing value for TrumpSuite, used only when there is no TrumpCard.
        /// </summary>
        private CardSuite _trumpSuite;

        public int StartCardCount { get; set; }

        public int CurrentStartPlayerIndex { get; set; }

        /// <summary>
        /// Hands that have not bid count as 0.
        /// </summary>
        public int TotalBidCount
        {
            get
            {
                return this.Hands.Sum(x => x.Bid.GetValueOrDefault());
            }
        }

        /// <summary>
        /// Every accepted bid is appended in call order, including ones that skip PreBidSet.
        /// </summary>
        public List<int> BidsList { get; private set; } = new List<int>();

        private GameLength _gameLength = GameLength.Normal;

        /// <summary>
        /// Private so board changes go through PutOnBoard, ClearBoard or BoardData.
        /// </summary>
        ObservableCollection<Card> _board = new ObservableCollection<Card>();

        [XmlIgnore]
        public Action<Round> OnBoardChanged { get; set; }

        void BoardChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.OnBoardChanged?.Invoke(this);
        }

        public int GetPlayerIndex(int i)
        {
            // Maps a board position to a hand index; with 4 hands and start 2, position 3 is hand
            // (2 + 3) % 4 = 1.
            return (CurrentStartPlayerIndex + i) % Hands.Count;
        }

        public int GetPlayerPlayOrderIndex(int handIndex)
        {
            // The inverse of GetPlayerIndex; adding Hands.Count keeps it non-negative, so hand 1
            // with start 2 gives (4 + 1 - 2) % 4 = 3.
            return (Hands.Count + handIndex - CurrentStartPlayerIndex) % Hands.Count;
        }

        public RoundStage Stage { get; set; }

        [XmlIgnore]
        public Func<Hand, int, bool> PreBidSet { get; set; }

        [XmlIgnore]
        public Action<Hand, int> AfterBidSet { get; set; }

        public bool SetPlayerBid(int playerIndex, int bid, bool skipBidSetAction = false)
        {
            // PreBidSet can veto the bid, making the method return false; skipBidSetAction
            // bypasses that check, but AfterBidSet still runs.
            if(!skipBidSetAction && PreBidSet != null && !PreBidSet(Hands[playerIndex], bid))
            {
                return false;
            }

            Hands[playerIndex].Bid = bid;
            BidsList.Add(bid);

            // Checks run only once every hand has bid and after this bid is stored: a total equal
            // to StartCardCount throws, so with 3 cards bids of 1, 1 and 1 fail, and so does a
            // negative total.
            if (Hands.Where(x => x.Bid == null).Count() == 0)
            {
                if (Hands.Sum(x => x.Bid.Value) == StartCardCount)
                {
                    throw new ApplicationException("Bids total matchs cards count");
                }
                if (Hands.Sum(x => x.Bid.Value) < 0)
                {
                    throw new ApplicationException("Bids total is below zero");
                }
            }
            AfterBidSet?.Invoke(Hands[playerIndex], bid);
            return true;
        }

        public int GetStartCardCountOnRoundIndex(int idx)
        {
            // Short games deal 1, 4, 8, 13, 13, 13, 13, 8, 4 and 1 cards in rounds 1 to 10; other
            // indices or other game lengths throw NotImplementedException.
            switch (_gameLength)
            {
                case GameLength.Short:
                    switch (idx)
                    {
                        case 1: return 1;
                        case 2: return 4;
                        case 3: return 8;
                        case 4: return 13;
                        case 5: return 13;
                        case 6: return 13;
                        case 7: return 13;
                        case 8: return 8;
                        case 9: return 4;
                        case 10: return 1;
                        default: throw new NotImplementedException();
                    }
                case GameLength.Normal:
                    // A normal game rises 1 to 13, holds 13 for rounds 14 to 16, then falls. With
                    // a length of 28, round 17 gives 28 - 16 = 12, and round 28 gives 1.
                    if (idx <= 13) return idx;
                    if (idx <= 16) return 13;
                    return (int)_gameLength - (idx - 1);
                default:
                    throw new NotImplementedException();
            }
        }

        public Round(int index, List<Hand> hands, Deck deck, int roundStartingPlayerIndex, GameLength gl) : this()
        {
            _gameLength = gl;
            // Both the leader and the active hand start at the round's starting seat, so bidding
            // and the first lead begin there.
            CurrentActiveHandIndex = CurrentStartPlayerIndex = roundStartingPlayerIndex;
            // The index is the 1-based round number passed in by Game.
            StartCardCount = GetStartCardCountOnRoundIndex(index);

            this.Hands = hands;
            this.Deck = deck;

            // Deals one card per hand in turn, StartCardCount times; the deck throws if it runs
            // out.
            for (int i = 0; i < StartCardCount; i++)
            {
                foreach (var p in hands)
                {
                    p.Cards.Add(deck.GetTopCard());
                }
            }

            // Every 13-card round in either schedule maps to a fixed trump suit by round number,
            // so no trump card is turned.
            if (StartCardCount == 13)
            {
                switch (_gameLength)
                {
                    case GameLength.Short:
                        switch (index)
                        {
                            case 4: TrumpSuite = CardSuite.Spades; break;
                            case 5: TrumpSuite = CardSuite.Hearts; break;
                            case 6: TrumpSuite = CardSuite.Diamonds; break;
                            case 7: TrumpSuite = CardSuite.Clubs; break;
                        }
                        break;

                    case GameLength.Normal:
                        switch (index)
                        {
                            case 13: TrumpSuite = CardSuite.Spades; break;
                            case 14: TrumpSuite = CardSuite.Hearts; break;
                            case 15: TrumpSuite = CardSuite.Diamonds; break;
                            case 16: TrumpSuite = CardSuite.Clubs; break;
                        }
                        break;
                }
            }
            else
            {
                // Other rounds turn up the next card as trump; it is taken from the deck and
                // belongs to no hand.
                TrumpCard = deck.GetTopCard();
            }

            // Only human and remote hands are sorted; computer hands keep their dealt order.
            this.Hands.Where(x => x.Player is HumanPlayer || x.Player is RemotePlayer).ToList().ForEach(x => x.OrderCards());
        }

        public int CurrentActiveHandIndex { get; set; }

        public void MoveToNextPlayer()
        {
            // Wraps to seat 0 after the last hand, as 3 to 0 with 4 hands, and then reports the
            // new seat.
            if (CurrentActiveHandIndex == Hands.Count - 1)
            {
                CurrentActiveHandIndex = 0;
            }
            else
            {
                CurrentActiveHandIndex++;
            }
            this.OnActivePlayerChanged?.Invoke(this, CurrentActiveHandIndex);
        }

        public List<Hand> Hands { get; set; }

        public Deck Deck { get; set; }

        public Card TrumpCard { get; set; }

        public CardSuite TrumpSuite
        {
            get
            {
                // A turned trump card overrides the stored suit, so setting TrumpSuite has no
                // effect while TrumpCard is set.
                if (TrumpCard != null)
                {
                    return TrumpCard.Suite;
                }
                return _trumpSuite;
            }
            set
            {
                _trumpSuite = value;
            }
        }

        public void PutOnBoard(Card c)
        {
            _board.Add(c);

            // When the last hand plays, the board becomes a trick instead of moving on; the board
            // is not cleared here, so ClearBoard must run before the next trick for this count to
            // match again.
            if (Board.Count == Hands.Count)
            {
                BoardToTrick();
            }
            else
            {
                MoveToNextPlayer();
            }
        }

        public void ClearBoard()
        {
            _board.Clear();
        }

        public void BoardToTrick()
        {
            int pos = 0;
            // The highest trump wins if any trump was played, otherwise the highest card of the
            // suit led by Board[0], ranked by CardType order; off-suit cards never win. With
            // spades trump, hearts 5, spades K, hearts A gives position 1.
            if (Board.Any(x => x.Suite == TrumpSuite))
            {
                var winningCard = Board.Where(x => x.Suite == TrumpSuite).OrderByDescending(x => x.Type).First();
                pos = Board.IndexOf(winningCard);
            }
            else
            {
                var winningCard = Board.Where(x => x.Suite == Board[0].Suite).OrderByDescending(x => x.Type).First();
                pos = Board.IndexOf(winningCard);
            }

            // pos is a board position and becomes the winner's hand index through GetPlayerIndex.
            var handWhichTake = Hands[GetPlayerIndex(pos)];

            var t = new Trick();
            t.Cards = new List<Card>();
            t.Cards.AddRange(Board);
            handWhichTake.Tricks.Add(t);

            // The winner leads the next trick; OnActivePlayerChanged is not raised for this
            // change.
            this.CurrentStartPlayerIndex = this.CurrentActiveHandIndex = GetPlayerIndex(pos);

            this.OnTrick?.Invoke(pos, this, handWhichTake);
        }

        /// <summary>
        /// Returns a new read-only copy on each access, so it cannot be used to change the board.
        /// </summary>
        [XmlIgnore]
        public ReadOnlyCollection<Card> Board
        {
            get
            {
                return _board.ToList().AsReadOnly();
            }
        }

        public string BoardData
        {
            get
            {
                // Carries the board through XML as a string, since the collection itself is
                // private.
                return XmlConvert.SerializeObject(_board);
            }
            set
            {
                _board = XmlConvert.DeserializeObject<ObservableCollection<Card>>(value);
                // The new collection has no handler, so BoardChanged is attached again; the
                // replacement itself raises no OnBoardChanged.
                _board.CollectionChanged += BoardChanged;
            }
        }
    }
}
