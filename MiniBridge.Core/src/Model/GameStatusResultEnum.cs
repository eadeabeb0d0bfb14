/*
 * Game status values, with Started as zero rather than NotStarted.
 */
namespace MiniBridge.Core.Model
{
    public enum GameStatusResultEnum
    {
        Started = 0,
        NotStarted,
        Other,
        Aborted,
        StartedWithoutYou,
        Finished
    }
}
