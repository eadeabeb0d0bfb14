/*
 * Data-only description of an online game offered for joining, with no behaviour of its own.
 */
using System;

namespace MiniBridge.Core.Model
{
    public class AvailableOnlineGame
    {
        public Guid Id { get; set; }
        public DateTime CreatedOn { get; set; }
        public string OwnerNickName { get; set; }
        public GameLength GameLength { get; set; }
    }
}
