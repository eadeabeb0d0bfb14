/*
 * Outcomes of a board cleanup request, with Unknown as zero.
 */
namespace MiniBridge.Core.Model
{
    public enum CleanupBoardResultEnum
    {
        Unknown = 0,
        Ok,
        NotFound,
        Forbidden,
        BoardNotFull,
        GameAborted,
        GameFinished
    }
}
