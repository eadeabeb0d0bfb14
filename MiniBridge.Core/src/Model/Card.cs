/*
 * Holds a card as a Type and Suite pair with value equality, so cards with the same pair compare
 * equal and hash alike.
 */
using System;

namespace MiniBridge.Core.Model {
    [Serializable]
    public class Card {
        public CardType Type { get; set; }
        public CardSuite Suite { get; set; }

        public Card() { }
        public Card(CardSuite cs, CardType ct) {
            Type = ct;
            Suite = cs;
        }

        public override string ToString() {
            return $"{Type} {Suite}";
        }

        public override bool Equals(object obj) {
            var c = obj as Card;
            // A null argument or a non-Card argument yields false.
            return c != null && Type == c.Type && Suite == c.Suite;
        }

        public override int GetHashCode() {
            var hashCode = -1137737580;
            hashCode = (hashCode * -1521134295) + Type.GetHashCode();
            hashCode = (hashCode * -1521134295) + Suite.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(Card c1, Card c2) {
            // Static object.Equals treats two nulls as equal and avoids calling this operator
            // recursively.
            return Equals(c1, c2);
        }

        public static bool operator !=(Card c1, Card c2) {
            return !Equals(c1, c2);
        }
    }
}
