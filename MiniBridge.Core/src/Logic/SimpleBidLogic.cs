using MiniBridge.Core.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiniBridge.Core.Logic
{
    public class SimpleBidLogic : IBidLogic
    {
        public int GetBid(Round round, Hand hand)
        {
            int bc;
            // One-card deals use rule-based logic on declared bids and the visible cards of the
            // other hands; larger deals estimate tricks from hand strength.
            if (round.StartCardCount > 1)
            {
                bc = MoreThanOneCardLogic(round, hand, round.BidsList);
            }
            else
            {
                bc = OneCardLogic(round, hand, round.BidsList);
            }

            // Adjustments below can push the estimate under zero, so it is clamped.
            if (bc < 0)
            {
                bc = 0;
            }

            return bc;
        }

        private int OneCardLogic(Round round, Hand hand, List<int> declaredBids)
        {
            // Can't be more than 1 player
            if (declaredBids.Sum(x => x) > 1)
            {
                return 0;
            }

            // if it's last player and we know that only one player can take hand, 
            // then we can't take the hand
            if (declaredBids.Count == 3)
            {
                if (declaredBids.Sum(x => x) == 0)
                {
                    return 0;
                }
            }

            // if it's second or last player
            // if somebody chose 1, then we can't
            if (declaredBids.Count > 2)
            {
                if (declaredBids.Sum(x => x) == 0)
                {
                    return 1;
                }
            }

            if (declaredBids.Count == 1)
            {
                if (declaredBids.Sum(x => x) == 1)
                {
                    return 0;
                }
            }

            // other player chosen non-trump -> we can bet
            if (round.Hands.Where(x => x != hand).Select(x => x.Cards.First()).Count(x => x.Suite == round.TrumpSuite) == 0)
            {
                if (declaredBids.Sum(x => x) == 0)
                {
                    return 1;
                }
            }

            // if it's last player and we know that only one player can take hand, 
            // then we can't take the hand
            if (declaredBids.Count == 3)
            {
                if (declaredBids.Sum(x => x) == 1)
                {
                    return 1;
                }
            }

            return 0;
        }

        /// <summary>
        /// Overridable weight for non-trump cards below Nine.
        /// </summary>
        protected virtual double GetLowNonTrumpCardScore()
        {
            return 0.1;
        }

        private int MoreThanOneCardLogic(Round round, Hand hand, List<int> declaredBids)
        {
            double cardScoreCount = 0;
            // Trump cards are scored highest first, so each rank's test sees the score built by
            // higher trumps already counted.
            var trumpCards = hand.Cards.Where(x => x.Suite == round.TrumpSuite).OrderByDescending(x => x.Type);
            foreach (var card in trumpCards)
            {
                switch (card.Type)
                {
                    case CardType.Ace:
                        cardScoreCount += 1d;
                        break;
                    case CardType.King:
                        // if you have an ace, then you need 2 other cards in trump suite
                        // if you have none of more ace, then you need 1 other card in trump suite
                        if (cardScoreCount == 1d)
                        {
                            cardScoreCount += 1d;
                        }
                        else
                        {
                            // Assignment, not addition: a king without an ace resets any earlier
                            // score to 0.9.
                            cardScoreCount = 0.9d;
                        }
                        break;
                    case CardType.Queen:
                        // if you have more than king, then you are fine
                        // if you have ace or less then king, you need 2 other cards in trump suite
                        if (cardScoreCount > 1)
                        {
                            cardScoreCount += 1;
                        }
                        else
                        {
                            cardScoreCount += 0.8d;
                        }

                        break;
                    case CardType.Jack:
                        if (cardScoreCount > 2)
                        {
                            cardScoreCount += 1d;
                        }
                        else
                        {
                            cardScoreCount += 0.7d;
                        }
                        break;
                    case CardType.Ten:
                        if (cardScoreCount > 3)
                        {
                            cardScoreCount += 1d;
                        }
                        else
                        {
                            cardScoreCount += 0.6d;
                        }
                        break;
                    default:
                        cardScoreCount += 0.3d;
                        break;
                }
            }

            var nonTrumpCards = hand.Cards.Where(x => x.Suite != round.TrumpSuite).OrderByDescending(x => x.Type);
            foreach (var card in nonTrumpCards)
            {
                if (card.Type >= CardType.King)
                {
                    cardScoreCount += 0.45d;
                }
                else if (card.Type >= CardType.Jack)
                {
                    cardScoreCount += 0.32d;
                }
                else if (card.Type >= CardType.Nine)
                {
                    cardScoreCount += 0.2d;
                }
                else
                {
                    cardScoreCount += GetLowNonTrumpCardScore();
                }
            }

            // Rounds half away from zero, e.g. 2.5 becomes 3 and 1.49 becomes 1.
            int bidCounter = Convert.ToInt32(Math.Round(cardScoreCount, MidpointRounding.AwayFromZero));

            // Only the last bidder, with three bids already declared, adjusts against the others.
            if (declaredBids.Count == 3)
            {
                // Overbid by more than one trick: drop one if trump is under 40% of the hand, or
                // if at least 25% are non-trump below Ten. E.g. 5 cards, 1 trump gives 0.2 and a
                // decrement.
                if (declaredBids.Sum(x => x) + bidCounter - round.StartCardCount > 1)
                {
                    if ((hand.Cards.Where(x => x.Suite == round.TrumpSuite).Count() / 1d) / round.StartCardCount < 0.4)
                    {
                        bidCounter -= 1;
                    }
                    else if ((hand.Cards.Where(x => x.Suite != round.TrumpSuite).Where(x => x.Type < CardType.Ten).Count() / 1d) / round.StartCardCount >= 0.25)
                    {
                        bidCounter -= 1;
                    }
                }

                // if sum of bids and my bid == start card count, then others can't pick all the tricks - I need more
                if (declaredBids.Sum(x => x) + bidCounter == round.StartCardCount)
                {
                    if (bidCounter == 0)
                    {
                        bidCounter += 1;
                    }
                    else
                    {
                        // Resolve even bid counter with high or low trump cards
                        bidCounter = ResolveEvenBidCounter(round, hand, bidCounter);
                    }
                }
            }

            return bidCounter;
        }

        protected virtual int ResolveEvenBidCounter(Round round, Hand hand, int bidCounter)
        {
            // More than 40% trump moves the bid up, otherwise down; e.g. 2 of 5 cards is exactly
            // 0.4 and goes down.
            if ((hand.Cards.Where(x => x.Suite == round.TrumpSuite).Count() / 1d) / round.StartCardCount > 0.4)
            {
                bidCounter += 1;
            }
            else
            {
                bidCounter -= 1;
            }

            return bidCounter;
        }
    }
}
