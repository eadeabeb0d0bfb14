/*
 * Outcomes of a put-card request, with Unknown as the zero default.
 */
namespace MiniBridge.Core.Model
{
    public enum PutCardRequestResultEnum
    {
		Unknown = 0,
		Ok,
		NotFound,
		Forbidden,
		NotYourTurn,
		BidNotFinished,
		InvalidCard,
		GameAborted,
		GameFinished
	}
}
