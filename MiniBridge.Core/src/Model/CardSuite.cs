/*
 * The four card suits, numbered from Spades as zero.
 */
namespace MiniBridge.Core.Model
{
    public enum CardSuite
    {
        Spades = 0,
        Hearts,
        Diamonds,
        Clubs
    }
}
