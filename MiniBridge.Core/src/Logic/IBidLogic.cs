/*
 * Contract for choosing an integer bid for a hand in a round.
 */
using MiniBridge.Core.Model;

namespace MiniBridge.Core.Logic
{
    public interface IBidLogic
    {
        int GetBid(Round round, Hand hand);
    }
}
