/*
 * Adds no members, so it bids exactly like AdvancedBidLogic.
 */
using MiniBridge.Core.Model;

namespace MiniBridge.Core.Logic
{
    public class SuperBidLogic : AdvancedBidLogic
    {
    }
}
