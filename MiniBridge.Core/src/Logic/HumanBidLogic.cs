/*
 * Forwards each bid to the GetHumanBid delegate, which must be assigned before GetBid runs.
 */
using MiniBridge.Core.Model;
using System;

namespace MiniBridge.Core.Logic
{
    public class HumanBidLogic : IBidLogic
    {
        public Func<Round, Hand, int> GetHumanBid;

        public int GetBid(Round round, Hand hand)
        {
            return GetHumanBid(round, hand);
        }        
    }
}
