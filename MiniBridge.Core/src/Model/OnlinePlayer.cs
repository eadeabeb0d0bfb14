/*
 * Data for an online participant; JoinedOnlinePlayer adds an optional seat position, the join time
 * and an optional AI level.
 */
using System;

namespace MiniBridge.Core.Model
{
    public class OnlinePlayer
    {
        public Guid Id { get; set; }
        public string Nickname { get; set; }

    }
    public class JoinedOnlinePlayer : OnlinePlayer
    {
        public int? Position { get; set; }
        public DateTime JoinDateTime { get; set; }
        public int? AiLevel { get; set; }
    }
}
