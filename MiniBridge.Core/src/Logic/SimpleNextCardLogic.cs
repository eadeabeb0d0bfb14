using MiniBridge.Core.Model;
using System.Linq;
using System.Collections.Generic;
using System;

namespace MiniBridge.Core.Logic
{
    public class SimpleNextCardLogic : INextCardLogic
    {
        public Card NextCard(Hand h, Round r)
        {
            // only one card left
            if (h.Cards.Count == 1)
            {
                return h.Cards.First();
            }

            // sort trump cards in hand low to high 
            List<Card> trumpCards = h.Cards.Where(x => x.Suite == r.TrumpSuite).OrderBy(x => x.Type).ToList();

            // if already something on the board
            if (r.Board.Count > 0)
            {
                Card firstCard = r.Board.First();
                // Pick card with same suite if you can
                List<Card> sameSuiteCards = h.Cards.Where(x => x.Suite == firstCard.Suite).ToList();
                if (sameSuiteCards.Count > 0)
                {
                    // More tricks bid than cards and we have to win some more tricks -> play high
                    if (r.TotalBidCount > r.StartCardCount)
                    {
                        if (h.Tricks.Count < h.Bid)
                        {
                            return sameSuiteCards.OrderByDescending(x => x.Type).First();
                        }
                    }

                    return sameSuiteCards.OrderBy(x => x.Type).First();
                }
                
                // play trump suite
                // we are not on last row, so there has to be at least 1 more card we can trump
                if (r.StartCardCount < r.TotalBidCount) 
                {
                    if (trumpCards.Count > 0)
                    {
                        if (h.Tricks.Count < h.Bid)
                        {
                            // start with trumping weakest or even with ace
                            if (r.Board.Any(x => x.Suite == r.TrumpSuite) == false || h.Cards.All(x => x.Suite == r.TrumpSuite))
                            {
                                return trumpCards.First();
                            }
                            else
                            {
                                Card highestTrump = r.Board.Where(x => x.Suite == r.TrumpSuite).OrderByDescending(x => x.Type).First();
                                // Takes the first trump above the board's highest in hand order,
                                // not necessarily the lowest such card.
                                Card myHighestTrump = h.Cards.Where(x => x.Suite == r.TrumpSuite && x.Type > highestTrump.Type).FirstOrDefault();
                                if(myHighestTrump != null)
                                {
                                    return myHighestTrump;
                                }
                            }
                        }
                    }

                    if (h.Tricks.Count < h.Bid)
                    {
                        // bid hasn't been reached, we need this trick - play something else than trump and low 
                        return h.Cards.Where(x => !(x.Suite == r.TrumpSuite)).OrderBy(x => x.Type).First();
                    }
                    
                    if (h.Tricks.Count == h.Bid)
                    {
                        // bid reached -> get rid of the highest trump
                        if (trumpCards.Count > 0)
                        {
                            return h.Cards.Where(x => x.Suite == r.TrumpSuite).OrderByDescending(x => x.Type).First();
                        }

                        // no trump -> play non-trump
                        return h.Cards.OrderByDescending(x => x.Type).First();
                    }
                }
                // last rounds
                else
                {
                    // not enough cards -> play non trump if possible
                    if (h.Cards.Count(x => x.Suite != r.TrumpSuite) > 0)
                    {
                        return h.Cards.Where(x => !(x.Suite == r.TrumpSuite)).OrderBy(x => x.Type).First();
                    }
                }
            }
            // Nothing has been played, but I can start a round
            else
            {
                // Leading: behind on bid plays the highest non-trump, on bid plays the lowest, as
                // long as any non-trump is held.
                if (h.Tricks.Count < h.Bid && trumpCards.Count < h.Cards.Count)
                {
                    return h.Cards.Where(x => x.Suite != r.TrumpSuite).OrderByDescending(x => x.Type).First();
                }

                if (h.Tricks.Count == h.Bid && trumpCards.Count < h.Cards.Count)
                {
                    return h.Cards.Where(x => x.Suite != r.TrumpSuite).OrderBy(x => x.Type).First();
                }
            }

            // only trump cards left
            if (trumpCards.Count == h.Cards.Count)
            {
                // More trumps than tricks still needed plays the lowest, otherwise the highest.
                if (h.Cards.Count > h.Bid - h.Tricks.Count)
                {
                    return h.Cards.OrderBy(x => x.Type).First();
                }

                return h.Cards.OrderByDescending(x => x.Type).First();
            }

            // Fallback, e.g. leading above the bid with mixed cards: the first card in hand order.
            return h.Cards.First();
        }
    }
}
