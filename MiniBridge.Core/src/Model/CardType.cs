/*
 * Card ranks start at Two = 2, so Ten is 10 and Ace is 14.
 */
namespace MiniBridge.Core.Model
{
    public enum CardType
    {
		Two = 2,
        Three,
        Four,
        Five,
        Six,
        Seven,
        Eight,
        Nine,
        Ten,
        Jack,
        Queen,
        King,
        Ace
	}
}
