/*
 * Player whose bid and next-card strategies come from ComputerPlayerHandler for its
 * ComputerPlayerType, rebuilt each time Type is assigned, with a display name built from that
 * type.
 */
using MiniBridge.Core.Logic;
using System;

namespace MiniBridge.Core.Model
{
    [Serializable]
    public class ComputerPlayer : Player
    {
        private ComputerPlayerType _type;

        public ComputerPlayerType Type
        {
            get
            {
                return _type;
            }
            // Assigning Type is what installs the logic objects, so a player made with the
            // parameterless constructor has no BidLogic or NextCardLogic until Type is set.
            set
            {
                _type = value;
                SetupLogic();
            }
        }

        public string TitleFormat { get; set; } = "CPU ({0})";

        public ComputerPlayer()
        {
            
        }

        private void SetupLogic()
        {
            this.BidLogic = ComputerPlayerHandler.GetBidLogic(Type);
            this.NextCardLogic = ComputerPlayerHandler.GetNextCardLogic(Type);
        }

        public ComputerPlayer(ComputerPlayerType t)
            : this()
        {
            this.Type = t;
            // TitleFormat still holds its default here, so a type named X gives the display name
            // CPU (X).
            this.DisplayName = string.Format(TitleFormat, t.ToString());
        }
    }
}
