/*
 * Progress of a quest objective; saved as its number, so the order is part of the saved data.
 */
namespace BrareLix.Model
{
    public enum MissionProgressStatus
    {
        Unavailable,
        InProgress,
        Completed,
        Validated
    }
}
