/*
 * Strength levels of computer players, from Simple (zero) to Super.
 */
namespace MiniBridge.Core.Model
{
    public enum ComputerPlayerType
    {
        Simple = 0,
        Advanced,
        Super
    }
}
