/*
 * Serializable setting naming the computer player type for online games.
 */
using System;

namespace MiniBridge.Core.Model
{
    [Serializable]
    public class OnlineGameSettings
    {
        public ComputerPlayerType ComputerType { get; set; }
    }
}
