/*
 * Variant of SimpleBidLogic that changes only the score returned for a low non-trump card; the
 * even bid counter override passes straight through to the base.
 */
using MiniBridge.Core.Model;

namespace MiniBridge.Core.Logic
{
    public class AdvancedBidLogic : SimpleBidLogic
    {
        protected override int ResolveEvenBidCounter(Round round, Hand hand, int bidCounter)
        {
            return base.ResolveEvenBidCounter(round, hand, bidCounter);
        }

        protected override double GetLowNonTrumpCardScore()
        {
            return 0.0658;
        }
    }
}
