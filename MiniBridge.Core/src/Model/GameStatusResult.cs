/*
 * Reply data for a game status query: a status value plus the players who have joined.
 */
using MiniBridge.Core.Model.Online;
using System.Collections.Generic;

namespace MiniBridge.Core.Model
{
    public class GameStatusResult
    {
        public GameStatusResultEnum Status { get; set; }
        public List<JoinedOnlinePlayer> Players { get; set; }
    }
}
