/*
 * Tick source kinds; None is 0 and so the default.
 */
namespace SyveFen
{
    public enum TickReceiverType
    {
        None,
        Server,
        ZenFire,
        Ninja
    }
}
