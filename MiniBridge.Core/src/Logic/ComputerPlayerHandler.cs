/*
 * Maps a ComputerPlayerType to its bid and card logic, creating a new instance on every call. Any
 * value other than Simple, Advanced or Super throws NotImplementedException.
 */
using MiniBridge.Core.Model;
using System;

namespace MiniBridge.Core.Logic
{
    public static class ComputerPlayerHandler
    {
        public static IBidLogic GetBidLogic(ComputerPlayerType pt)
        {
            switch (pt)
            {
                case ComputerPlayerType.Simple: return new SimpleBidLogic();
                case ComputerPlayerType.Advanced: return new AdvancedBidLogic();
                // SuperBidLogic declares no members, so it bids exactly like AdvancedBidLogic.
                case ComputerPlayerType.Super: return new SuperBidLogic();
                default: throw new NotImplementedException();
            }
        }

        public static INextCardLogic GetNextCardLogic(ComputerPlayerType pt)
        {
            switch (pt)
            {
                case ComputerPlayerType.Simple: return new SimpleNextCardLogic();
                case ComputerPlayerType.Advanced: return new AdvancedNextCardLogic();
                case ComputerPlayerType.Super: return new SuperNextCardLogic();
                default: throw new NotImplementedException();
            }
        }
    }
}
