/*
 * Overrides the Alert callback with an empty body, so alerts are discarded.
 */
using com.omnesys.rapi;

internal sealed class AlertCallbacks : AdmCallbacks
{
    public override void Alert(AlertInfo lpAlert)
    {
    }
}
