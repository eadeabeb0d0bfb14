/*
 * Data about an online game, including the optional join and owner tokens; it has no behaviour of
 * its own.
 */
using System;

namespace MiniBridge.Core.Model
{
    public class OnlineGame
    {
        public Guid Id { get; set; }
        public int? JoinToken { get; set; }
        public Guid? OwnerToken { get; set; }
        public string OwnerNickname { get; set; }
        public GameLength GameLength { get; set; }
    }
}
