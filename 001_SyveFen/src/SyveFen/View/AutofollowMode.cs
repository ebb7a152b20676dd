/*
 * Lists the autofollow choices: disabled, following orders, or following positions.
 */
namespace SyveFen.View
{
    public enum AutofollowMode { Disable, Orders, Positions };
}
