/*
 * Round phases, from Bidding (zero) through OnGoing to Finished.
 */
namespace MiniBridge.Core.Model
{
    public enum RoundStage
    {
		Bidding = 0,
		OnGoing,
		Finished,
    }
}
