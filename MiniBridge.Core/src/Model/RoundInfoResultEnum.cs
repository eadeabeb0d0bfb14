/*
 * Outcomes of a round-info request, with Unknown as the zero default.
 */
namespace MiniBridge.Core.Model
{
    public enum RoundInfoResultEnum
    {
        Unknown = 0,
        Ok,
        NotFound,
        Forbidden,
        GameAborted,
        GameFinished
    }
}
