/*
 * Data carriers for starting an online game: the game, its owner token and length, and each
 * player's id, seat position and optional AI level.
 */
using System;
using System.Collections.Generic;

namespace MiniBridge.Core.Model
{
    public class GameStartPlayer
    {
        public Guid PlayerId { get; set; }
        public int Position { get; set; }
        public int? AILevel { get; set; }
    }
    public class OnlineGameStart
    {
        public Guid GameId { get; set; }
        public Guid OwnerToken { get; set; }
        public List<GameStartPlayer> Players { get; set; }
        public GameLength GameLength { get; set; }
    }
}
