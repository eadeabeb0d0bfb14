/*
 * Serializable holder for the list of computer player types chosen for a game; it has no logic.
 */
using System;
using System.Collections.Generic;

namespace MiniBridge.Core.Model
{
    [Serializable]
    public class GameSettings
    {
        public List<ComputerPlayerType> PlayerTypes { get; set; }

        public GameSettings()
        {
        }
    }
}
