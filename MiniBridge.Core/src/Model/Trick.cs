/*
 * The board cards won by one hand, copied from the board when a trick completes.
 */
using System;
using System.Collections.Generic;

namespace MiniBridge.Core.Model
{
    [Serializable]
    public class Trick
    {
        public Trick()
        {

        }

        public List<Card> Cards { get; set; }
    }
}
