/*
 * Result of a round request: a status value and the round data as a JSON string.
 */
namespace MiniBridge.Core.Model
{
    public class RoundInfoResult
    {
        public RoundInfoResultEnum Status { get; set; }
        public string JsonData { get; set; }
    }
}
