/*
 * Player for a person, whose bids go through HumanBidLogic set by the parameterless constructor;
 * no next-card logic is set here.
 */
using MiniBridge.Core.Logic;
using System;

namespace MiniBridge.Core.Model
{
    [Serializable]
    public class HumanPlayer : Player
    {
        public ComputerPlayerType? TrainerLevel { get; set; }

        public HumanPlayer() : base()
        {
            this.BidLogic = new HumanBidLogic();
        }

        public HumanPlayer(string name) : this()
        {
            this.DisplayName = name;
        }
    }
}
