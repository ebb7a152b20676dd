/*
 * Five session states, each pinned to an explicit integer from zero to four.
 */
namespace OBVENO.PlazaConnector.Schemas
{
    public enum SessionState
    {
        Assigned = 0,
        Active = 1,
        Paused = 2,
        ForceStopped = 3,
        Ended = 4,
    }
}
