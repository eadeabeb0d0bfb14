/*
 * Player subtype with no members of its own; Game.CreateGame uses it to choose RemoteGame, and
 * Round sorts its cards as it does a human's.
 */
using System;

namespace MiniBridge.Core.Model
{
    [Serializable]
    public class RemotePlayer : Player
    {
    }
}
