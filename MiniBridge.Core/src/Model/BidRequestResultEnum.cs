/*
 * Outcomes of a bid request, with Unknown as the zero default.
 */
namespace MiniBridge.Core.Model
{
    public enum BidRequestResultEnum
    {
         Unknown = 0,
        Ok,
        NotFound,
        Forbidden,
        NotYourTurn,
        BidNotAllowed,
        BidAlreadyExists,
        GameAborted,
        GameFinished
    }
}
